/*
 * Uses the same derived-identifier scheme as ChannelConfig, with the cached DataSourceId reset by
 * the Server, Prefix and Number setters.
 */
namespace Telrelor.BusinessObjects.Entities
{
    public class DataSourceProperties
    {
        public bool IsServerUserDefined { get; set; }

        int? dataSourceId;
        public int DataSourceId { get { if (!dataSourceId.HasValue) { dataSourceId = DataSourceCode.GetHashCode(); } return dataSourceId.Value; } }

        public string DataSourceCode { get { return string.Format("{0}_{1}_{2}", Server, Prefix, Number); } }
        public string ChannelIdentifier { get { return string.Format("{0}{1}", Prefix, Number); } }

        protected string server;
        public virtual string Server { get { return server; } set { server = value; dataSourceId = null; } }

        protected string prefix;
        /// <summary>
        /// Null, empty or whitespace prefixes become "X", so Prefix "" with Number 2 and a null
        /// Server yields the code "_X_2", since string.Format writes null as empty.
        /// </summary>
        public virtual string Prefix { get { return prefix; } set { if (string.IsNullOrWhiteSpace(value)) { prefix = "X"; } else { prefix = value; } dataSourceId = null; } }

        protected int number;
        public virtual int Number { get { return number; } set { number = value; dataSourceId = null; } }
    }
}
