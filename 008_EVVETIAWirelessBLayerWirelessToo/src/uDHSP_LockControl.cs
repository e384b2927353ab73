/*
 * Holds the state of one lock-control message and converts it in both directions between attribute
 * IDs with byte payloads and typed properties, and to and from JSON. Callers choose what to send
 * by calling ZACResponse, RemoteCommand or GetMostRecentAudits. Each of these records a remote
 * command and the one attribute that MapToAttributs emits through its selection branch. Inbound,
 * MapFromAttributs decodes each attribute ID into its property and unpacks a remote request's
 * command byte and timestamp through DecryptRemoteCommand. Transaction ID, lock ID and the door
 * list mask are answered by ID whatever the selection is, with lock ID and mask gated on the
 * current command and the broadcast list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Of this class's own members, only ZACStatus, RequestAudit, LockID, AuditControl, RestartSeq
    /// and the command (as LockControlType) are DataMembers and so take part in the JSON form.
    /// </summary>
    [Serializable]

    [System.Runtime.Serialization.DataContract(Name = "uDHSP_LockControl")]
    public class uDHSP_LockControl : uDHSP
    {
        /// <summary>
        /// Command codes carried in the first byte of a remote request; every value fits in one
        /// byte, so the Byte cast in EncryptedRemoteCommand keeps it intact.
        /// </summary>
        public enum eRemoteLockCommand : int
        {
            ESGIP_REMOTE_SYSTEM_LOCK = 1,
            ESGIP_REMOTE_SYSTEM_PASSAGE = 2,
            ESGIP_REMOTE_SYSTEM_DEFAULT_TO_NORMAL = 3,
            ESGIP_REMOTE_UNLOCK = 4,
            ESGIP_REMOTE_LOCATE = 5,
            ESGIP_REMOTE_PASSAGE = 6,
            ESGIP_REMOTE_LOCK = 7,
            ESGIP_REMOTE_CANCEL_PASSAGE_LOCK = 8,
            ESGIP_REMOTE_AUDIT_REQUEST = 9,
            Node_Provision = 0x0A,
            Disdatch = 0x0B,
            Request_Tamper_Status = 0x0C,
            ESGIP_REMOTE_CANCEL_TEMP_CARD = 0x80,
            ESGIP_REMOTE_ZAC_STATUS = 0x40,
            ESGIP_REMOTE_NONE = 0,
        }

        /// <summary>
        /// Attribute IDs of this message; MapFromAttributs and MapToAttributs cast the incoming
        /// UInt16 ID to this enum, and NONE (0xFFFF) is the selection before any command method
        /// runs.
        /// </summary>
        public enum eLockControlAttributes : int
        {
            ESGIP_LOCK_CONTROL_ZAC_STATUS = 0,
            ESGIP_LOCK_CONTROL_REMOTE_REQUEST = 1,
            ESGIP_LOCK_CONTROL_REQUEST_AUDIT = 2,
            ESGIP_LOCK_CONTROL_LOCK_TRANS_ID = 3,
            ESGIP_LOCK_CONTROL_LOCK_ID = 4,
            ESGIP_LOCK_CONTROL_AUDIT_CONTROL = 5,
            ESGIP_LOCK_CONTROL_RESET_SEQ = 6,
            ESGIP_LOCK_CONTROLE_DOOR_LIST_MASK = 7,
            ESGIP_LOCK_CONTROL_NONE = 0xFFFF,
        }


        /// <summary>
        /// Returns every value of eLockControlAttributes, NONE included; the local variable only
        /// supplies the enum type.
        /// </summary>
        protected override System.Array ClassAttributeEnumType()
        {
            uDHSP_LockControl.eLockControlAttributes e = uDHSP_LockControl.eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_STATUS;

            return Enum.GetValues(e.GetType());
        }

        bool m_ZACStatus = new bool();
        /// <summary>
        /// With EmitDefaultValue false, a false status is left out of the JSON and reads back as
        /// false.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "ZACStatus", EmitDefaultValue = false)]
        public bool ZACStatus
        {
            get
            {
                return this.m_ZACStatus;
            }
            set
            {
                this.m_ZACStatus = value;
            }
        }
        /// <summary>
        /// Raw remote-request payload as last received; it has no DataMember, so JSON does not
        /// carry it.
        /// </summary>
        Byte[] m_RemoteRequest;
        public Byte[] RemoteRequest
        {
            get
            {
                return this.m_RemoteRequest;
            }
            set
            {
                this.m_RemoteRequest = value;
            }
        }
        /// <summary>
        /// Chooses which attribute MapToAttributs emits through its first branch; only ZACResponse,
        /// RemoteCommand and GetMostRecentAudits change it, to ZAC status, remote request or
        /// request audit respectively.
        /// </summary>
        private uDHSP_LockControl.eLockControlAttributes m_eSelLockControl = eLockControlAttributes.ESGIP_LOCK_CONTROL_NONE;
        /// <summary>
        /// Number of audits asked for; it is sent only through the request-audit selection.
        /// </summary>
        UInt16 m_RequestAudit = new UInt16();
        [System.Runtime.Serialization.DataMember(Name = "RequestAudit", EmitDefaultValue = false)]
        public UInt16 RequestAudit
        {
            get
            {
                return this.m_RequestAudit;
            }
            set
            {
                this.m_RequestAudit = value;
            }
        }
        /// <summary>
        /// Device ID sent as the lock-ID attribute, and only while the command is ZAC status.
        /// </summary>
        UInt16 m_LockID = new UInt16();
        [System.Runtime.Serialization.DataMember(Name = "LockID", EmitDefaultValue = false)]
        public UInt16 LockID
        {
            get
            {
                return this.m_LockID;
            }
            set
            {
                this.m_LockID = value;
            }
        }
        /// <summary>
        /// Filled from the audit-control attribute on receipt; MapToAttributs has no case that
        /// sends it.
        /// </summary>
        Byte m_AuditControl = new Byte();
        [System.Runtime.Serialization.DataMember(Name = "AuditControl", EmitDefaultValue = false)]
        public Byte AuditControl
        {
            get
            {
                return this.m_AuditControl;
            }
            set
            {
                this.m_AuditControl = value;
            }
        }
        /// <summary>
        /// Filled from the reset-sequence attribute on receipt; MapToAttributs has no case that
        /// sends it.
        /// </summary>
        UInt16 m_RestartSeq = new UInt16();
        [System.Runtime.Serialization.DataMember(Name = "RestartSeq", EmitDefaultValue = false)]
        public UInt16 RestartSeq
        {
            get
            {
                return this.m_RestartSeq;
            }
            set
            {
                this.m_RestartSeq = value;
            }
        }
        /// <summary>
        /// Not a DataMember, so it is left out of JSON; the door-list attribute itself travels
        /// through m_DeviceMap.DeviceListMap.
        /// </summary>
        Byte[] m_DoorListMask;
        public Byte[] DoorListMask
        {
            get
            {
                return this.m_DoorListMask;
            }
            set
            {
                this.m_DoorListMask = value;
            }
        }

        private eRemoteLockCommand m_eRemoteLockCommand = eRemoteLockCommand.ESGIP_REMOTE_NONE;
        /// <summary>
        /// Serialized under the name LockControlType; the setter is private, so callers change the
        /// command only through the command methods.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "LockControlType", EmitDefaultValue = false)]
        public eRemoteLockCommand SelectedRemoteCommand
        {
            get
            {
                return this.m_eRemoteLockCommand;
            }
            private set
            {
                this.m_eRemoteLockCommand = value;
            }
        }

        /// <summary>
        /// Reverses EncryptedRemoteCommand: byte 0 becomes the command, and up to four following
        /// bytes are decoded as a 32-bit time. Null or empty input leaves the current command
        /// unchanged.
        /// </summary>
        private void DecryptRemoteCommand(Byte[] bValue)
        {
            if (null != bValue && bValue.Length > 0)
            {
                m_eRemoteLockCommand = (eRemoteLockCommand)bValue[0];

                Byte[] bTime = new Byte[4];
                // Copies only the bytes present, so a short payload leaves the rest zero; for
                // example [7, a, b] gives the lock command and bTime [a, b, 0, 0].
                for (int i = 0; i < 4 && bValue.Length > 1 + i; i++)
                {
                    bTime[i] = bValue[1 + i];
                }
                UInt32 iTime = 0;
                Object oTime = iTime;
                // Decodes the four time bytes into a UInt32 through the boxed oTime, which
                // DeSerialize replaces by reference.
                uDHSP.DeSerialize(ref bTime, System.Runtime.InteropServices.Marshal.SizeOf(iTime), iTime.GetType(), ref oTime);
                iTime = (UInt32)oTime;
                DateTime dtTime = DHSP.ConvertToDateTime(iTime);

            }
        }

        /// <summary>
        /// Builds the five-byte remote-request payload: byte 0 is the command code and bytes 1 to 4
        /// are MessageTime converted to a 32-bit ZCL time, so ESGIP_REMOTE_LOCK gives [0x07, t0,
        /// t1, t2, t3].
        /// </summary>
        private Byte[] EncryptedRemoteCommand()
        {
            UInt32 iTime = DHSP.ConvertDateTimeToZCL(MessageTime);
            Byte[] bCommand = new Byte[1 + 4];

            bCommand[0] = (Byte)m_eRemoteLockCommand;
            Object tValue = iTime;
            // Marshal.SizeOf of a UInt32 is 4, matching the four bytes copied below.
            Byte[] bTime = Serialize(tValue, System.Runtime.InteropServices.Marshal.SizeOf(iTime));
            for (int i = 0; i < 4; i++)
            {
                bCommand[1 + i] = bTime[i];
            }

            return bCommand;
        }
        public uDHSP_LockControl(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            this.Init(eWTech);
        }


        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }



        /// <summary>
        /// Prepares a ZAC status reply: the status goes out through the selected attribute, and
        /// setting the command to ZAC status is what also lets MapToAttributs emit LockID.
        /// </summary>
        public void ZACResponse(bool aZACStatus, UInt16 DeviceID)
        {
            this.ZACStatus = aZACStatus;
            m_eRemoteLockCommand = eRemoteLockCommand.ESGIP_REMOTE_ZAC_STATUS;
            m_eSelLockControl = eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_STATUS;
            this.LockID = DeviceID;
        }
        /// <summary>
        /// Prepares a remote request; the command and MessageTime are packed only when
        /// MapToAttributs runs, so the time sent is the MessageTime at mapping time.
        /// </summary>
        public void RemoteCommand(eRemoteLockCommand aRemLockCmd)
        {
            m_eRemoteLockCommand = aRemLockCmd;
            m_eSelLockControl = eLockControlAttributes.ESGIP_LOCK_CONTROL_REMOTE_REQUEST;
        }
        /// <summary>
        /// Prepares an audit request for the given count; MapToAttributs then sends RequestAudit as
        /// a 16-bit unsigned value under the request-audit ID.
        /// </summary>
        public void GetMostRecentAudits(UInt16 NbrOfAudits)
        {
            this.RequestAudit = NbrOfAudits;
            m_eRemoteLockCommand = eRemoteLockCommand.ESGIP_REMOTE_AUDIT_REQUEST;
            m_eSelLockControl = eLockControlAttributes.ESGIP_LOCK_CONTROL_REQUEST_AUDIT;
        }
        /// <summary>
        /// Writes this object with DataContractJsonSerializer into memory and returns the text
        /// decoded as UTF-8; only DataMembers appear, and any failure is rethrown wrapped around
        /// the original exception.
        /// </summary>
        public string JsonSerialization()
        {
            string sJSonString = string.Empty;
            try
            {
                using (var stream = new System.IO.MemoryStream())
                {

                    var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(this.GetType());
                    serializer.WriteObject(stream, this);
                    sJSonString = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                }


            }
            catch (Exception ex)
            {
                throw new Exception("JsonSerialization:JsonDeserialization failed: ", ex);

            }
            return sJSonString;

        }
        /// <summary>
        /// Builds a new instance from JSON text encoded as UTF-8; a null or malformed string ends
        /// in the wrapped exception rather than a null result.
        /// </summary>
        public static uDHSP_LockControl JsonDeserialization(string jsonString)
        {
            uDHSP_LockControl js = null;
            try
            {
                // we create a byte array because the serializer requires it
                byte[] byteArray = new byte[System.Text.Encoding.UTF8.GetByteCount(jsonString)];

                // The array was sized with GetByteCount, so the full UTF-8 encoding of the string
                // fits exactly.
                System.Text.Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, byteArray, 0);
                // we create the serializer and we call to read object

                using (var stream = new System.IO.MemoryStream(byteArray))
                {
                    var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(uDHSP_LockControl));
                    js = (uDHSP_LockControl)serializer.ReadObject(stream);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_LockControl:JsonDeserialization failed: ", ex);

            }
            return js;
        }
        /// <summary>
        /// One item per message.
        /// </summary>
        protected override int GetMessageItemCT()
        {
            return 1;
        }
        /// <summary>
        /// Decodes one received attribute into its property. It returns true unless it throws, and
        /// any failure is rethrown wrapped; an ID that matches no case changes nothing.
        /// </summary>
        protected override bool MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
        {
            bool status = true;
            try
            {
                // ID 61440 is read as the transaction ID; it matches no enum case, so the switch
                // below then does nothing for it.
                if (61440 == ID)
                {
                    Byte[] bData = (Byte[])oData;
                    object tValue = this.TransactionID;
                    uDHSP.DeSerialize(ref bData, System.Runtime.InteropServices.Marshal.SizeOf(this.TransactionID), this.TransactionID.GetType(), ref tValue);
                    this.TransactionID = Convert.ToUInt32(tValue);
                    status = true;
                }

                eLockControlAttributes eAttrib = (eLockControlAttributes)ID;


                switch (eAttrib)
                {

                    case eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_STATUS:
                        {
                            Byte[] bData = (Byte[])oData;
                            // Any nonzero first byte reads as true, so 0x01 gives true and 0x00
                            // gives false.
                            this.ZACStatus = Convert.ToBoolean(bData[0]);
                        }
                        break;
                    case eLockControlAttributes.ESGIP_LOCK_CONTROL_REMOTE_REQUEST:
                        {
                            // Keeps the raw bytes and also unpacks them, which overwrites the
                            // current SelectedRemoteCommand.
                            this.RemoteRequest = (Byte[])oData;
                            DecryptRemoteCommand(this.RemoteRequest);
                        }
                        break;
                    case eLockControlAttributes.ESGIP_LOCK_CONTROL_REQUEST_AUDIT:
                        {
                            Byte[] bData = (Byte[])oData;
                            object tValue = this.RequestAudit;
                            // The size and type of RequestAudit tell DeSerialize to read 2 bytes
                            // into a UInt16.
                            uDHSP.DeSerialize(ref bData, System.Runtime.InteropServices.Marshal.SizeOf(this.RequestAudit), this.RequestAudit.GetType(), ref tValue);
                            this.RequestAudit = Convert.ToUInt16(tValue);
                        }
                        break;
                    case eLockControlAttributes.ESGIP_LOCK_CONTROL_LOCK_TRANS_ID:
                        {
                            Byte[] bData = (Byte[])oData;
                            object tValue = this.TransactionID;
                            uDHSP.DeSerialize(ref bData, System.Runtime.InteropServices.Marshal.SizeOf(this.TransactionID), this.TransactionID.GetType(), ref tValue);
                            this.TransactionID = Convert.ToUInt32(tValue);
                        }
                        break;
                    case eLockControlAttributes.ESGIP_LOCK_CONTROL_LOCK_ID:
                        {
                            Byte[] bData = (Byte[])oData;
                            object tValue = this.LockID;
                            uDHSP.DeSerialize(ref bData, System.Runtime.InteropServices.Marshal.SizeOf(this.LockID), this.LockID.GetType(), ref tValue);
                            this.LockID = Convert.ToUInt16(tValue);
                        }
                        break;
                    case eLockControlAttributes.ESGIP_LOCK_CONTROL_AUDIT_CONTROL:
                        {
                            Byte[] bData = (Byte[])oData;
                            object tValue = this.AuditControl;
                            uDHSP.DeSerialize(ref bData, System.Runtime.InteropServices.Marshal.SizeOf(this.AuditControl), this.AuditControl.GetType(), ref tValue);
                            this.AuditControl = Convert.ToByte(tValue);
                        }
                        break;
                    case eLockControlAttributes.ESGIP_LOCK_CONTROL_RESET_SEQ:
                        {
                            Byte[] bData = (Byte[])oData;
                            object tValue = this.RestartSeq;
                            uDHSP.DeSerialize(ref bData, System.Runtime.InteropServices.Marshal.SizeOf(this.RestartSeq), this.RestartSeq.GetType(), ref tValue);
                            this.RestartSeq = Convert.ToUInt16(tValue);
                        }
                        break;
                    case eLockControlAttributes.ESGIP_LOCK_CONTROLE_DOOR_LIST_MASK:
                        {
                            Byte[] bData = (Byte[])oData;
                            // Copies into a fresh array so the caller's buffer is not shared with
                            // m_DeviceMap, before MapFromDeviceListMap is called.
                            m_DeviceMap.DeviceListMap = new Byte[bData.Length];
                            bData.CopyTo(m_DeviceMap.DeviceListMap, 0);
                            MapFromDeviceListMap();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                status = false;
                throw new Exception("uDHSP_LockControl:MapFromAttributs failed: ", ex);

            }
            return status;
        }

        /// <summary>
        /// Supplies the value and wire type for one attribute ID. If the ID is the selected
        /// attribute, the value comes from the selection. Otherwise only transaction ID, lock ID
        /// and door list mask can be sent, and every other ID returns false. For example, after
        /// GetMostRecentAudits(10), ID 2 yields 10 as INT16U, ID 3 yields TransactionID, and IDs 0
        /// and 4 return false.
        /// </summary>
        protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            bool status = true;
            try
            {
                if ((int)m_eSelLockControl == ID)
                {



                    switch (m_eSelLockControl)
                    {
                        case eLockControlAttributes.ESGIP_LOCK_CONTROL_REMOTE_REQUEST:
                            {
                                // The payload is rebuilt on each call from the current command and
                                // MessageTime.
                                oData = this.EncryptedRemoteCommand();
                                AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;

                            }
                            break;
                        case eLockControlAttributes.ESGIP_LOCK_CONTROL_ZAC_STATUS:
                            {
                                oData = this.ZACStatus;
                                AType = eAttributeTypes.ZCL_BOOLEAN_ATTRIBUTE_TYPE;

                            }
                            break;
                        case eLockControlAttributes.ESGIP_LOCK_CONTROL_REQUEST_AUDIT:
                            {
                                // GetMostRecentAudits sets this command together with the
                                // selection, so the check holds unless a decoded remote request
                                // has since replaced the command.
                                if (m_eRemoteLockCommand == eRemoteLockCommand.ESGIP_REMOTE_AUDIT_REQUEST)
                                {
                                    oData = this.RequestAudit;
                                    AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;

                                }
                                else
                                    status = false;

                            }
                            break;
                    }

                }
                else
                {

                    eLockControlAttributes eAttrib = (eLockControlAttributes)ID;


                    switch (eAttrib)
                    {



                        case eLockControlAttributes.ESGIP_LOCK_CONTROL_LOCK_TRANS_ID:
                            {
                                // The transaction ID is sent whatever command is selected.
                                oData = this.TransactionID;
                                AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;


                            }
                            break;
                        case eLockControlAttributes.ESGIP_LOCK_CONTROL_LOCK_ID:
                            {
                                // Lock ID accompanies only a ZAC status reply, as set up by
                                // ZACResponse.
                                if (m_eRemoteLockCommand == eRemoteLockCommand.ESGIP_REMOTE_ZAC_STATUS)
                                {
                                    oData = this.LockID;
                                    AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;


                                }
                                else
                                    status = false;

                            }
                            break;

                        case eLockControlAttributes.ESGIP_LOCK_CONTROLE_DOOR_LIST_MASK:
                            {
                                // The mask is sent only when IsBroadcastListPopulated reports
                                // true; MapBroadcastDeviceList is called first, and
                                // m_DeviceMap.DeviceListMap is read after it.
                                if (IsBroadcastListPopulated() == true)
                                {
                                    MapBroadcastDeviceList();
                                    oData = m_DeviceMap.DeviceListMap;
                                    AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
                                }
                                else
                                {
                                    status = false;
                                }

                            }
                            break;
                        default:
                            {
                                status = false;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                status = false;
                throw new Exception("uDHSP_LockControl:MapToAttributs failed: ", ex);

            }
            return status;
        }

    }
}
