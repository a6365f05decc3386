/*
 * Flat settings record for one analog channel, exposed as IChannelProperties so
 * ChannelConfig.Properties can hold it; it does no work of its own, and every member is virtual
 * and freely settable.
 */
namespace Telrelor.BusinessObjects.Entities
{
    public class AnalogChannelProperties : IChannelProperties
    {
        /// <summary>
        /// On/off switches in this class are int rather than bool, so any value may be stored; the
        /// class itself never checks or normalises them.
        /// </summary>
        public virtual int enabled { get; set; }
        public virtual float eng_min { get; set; }
        public virtual float eng_max { get; set; }
        public virtual string units { get; set; }
        public virtual int sig_on { get; set; }
        public virtual float sig_change { get; set; }
        public virtual int ev_on { get; set; }
        public virtual float ev_high { get; set; }
        public virtual float ev_low { get; set; }
        public virtual int al_er_on { get; set; }
        public virtual int common_er { get; set; }
        /// <summary>
        /// Delays use ushort, so they range from 0 to 65535 and an int needs an explicit cast to be
        /// assigned.
        /// </summary>
        public virtual ushort al_er_delay { get; set; }
        public virtual int al_er_priority { get; set; }
        public virtual int scale_on { get; set; }
        public virtual float scale { get; set; }
        public virtual float offset { get; set; }
        /// <summary>
        /// The al_lo, wn_lo and hs_lo members form the low group: each threshold has its own _on
        /// switch, and only al_lo carries priority, delay and message; the high group below mirrors
        /// it.
        /// </summary>
        public virtual int al_lo_on { get; set; }
        public virtual int common_lo { get; set; }
        public virtual float al_low { get; set; }
        public virtual int wn_lo_on { get; set; }
        public virtual float wn_low { get; set; }
        public virtual int hs_lo_on { get; set; }
        public virtual float hs_low { get; set; }
        public virtual int al_lo_priority { get; set; }
        public virtual ushort al_lo_delay { get; set; }
        public virtual string al_lo_message { get; set; }
        public virtual int al_hi_on { get; set; }
        public virtual int common_hi { get; set; }
        public virtual float al_high { get; set; }
        public virtual int wn_hi_on { get; set; }
        public virtual float wn_high { get; set; }
        public virtual int hs_hi_on { get; set; }
        public virtual float hs_high { get; set; }
        public virtual int al_hi_priority { get; set; }
        public virtual ushort al_hi_delay { get; set; }
        public virtual string al_hi_message { get; set; }
        public virtual int ref_on { get; set; }
        public virtual float sc_high { get; set; }
        public virtual float sc_low { get; set; }
    }
}
