/*
 * Holds controller-wide commands and clock settings: a reset request code, the controller's UTC
 * time as a 32-bit ZCL value, and the local UTC and daylight-saving offsets in seconds. Init seeds
 * the time and both offsets from the host clock and time zone, so a new instance already carries
 * the current settings. A reset is sent only after ResetGateway or ResetAllRouters is called,
 * because ResetController starts at 0xFF and MapToAttributs treats that value as nothing to send.
 * MapToAttributs exposes each field with its wire type when a message is built, and
 * MapFromAttributs decodes received attribute bytes into the same fields. The JSON methods
 * round-trip the four DataMember properties.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Class XDHSP_ZigbeeMiscControl.
    /// </summary>
    /// <seealso href="DHSP" />
    [Serializable]
    [DataContract(Name = "XDHSP_ZigbeeMiscControl")]
    public class XDHSP_ZigbeeMiscControl : XDHSP
    {
        /// <summary>
        /// Attribute IDs run from 0x400 to 0x403. ID 0xF000 is not in this enum; MapFromAttributs
        /// handles it separately as the transaction ID.
        /// </summary>
        public enum eZigbeeMiscControlAttributes { ESGIP_CONTROL_RESET = 0x0400, ESGIP_CONTROL_UTC_TIME = 0x401, ESGIP_CONTROL_UTC_OFFSET = 0x402, ESGIP_CONTROL_DST_OFFSET = 0x403 };

        /// <summary>
        /// The m_ setcontroller time
        /// </summary>
        uint m_SetControllerTime;
        /// <summary>
        /// The m_ utcoffset
        /// </summary>
        int m_UTCOffset;
        /// <summary>
        /// The m_ DST offset
        /// </summary>
        int m_DSTOffset;
        /// <returns>Array.</returns>
        protected override Array ClassAttributeEnumType()
        {
            // The local variable only supplies the enum type. GetValues returns the IDs sorted by
            // value: RESET, UTC_TIME, UTC_OFFSET, DST_OFFSET.
            eZigbeeMiscControlAttributes attribute = eZigbeeMiscControlAttributes.ESGIP_CONTROL_DST_OFFSET;
            return Enum.GetValues(attribute.GetType());
        }

        /// <summary>
        /// The m_ reset controller
        /// </summary>
        byte m_ResetController = 0xFF;

        /// <summary>
        /// Resets the controller.
        /// </summary>
        /// <value>The reset controller.</value>
        [DataMember(Name = "ResetController", EmitDefaultValue = false)]
        public byte ResetController
        {
            // 0xFF means no reset is requested. ResetGateway stores 1 and ResetAllRouters stores
            // 2.
            get { return m_ResetController; }
            set { m_ResetController = value; }
        }

        /// <summary>
        /// Gets the controller time now.
        /// </summary>
        /// <value>The controller time now.</value>
        public DateTime ControllerTimeNow
        {
            // Converts the stored time value, not the current clock, so the result is fixed at
            // whatever Init or the last decode or assignment set.
            get { return ConvertToDateTime(m_SetControllerTime); }
        }

        /// <summary>
        /// Gets or sets the UTC controller time.
        /// </summary>
        /// <value>The utc controller time.</value>
        [DataMember(Name = "UTCControllerTime", EmitDefaultValue = false)]
        public uint UTCControllerTime
        {
            // The raw 32-bit ZCL value with no conversion. Use ControllerTimeNow for the DateTime
            // form.
            get { return m_SetControllerTime; }
            set { m_SetControllerTime = value; }
        }

        /// <summary>
        /// Gets the UTC offset.
        /// </summary>
        /// <value>The UTC offset.</value>
        [DataMember(Name = "UTCOffset", EmitDefaultValue = false)]
        public int UTCOffset
        {
            // Seconds east of UTC without daylight saving, for example 3600 for UTC+1. Because
            // EmitDefaultValue is false, an offset of 0 is left out of the JSON.
            get { return m_UTCOffset; }
            set { m_UTCOffset = value; }
        }

        /// <summary>
        /// Gets the DST offset.
        /// </summary>
        /// <value>The DST offset.</value>
        [DataMember(Name = "DSTOffset", EmitDefaultValue = false)]
        public int DSTOffset
        {
            // Seconds of daylight-saving shift. It is 0 unless Init found DST in effect or a value
            // was decoded.
            get { return m_DSTOffset; }
            set { m_DSTOffset = value; }
        }

        /// <summary>
        /// Defines the zigbee misc control
        /// </summary>
        /// <param name="eMessageID"></param>
        public XDHSP_ZigbeeMiscControl(eLegacyMessageClass eMessageID)
            : base(eMessageID)
        {
            // Init runs after the base constructor and after the ResetController initializer, so
            // the clock fields are seeded on every construction. Deserialization skips this step.
            Init(eWirelessTechnology.EPlex);
        }
        /// <summary>
        /// Inits the specified e w tech.
        /// </summary>
        /// <param name="eWTech">The e w tech.</param>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
            // Seeds the controller time from the UTC clock in ZCL form at construction, so a
            // message built later still carries the construction time.
            m_SetControllerTime = ConvertDateTimeToZCL(DateTime.UtcNow);
            TimeZoneInfo zoneInfo = TimeZoneInfo.Local;
            // BaseUtcOffset excludes daylight saving. For example, a zone at UTC+1 gives 3600
            // whether or not DST is in effect, and the DST shift is kept separately below.
            this.m_UTCOffset = Convert.ToInt32(zoneInfo.BaseUtcOffset.TotalSeconds);
            // When DST is not in effect now, m_DSTOffset keeps its default of 0.
            if (zoneInfo.IsDaylightSavingTime(DateTime.Now))
            {
                 // Picks the first adjustment rule whose date range covers now. DateTime.Now is
                 // read again for each comparison, so the checks can see slightly different
                 // instants.
                 var adjustmentRules = zoneInfo.GetAdjustmentRules().FirstOrDefault(r => r.DateStart <= DateTime.Now && r.DateEnd >= DateTime.Now);
                 if (adjustmentRules != null)
                 {
                     // DaylightDelta converted to seconds, for example a one-hour delta gives
                     // 3600. If no rule covers now, the offset stays 0.
                     m_DSTOffset = Convert.ToInt32(adjustmentRules.DaylightDelta.TotalSeconds); 
                 }
            }
        }

        /// <summary>
        /// Resets the gateway.
        /// </summary>
        public void ResetGateway()
        {
            // Marks a gateway reset so that MapToAttributs sends the RESET attribute with value 1.
            ResetController = 1;
        }

        /// <summary>
        /// Resets all routers.
        /// </summary>
        public void ResetAllRouters()
        {
            // Marks a reset of all routers so that MapToAttributs sends the RESET attribute with
            // value 2.
            ResetController = 2;
        }

        /// <summary>
        /// Jsons the serialization.
        /// </summary>
        /// <returns>System.String.</returns>
        /// <exception cref="Exception">XDHSP_ZigbeeMiscControl:JsonSerialization failed.</exception>
        public string JsonSerialization()
        {
            string sJson = string.Empty;
            try
            {
                using (MemoryStream stream1 = new MemoryStream())
                {
                    // Uses the runtime type, so a derived instance is written with its own
                    // contract.
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(GetType());
                    ser.WriteObject(stream1, this);
                    sJson = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (Exception ex) { throw new Exception("XDHSP_ZigbeeMiscControl:JsonSerialization failed: ", ex); }
            return sJson;
        }

        /// <summary>
        /// Jsons the deserialization.
        /// </summary>
        /// <param name="jsonString">The json string.</param>
        /// <returns>XDHSP_ZigbeeMiscControl.</returns>
        /// <exception cref="Exception">XDHSP_ZigbeeMiscControl:JsonDeserialization failed.</exception>
        public static XDHSP_ZigbeeMiscControl JsonDeserialization(string jsonString)
        {
            XDHSP_ZigbeeMiscControl login = null;
            try
            {
                // The buffer is sized from the UTF-8 byte count and filled from the whole string.
                // A null string throws, and the exception is wrapped below.
                Byte[] bytes = new Byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, bytes, 0);
                using (MemoryStream stream1 = new MemoryStream(bytes))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(XDHSP_ZigbeeMiscControl));
                    // The constructor and Init do not run, so members missing from the JSON keep
                    // their type defaults: ResetController is 0 rather than 0xFF, and the time and
                    // offsets are 0 rather than the host values.
                    login = (XDHSP_ZigbeeMiscControl)ser.ReadObject(stream1);
                }
            }
            catch (Exception ex) { throw new Exception("XDHSP_ZigbeeMiscControl:JsonDeserialization failed: ", ex); }
            return login;
        }

        /// <summary>
        /// Gets the total message item count.
        /// </summary>
        /// <returns>System.Int32.</returns>
        protected override int GetMessageItemCT()
        {
            // The message is a single item, so the index parameters of the mapping methods are not
            // used.
            return 1;
        }

        /// <summary>
        /// Map attributes from build data buffer
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="oData"></param>
        /// <param name="iIndex"></param>
        /// <returns>bool.</returns>
        /// <exception cref="Exception">XDHSP_ZigbeeMiscControl:MapFromAttributs failed.</exception>
        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bReturns = true;
            try
            {
                // The transaction ID is decoded and the method returns at once, so ID 0xF000 never
                // reaches the enum switch.
                if (0xF000 == ID)
                {
                    byte[] btData = (byte[])oData;
                    object ob = TransactionID;
                    DeSerialize(ref btData, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref ob);
                    TransactionID = Convert.ToUInt32(ob);
                    bReturns = true;
                    return bReturns;
                }

                // An ID that matches no case falls through and returns true, and no field changes.
                eZigbeeMiscControlAttributes attribute = (eZigbeeMiscControlAttributes)ID;

                switch (attribute)
                {
                    case eZigbeeMiscControlAttributes.ESGIP_CONTROL_DST_OFFSET:
                        byte[] btData2 = (byte[])oData;
                        object ob2 = this.m_DSTOffset;
                        // Four bytes (the size of int) are decoded as a signed offset in seconds.
                        DeSerialize(ref btData2, Marshal.SizeOf(this.m_DSTOffset), this.m_DSTOffset.GetType(), ref ob2);
                        this.m_DSTOffset = Convert.ToInt32(ob2);
                        bReturns = true;
                        break;
                    case eZigbeeMiscControlAttributes.ESGIP_CONTROL_RESET:
                        byte[] btData3 = (byte[])oData;
                        byte bNull = 0;
                        object ob3 = bNull;
                        // One byte is decoded. bReturns is not set in this case, but it already
                        // holds true.
                        DeSerialize(ref btData3, Marshal.SizeOf(bNull), bNull.GetType(), ref ob3);
                        ResetController = Convert.ToByte(ob3);
                        break;
                    case eZigbeeMiscControlAttributes.ESGIP_CONTROL_UTC_OFFSET:
                        byte[] btData4 = (byte[])oData;
                        object ob4 = this.m_UTCOffset;
                        // Four bytes are decoded as a signed UTC offset in seconds.
                        DeSerialize(ref btData4, Marshal.SizeOf(this.m_UTCOffset), this.m_UTCOffset.GetType(), ref ob4);
                        this.m_UTCOffset = Convert.ToInt32(ob4);
                        bReturns = true;
                        break;
                    case eZigbeeMiscControlAttributes.ESGIP_CONTROL_UTC_TIME:
                        byte[] btData5 = (byte[])oData;
                        object ob5 = m_SetControllerTime;
                        // Four bytes are decoded as the raw ZCL time. It is stored without
                        // conversion, and ControllerTimeNow converts it when read.
                        DeSerialize(ref btData5, Marshal.SizeOf(m_SetControllerTime), this.m_SetControllerTime.GetType(), ref ob5);
                        this.m_SetControllerTime = Convert.ToUInt32(ob5);
                        bReturns = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                bReturns = false;
                throw new Exception("XDHSP_ZigbeeMiscControl:MapFromAttributs failed: ", ex);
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
        /// <exception cref="Exception">XDHSP_ZigbeeMiscControl:MapToAttributs failed.</exception>
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bReturns = true;
            try
            {
                // Each case sets both the value and its wire type, and the two must agree. The
                // offsets are signed 32-bit, the time is unsigned 32-bit and the reset code is an
                // 8-bit bitmap.
                eZigbeeMiscControlAttributes attribute = (eZigbeeMiscControlAttributes)ID;


                switch (attribute)
                {
                    case eZigbeeMiscControlAttributes.ESGIP_CONTROL_DST_OFFSET:
                        oData = this.m_DSTOffset;
                        AType = eAttributeTypes.ZCL_INT32S_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeMiscControlAttributes.ESGIP_CONTROL_RESET:
                        // 0xFF means no reset is pending, so the method returns false, which
                        // leaves the RESET attribute out of the outgoing message.
                        if (ResetController == 0xFF)
                            return false;
                        oData = ResetController;
                        AType = eAttributeTypes.ZCL_BITMAP8_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeMiscControlAttributes.ESGIP_CONTROL_UTC_OFFSET:
                        oData = this.m_UTCOffset;
                        AType = eAttributeTypes.ZCL_INT32S_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeMiscControlAttributes.ESGIP_CONTROL_UTC_TIME:
                        oData = this.m_SetControllerTime;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;
                    default:
                        // An ID outside the four attributes returns false, and oData and AType
                        // stay unchanged.
                        bReturns = false;
                        break;
                }

            }
            catch (Exception ex)
            {
                bReturns = false;
                throw new Exception("XDHSP_ZigbeeMiscControl:MapToAttributs failed: ", ex);
            }
            // True means oData and AType were filled for this ID.
            return bReturns;
        }


    }
}
