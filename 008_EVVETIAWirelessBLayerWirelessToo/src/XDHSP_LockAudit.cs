/*
 * Carries audit records of locks, each a LockEventInfo with lock id, audit event, event time and
 * user id, and maps them to and from legacy attributes. Parsing builds records in a pending
 * m_Current that a lock-id attribute or the 0xF0FF marker at an index above 1 moves into
 * m_EventList. Sending reads the record at list position iIndex, or the pending one past the end
 * of the list. Event times travel as ZCL time values and are converted to DateTime on the way in
 * and back on the way out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    // MESSAGE CODE: 0x25 Lock Audit (legacy): audit records read from a lock, one item per record
    [Serializable]
    [DataContract(Name = "XDHSP_LockAudit")]
    public class XDHSP_LockAudit : XDHSP
    {
        public enum eLockAuditAttributes
        {
            ESGIP_LOCK_AUDIT_LOCKID = 0x2500,          // INT16U lock id (first attribute of an item)
            ESGIP_LOCK_AUDIT_EVENT = 0x2500 + 1,       // INT8U AuditEvents5700
            ESGIP_LOCK_AUDIT_TIME = 0x2500 + 2,        // INT32U ZCL time of the event
            ESGIP_LOCK_AUDIT_USERID = 0x2500 + 3,      // INT16U user the event concerns
            ESGIP_LOCK_AUDIT_NONE = 0xFFFF,
        }

        [Serializable]
        [DataContract(Name = "LockAuditInfo")]
        public class LockEventInfo
        {
            [DataMember(Name = "LockID")]
            public ushort m_LockID;
            [DataMember(Name = "Event")]
            public AuditEvents5700 m_Event;
            [DataMember(Name = "EventTime")]
            public DateTime m_EventTime;
            [DataMember(Name = "UserID")]
            public ushort m_UserID;
        }

        private List<LockEventInfo> m_EventList;
        /// <summary>
        /// Pending record while attributes are parsed; the field initializer does not run for
        /// JSON-deserialized instances, a case MapFromAttributs covers with a null check.
        /// </summary>
        private LockEventInfo m_Current = new LockEventInfo();

        [DataMember(Name = "LockAuditInfoList")]
        public List<LockEventInfo> EventList { get { return m_EventList; } set { m_EventList = value; } }

        public XDHSP_LockAudit(eLegacyMessageClass eMessageID) : base(eMessageID)
        {
            Init(eWirelessTechnology.EPlex);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
            m_EventList = new List<LockEventInfo>();
        }

        public void AddToList(LockEventInfo AnItem)
        {
            // Null records are skipped; the list must exist, as Init creates it.
            if (AnItem != null)
                m_EventList.Add(AnItem);
        }

        // Commit the item being parsed
        private void AddToList()
        {
            if (m_EventList == null)
                m_EventList = new List<LockEventInfo>();
            m_EventList.Add(m_Current);
            // Replacing the committed record keeps further attributes out of the one already
            // listed.
            m_Current = new LockEventInfo();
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
                throw new Exception("XDHSP_LockAudit:JsonSerialization failed: ", ex);
            }
            return Message;
        }

        public static XDHSP_LockAudit JsonDeserialization(string jsonString)
        {
            XDHSP_LockAudit obj = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                {
                    DataContractJsonSerializer deSerializer = new DataContractJsonSerializer(typeof(XDHSP_LockAudit));
                    obj = (XDHSP_LockAudit)deSerializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_LockAudit:JsonDeserialization failed: ", ex);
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
            return Enum.GetValues(typeof(eLockAuditAttributes));
        }

        protected override int GetMessageItemCT()
        {
            if (m_EventList != null)
                return m_EventList.Count;
            return 1;
        }

        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bRet = true;
            try
            {
                if (m_Current == null)
                    m_Current = new LockEventInfo();
                if (ID == 0xF000)
                    TransactionID = ToUInt(oData);
                else if (ID == 0xF0FF)
                {
                    // The end marker commits the pending record, but only from index 2 on; at
                    // index 1 it is ignored.
                    if (iIndex > 1)
                        AddToList();
                }
                else switch ((eLockAuditAttributes)ID)
                {
                    case eLockAuditAttributes.ESGIP_LOCK_AUDIT_LOCKID:
                        // Example: lock id at index 1 fills the first pending record, and event,
                        // time and user follow into it; lock id at index 2 commits that record,
                        // then starts the next.
                        if (iIndex > 1)
                            AddToList();
                        m_Current.m_LockID = (ushort)ToUInt(oData);
                        break;
                    // Event values are cast without checking that AuditEvents5700 defines them.
                    case eLockAuditAttributes.ESGIP_LOCK_AUDIT_EVENT: m_Current.m_Event = (AuditEvents5700)ToUInt(oData); break;
                    // The 4-byte ZCL time is turned into a DateTime by the shared base conversion.
                    case eLockAuditAttributes.ESGIP_LOCK_AUDIT_TIME: m_Current.m_EventTime = ConvertToDateTime(ToUInt(oData)); break;
                    case eLockAuditAttributes.ESGIP_LOCK_AUDIT_USERID: m_Current.m_UserID = (ushort)ToUInt(oData); break;
                    default: bRet = false; break;
                }
            }
            catch (Exception ex)
            {
                // Failures, such as a value that is not a byte array, surface as a wrapped
                // exception naming this class.
                throw new Exception("XDHSP_LockAudit:MapFromAttributs failed: ", ex);
            }
            return bRet;
        }

        // iIndex: the item sent
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            // iIndex counts from 0 into the list; an index at or past the count, or a null list,
            // selects the pending m_Current instead.
            LockEventInfo item = (m_EventList != null && m_EventList.Count > iIndex) ? m_EventList[iIndex] : m_Current;
            switch ((eLockAuditAttributes)ID)
            {
                case eLockAuditAttributes.ESGIP_LOCK_AUDIT_LOCKID: oData = item.m_LockID; AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE; return true;
                // The event is boxed as an int while tagged INT8U.
                case eLockAuditAttributes.ESGIP_LOCK_AUDIT_EVENT: oData = (int)item.m_Event; AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE; return true;
                // The DateTime goes back to a ZCL time value before sending.
                case eLockAuditAttributes.ESGIP_LOCK_AUDIT_TIME: oData = ConvertDateTimeToZCL(item.m_EventTime); AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE; return true;
                case eLockAuditAttributes.ESGIP_LOCK_AUDIT_USERID: oData = item.m_UserID; AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE; return true;
                default: return false;
            }
        }
    }
}
