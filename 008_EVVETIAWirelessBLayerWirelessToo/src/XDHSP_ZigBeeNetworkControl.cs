using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Class XDHSP_ZigBeeNetworkControl.
    /// </summary>
    /// <seealso href="DHSP" />
    [Serializable]
    [DataContract(Name = "XDHSP_ZigbeeMiscControl")]
    public class XDHSP_ZigBeeNetworkControl : XDHSP
    {
        public enum eZigBeeNetworkControlAttributes {
            ESGIP_ZB_NETWORK_JOIN_ON = 0x200, ESGIP_ZB_NETWORK_JOIN_OFF = 0x201,
            ESGIP_ZB_NETWORK_DESTROY = 0x202, ESGIP_ZB_NETWORK_CHANGE_CHANNEL = 0x203,
            ESGIP_ZB_NETWORK_NONE = 0x000 };

        /// <summary>
        /// The m_ zigbee channel
        /// </summary>
        byte m_ZigbeeChannel = 11;

        /// <summary>
        /// Gets or sets the zigbee channel.
        /// </summary>
        /// <value>The zigbee channel.</value>
        [DataMember(Name = "ZigBeeChannel", EmitDefaultValue = false)]
        public byte ZigbeeChannel
        {
            get { return m_ZigbeeChannel; }
            set { m_ZigbeeChannel = value; }
        }    //This attribute indicates the 802.15.4 channel number that the device will scan.

        /// <summary>
        /// The m_ join on
        /// </summary>
        byte m_JoinON;

        /// <returns>Array.</returns>
        protected override Array ClassAttributeEnumType()
        {
            eZigBeeNetworkControlAttributes attribute = eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_DESTROY;
            return Enum.GetValues(attribute.GetType());
        }
        
        /// <summary>
        /// This attribute is a count-down timer indicating the number of seconds remaining.
        /// </summary>
        /// <value>The turn on lock discovery.</value>
        [DataMember(Name = "JoinOnDuration", EmitDefaultValue = false)]
        public byte TurnOnLockDiscovery      
        {
            get { return m_JoinON; }
            private set { m_JoinON = value; }
        }

        /// <summary>
        /// The m_ join off
        /// </summary>
        bool m_JoinOFF;

        /// <summary>
        /// Gets or sets a value indicating whether [turn off lock discovery].
        /// </summary>
        /// <value><c>true</c> if [turn off lock discovery]; otherwise, <c>false</c>.</value>
        bool TurnOffLockDiscovery
        {
            get { return m_JoinOFF; }
            set { m_JoinOFF = value; }
        }

        /// <summary>
        /// The m_ destroy down
        /// </summary>
        bool m_DestroyDown;


        /// <summary>
        /// close/destroy.
        /// </summary>
        /// <value><c>true</c> if [destroy zigbee network]; otherwise, <c>false</c>.</value>
        bool DestroyZigbeeNetwork
        {
            get { return m_DestroyDown; }
            set { m_DestroyDown = value; }
        }

        /// <summary>
        /// The m_e attribute selected
        /// </summary>
        eZigBeeNetworkControlAttributes m_eAttributeSelected;

        /// <summary>
        /// Attribute selected.
        /// </summary>
        /// <value>The type of the e attribute selected.</value>
        [DataMember(Name = "ZigBeeNetworkControlType", EmitDefaultValue = false)]
        public eZigBeeNetworkControlAttributes eAttributeSelected
        {
            get { return m_eAttributeSelected; }
            private set { m_eAttributeSelected = value; }
        }
                
        /// <summary>
        /// Defines the zigbee network control
        /// </summary>
        /// <param name="eMessageID"></param>
        public XDHSP_ZigBeeNetworkControl(eLegacyMessageClass eMessageID)
            : base(eMessageID)
        {
            Init(eWirelessTechnology.EPlex);
        }
        /// <summary>
        /// Inits the specified e w tech.
        /// </summary>
        /// <param name="eWTech">The e w tech.</param>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
            DestroyZigbeeNetwork = false;
            TurnOffLockDiscovery = true;
            TurnOnLockDiscovery = 0x00;
            eAttributeSelected = eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_NONE;
        }

        /// <summary>
        /// Opens the zigbee network.
        /// </summary>
        /// <param name="bDuration">Duration of the b.</param>
        public void OpenZigbeeNetwork(byte bDuration)
        {
            DestroyZigbeeNetwork = false;
            TurnOffLockDiscovery = false;
            TurnOnLockDiscovery = bDuration;
            eAttributeSelected = eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_JOIN_ON;
        }

        /// <summary>
        /// Destroies the network.
        /// </summary>
        public void DestroyNetwork()
        {
            DestroyZigbeeNetwork = true;
            TurnOffLockDiscovery = true;
            TurnOnLockDiscovery = 0x00;
            eAttributeSelected = eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_DESTROY;
        }

        /// <summary>
        /// Gets the minutes duration.
        /// </summary>
        /// <value>The minutes duration.</value>
        public byte MinutesDuration
        {
            get { return TurnOnLockDiscovery; }
        }

        /// <summary>
        /// Gets the type of the attribute selected.
        /// </summary>
        /// <value>The type of the attribute selected.</value>
        public eZigBeeNetworkControlAttributes AttributeSelected
        {
            get { return eAttributeSelected; }
        }

        /// <summary>
        /// Closes the zigbee network.
        /// </summary>
        public void CloseZigbeeNetwork()
        {
            DestroyZigbeeNetwork = false;
            TurnOffLockDiscovery = true;
            TurnOnLockDiscovery = 0x00;
            eAttributeSelected = eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_JOIN_OFF;
        }

        /// <summary>
        /// Removes the zigbee network.
        /// </summary>
        public void RemoveZigbeeNetwork()
        {
            DestroyZigbeeNetwork = true;
            TurnOffLockDiscovery = false;
            TurnOnLockDiscovery = 0x00;
            eAttributeSelected = eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_DESTROY;
        }

        /// <summary>
        /// Changes the zigbee channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void ChangeZigbeeChannel(byte channel)
        {
            ZigbeeChannel = channel;
            eAttributeSelected = eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_CHANGE_CHANNEL;
        }

        /// <summary>
        /// Jsons the serialization.
        /// </summary>
        /// <returns>System.String.</returns>
        /// <exception cref="Exception">XDHSP_ZigBeeNetworkControl:JsonSerialization failed.</exception>
        public string JsonSerialization()
        {
            string sJson = string.Empty;
            try
            {
                using (MemoryStream stream1 = new MemoryStream())
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(GetType());
                    ser.WriteObject(stream1, this);
                    sJson = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (Exception ex) { throw new Exception("XDHSP_ZigBeeNetworkControl:JsonSerialization failed: ", ex); }
            return sJson;
        }

        /// <summary>
        /// Jsons the deserialization.
        /// </summary>
        /// <param name="jsonString">The json string.</param>
        /// <returns>XDHSP_ZigBeeNetworkControl.</returns>
        /// <exception cref="Exception">XDHSP_ZigBeeNetworkControl:JsonDeserialization failed.</exception>
        public static XDHSP_ZigBeeNetworkControl JsonDeserialization(string jsonString)
        {
            XDHSP_ZigBeeNetworkControl login = null;
            try
            {
                Byte[] bytes = new Byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, bytes, 0);
                using (MemoryStream stream1 = new MemoryStream(bytes))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(XDHSP_ZigBeeNetworkControl));
                    login = (XDHSP_ZigBeeNetworkControl)ser.ReadObject(stream1);
                }
            }
            catch (Exception ex) { throw new Exception("XDHSP_ZigBeeNetworkControl:JsonDeserialization failed: ", ex); }
            return login;
        }


        /// <summary>
        /// Gets the total message item count.
        /// </summary>
        /// <returns>System.Int32.</returns>
        protected override int GetMessageItemCT()
        {
            return 1;
        }

        /// <summary>
        /// Map attributes from build data buffer
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="oData"></param>
        /// <param name="iIndex"></param>
        /// <returns>bool.</returns>
        /// <exception cref="Exception">XDHSP_ZigBeeNetworkControl:MapFromAttributs failed.</exception>
        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bReturns = true;
            try
            {
                if (0xF000 == ID)
                {
                    byte[] btData = (byte[])oData;
                    object ob = TransactionID;
                    DeSerialize(ref btData, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref ob);
                    TransactionID = Convert.ToUInt32(ob);
                    bReturns = true;
                }
                else
                {

                    eZigBeeNetworkControlAttributes attribute = (eZigBeeNetworkControlAttributes)ID;

                    switch (attribute)
                    {
                        case eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_DESTROY:
                            RemoveZigbeeNetwork();
                            break;
                        case eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_JOIN_OFF:    //close network/permit-join to 0x00;
                            CloseZigbeeNetwork();
                            break;
                        case eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_JOIN_ON:    //open network
                            byte[] bDuration = (byte[])oData;
                            object oDuration = TurnOnLockDiscovery;
                            DeSerialize(ref bDuration, Marshal.SizeOf(TurnOnLockDiscovery), TurnOnLockDiscovery.GetType(), ref oDuration);
                            OpenZigbeeNetwork(Convert.ToByte(oDuration));
                            break;
                        case eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_CHANGE_CHANNEL:    //change zigbee channel
                            byte[] btChannel = (byte[])oData;
                            object ob = ZigbeeChannel;
                            DeSerialize(ref btChannel, Marshal.SizeOf(ZigbeeChannel), ZigbeeChannel.GetType(), ref ob);
                            ChangeZigbeeChannel(Convert.ToByte(ob));
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                bReturns = false;
                throw new Exception("XDHSP_ZigBeeNetworkControl:MapFromAttributs failed:", ex);
            }

            return bReturns;
        }

        /// <summary>
        /// Map object instance to attributes in build buffer message.
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="oData"></param>
        /// <param name="AType"></param>
        /// <param name="iIndex"></param>
        /// <returns>bool.</returns>
        /// <exception cref="Exception">XDHSP_ZigBeeNetworkControl:MapToAttributs failed.</exception>
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)   //iIndex not used 
        {
            bool bReturns = true;
            try
            {
                if ((int)eAttributeSelected == ID)
                    switch (eAttributeSelected)
                    {
                        case eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_DESTROY:
                            oData = DestroyZigbeeNetwork;
                            AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            break;
                        case eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_JOIN_OFF:
                            oData = TurnOffLockDiscovery;
                            AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            break;
                        case eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_JOIN_ON:
                            oData = TurnOnLockDiscovery;
                            AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            break;
                        case eZigBeeNetworkControlAttributes.ESGIP_ZB_NETWORK_CHANGE_CHANNEL:
                            oData = ZigbeeChannel;
                            AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            break;
                    }
                else
                    bReturns = false;

            }
            catch (Exception ex)
            {
                bReturns = false;
                throw new Exception("XDHSP_ZigBeeNetworkControl:MapToAttributs failed: ", ex);
            }
            return bReturns;
        }
    }
}
