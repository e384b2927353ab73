/*
 * Pairs an optional firmware image with the version numbers it is for. LegacyMessage.Serialize
 * writes it, header included, with Message_ID always set to ZigbeeFirmwareMiscControl.
 */
using System;
using System.Runtime.Serialization;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace Multi_Segment_Gateway_Commmands.Legacy
{
    /// <summary>Firmware for a legacy gateway, router or lock (XDHSP_FirmwareUpgrade).</summary>
    [Serializable]
    [DataContract(Name = "LegacyFirmwareUpgrade")]
    public class LegacyFirmwareUpgrade : LegacyMessage
    {
        // The message class it becomes, so that M_XDHSP.SetMessage takes the message built from it
        [DataMember(Name = "Message_ID")]
        public eLegacyMessageClass Message_ID { get { return eLegacyMessageClass.ZigbeeFirmwareMiscControl; } private set { } }

        /// <summary>
        /// Left out of the JSON when null, so a message that carries only versions or a
        /// FirmwareUpdate value needs no image.
        /// </summary>
        [DataMember(Name = "FirmwareUpgradeData", EmitDefaultValue = false)]
        public byte[] FirmwareUpgradeData { get; set; }

        /// <summary>
        /// Unlike the image, this field and the version fields below are always written, zero
        /// included.
        /// </summary>
        [DataMember(Name = "FirmwareUpdate")]
        public byte FirmwareUpdate { get; set; }

        [DataMember(Name = "ControllerVersion")]
        public uint ControllerVersion { get; set; }

        [DataMember(Name = "AVRVersion")]
        public uint AVRVersion { get; set; }

        [DataMember(Name = "AVRBootVersion")]
        public uint AVRBootVersion { get; set; }

        [DataMember(Name = "EmberVersion")]
        public uint EmberVersion { get; set; }

        [DataMember(Name = "LockFWVersion")]
        public uint LockFWVersion { get; set; }

        [DataMember(Name = "LockBootVersion")]
        public uint LockBootVersion { get; set; }
    }
}
