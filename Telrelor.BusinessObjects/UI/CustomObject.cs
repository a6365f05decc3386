using System.Collections.Generic;

namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// A document object of a type that the page draws itself, with its channels and properties
    /// </summary>
    public class CustomObject : DocumentObject, IUIDataBindable
    {
        /// <summary>
        /// Type names the kind the page draws; Properties holds its settings as text pairs.
        /// </summary>
        public string Type { get; set; }
        public IEnumerable<DataPoint> DataPoints { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
