/*
 * Holds one lock-control request, either a ZAC authentication answer (status and node id) or a
 * remote command, and maps it to and from legacy attributes. m_SelectedControl records which of
 * the two the message carries. ZACResponse and RemoteCommand set it when building a message,
 * MapFromAttributs sets it when the status or command attribute is parsed, and MapToAttributs
 * reports only the attributes of that choice. The JSON helpers round-trip all four fields, the
 * selection included.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    // MESSAGE CODE: 0x11 Lock Control (legacy): ZAC authentication answer or remote command to a lock
    [Serializable]
    [DataContract(Name = "XDHSP_LockControl")]
    public class XDHSP_LockControl : XDHSP
    {
        public enum eLockControlAttributes
        {
            ESGIP_LOCK_CONTROL_ZAC_STATUS = 0x1100,     // INT8U 0 not authenticated, 1 authenticated
            ESGIP_LOCK_CONTROL_ZAC_NODEID = 0x1101,     // INT16U node the ZAC answer is for
            ESGIP_LOCK_CONTROL_REMOTE_REQUEST = 0x1102, // INT8U eRemoteLockCommand
            ESGIP_LOCK_CONTROL_NONE = 0xFFFF,
        }

        public enum eZACStatus : byte
        {
            ZACFailed = 0,
            ZACSucceeded = 1,
        }

        public enum eRemoteLockCommand : byte
        {
            /// <summary>
            /// Numbered from 1 upward, so Node_Provision is 2 and Request_Tamper_Status is 5; these
            /// numbers are what is sent as the INT8U command.
            /// </summary>
            Cancel_Unsecure = 1,
            Node_Provision,
            Disdatch,
            Clear_Tamper,
            Request_Tamper_Status,
        }

        /// <summary>
        /// NONE until a control is chosen, and while it stays NONE MapToAttributs reports no
        /// attribute at all.
        /// </summary>
        private eLockControlAttributes m_SelectedControl = eLockControlAttributes.ESGIP_LOCK_CONTROL_NONE;
        /// <summary>
        /// The ZAC and command fields are all kept when the selection changes; only the selection
        /// decides which are sent.
        /// </summary>
        private eZACStatus m_ZACState;
        private ushort m_ZACNodeID;
        private eRemoteLockCommand m_RemoteCommand;

        [DataMember(Name = "SelectedLockControl")]
        public eLockControlAttributes SelectedControl { get { return m_SelectedControl; } set { m_SelectedControl = value; } }
        [DataMember(Name = "ZACState")]
        public eZACStatus ZACState { get { return m_ZACState; } set { m_ZACState = value; } }
        [DataMember(Name = "ZACNodeID")]
        public ushort ZACNodeID { get { return m_ZACNodeID; } set { m_ZACNodeID = value; } }
        [DataMember(Name = "RemoteCommandType")]
        public eRemoteLockCommand RemoteCommandType { get { return m_RemoteCommand; } set { m_RemoteCommand = value; } }

        public XDHSP_LockControl(eLegacyMessageClass eMessageID) : base(eMessageID)
        {
            Init(eWirelessTechnology.EPlex);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        // Answer a lock's ZAC request
        public void ZACResponse(eZACStatus eStatus, ushort NodeID)
        {
            m_ZACState = eStatus;
            m_ZACNodeID = NodeID;
            // Replaces any earlier choice: a command set by an earlier RemoteCommand call stays in
            // m_RemoteCommand but is no longer sent.
            m_SelectedControl = eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_STATUS;
        }

        public void RemoteCommand(eRemoteLockCommand eCommand)
        {
            m_RemoteCommand = eCommand;
            // The last of ZACResponse and RemoteCommand called wins; the ZAC status and node id
            // from an earlier ZACResponse are then held back.
            m_SelectedControl = eLockControlAttributes.ESGIP_LOCK_CONTROL_REMOTE_REQUEST;
        }

        public string JsonSerialization()
        {
            string Message = string.Empty;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(GetType());
                    ser.WriteObject(ms, this);
                    Message = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_LockControl:JsonSerialization failed: ", ex);
            }
            return Message;
        }

        public static XDHSP_LockControl JsonDeserialization(string jsonString)
        {
            XDHSP_LockControl obj = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                {
                    DataContractJsonSerializer deSerializer = new DataContractJsonSerializer(typeof(XDHSP_LockControl));
                    obj = (XDHSP_LockControl)deSerializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_LockControl:JsonDeserialization failed: ", ex);
            }
            return obj;
        }

        private static uint ToUInt(object oData)
        {
            byte[] b = (byte[])oData;
            uint v = 0;
            for (int i = 0; b != null && i < b.Length && i < 4; i++)
                v |= (uint)b[i] << (8 * i);
            return v;
        }

        protected override Array ClassAttributeEnumType()
        {
            return Enum.GetValues(typeof(eLockControlAttributes));
        }

        protected override int GetMessageItemCT()
        {
            // A lock control message carries a single request.
            return 1;
        }

        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bRet = true;
            try
            {
                if (ID == 0xF000)
                    TransactionID = ToUInt(oData);
                else switch ((eLockControlAttributes)ID)
                {
                    // Receiving the status attribute selects the ZAC control; its value is cast
                    // without a check, so 2 would be kept as an undefined eZACStatus.
                    case eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_STATUS:
                        m_ZACState = (eZACStatus)ToUInt(oData);
                        m_SelectedControl = eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_STATUS;
                        break;
                    // The node id leaves the selection alone, so it only goes back out if the
                    // status attribute selected ZAC.
                    case eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_NODEID:
                        m_ZACNodeID = (ushort)ToUInt(oData);
                        break;
                    case eLockControlAttributes.ESGIP_LOCK_CONTROL_REMOTE_REQUEST:
                        // A command attribute selects the remote control; if it follows a ZAC
                        // status in the same message, the later one decides the selection.
                        m_RemoteCommand = (eRemoteLockCommand)ToUInt(oData);
                        m_SelectedControl = eLockControlAttributes.ESGIP_LOCK_CONTROL_REMOTE_REQUEST;
                        break;
                    default:
                        bRet = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an attribute value that is not a byte array, is rethrown
                // wrapped with this class's name.
                throw new Exception("XDHSP_LockControl:MapFromAttributs failed: ", ex);
            }
            return bRet;
        }

        // Only the attributes of the selected control are sent
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            // Example: after ZACResponse(ZACSucceeded, 0x1234) the status goes out as byte 1
            // (INT8U) and the node id as 0x1234 (INT16U), while the command attribute returns
            // false; after RemoteCommand(Clear_Tamper) only the command is reported, as byte 4.
            switch ((eLockControlAttributes)ID)
            {
                case eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_STATUS:
                case eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_NODEID:
                    if (m_SelectedControl != eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_STATUS)
                        return false;
                    // Both ZAC attributes share the selection test; the ID picks which of the two
                    // values and types is returned.
                    if (ID == (ushort)eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_STATUS)
                    {
                        oData = (byte)m_ZACState;
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                    }
                    else
                    {
                        oData = m_ZACNodeID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                    }
                    return true;
                case eLockControlAttributes.ESGIP_LOCK_CONTROL_REMOTE_REQUEST:
                    if (m_SelectedControl != eLockControlAttributes.ESGIP_LOCK_CONTROL_REMOTE_REQUEST)
                        return false;
                    oData = (byte)m_RemoteCommand;
                    AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                    return true;
                default:
                    return false;
            }
        }
    }
}
