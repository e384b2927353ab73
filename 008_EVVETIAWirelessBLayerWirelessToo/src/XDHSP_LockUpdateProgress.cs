/*
 * Carries one lock firmware-update progress value between attribute-level wire data and a byte
 * property, and to and from JSON. MapFromAttributs decodes either TransactionID (ID 0xF000) or the
 * single byte of ESGIP_LOCK_UPDATE_PERCENT_DONE. MapToAttributs answers only for that attribute,
 * typing it as an unsigned 8-bit value. GetMessageItemCT fixes the record count at 1.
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
    [DataContract(Name = "XDHSP_LockUpdateProgress")]
    public class XDHSP_LockUpdateProgress : XDHSP
    {
        // Lock Firmware Update Progress
        public enum eLockUpdateProgressAttributes
        {
            /// <summary>
            /// 0x2600 is the only data attribute. ESGIP_LOCK_UPDATE_NONE is 0, so
            /// ClassAttributeEnumType returns both 0 and 0x2600.
            /// </summary>
            ESGIP_LOCK_UPDATE_PERCENT_DONE	= 0x2600 + 0x0000 + 0x0000,
            ESGIP_LOCK_UPDATE_NONE          = 0
        }

        protected override System.Array ClassAttributeEnumType()
        {
            // Enum.GetValues lists every member, ESGIP_LOCK_UPDATE_NONE included.
            XDHSP_LockUpdateProgress.eLockUpdateProgressAttributes value = new XDHSP_LockUpdateProgress.eLockUpdateProgressAttributes();
            System.Array dataArray = System.Enum.GetValues(value.GetType());
            return dataArray;
        }

        /// <summary>
        /// UpdateProgress is a byte, so it holds values from 0 to 255; nothing here limits it
        /// further.
        /// </summary>
        private byte m_UpdateProgress;
        [DataMember(Name = "UpdateProgress")]
        public byte UpdateProgress { get => m_UpdateProgress; set => m_UpdateProgress = value; }

        public XDHSP_LockUpdateProgress(eLegacyMessageClass eMsgClass)
            : base(eMsgClass)
        {
            // This call runs the overridden Init, which only forwards to the base with EPlex.
            Init(eWirelessTechnology.EPlex);

        }
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);

        }

        public string JsonSerialization()
        {
            string Message = string.Empty;
            try
            {
                var ms = new MemoryStream();
                // GetType() gives the runtime type, so the JSON follows the actual instance's
                // contract.
                var ser = new DataContractJsonSerializer(GetType());
                ser.WriteObject(ms, this);
                Message = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                ms.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_LockUpdateProgress:JsonSerialization failed: ", ex);
            }
            return Message;
        }

        public static XDHSP_LockUpdateProgress JsonDeserialization(string jsonString)
        {
            XDHSP_LockUpdateProgress obj = null;
            try
            {
                // A null jsonString makes GetByteCount throw, which surfaces as the wrapped
                // exception below.
                byte[] data = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, data, 0);
                MemoryStream ms = new MemoryStream(data);
                DataContractJsonSerializer deSerializer = new DataContractJsonSerializer(typeof(XDHSP_LockUpdateProgress));
                obj = (XDHSP_LockUpdateProgress)deSerializer.ReadObject(ms);
                ms.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_LockUpdateProgress:JsonDeserialization failed: ", ex);
            }
            return obj;
        }


        protected override int GetMessageItemCT()
        {
            return 1;
        }

        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            // bRet starts true, so an ID matching neither branch, ESGIP_LOCK_UPDATE_NONE included,
            // is ignored yet reported as handled.
            bool bRet = true;
            try
            {
                // ID 0xF000 is tested first and fills TransactionID, sized by Marshal.SizeOf of
                // its type.
                if (ID == 0xF000)
                {
                    byte[] pbuff = (byte[])oData;
                    object oValue = TransactionID;
                    DeSerialize(ref pbuff, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref oValue);
                    TransactionID = Convert.ToUInt32(oValue);
                    bRet = true;
                }
                else if (ID == (ushort)eLockUpdateProgressAttributes.ESGIP_LOCK_UPDATE_PERCENT_DONE)
                {
                    byte[] pbuff = (byte[])oData;
                    object oValue = UpdateProgress;
                    // Reads exactly one byte, matching the byte property. Here the size is a
                    // literal rather than Marshal.SizeOf.
                    DeSerialize(ref pbuff, 1, UpdateProgress.GetType(), ref oValue);
                    UpdateProgress = Convert.ToByte(oValue);
                }

            }
            catch (Exception ex)
            {
                bRet = false;
                // Any failure, such as oData not being a byte array, is rethrown wrapped.
                throw new Exception("XDHSP_LockUpdateProgress:MapFromAttributs failed: ", ex);
            }
            return bRet;
        }

        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bRet = true;
            try
            {
                // Only the progress attribute is answered. For any other ID the method returns
                // false and leaves oData and AType as they were.
                if (ID == (ushort)eLockUpdateProgressAttributes.ESGIP_LOCK_UPDATE_PERCENT_DONE)
                {
                    AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                    // The value is boxed as a byte, so the caller receives a byte object that
                    // matches the INT8U attribute type.
                    byte value = UpdateProgress;
                    oData = value;
                }
                else
                {
                    bRet = false;
                }

            }
            catch (Exception ex)
            {
                bRet = false;
                throw new Exception("XDHSP_LockUpdateProgress:MapToAttributs failed: ", ex);
            }
            return bRet;
        }
    }

}
