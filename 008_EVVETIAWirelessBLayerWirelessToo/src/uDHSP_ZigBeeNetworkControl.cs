/*
 * Carries one ZigBee network control command: a control type plus at most one parameter, which is
 * the join duration, a node ID or a channel. The helper methods set the parameter and the control
 * type together. MapToAttributs later emits the control attribute for any type, but the parameter
 * attribute only for the type that uses it. MapFromAttributs reads the same attributes back from
 * raw bytes, and the object also round-trips through DataContract JSON.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    [DataContract(Name = "uDHSP_ZigBeeNetworkControl")]
    public class uDHSP_ZigBeeNetworkControl : uDHSP
    {
        /// <summary>
        /// Every control code fits in one byte, which MapFromAttributs relies on by reading only
        /// the first payload byte. None is zero, so it is the value of a fresh object.
        /// </summary>
        public enum eControlTypeMasks
        {
            None = 0x00,
            Form_ZigBee_Network = 0x01,
            Topology_Report = 0x02,
            ZigBee_Network_Channel_Scan = 0x03,
            Change_ZigBee_Channel = 0x04,
            Join_Control = 0x05,
            Rotate_Network_Key_Now = 0x06,
            Delete_Child_Node = 0xFE,
            Destroy_ZigBee_Network = 0xFF
        };

        /// <summary>
        /// ClassAttributeEnumType returns these sorted by value, so ESGIP_ZB_NETWORK_NONE (0x0000)
        /// comes first; MapToAttributs returns false for it under every control type.
        /// </summary>
        public enum eZigBeeNetworkControlAttributes
        {
            ESGIP_ZB_NETWORK_ZIGBEE_NETWORK_CONTROL = 0x0300,
            ESGIP_ZB_NETWORK_JOIN_ON_DURATION = 0x0301,
            ESGIP_ZB_NETWORK_DEVICE_NODE_ID = 0x0302,
            ESGIP_ZB_NETWORK_ZIGBEE_CHANNEL = 0x0303,
            ESGIP_ZB_NETWORK_NONE = 0x0000
        }
        private eControlTypeMasks m_ZigBeeNetworkControl;
        private byte m_JoinOnDuration;
        private ushort m_DeviceNodeID;
        /// <summary>
        /// Starts at channel 11 for objects built by the constructor. An instance from
        /// JsonDeserialization gets a channel only if the JSON carries ZigBeeChannel, because the
        /// serializer skips field initializers.
        /// </summary>
        private byte m_ZigbeeChannel = 11;
        [DataMember(Name = "ZigBeeNetworkControlType")]
        public eControlTypeMasks ZigBeeNetworkControl
        {
            set
            {
                m_ZigBeeNetworkControl = value;
            }
            get
            {
                return m_ZigBeeNetworkControl;
            }
        }

        /// <summary>
        /// With EmitDefaultValue=false, a zero duration, as set by CloseZigbeeNetwork, is left out
        /// of the JSON and reads back as zero anyway.
        /// </summary>
        [DataMember(Name = "JoinOnDuration", EmitDefaultValue = false)]
        public byte JoinOnDuration
        {
            set
            {
                m_JoinOnDuration = value;
            }
            get
            {
                return m_JoinOnDuration;
            }
        }

        [DataMember(Name = "DeviceNodeID", EmitDefaultValue = false)]
        public ushort DeviceNodeID
        {
            set
            {
                m_DeviceNodeID = value;
            }
            get
            {
                return m_DeviceNodeID;
            }
        }
        [DataMember(Name = "ZigBeeChannel", EmitDefaultValue = false)]
        public byte ZigbeeChannel
        {
            set
            {
                m_ZigbeeChannel = value;
            }
            get
            {
                return m_ZigbeeChannel;
            }
        }

        protected override Array ClassAttributeEnumType()
        {
            eZigBeeNetworkControlAttributes eEnum = new eZigBeeNetworkControlAttributes();
            return Enum.GetValues(eEnum.GetType());
        }

        public uDHSP_ZigBeeNetworkControl(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech) : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// Selects Join_Control with the given duration; CloseZigbeeNetwork selects the same type
        /// with zero.
        /// </summary>
        public void OpenZigbeeNetwork(byte bDuration)
        {
            JoinOnDuration = bDuration;
            ZigBeeNetworkControl = eControlTypeMasks.Join_Control;
        }

        /// <summary>
        /// DestroyNetwork and RemoveZigbeeNetwork make the same change. The zero duration is never
        /// sent, because MapToAttributs emits no parameter for Destroy_ZigBee_Network.
        /// </summary>
        public void DestroyNetwork()
        {
            JoinOnDuration = 0x00;
            ZigBeeNetworkControl = eControlTypeMasks.Destroy_ZigBee_Network;
        }

        /// <summary>
        /// The node ID is sent, as a 16-bit attribute, only while Delete_Child_Node is selected.
        /// </summary>
        public void DeleteChildNode(UInt16 nodeID)
        {
            DeviceNodeID = nodeID;
            ZigBeeNetworkControl = eControlTypeMasks.Delete_Child_Node;
        }

        public void CloseZigbeeNetwork()
        {
            JoinOnDuration = 0x00;
            ZigBeeNetworkControl = eControlTypeMasks.Join_Control;
        }

        public void RemoveZigbeeNetwork()
        {
            JoinOnDuration = 0x00;
            ZigBeeNetworkControl = eControlTypeMasks.Destroy_ZigBee_Network;
        }

        public void ChangeZigbeeChannel(byte channel)
        {
            ZigbeeChannel = channel;
            ZigBeeNetworkControl = eControlTypeMasks.Change_ZigBee_Channel;
        }

        /// <summary>
        /// Scan, form, topology report and key rotation carry no parameter, so only the control
        /// attribute is emitted for them.
        /// </summary>
        public void ChannelScan()
        {
            ZigBeeNetworkControl = eControlTypeMasks.ZigBee_Network_Channel_Scan;
        }

        public void FormNetwork()
        {
            ZigBeeNetworkControl = eControlTypeMasks.Form_ZigBee_Network;
        }

        public void TopologyReport()
        {
            ZigBeeNetworkControl = eControlTypeMasks.Topology_Report;
        }
        public void RotateNetworkKey()
        {
            ZigBeeNetworkControl = eControlTypeMasks.Rotate_Network_Key_Now;
        }
        /// <summary>
        /// Writes every DataMember through DataContractJsonSerializer into memory and decodes the
        /// bytes as UTF-8; failures are rethrown wrapped with this class name.
        /// </summary>
        public string JsonSerialization()
        {
            string jsonString = string.Empty;
            try
            {
                using (var stream1 = new MemoryStream())
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());
                    ser.WriteObject(stream1, this);
                    jsonString = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_ZigBeeNetworkControl:JsonSerialization failed: ", ex);
            }
            return (jsonString);
        }

        /// <summary>
        /// The serializer skips the constructor and Init, so members missing from the JSON stay
        /// zero, and a missing control type reads back as None. A null string throws and is wrapped
        /// below.
        /// </summary>
        public static uDHSP_ZigBeeNetworkControl JsonDeserialization(string jsonString)
        {
            uDHSP_ZigBeeNetworkControl inputControl = null;

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(jsonString);
                using (MemoryStream stream1 = new MemoryStream(bytes))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(uDHSP_ZigBeeNetworkControl));
                    inputControl = (uDHSP_ZigBeeNetworkControl)ser.ReadObject(stream1);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_ZigBeeNetworkControl:JsonDeserialization failed: ", ex);
            }
            return (inputControl);
        }
        protected override int GetMessageItemCT()
        {
            return (1);
        }

        /// <summary>
        /// Unknown IDs are ignored and return true. Any error, such as a payload shorter than the
        /// bytes indexed, is rethrown wrapped.
        /// </summary>
        protected override bool MapFromAttributs(UInt16 ID, object oData, ushort iIndex)
        {
            bool lbRetVal = true;

            try
            {
                switch (ID)
                {
                    case 0xF000:
                        {
                            byte[] bData = (byte[])oData;
                            object[] oET = new object[1];
                            oET[0] = TransactionID;
                            uDHSP.DeSerialize(ref bData, Marshal.SizeOf(TransactionID), oET[0].GetType(), ref oET[0]);
                            TransactionID = Convert.ToUInt32(oET[0]);
                            lbRetVal = true;
                            break;
                        }//TransactionID
                    case (ushort)eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_ZIGBEE_NETWORK_CONTROL:
                        // Only the first byte is used, which covers every eControlTypeMasks value.
                        ZigBeeNetworkControl = (eControlTypeMasks)((byte[])oData)[0];
                        break;
                    case (ushort)eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_JOIN_ON_DURATION:
                        JoinOnDuration = ((byte[])oData)[0];
                        break;
                    case (ushort)eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_DEVICE_NODE_ID:
                        // Little-endian: bytes {0x34, 0x12} give node ID 0x1234.
                        DeviceNodeID = (ushort)(((byte[])oData)[0] | ((byte[])oData)[1] << 8);
                        break;
                    case (ushort)eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_ZIGBEE_CHANNEL:
                        ZigbeeChannel = ((byte[])oData)[0];
                        break;
                }
            }
            catch (Exception ex)
            {
                lbRetVal = false;
                throw new Exception("uDHSP_ZigBeeNetworkControl:MapFromAttributs failed:", ex);
            }
            return (lbRetVal);
        }

        /// <summary>
        /// Asked once per attribute ID. The control attribute is always produced, and other IDs
        /// only when they match the selected type; otherwise the method returns false with the
        /// outputs reset to null and default.
        /// </summary>
        protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool lbRetVal = true;
            oData = default(object);
            AType = default(eAttributeTypes);

            try
            {
                if (ID == (ushort)eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_ZIGBEE_NETWORK_CONTROL)
                {
                    // Boxed as a ushort and tagged as an unsigned 8-bit attribute; every control
                    // code fits in eight bits.
                    ushort bTemp = (ushort)ZigBeeNetworkControl;
                    oData = (object)bTemp;
                    AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                }
                else
                {
                    // Each type yields at most one parameter attribute; None,
                    // Destroy_ZigBee_Network and unknown codes fall to the default and yield none.
                    switch (ZigBeeNetworkControl)
                    {
                        case (eControlTypeMasks.Form_ZigBee_Network):
                        case (eControlTypeMasks.Topology_Report):
                        case (eControlTypeMasks.ZigBee_Network_Channel_Scan):
                        case (eControlTypeMasks.Rotate_Network_Key_Now):
                            lbRetVal = false;
                            break;
                        case (eControlTypeMasks.Change_ZigBee_Channel):
                            if (ID == (ushort)eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_ZIGBEE_CHANNEL)
                            {
                                oData = ZigbeeChannel;
                                AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            }
                            else
                            {
                                lbRetVal = false;
                            }
                            break;
                        case (eControlTypeMasks.Join_Control):
                            if (ID == (ushort)eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_JOIN_ON_DURATION)
                            {
                                oData = JoinOnDuration;
                                AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            }
                            else
                            {
                                lbRetVal = false;
                            }
                            break;
                        case (eControlTypeMasks.Delete_Child_Node):
                            if (ID == (ushort)eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_DEVICE_NODE_ID)
                            {
                                oData = DeviceNodeID;
                                AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                            }
                            else
                            {
                                lbRetVal = false;
                            }
                            break;
                        case (eControlTypeMasks.Destroy_ZigBee_Network):
                        default:
                            lbRetVal = false;
                            break;
                    };
                }
            }
            catch (Exception ex)
            {
                lbRetVal = false;
                throw new Exception("uDHSP_ZigBeeNetworkControl:MapToAttributs failed: ", ex); 
            }
            return (lbRetVal);
        }
    }
}
