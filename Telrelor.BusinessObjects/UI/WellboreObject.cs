using System.Collections.Generic;
using System.Linq;

namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// A wellbore drawing: number of stages, total volume and the volume of each stage
    /// </summary>
    public class WellboreObject : BaseUIObject, IUIDataBindable
    {
        public DataPoint NoOfStagesDataPoint { get; set; }
        public DataPoint TotalVolumeDataPoint { get; set; }
        public List<DataPoint> StageDataPoints { get; set; }

        public IEnumerable<DataPoint> DataPoints
        {
            // The order is fixed: stage count, then total volume, then each stage. Null
            // StageDataPoints yields only the first two.
            get { return new List<DataPoint>() { NoOfStagesDataPoint, TotalVolumeDataPoint }.Concat(StageDataPoints ?? new List<DataPoint>()); }
        }
    }
}
