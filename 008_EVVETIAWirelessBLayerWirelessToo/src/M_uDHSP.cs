using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Multi_Segment_Gateway_Commmands;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    public class M_uDHSP : M_DHSP
    {
        protected uDHSP m_MsgObj;
        [NonSerialized]
        public bool RequestStatusAllReport = true;

        uint m_TotalMsgLength; // total length of serialized massage
        ushort m_TotalNumberOfAttributs; //number of attributs in serialized array

        // constructor
        public M_uDHSP()
        {
            Init();
        }

        // constructor
        public M_uDHSP(eMultiSegmentMessageClass eMsg, eWirelessTechnology eWTech)
        {
            Init();
            SetMessageClass(eMsg, eWTech);
        }

        /// <summary>
        /// Compare two byte arrays
        /// </summary>
        /// <param name="a1">array 1</param>
        /// <param name="a2">array 2</param>
        public static bool CompArrays(byte[] a1, byte[] a2)
        {
            if (HexEncoding.CompareByteArrays(a1, a2) == true)
            {
                return true;
            }
            return false;

        }
        
        // initialize message parameters
        protected virtual void Init()
        {
        }

        public override string ToString()
        {
            string s = string.Empty;
            if (m_MsgObj != null)
            {
                s += "Message Type =" + m_MsgObj.MessageClass.ToString() + Environment.NewLine;
                s += "Message Length =" + m_TotalMsgLength.ToString() + Environment.NewLine;
                s += "# of Attributs =" + m_TotalNumberOfAttributs.ToString() + Environment.NewLine;
                s += "Gateway ID =" + m_MsgObj.GatewayID.ToString() + Environment.NewLine;
                s += "Device ID =" + m_MsgObj.DeviceID.ToString() + Environment.NewLine;
                s += "Device Type =" + m_MsgObj.DeviceType.ToString() + Environment.NewLine;
                s += "Message Time =" + m_MsgObj.MessageTime.ToShortDateString() + " " + m_MsgObj.MessageTime.ToLongTimeString() + Environment.NewLine;
                s += "Duration (minutes) =" + m_MsgObj.MessageExpiry.ToString() + Environment.NewLine;
                Hex ConvHex = new Hex();
                string sOut = string.Empty;
                ConvHex.ConvertByteArrayToHexDisplayString(m_MsgObj.GatewayUniqueID, ref sOut);
                s += "Gateway Unique ID =" + sOut + Environment.NewLine;
                s += "Priority =" + m_MsgObj.Priority.ToString() + Environment.NewLine;
                s += "Transaction ID =" + m_MsgObj.TransactionID.ToString() + Environment.NewLine;
            }

            return s;
        }

       

        // Deserialize message 
        // RecvBuf - input byte buffer
        // eWTech - technology type, ZigBee or other
        // return true if success
        public bool DeSerialize(byte[] RecvBuf, eWirelessTechnology eWTech)
        {
            this.m_TotalMsgLength = (uint)RecvBuf.Length;
            byte[] buffer = new byte[this.m_TotalMsgLength];
            RecvBuf.CopyTo(buffer, 0);

            return uDHSP.XDeSerialize(buffer, ref this.m_TotalNumberOfAttributs, ref this.m_MsgObj, eWTech);
        }

        // Serialize built message
        // return serialized buffer
        public byte[] Serialize()
        {
            byte[] buffer = this.m_MsgObj.XSerialize(ref this.m_TotalNumberOfAttributs);
            this.m_TotalMsgLength = Convert.ToUInt32(buffer.Length);
            return buffer;
        }

        // get delivered message
        // return ready message
        public uDHSP GetMessage()
        {
            return this.m_MsgObj;
        }

        // set prebuild message for transmittion
        // newMessage - new message object
        // in case of us GW commands - Change the message class type for the passed object
        public void SetMessage(uDHSP newMessage)
        {
            // do not allow change message class
            if (this.GetMessageClass().Equals(newMessage.MessageClass))
            {
                newMessage.OverwriteHeader(this.m_MsgObj.GetHeader(), newMessage.MessageClass);
                this.m_MsgObj = newMessage;
            }
        }

        // get pre-build message class type
        public eMultiSegmentMessageClass GetMessageClass()
        {
            return this.m_MsgObj.MessageClass;
        }

        // Changes the message with a new message but stays the same type (to overwrite the transaction ID)
        public void ChangeMessage(uDHSP newMsg, eMultiSegmentMessageClass Type)
        {
            if (newMsg.TransactionID == 0)
            {
                newMsg.TransactionID = this.m_MsgObj.TransactionID;
                
            }
            this.m_MsgObj = newMsg;
            this.m_MsgObj.ChangeClassType(Type);
        }

        public override string SerializeToJson()
        {
            switch (GetMessageClass())
            {
                case eMultiSegmentMessageClass.Gateway_Configuration:
                    return String.Empty;
                case eMultiSegmentMessageClass.Gateway_Control:
                    return ((uDHSP_GatewayControl)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.ZigBee_Network_Control:
                    return ((uDHSP_ZigBeeNetworkControl)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Firmware_Update:
                    return ((uDHSP_FirmwareUpdate)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Lock_Configuration:
                    return ((uDHSP_FirmwareUpdate)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Gateway_Identification:
                    return ((uDHSP_GatewayRouterIdentification)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Gateway_Status:
                    return ((uDHSP_GatewayRouterStatus)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Gateway_Request:
                    return ((uDHSP_GatewayRequest)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.ZigBee_Network_Topology:
                    return ((uDHSP_ZigbeeNetworkTopology)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Gateway_Firmware_Store_Status:
                    return ((uDHSP_GatewayFirmwareStoreStatus)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Device_Status:
                    return ((uDHSP_DeviceStatus)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Channel_Scan_Report:
                    return ((uDHSP_ChannelScanReport)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.OTA_File_Transfer_Status:
                    return ((uDHSP_OTAFileTransferStatus)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Gateway_Event_Log:
                    return ((uDHSP_GatewayEventLog)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.OTA_Message:
                    return ((uDHSP_OTAMessage)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Transaction_Status:
                    return ((uDHSP_TransactionStatus)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Lock_Request:
                    return ((uDHSP_LockRequest)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Lock_Identification:
                    return ((uDHSP_LockIdentification)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Device_Secure_Firmware_Update_Information:
                    return ((uDHSP_DeviceSecureFirmwareUpdateInformation)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Lock_Status:
                    uDHSP_LockStatus ls = (uDHSP_LockStatus)GetMessage();
                    if (ls.LockEvent != null && ls.LockEvent.Length > 0)
                    {
                        Command cmd = Command.Deserialize(ls.JsonSerialization());
                        cmd.Message_ID = Multi_Segment_Gateway_Commmands.MessageID.Lock_Status_Update;
                        cmd.Audit = uDHSP_LockStatus.AssembleAudit(ls.LockEvent);
                        return cmd.Serialize();
                    }
                    else
                        return ls.JsonSerialization();
                case eMultiSegmentMessageClass.Lock_Control:
                    return ((uDHSP_LockControl)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Message_Received:
                    return ((uDHSP_MessageReveived)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Message_Error:
                    return ((uDHSP_MessageError)GetMessage()).JsonSerialization();
                case eMultiSegmentMessageClass.Message_Unsupported:
                    return ((uDHSP_MessageUnsupported)GetMessage()).JsonSerialization();
            }

            return string.Empty;
        }

        // Set message attributs
        // eMsg - message class type
        // eWTech - technology legacy
        private void SetMessageClass(eMultiSegmentMessageClass eMsg, eWirelessTechnology eWTech)
        {
            uDHSP.CreateMessageClass(eMsg, ref this.m_MsgObj, eWTech);
        }

        private static void LogExceptionMsg(System.Exception e)
        {
#if ((DEBUG) && DEBUG_LOG)
            Logger.GetInstance.WriteToLog("Error:M_uDHSP");
            Logger.GetInstance.WriteToLog( e.Message);
            Logger.GetInstance.WriteToLog(e.InnerException.Message);
            Logger.GetInstance.WriteToLog(e.StackTrace);
#endif
        }
        
    }

    // MESSAGE CODE: N/A
    // MESSAGE NAME: OTA Message
    // MESSAGE TYPE: Request
    // MESSAGE VERSION: 1
    // MESSAGE attributs: As Defined Below
    [Serializable()]
    [DataContract(Name = "uDHSP_OTAMessage")]
    public class uDHSP_OTAMessage : uDHSP
    {
        byte[] m_ZigBeeMessage;   // Embedded ZigBee OTA command/data.

        [DataMember(Name = "ZigBeeMessage", EmitDefaultValue = false)]
        public byte[] ZigBeeMessage
        {
            get { return m_ZigBeeMessage; }
            set { m_ZigBeeMessage = value; }
        }

        public enum OTAMessageAttributs
        {
            NODEID = 8192,
            ZIGBEEMESSAGE,

        }

        public uDHSP_OTAMessage(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }

        // Initialize message arguments
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        public string JsonSerialization()
        {
            string sOut = string.Empty;
            try
            {
                using (MemoryStream stream1 = new MemoryStream())
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());
                    ser.WriteObject(stream1, this);
                    sOut = System.Text.Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception("uDHSP_OTAMessage:JsonSerialization failed: ", e);
            }

            return sOut;
        }

        protected override System.Array ClassAttributeEnumType()
        {
            var values = OTAMessageAttributs.NODEID;
            return System.Enum.GetValues(values.GetType());
        }

        protected override int GetMessageItemCT()
        {
            int iNoOfItems = 1; //not including header
            return iNoOfItems;
        }

        // Initialize from wire attributs to internal object
        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bRet = true;

            try
            {
                if ((int)ZigbeeCenterMgrMessageClass.eZBCM_MessageTransactionID == ID)
                {
                    byte[] bOut = (byte[])oData;
                    object oTransID = TransactionID;
                    DeSerialize(ref bOut, System.Runtime.InteropServices.Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref oTransID);
                    TransactionID = Convert.ToUInt32(oTransID);
                    bRet = true;
                }
                else if ((int)ZigbeeCenterMgrMessageClass.eZBCM_OTAMessage == ID)
                {
                }
                else
                {
                    switch ((uDHSP_OTAMessage.OTAMessageAttributs)ID)
                    {
                        case OTAMessageAttributs.NODEID:
                            byte[] bOut = (byte[])oData;
                            object oObj = NodeID;
                            DeSerialize(ref bOut, System.Runtime.InteropServices.Marshal.SizeOf(NodeID), NodeID.GetType(), ref oObj);
                            NodeID = Convert.ToUInt16(oObj);
                            break;

                        case OTAMessageAttributs.ZIGBEEMESSAGE:
                            {
                                ZigBeeMessage = new byte[500];
                                ZigBeeMessage = (byte[])oData;
                            }
                            break;
                    }
                }

            }
            catch (System.Exception e)
            {
                bRet = false;
                throw new System.Exception("uDHSP_OTAMessage:MapFromAttributs failed: ", e);
            }

            return bRet;
        }

        //Convert from object to wire
        // ID[in] - attribute id
        // oData[in/out] - Convert from this object (in) and assign output (out)
        // AType[out] - attribute type
        // index[in] - internal index
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bRet = true;

            try
            {
                switch ((uDHSP_OTAMessage.OTAMessageAttributs)ID)
                {
                    case OTAMessageAttributs.NODEID:
                        oData = NodeID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case OTAMessageAttributs.ZIGBEEMESSAGE:
                        oData = ZigBeeMessage;
                        AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
                        break;

                    default:
                        bRet = false;
                        break;
                }
            }
            catch (System.Exception e)
            {
                bRet = false;
                throw new System.Exception("uDHSP_OTAMessage:MapToAttributs failed: ", e);
            }

            return bRet;
        }

    }

}
