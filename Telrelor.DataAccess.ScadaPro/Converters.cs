using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AutoMapper;
using AutoMapper.Internal;
using Telrelor.BusinessObjects.Entities;
using Telrelor.Scada.Channels;
using Telrelor.Scada.Common;
using LogTime = Telrelor.BusinessObjects.Entities.LogTime;
using Common = Telrelor.Scada.Common.Common;

namespace Telrelor.DataAccess.ScadaPro
{
    public static class Converters
    {
        /// <summary>
        /// Seconds, milliseconds and microseconds are copied field by field, with no unit
        /// conversion between them.
        /// </summary>
        public static LogTime Time(this Common.time_et timeEt)
        {
            return new LogTime
            {
                UnixTimeSeconds = timeEt.time,
                MicroSeconds = timeEt.us,
                MiliSeconds = timeEt.ms
            };
        }
        /// <summary>
        /// Convert.ToInt32 throws OverflowException when the seconds do not fit in an Int32.
        /// </summary>
        public static Common.time_et TimeEt(LogTime time)
        {
            return new Common.time_et
            {
                time = Convert.ToInt32(time.UnixTimeSeconds),
                us = time.MicroSeconds,
                ms = time.MiliSeconds
            };
        }

        /// <summary>
        /// Milliseconds are dropped. The DateTime constructor throws on out-of-range fields such as
        /// a zero year or month.
        /// </summary>
        public static DateTime ToDateTime(this Common.SYSTEMTIME systemTime)
        {
            return new DateTime(systemTime.Year, systemTime.Month, systemTime.Day, systemTime.Hour, systemTime.Minute,
                systemTime.Second);
        }

        /// <summary>
        /// Take a collection of channels and build update channel string.
        /// i.e. TX1,2,3,4,5,6,7,TY1,3,7,8,9,10,12,13
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="channelLimit">The limit per config string</param>
        /// <returns></returns>
        public static List<string> BuildChannelString(this IEnumerable<DataSourceProperties> channels, int channelLimit = 127)
        {
            // channelLimit counts channel numbers, not prefixes. A limit of zero or below never
            // matches, so everything lands in one string.
            var buildList = new List<string>();
            var prefix = "";
            var channelString = "";
            var currentCount = 0;
            // A prefix is written only when it differs from the previous channel's, so channels
            // must come grouped by prefix or a prefix repeats. Example with a limit of 2: TX1,
            // TX2, TX3, TY4 give "TX,1,2" and "TX,3,TY,4".
            foreach (var ds in channels)
            {
                if (ds.Prefix != prefix)
                {
                    prefix = ds.Prefix;
                    channelString += ds.Prefix + ",";
                }
                channelString += ds.Number + ",";
                currentCount++;
                if (currentCount == channelLimit)
                {
                    buildList.Add(channelString.Trim(','));
                    channelString = "";
                    // Clearing the prefix makes every chunk start with its own prefix, so each
                    // string stands alone.
                    prefix = "";
                    currentCount = 0;
                }
            }
            // This adds the last, partial chunk. An empty input gives an empty list.
            if (!string.IsNullOrWhiteSpace(channelString))
            {
                buildList.Add(channelString.Trim(','));
            }
            return buildList;
        }

        /// <summary>
        /// Returns a list of strings with all of the prefixes from the channelString
        /// </summary>
        /// <param name="channelString">Channel string to search</param>
        /// <returns>a list containing the prefixes</returns>
        public static List<string> GetChannelPrefixes(this string channelString)
        {
            // Get all matches of prefixes from channel config string
            return new Regex("[a-zA-Z]+")
                .Matches(channelString)
                .Cast<Match>()
                .Select(match => match.Value)
                .ToList();
        }
        /// <summary>
        /// Convert Channel_Config into a BusinessObjects entity ChannelConfig
        /// </summary>
        /// <param name="chan_Conf">Channel Configuration</param>
        /// <param name="prefix">Prefix for Channel</param>
        /// <param name="channelNumber">Number of Channel</param>
        /// <param name="server">Name of the Server</param>
        /// <returns></returns>
        public static ChannelConfig ToChannelConfig(this CHAN_CONFIG chan_Conf, string prefix, int channelNumber, string server)
        {
            // Set common attributes
            var config = new ChannelConfig
            {
                Server = server,
                Prefix = prefix,
                Number = channelNumber,
                Description = chan_Conf.desc,
                Tag = chan_Conf.tag,
                IsAnalog = (chan_Conf.type % 2) == 0
            };

            // Convert Analog specific SCADA Object to target BusinessObject
            if (config.IsAnalog)
            {
                var mapper = new MapperConfiguration(cfg => cfg.CreateMap<AN_CONFIG, AnalogChannelProperties>()).CreateMapper();
                // Properties holds AnalogChannelProperties here. Readers cast it back according to
                // IsAnalog.
                config.Properties = mapper.Map<AnalogChannelProperties>(chan_Conf.chan.an);
                // Only a zero enabled value marks the channel disabled.
                config.Disabled = chan_Conf.chan.an.enabled == 0;
            }
            else
            {
                // Convert Digital specific SCADA Object to target BusinessObject
                var mapper = new MapperConfiguration(cfg => cfg.CreateMap<DIG_CONFIG, DigitalChannelProperties>()).CreateMapper();
                config.Properties = mapper.Map<DigitalChannelProperties>(chan_Conf.chan.dig);
                config.Disabled = chan_Conf.chan.dig.enabled == 0;
            }

            return config;
        }


        /// <summary>
        ///  Ignore all non existing.  Used to avoid exceptions during mapping when missing member exceptions are thrown.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static IMappingExpression<TSource, TDestination> IgnoreAllNonExisting<TSource, TDestination>
            (this IMappingExpression<TSource, TDestination> expression)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            var sourceType = typeof(TSource);

            // Only public instance properties are compared, by name. Destination members with no
            // source property of the same name are ignored so validation does not report them. The
            // same expression is returned for chaining.
            foreach (var property in typeof(TDestination).GetProperties(flags))
            {
                if (sourceType.GetProperty(property.Name, flags) == null)
                {
                    expression.ForMember(property.Name, opt => opt.Ignore());
                }
            }
            return expression;
        }

        /// <summary>
        /// Converts D_STATUS status into an analog data point ready for transport
        /// </summary>
        /// <param name="channelStatus">Scada object with current state data of channel</param>
        /// <param name="dataSourceId">Id of the channel in the data cache</param>
        /// <param name="value">Analog value of channel</param>
        /// <param name="config">Analog Channel Config</param>
        /// <returns></returns>
        public static AnalogChannelData ToAnalogChannelData(this D_STATUS channelStatus, int dataSourceId,
            float value, AnalogChannelProperties config)
        {
            // Each flag is true only for exactly 1; any other value reads as false.
            var newData = new AnalogChannelData
            {
                DataSourceId = dataSourceId,
                Value = value,
                Status = channelStatus.status == 1,
                EventHasBeenToggled = channelStatus.ev_tog == 1,
                HasEventAssociated = channelStatus.event_status == 1,
                IsAlarmToggled = channelStatus.al_tog == 1,
                IsInWarning = false
            };
            if (newData.IsInWarning)
            {
                newData.AlertState = value < config.wn_low ? "WLO" : "WHI";
            }
            // AlertState is overwritten in the order warning, alarm, error, so error wins over
            // alarm.
            newData.IsInAlarm = channelStatus.alarm == 1;
            if (newData.IsInAlarm)
            {
                // A value equal to al_low counts as high and gives the high message and "AHI".
                newData.AlarmMessage = value < config.al_low ? config.al_lo_message : config.al_hi_message;
                newData.AlertState = value < config.al_low ? "ALO" : "AHI";
            }
            newData.IsInError = channelStatus.error_status == 1;
            if (newData.IsInError)
            {
                newData.AlertState = "ERR";
            }
            newData.IsUnacknowledged = channelStatus.unack == 1;
            return newData;
        }

        public static DigitalChannelData ToDigitalChannelData(this D_STATUS channelStatus, int dataSourceId,
            DigitalChannelProperties config)
        {
            // Value holds the on or off description text, not a number; status 1 means on.
            var newData = new DigitalChannelData
            {
                DataSourceId = dataSourceId,
                Value = channelStatus.status == 1 ? config.on_desc : config.off_desc,
                Status = channelStatus.status == 1,
                EventHasBeenToggled = channelStatus.ev_tog == 1,
                HasEventAssociated = channelStatus.event_status == 1,
                IsAlarmToggled = channelStatus.al_tog == 1,
                IsInAlarm = channelStatus.alarm == 1
            };
            if (newData.IsInAlarm)
            {
                newData.AlarmMessage = config.al_message;
            }
            newData.IsInError = channelStatus.error_status == 1;
            newData.IsUnacknowledged = channelStatus.unack == 1;
            return newData;
        }
    }
}
