using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Multi_Segment_Gateway_Commmands
{
    /// <summary>A user of a lock: PIN and/or prox card, kind of user, schedules and validity.</summary>
    [Serializable]
    [DataContract(Name = "Credential")]
    public class Credential
    {
        [DataMember(Name = "ID")]
        public long ID { get; set; }

        [DataMember(Name = "UserType")]
        public UserTypes UserType { get; set; }

        /// <summary>PIN digits (up to eight); empty for a card-only user.</summary>
        [DataMember(Name = "PIN")]
        public string PIN { get; set; } = string.Empty;

        /// <summary>Prox card number in hex (up to 22 digits, optional "0x" prefix).</summary>
        [DataMember(Name = "HEX")]
        public string HEX { get; set; } = string.Empty;

        [DataMember(Name = "P3")]
        public bool P3 { get; set; }

        [DataMember(Name = "LockdownAccess")]
        public bool LockdownAccess { get; set; }

        /// <summary>Numbers of the schedules the user may enter under (1 = always).</summary>
        [DataMember(Name = "AccessSchedules")]
        public List<string> AccessSchedules { get; set; } = new List<string>();

        [DataMember(Name = "ValidFrom")]
        public DateTime ValidFrom { get; set; }

        [DataMember(Name = "ValidTo")]
        public DateTime ValidTo { get; set; }
    }
}
