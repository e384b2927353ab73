/*
 * Wraps one XDHSP message object together with the byte length and attribute count of its last
 * wire form. The message object is made in one of two ways. The class constructor has
 * XDHSP.CreateMessageClass build the object that matches a message class. DeSerialize hands a copy
 * of the received buffer to XDHSP.XDeSerialize, which fills both the object and the attribute
 * count through ref parameters. Serialize runs the reverse path and refreshes the stored length,
 * and SerializeToJson picks the concrete message type from the message class. GetMessageClass,
 * Serialize, SetMessage and SerializeToJson all dereference the message object, so one of those
 * two paths must run first.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    using System;

    [Serializable]
    public class M_XDHSP : M_DHSP
    {
        /// <summary>
        /// Marked NonSerialized, so binary serialization of this wrapper skips it; it starts true
        /// on every new instance.
        /// </summary>
        [NonSerialized]
        public bool RequestStatusAllReport = true;

        /// <summary>
        /// Stays null after the parameterless constructor until DeSerialize fills it; ToString
        /// returns an empty string while it is null.
        /// </summary>
        private XDHSP m_MsgObj;
        /// <summary>
        /// Byte length of the last buffer given to DeSerialize or produced by Serialize; only
        /// ToString reads it here.
        /// </summary>
        private uint m_TotalMsgLength;
        /// <summary>
        /// Written through ref by XDHSP.XDeSerialize and XSerialize, so it reflects the most recent
        /// decode or encode.
        /// </summary>
        private ushort m_TotalNumberOfAttributs;

        public M_XDHSP()
        {
            Init();
        }

        public M_XDHSP(eLegacyMessageClass eMsg)
        {
            // Init runs before SetMessageClass, so whatever an override of Init prepares exists
            // before the message object is created.
            Init();
            SetMessageClass(eMsg);
        }

        public static bool CompArrays(byte[] a1, byte[] a2)
        {
            // Returns exactly what HexEncoding.CompareByteArrays reports; the if/else adds no
            // other case.
            if (HexEncoding.CompareByteArrays(a1, a2))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Base class initialization
        /// </summary>
        protected virtual void Init()
        {

        }


        /// <summary>
        ///  Tostring Override for logging purposes only
        /// </summary>
        /// <returns> String of the object </returns>
        public override string ToString()
        {
            string sRetVal = string.Empty;

            if (m_MsgObj != null)
            {
                sRetVal += "Message Type =" + m_MsgObj.MessageClass.ToString() + Environment.NewLine;
                sRetVal += "Message Length =" + m_TotalMsgLength.ToString() + Environment.NewLine;
                sRetVal += "# of Attributs =" + m_TotalNumberOfAttributs.ToString() + Environment.NewLine;
                sRetVal += "Gateway ID =" + m_MsgObj.GatewayID.ToString() + Environment.NewLine;
                sRetVal += "Device ID =" + m_MsgObj.DeviceID.ToString() + Environment.NewLine;
                sRetVal += "Device Type =" + m_MsgObj.DeviceType.ToString() + Environment.NewLine;
                // Date and time are printed separately, using the current culture's short date and
                // long time patterns.
                sRetVal += "Message Time =" + m_MsgObj.MessageTime.ToShortDateString() + " " + m_MsgObj.MessageTime.ToLongTimeString() + Environment.NewLine;
                sRetVal += "Duration (minutes) =" + m_MsgObj.MessageTTL.ToString() + Environment.NewLine;
                Hex hexutility = new Hex();
                string unique = string.Empty;

                hexutility.ConvertByteArrayToHexDisplayString(m_MsgObj.GatewayUniqueID, ref unique);

                sRetVal += "Gateway Unique ID =" + unique + Environment.NewLine;
                sRetVal += "Priority =" + m_MsgObj.Priority.ToString() + Environment.NewLine; //No PII
                sRetVal += "Transaction ID =" + m_MsgObj.TransactionID.ToString() + Environment.NewLine; //No PII
            }

            return sRetVal;
        }

        public override bool DeSerialize(byte[] RecvBuf, bool bUseEncryption, eWirelessTechnology eWTech)
        {
            // The buffer is copied first so XDeSerialize works on its own array, and later changes
            // to RecvBuf do not reach it.
            m_TotalMsgLength = (uint)RecvBuf.Length;
            byte[] sValue = new byte[(int)m_TotalMsgLength];
            RecvBuf.CopyTo(sValue, 0);

            return XDHSP.XDeSerialize(sValue, bUseEncryption, ref m_TotalNumberOfAttributs, ref m_MsgObj);
        }

        public byte[] Serialize(bool bEncrypt)
        {
            // XSerialize also writes the attribute count, and the length is taken from the
            // returned bytes, so ToString afterwards shows the encoded size.
            byte[] RetBytes = m_MsgObj.XSerialize(ref m_TotalNumberOfAttributs, bEncrypt);
            m_TotalMsgLength = System.Convert.ToUInt32(RetBytes.Length);
            return RetBytes;
        }

        public XDHSP GetMessage()
        {
            return m_MsgObj;
        }

        public eLegacyMessageClass GetMessageClass()
        {
            return m_MsgObj.MessageClass;
        }


        public void SetMessage(XDHSP newMessage)
        {
            // The swap happens only when the new message has the same class as the current one;
            // otherwise the old message is kept and nothing reports it.
            if (object.Equals(GetMessageClass(), newMessage.MessageClass))
            {
                // The current header is copied onto the incoming message before it replaces the
                // old one, so the old header carries over.
                newMessage.OverwriteHeader(m_MsgObj.GetHeader(), newMessage.MessageClass);
                m_MsgObj = newMessage;
            }

        }

        /// <summary>
        /// Serialized GLD Message as Json
        /// </summary>
        /// <returns>Serialized GLD Message as Json</returns>
        public override string SerializeToJson()
        {
            // Each case casts the stored object to the concrete type for its class; an object of
            // any other type throws InvalidCastException.
            switch (GetMessageClass())
            {
                case eLegacyMessageClass.GatewayRouterIdentification:
                    return ((XDHSP_GatewayRouterIdentification)GetMessage()).JsonSerialization();

                case eLegacyMessageClass.GatewayRouterStatus:
                    return ((XDHSP_GatewayRouterStatus)GetMessage()).JsonSerialization();

                case eLegacyMessageClass.LockEvent:
                    return ((XDHSP_LockEvent)GetMessage()).JsonSerialization();

                case eLegacyMessageClass.LockAudit:
                    return ((XDHSP_LockAudit)GetMessage()).JsonSerialization();

                case eLegacyMessageClass.LockIdentification:
                    return ((XDHSP_LockIdentification)GetMessage()).JsonSerialization();

                case eLegacyMessageClass.RFState:
                    return ((XDHSP_LockRFState)GetMessage()).JsonSerialization();

                case eLegacyMessageClass.LockStatus:
                    return ((XDHSP_LockStatus)GetMessage()).JsonSerialization();

                case eLegacyMessageClass.LockUpdateProgress:
                    return ((XDHSP_LockUpdateProgress)GetMessage()).JsonSerialization();

                case eLegacyMessageClass.MiscellaneousRequest:
                    return ((XDHSP_MiscellaneousRequest)GetMessage()).JsonSerialization();

                case eLegacyMessageClass.TransactionResponse:
                    return ((XDHSP_TransactionResponse)GetMessage()).JsonSerialization();

                case eLegacyMessageClass.ZacRequest:
                    return ((XDHSP_ZACRequest)GetMessage()).JsonSerialization();

                case eLegacyMessageClass.ZigbeeNetworkTopology:
                    return ((XDHSP_ZigbeeNetworkTopology)GetMessage()).JsonSerialization();

            }
            // Message classes without a case yield an empty string.
            return string.Empty;
        }


        private void SetMessageClass(eLegacyMessageClass eMsg)
        {
            // m_MsgObj is passed by ref so the factory can put the concrete message object for
            // eMsg into it.
            XDHSP.CreateMessageClass(eMsg, ref m_MsgObj);
        }

        private static void LogExceptionMsg(Exception e)
        {

        }

    }
}
