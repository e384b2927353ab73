using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Multi_Segment_Gateway_Commmands
{
    /// <summary>The full configuration of one lock, from which LockProgramming writes the lock's files.</summary>
    [Serializable]
    [DataContract(Name = "LockSettings")]
    public class LockSettings
    {
        [DataMember(Name = "LockType")]
        public LockTypes LockType { get; set; }

        [DataMember(Name = "FunctionType")]
        public FunctionTypes FunctionType { get; set; }

        [DataMember(Name = "DoorGroupName")]
        public string DoorGroupName { get; set; } = string.Empty;

        [DataMember(Name = "DoorName")]
        public string DoorName { get; set; } = string.Empty;

        [DataMember(Name = "DoorNumber")]
        public int DoorNumber { get; set; }

        [DataMember(Name = "DeviceID")]
        public int DeviceID { get; set; }

        /// <summary>The lock's 16-byte crypto key.</summary>
        [DataMember(Name = "Key", EmitDefaultValue = false)]
        public byte[] Key { get; set; }

        [DataMember(Name = "P3Mode")]
        public Present3Modes P3Mode { get; set; }

        /// <summary>Seconds the lock stays unlocked after a valid credential.</summary>
        [DataMember(Name = "UnlockTime")]
        public int UnlockTime { get; set; }

        [DataMember(Name = "PinLength")]
        public int PinLength { get; set; }

        [DataMember(Name = "TamperCount")]
        public int TamperCount { get; set; }

        [DataMember(Name = "ShuntTimer")]
        public int ShuntTimer { get; set; }

        [DataMember(Name = "BuzzerVolume")]
        public int BuzzerVolume { get; set; }

        [DataMember(Name = "ManualPassageDuration")]
        public int ManualPassageDuration { get; set; }

        /// <summary>Seconds before a door held open is reported.</summary>
        [DataMember(Name = "DoorHeldOpenTime")]
        public int DoorHeldOpenTime { get; set; }

        [DataMember(Name = "Schedules")]
        public ObservableCollection<Schedule> Schedules { get; set; } = new ObservableCollection<Schedule>();

        [DataMember(Name = "Holidays")]
        public ObservableCollection<Holiday> Holidays { get; set; } = new ObservableCollection<Holiday>();

        [DataMember(Name = "Credentials")]
        public ObservableCollection<Credential> Credentials { get; set; } = new ObservableCollection<Credential>();

        /// <summary>
        /// The lock's 16-byte crypto key. A lock without a key is given a new random one, kept in Key so that
        /// the caller can store it with the lock.
        /// </summary>
        public byte[] CreateKey()
        {
            if (Key == null || Key.Length == 0)
            {
                byte[] key = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(key);
                Key = key;
            }
            byte[] result = new byte[16];
            Array.Copy(Key, result, Math.Min(Key.Length, result.Length));
            return result;
        }
    }
}
