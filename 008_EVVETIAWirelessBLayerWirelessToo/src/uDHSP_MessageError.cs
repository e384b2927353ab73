/*
 * A message type with no payload fields of its own: it carries only the state it inherits from
 * uDHSP. Its two attribute mappers accept no ID, and GetMessageItemCT reports zero items, so
 * nothing is read from or written to attributes. JsonSerialization and JsonDeserialization convert
 * it to and from JSON text with DataContractJsonSerializer, and any failure comes back as an
 * Exception naming the class with the original error inside.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO;


namespace EVVETIA.Wireless.BLayer.WirelessTools
{
	/// <summary>
	/// Declares no DataMember of its own.
	/// </summary>
	[Serializable]
	[DataContract(Name = "uDHSP_MessageError")]
	[SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")] 
	public class uDHSP_MessageError : uDHSP
	{
		#region Messaage Enum Handling

        /// <summary>
        /// Same IDs and values as the delivery status message's enum. Here they only answer
        /// ClassAttributeEnumType, and neither mapper reads them.
        /// </summary>
        public enum eMessageDeliveryStatus
        {
            ESGIP_GWYMAC = 0x2801,  //Target of gateway.
            ESGIP_MSGDELIVSTATUS = 0x2802, //Message Delivery Status
            ESGIP_MSGTRANSID = 0x2803, //Message Transaction ID
            ESGIP_GWYCONNNONE = 0x2000 //DEFAULT VALUE 
        }

		#endregion

		#region overrides

        /// <summary>
        /// Passes the message class and the wireless technology to the base constructor, then calls
        /// Init with the same technology.
        /// </summary>
        public uDHSP_MessageError(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            // Adds no setup beyond the base Init.
            base.Init(eWTech);
        }

		#endregion

		#region JSON Handling

		#region 2. Serialization

        /// <summary>
        /// Serialize the Current Object.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Text.Encoding.GetString(System.Byte[])", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Text.Encoding.GetString(System.Byte[])", Justification = "Morgan Reyes - Code is Stable")]
        public string JsonSerialization()
        {
            // Writes the runtime type's data contract to memory and decodes the bytes as UTF-8.
            // Any error is rethrown as an Exception with the original as InnerException.
            string sJsonString = String.Empty;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    DataContractJsonSerializer ojsSerializer = new DataContractJsonSerializer(this.GetType());
                    ojsSerializer.WriteObject(ms, this);
                    sJsonString = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_MessageError:JsonSerialization failed: ", ex);
            }
            return sJsonString;
        }

        /// <summary>
        /// DeSerialize the Json string to MemoryStream
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "EVVETIA.Wireless.BLayer.WirelessTools.uDHSP_Schedule.#JsonDeserialization(System.String)", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Text.Encoding.GetBytes(System.String,System.Int32,System.Int32,System.Byte[],System.Int32)", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Text.Encoding.GetBytes(System.String,System.Int32,System.Int32,System.Byte[],System.Int32)", Justification = "Morgan Reyes - Code is Stable")]
        public static uDHSP_MessageError JsonDeserialization(string jsonString)
        {
            // Encodes the text to UTF-8 and reads it back as uDHSP_MessageError without running
            // the constructor or Init. A null string fails in GetByteCount and is rethrown
            // wrapped, like malformed JSON.
            uDHSP_MessageError oMessageDeliveryStatus = null;
            try
            {
                // GetByteCount gives the exact UTF-8 length, so GetBytes fills the whole buffer.
                Byte[] btJson = new Byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, btJson, 0);

                using (MemoryStream ms = new MemoryStream(btJson))
                {
                    DataContractJsonSerializer ojsSerializer = new DataContractJsonSerializer(typeof(uDHSP_MessageError));
                    oMessageDeliveryStatus = (uDHSP_MessageError)ojsSerializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_MessageError:JsonDeserialization failed: ", ex);
            }

            return oMessageDeliveryStatus;
        }

        #endregion


        #region Protected Overrides

        protected override System.Array ClassAttributeEnumType()
        {
            // The local value only names the enum type. The result is all four IDs sorted by
            // value, 0x2000 first.
            eMessageDeliveryStatus testEnum = eMessageDeliveryStatus.ESGIP_GWYCONNNONE;
            return (Array)Enum.GetValues(testEnum.GetType());
        }

        protected override int GetMessageItemCT()
        {
            // Zero items, since this message has nothing to map per index.
            return 0;
        }

        protected override bool MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
        {
            // Rejects every incoming attribute without reading oData or changing any state.
            return (false);
        }

        protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            // Supplies no value for any ID, so oData and AType stay as passed in and the result is
            // always false.
            return (false);
        }

        #endregion


        # endregion
	}
}
