/*
 * Serializable snapshot of a server's state: version, running flag, digital and analog heartbeat,
 * redundancy flags, role and state, time synchronisation, two redundancy UTC timestamps and
 * computer name. Every property is a DataMember, and the nullable ones may come across as null.
 */
using System;
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data
{
    [DataContract]
    public class ServerInformation
    {
        [DataMember]
        public Version Version { get; set; }

        [DataMember]
        public Boolean IsRunning { get; set; }

        [DataMember]
        public Boolean HeartbeatDigital { get; set; }

        [DataMember]
        public Int16 HeartbeatAnalog { get; set; }

        [DataMember]
        public Boolean RedundancyEnabled { get; set; }

        [DataMember]
        public Boolean RedundancyOperational { get; set; }

        [DataMember]
        public Boolean ConnectedToRedundantServer { get; set; }

        [DataMember]
        public Boolean RedundantServerIsConnected { get; set; }

        [DataMember]
        public Boolean IsServerTimeSynchronous { get; set; }

        [DataMember]
        public TimeSpan? ServerTimeDelta { get; set; }

        /// <summary>
        /// A new instance holds Undefined, value zero, until the role is assigned.
        /// </summary>
        [DataMember]
        public ServerRedundancyRole ServerRedundancyRole { get; set; }

        /// <summary>
        /// ServerRedundancyState has no zero member, so a new instance holds zero, which matches no
        /// named state.
        /// </summary>
        [DataMember]
        public ServerRedundancyState ServerRedundancyState { get; set; }

        [DataMember]
        public DateTime? RedundancyLastConfigurationChangesUtc { get; set; }

        [DataMember]
        public DateTime? RedundancyLastConfigurationSynchronisationUtc { get; set; }

        [DataMember]
        public String ComputerName { get; set; }
    }
}
