/*
 * Lists one source's channels on a dashboard: the data source names the server, the prefix and how
 * many channels to list, and the Display flags choose the columns. PopulateDataPoints turns these
 * settings into one data point per channel and replaces the list, so it must run again after the
 * source or the flags change. Binding sees this same list through IUIDataBindable.
 */
using System.Collections.Generic;
using Telrelor.BusinessObjects.Entities;

namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// A list of the channels of one source, one row a channel
    /// </summary>
    public class ChannelListObject : DocumentObject, IUIDataBindable
    {
        public ChannelListDatasource DataSource { get; set; }
        public string BackgroundColor { get; set; }
        public string ForegroundColor { get; set; }
        public bool DisplayTag { get; set; }
        public bool DisplayDescription { get; set; }
        public bool DisplayValue { get; set; }
        public int ValuePrecision { get; set; }
        public bool DisplayUnits { get; set; }
        public bool DisplaySignificantChange { get; set; }
        public bool DisplayEventStatus { get; set; }
        public bool DisplayAlarm { get; set; }
        public bool DisplayAcknowledgeAlarm { get; set; }
        public bool DisplayDeviceSpecificAttributes { get; set; }

        /// <summary>
        /// Starts empty, so binding finds no points until PopulateDataPoints runs or a list is
        /// assigned.
        /// </summary>
        public List<DataPoint> DataPoints { get; set; } = new List<DataPoint>();

        IEnumerable<DataPoint> IUIDataBindable.DataPoints { get { return DataPoints; } }

        /// <summary>
        /// Makes one data point for each channel of the source, shown as the Display flags say
        /// </summary>
        public void PopulateDataPoints()
        {
            // A new list on each call keeps repeated calls from appending duplicates.
            DataPoints = new List<DataPoint>();
            // Channels run from 1 to NumberOfChannels inclusive: 3 gives channels 1, 2 and 3, and
            // zero or less gives none.
            for (int number = 1; number <= DataSource.NumberOfChannels; number++)
            {
                // Each point gets its own source and display objects. The identifier is always
                // shown, and the tag, description and value widths are fixed here.
                DataPoints.Add(new DataPoint
                {
                    DataSource = new DataSourceProperties { Server = DataSource.Server, IsServerUserDefined = DataSource.IsServerUserDefined, Prefix = DataSource.Prefix, Number = number },
                    DisplayProperties = new DataDisplayProperties
                    {
                        Identifier = true,
                        Tag = DisplayTag,
                        TagLength = 15,
                        Description = DisplayDescription,
                        DescriptionLength = 32,
                        Value = DisplayValue,
                        ValueWidth = 12,
                        ValuePrecision = ValuePrecision,
                        Units = DisplayUnits,
                        SigChange = DisplaySignificantChange,
                        EventStatus = DisplayEventStatus,
                        AlarmStatus = DisplayAlarm,
                        AckAlarm = DisplayAcknowledgeAlarm
                    }
                });
            }
        }
    }

    public class ChannelListDatasource : DataSourceProperties
    {
        public int NumberOfChannels { get; set; }
    }
}
