/*
 * Describes one configured channel and derives its identifiers from Server, Prefix and Number;
 * DataSourceId is a hash of the combined code, cached until one of those three setters clears it.
 */
namespace Telrelor.BusinessObjects.Entities
{
    public class ChannelConfig
    {
        protected int? dataSourceId;
        /// <summary>
        /// Cached hash of DataSourceCode; with Server "srv", Prefix "A" and Number 3 the code is
        /// "srv_A_3" and ChannelIdentifier is "A3".
        /// </summary>
        public virtual int DataSourceId { get { if (!dataSourceId.HasValue) { dataSourceId = DataSourceCode.GetHashCode(); } return dataSourceId.Value; } }
        public virtual string DataSourceCode { get { return string.Format("{0}_{1}_{2}", Server, Prefix, Number); } }
        public virtual string ChannelIdentifier { get { return string.Format("{0}{1}", Prefix, Number); } }

        public virtual bool Disabled { get; set; }

        protected string server;
        public virtual string Server { get { return server; } set { server = value; dataSourceId = null; } }

        protected string prefix;
        public virtual string Prefix { get { return prefix; } set { prefix = value; dataSourceId = null; } }

        protected int number;
        public virtual int Number { get { return number; } set { number = value; dataSourceId = null; } }

        public virtual bool IsAnalog { get; set; }

        public virtual string Description { get; set; }
        public virtual string Tag { get; set; }

        public virtual IChannelProperties Properties { get; set; }
    }
}
