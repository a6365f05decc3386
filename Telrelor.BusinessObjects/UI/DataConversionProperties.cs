/*
 * Value-type bundle of conversion settings; because it is a struct it is copied on assignment, so
 * editing a copy leaves the stored settings unchanged.
 */
using System;

namespace Telrelor.BusinessObjects.UI
{
    public struct DataConversionProperties
    {
        public bool Enabled { get; set; }

        public ConversionType ConversionType { get; set; }

        public Decimal DigitalToAnalogStartRange { get; set; }
        public Decimal DigitalToAnalogEndRange { get; set; }

        public int DigitalToAnalogStepValue { get; set; }
        public int DigitalToAnalogRateOfChange { get; set; }

        public float AnalogScaling { get; set; }
        public float AnalogOffset { get; set; }

        public StatisticalProcessControl StatisticalProcessControl { get; set; }
    }
}
