using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Telrelor.BusinessObjects.DataAccess;
using Telrelor.BusinessObjects.Entities;
using Telrelor.Scada.Channels;
using Telrelor.Scada.Common;
using Telrelor.Scada.Replication;

namespace Telrelor.DataAccess.ScadaPro
{
    /// <summary>
    /// Keeps a config cache for one server and reloads a prefix's configs when SCADA reports a new
    /// config timestamp for it.
    /// </summary>
    public class LiveDataAccess: ILiveDataAccess
    {
        /// <summary>
        /// SCADA calls this server class
        /// </summary>
        protected string server;


        /// <summary>
        /// Keeps track of the time stamps sent by Scada on channel config changes
        /// </summary>
        private Dictionary<string, Common.time_et> previousChannelTypeConfigTimestamps;

        public LiveDataAccess(string server)
        {
            this.server = server;
            ChannelConfigs = new List<ChannelConfig>();
            // Starts empty, so every prefix counts as changed on the first GetChannelValues call.
            previousChannelTypeConfigTimestamps = new Dictionary<string, Common.time_et>();
        }

        /// <summary>
        /// Event for when channel config is changed
        /// </summary>
        public event ChannelConfigChangedDelegate ChannelConfigChanged;

        public string Server => server;

        public List<ChannelConfig> ChannelConfigs { get; set; }

        /// <summary>
        /// Is called on the interval for Analog Channels and Digital Channels
        /// </summary>
        /// <param name="requestCollection"></param>
        /// <param name="resendConfig"></param>
        /// <returns></returns>
        public List<LiveChannelData> GetChannelValues(List<DataSourceProperties> requestCollection, bool resendConfig)
        {
            // Order requested channels by prefix and number
            var points = requestCollection
                 .OrderBy(c => c.Prefix)              
                 .ThenBy(c => c.Number)
                 .ToList();

            // Create list of prefixes requested
            Dictionary<string, Common.time_et> checkChannelTypeConfigs = new Dictionary<string, Common.time_et>();
            // Distinct keeps Add from throwing on a repeated prefix.
            var uniqueTypesPrefixes = requestCollection.Select(c => c.Prefix).Distinct()
              .OrderBy(ct => ct);

           // Add prefixes with 0 value for time
            foreach (var channelType in uniqueTypesPrefixes)
            {
                // The zero time stands for any prefix whose batch returned no timestamp.
                checkChannelTypeConfigs.Add(channelType, new Common.time_et());
            }

            // Get the values
            var digChannelStatus = new List<D_STATUS>();
            var anChannelValues = new List<float>();
            // The points that the statuses are for, in their order
            var answeredPoints = new List<DataSourceProperties>();
            int batchStart = 0;
            // Batches hold at most 127 numbers. Because points is sorted, each prefix appears once
            // per batch.
            foreach (string channelString in points.BuildChannelString()) // build list of points
            {
                // This call's points: as many as the channel numbers in its string
                var batchPoints = points.Skip(batchStart).Take(channelString.Split(',').Length - channelString.GetChannelPrefixes().Count).ToList();
                // The batch size is the string's comma-separated parts minus its prefixes.
                // "TX,1,2,TY,3" has 5 parts and 2 prefixes, so 3 points.
                batchStart += batchPoints.Count;
                // Start these subsequent call's timestamps
                var timeStamps = new List<Common.time_et>();
                // Start these subsequent call's digital channel statuses
                var digChanStatus = new List<D_STATUS>();
                // Start these subsequent call's analog channel statuses
                var anChanStatus = new List<float>();
                // A failed call is traced and the loop goes on, so one bad batch does not drop the
                // others.
                try
                {
                    // Make get channel configs call
                    Channels.GetChannelValues(Server, channelString, ref timeStamps, ref digChanStatus, ref anChanStatus);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Channels.GetChannelValues('{0}','{1}') failed. Error: '{2}'", Server,
                        channelString, ex.Message);
                }
                // Count number of prefixes in chanString
                var prefixes = channelString.GetChannelPrefixes();

                // Were we given enough timestamps to attribute to a returned timestamp for each prefix type?
                if (timeStamps.Count != prefixes.Count())
                {
                    Trace.TraceWarning(
                        "Requested channel Type count of '{0}' is not equal to the returned count of Channel Type timestamps '{1}'",
                        prefixes.Count(), timeStamps.Count);
                }

                // Attribute the change timestamps to proper type
                for (var i = 0; i < timeStamps.Count; i++)
                {
                    // Timestamps pair with prefixes in string order. A prefix left without one
                    // keeps the zero time set above.
                    checkChannelTypeConfigs[prefixes[i]] = timeStamps[i];
                }

                // Add this subs results to existing result sets
                digChannelStatus.AddRange(digChanStatus);
                anChannelValues.AddRange(anChanStatus);
                // Statuses pair with points by position. When SCADA returns fewer than asked, only
                // that many leading points of the batch are kept, so later indexes stay aligned.
                answeredPoints.AddRange(batchPoints.Take(digChanStatus.Count));
            }

            // Find which types need an update.  Check if this server is in our list of server types needing update.
            var changedChannels = new List<DataSourceProperties>();
            // For each prefix this decides what to reload. A new prefix reloads all its points,
            // and so does a change in the timestamp's seconds or resendConfig. Otherwise only
            // points missing from the cache reload. Millisecond and microsecond fields are not
            // compared.
            foreach (var workChannelType in checkChannelTypeConfigs)
            {
                if (!previousChannelTypeConfigTimestamps.ContainsKey(workChannelType.Key))
                {
                    // The first sighting stores the timestamp and reloads every point of the
                    // prefix.
                    previousChannelTypeConfigTimestamps.Add(workChannelType.Key,
                        checkChannelTypeConfigs[workChannelType.Key]);
                    changedChannels.AddRange(points.Where(ch => ch.Prefix == workChannelType.Key));
                }
                else if ((previousChannelTypeConfigTimestamps[workChannelType.Key].time !=
                          checkChannelTypeConfigs[workChannelType.Key].time) || 
                          resendConfig)
                {
                    previousChannelTypeConfigTimestamps[workChannelType.Key] =
                        checkChannelTypeConfigs[workChannelType.Key];
                    changedChannels.AddRange(points.Where(ch => ch.Prefix == workChannelType.Key));
                } else
                {
                    // Points of an unchanged prefix whose config never loaded are retried on every
                    // call.
                    var missingCachedChannels = points.Where(ch =>
                       ch.Prefix == workChannelType.Key &&
                       ChannelConfigs.FindByDataSourceId(ch.DataSourceId) == null);
                    changedChannels.AddRange(missingCachedChannels);
                }
            }
            
            // Update config cache
            UpdateChannelConfig(changedChannels);


            // Build result collection and return
            var returnList = new List<LiveChannelData>();
            // curChannel indexes answeredPoints and anChannelValues in step with digChannelStatus,
            // so it must advance on every path, including skips.
            int curChannel = 0;
            foreach (var ds in digChannelStatus)
            {
                LiveChannelData newData;
                var workingDataSourceId = answeredPoints[curChannel].DataSourceId;
                var config = ChannelConfigs.FindByDataSourceId(workingDataSourceId);


                // A channel with no cached config is left out, so the result can be shorter than
                // the request.
                if (config == null)
                {
                    Trace.TraceWarning($"Channel '{answeredPoints[curChannel].DataSourceCode}' Config not found");
                    curChannel++;
                    continue;
                }

                if (config.IsAnalog)
                {
                    // Analog channels take the float at the same position; their flags still come
                    // from the D_STATUS.
                    newData = ds.ToAnalogChannelData(workingDataSourceId, anChannelValues[curChannel],
                        (AnalogChannelProperties) config.Properties);
                }
                else
                {
                    newData = ds.ToDigitalChannelData(workingDataSourceId, (DigitalChannelProperties) config.Properties);
                }

                returnList.Add(newData);
                curChannel++;
            }
            return returnList;
        }


        /// <summary>
        /// Calls into scada and gets new channel configuration for given channels
        /// </summary>
        /// <param name="channels"></param>
        /// <returns></returns>
        public bool UpdateChannelConfig(List<DataSourceProperties> channels)
        {
            try
            {
                // Empty input returns true without calling SCADA or raising the event.
                if (channels.Count == 0)
                {
                    return true;
                }

                var channelDefinitions = new List<CHAN_CONFIG>();
                // The channels that the definitions are for, in their order
                var definedChannels = new List<DataSourceProperties>();
                int batchStart = 0;
                foreach (string channelString in channels.BuildChannelString()) // build list of points
                {
                    // This call's channels: as many as the channel numbers in its string
                    var batchChannels = channels.Skip(batchStart).Take(channelString.Split(',').Length - channelString.GetChannelPrefixes().Count).ToList();
                    batchStart += batchChannels.Count;
                    // Start these subsequent call's timestamps
                    var timeStamps = new List<Common.time_et>();
                    // Start these subsequent call's channel definitions
                    var chanDefinitions = new List<CHAN_CONFIG>();

                    // Make get channel configs call
                    if(Channels.GetChannelConfigs(Server, channelString, ref timeStamps, ref chanDefinitions) == -1)
                    {
                        // A -1 return is only traced; any definitions that came back are still
                        // used.
                        Trace.TraceError("Channels.GetChannelConfigs('{0}','{1}') end failed", Server, channelString);
                    }

                    // Add this subs results to existing result sets
                    channelDefinitions.AddRange(chanDefinitions);
                    // Definitions pair with channels by position, as in GetChannelValues.
                    definedChannels.AddRange(batchChannels.Take(chanDefinitions.Count));
                }

                var channelConfigChangedList = new List<ChannelConfig>();

                // Update channel config cache
                for (var c = 0; c < channelDefinitions.Count; c++)
                {
                    // Build entity from SCADA channel config object
                    var config = channelDefinitions[c].ToChannelConfig(definedChannels[c].Prefix, definedChannels[c].Number, server);
                    // Does the channel already exist in cache?
                    var configCacheIndex = ChannelConfigs.FindIndex(cf => cf.DataSourceId == definedChannels[c].DataSourceId);
                    // Cache entries match on DataSourceId. A match is replaced; otherwise the
                    // config is appended.
                    if (configCacheIndex == -1)
                    {
                        // New channel to cache, adding
                        ChannelConfigs.Add(config);
                    }
                    else
                    {
                        // Updating cached config
                        ChannelConfigs[configCacheIndex] = config;
                    }
                    // Build the list of server channel config details
                    // whether or not it currently exist in cache
                    // ...we are trying to be as inclusive as possible
                    // ...best only to send the details correlating
                    // ...to the actual request call
                    channelConfigChangedList.Add(config);
                }
                // If we have anything to send
                if (channelConfigChangedList.Count > 0)
                {
                    // Make certain someone is listening to receive the changed channel list
                    if (ChannelConfigChanged != null)
                    {
                        // A listener's exception is traced and the method still returns true.
                        try
                        {
                            // Pass the changes down the stream to the listener
                            ChannelConfigChanged(this, channelConfigChangedList);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Error while raising ChannelConfigChanged Event. Error: {0}", ex.Message);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed Update Channel Config. Error: " + ex.Message);
                // Cache entries changed before the failure stay in place.
                return false;
            }
        }

        /// <summary>
        ///  Get the number of Loggers.
        /// </summary>
        /// <returns>Number of loggers</returns>
        public int GetNumberOfLoggers()
        {
            return Replication.GetReplicationNumberLoggers(server);
        }

        /// <summary>
        /// Get the directory of the given Logger ID.
        /// </summary>
        /// <param name="loggerId">The number of logger.</param>
        /// <returns></returns>
        public string GetLoggerDir(int loggerId)
        {
            return Replication.GetReplicationLoggerDir(server, loggerId);
        }

        public DateTimeAndTimeZone GetSystemDateTime(int connectionId)
        {
            return SystemSupport.GetSystemDateTimeAndTimeZone(connectionId, server);
        }
    
    }


}
