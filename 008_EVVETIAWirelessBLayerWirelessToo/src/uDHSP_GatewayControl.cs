/*
 * Builds a gateway control command that defaults to a clock sync carrying the current UTC time and
 * the local zone's standard offset, abbreviation and daylight-saving rule. Init fills these from
 * the machine's zone at construction, and SetTimeZone refills them from a chosen TimeZoneInfo.
 * SetTimeZone turns that zone's adjustment rule into concrete start and end times through
 * GetAdjustmentDate. MapToAttributs hands out one attribute per call and uses SelectedCommand to
 * decide which IDs yield data. MapFromAttributs reads the transaction ID and the command code back
 * from raw bytes, and the same state round-trips through DataContract JSON.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    [DataContract(Name = "uDHSP_GatewayControl")]
    public class uDHSP_GatewayControl : uDHSP
    {
        #region Enumerations

        /// <summary>
        /// Command codes sent in the control attribute. Sync_Clock is zero, so it is also the value
        /// of a fresh field. Reboot and Reset_To_Factory need more than eight bits, which is why
        /// the control attribute goes out as a 16-bit value.
        /// </summary>
        public enum eCommandTypeMasks
        {
            Sync_Clock = 0x00,
            Gateway_Identify = 0x01,
            Gateway_Status = 0x02,
            Device_Status = 0x04,
            Firmware_Store_Status = 0x08,
            Event_Log = 0x10,
            SetCommunicationState = 0x20,
            PasswordRecoveryMode = 0x40,
            Reboot = 0x4000,
            Reset_To_Factory = 0x8000
        };

        /// <summary>
        /// Attribute IDs this message can carry; ClassAttributeEnumType returns all of them, and
        /// MapToAttributs decides per command which ones yield data.
        /// </summary>
        public enum eGatewayControlAttributes
        {
            ESGIP_CONTROL_GATEWAY_CONTROL = 0x0200,
            ESGIP_CONTROL_RESET_TOKEN = 0x0201,
            ESGIP_CONTROL_SET_GATEWAY_CLOCK = 0x0202,
            ESGIP_CONTROL_UTC_OFFSET = 0x0203,
            ESGIP_CONTROL_DST_YEAR = 0x0204,
            ESGIP_CONTROL_DST_START_TIME = 0x0205,
            ESGIP_CONTROL_DST_END_TIME = 0x0206,
            ESGIP_CONTROL_TIME_ZONE = 0x0207,
            ESGIP_CONTROL_DTS_OFFSET = 0x0208
        };

        #endregion
        #region Internal Members
        private eCommandTypeMasks m_eCommandTypeMasks;
        /// <summary>
        /// The clock and DST times below hold values from DHSP.ConvertDateTimeToZCL, while the
        /// offsets hold seconds.
        /// </summary>
        private uint m_SetGatewayClock;
        /// <summary>
        /// Holds a signed seconds offset in unsigned form: a zone five hours behind UTC gives
        /// -18000, stored as 4294949296. MapToAttributs tags it as a signed 32-bit attribute, which
        /// matches that two's-complement form.
        /// </summary>
        private uint m_UTCOffset;
        /// <summary>
        /// Zero means the zone has no daylight saving; the DST start, end and offset fields are
        /// then left holding whatever they held before.
        /// </summary>
        private ushort m_DSTYear;
        private uint m_DSTStartTime;
        private uint m_DSTEndTime;
        private string m_TimeZoneAbbreviation = string.Empty;
        private ushort m_DTSOffset;
        #endregion

        #region Public Methods

        public uDHSP_GatewayControl(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech) : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);

            // The wall clock is captured in UTC; only the offset and DST fields below depend on
            // the local zone.
            this.SelectedCommand = eCommandTypeMasks.Sync_Clock;
            DateTime localTime = DateTime.UtcNow;
            m_SetGatewayClock = DHSP.ConvertDateTimeToZCL(localTime);
            DateTime currentDate = TimeZone.CurrentTimeZone.ToLocalTime(localTime);
            TimeSpan currentOffset = TimeZone.CurrentTimeZone.GetUtcOffset(currentDate);
            DaylightTime daylight = TimeZone.CurrentTimeZone.GetDaylightChanges(currentDate.Year);
            // BaseUtcOffset is the standard offset without daylight saving; the daylight shift
            // travels separately in m_DTSOffset.
            m_UTCOffset = (uint)(int)TimeZoneInfo.Local.BaseUtcOffset.TotalSeconds;
            // Keeps only the uppercase ASCII letters of the standard name, so "Central Standard
            // Time" becomes "CST"; a name with no such letters yields an empty string.
            m_TimeZoneAbbreviation = new string(TimeZone.CurrentTimeZone.StandardName.Where(c => (c >= 'A' && c <= 'Z')).ToArray());
            if (TimeZoneInfo.Local.SupportsDaylightSavingTime)
            {
                m_DSTYear = (ushort)DateTime.Now.Year;
                m_DSTStartTime = DHSP.ConvertDateTimeToZCL(daylight.Start);
                m_DSTEndTime = DHSP.ConvertDateTimeToZCL(daylight.End);
                // Delta is the daylight shift in seconds, e.g. a one-hour shift gives 3600.
                m_DTSOffset = (ushort)(daylight.Delta.TotalSeconds);
            }
            else
            {
                m_DSTYear = 0;
            }
        }

        public void SetTimeZone(TimeZoneInfo timeZoneInfo)
        {
            //set time command
            this.SelectedCommand = eCommandTypeMasks.Sync_Clock;
            // Resets the command to Sync_Clock and restamps the clock, so calling this replaces
            // any other command selected earlier.
            m_SetGatewayClock = DHSP.ConvertDateTimeToZCL(DateTime.UtcNow);
            // Offset and abbreviation are derived exactly as in Init, but from the given zone
            // instead of the machine's.
            m_UTCOffset = (uint)(int)timeZoneInfo.BaseUtcOffset.TotalSeconds;
            m_TimeZoneAbbreviation = new string(timeZoneInfo.StandardName.Where(c => (c >= 'A' && c <= 'Z')).ToArray());
            // The DST year is the current year as seen in the target zone, which can differ from
            // the local year around the turn of the year.
            var targetYear = TimeZoneInfo.ConvertTime(DateTime.Now, timeZoneInfo).Year;
            // Takes the first adjustment rule whose date range covers that year; with no such rule
            // the zone is sent as having no daylight saving even if it supports it.
            var currentAdjRule = timeZoneInfo.GetAdjustmentRules().FirstOrDefault(r => r.DateStart.Year <= targetYear && r.DateEnd.Year >= targetYear);
            if (timeZoneInfo.SupportsDaylightSavingTime && currentAdjRule != null)
            {
                // GetAdjustmentDate turns the rule's transition into a date in the target year,
                // and DateTimeWithZone attaches the zone's standard offset. The .DateTime below
                // takes back the unchanged wall-clock value for conversion.
                var daylightStartDate = DateTimeWithZone(GetAdjustmentDate(currentAdjRule.DaylightTransitionStart, targetYear), timeZoneInfo);
                var daylightEndDate = DateTimeWithZone(GetAdjustmentDate(currentAdjRule.DaylightTransitionEnd, targetYear), timeZoneInfo);
                m_DSTYear = (ushort)targetYear;
                m_DSTStartTime = DHSP.ConvertDateTimeToZCL(daylightStartDate.DateTime);
                m_DSTEndTime = DHSP.ConvertDateTimeToZCL(daylightEndDate.DateTime);
                m_DTSOffset = (ushort)((currentAdjRule.DaylightDelta).TotalSeconds);
            }
            else
            {
                m_DSTYear = 0;
            }
        }

        [DataMember(Name = "GatewayControlType")]
        public eCommandTypeMasks SelectedCommand
        {
            set
            {
                m_eCommandTypeMasks = value;
            }
            get
            {
                return m_eCommandTypeMasks;
            }
        }

        /// <summary>
        /// Not stored: each read returns the current local time in ZCL form, so a mapped or
        /// serialized token reflects the moment it is read. Any assigned value, including one from
        /// JSON, is dropped.
        /// </summary>
        [DataMember(Name = "ResetToken", EmitDefaultValue = false)]
        public uint ResetToken
        {
            set 
            { 
            }
            get 
            {
                return DHSP.ConvertDateTimeToZCL(DateTime.Now);
            }
        }

        [DataMember(Name = "SetGatewayClock", EmitDefaultValue = false)]
        public uint SetGatewayClock
        {
            set 
            { 
                m_SetGatewayClock = value;
            }
            get 
            { 
                return m_SetGatewayClock;
            }
        }

        [DataMember(Name = "UTCOffset", EmitDefaultValue = false)]
        public uint UTCOffset
        {
            set 
            {
                m_UTCOffset = value;
            }
            get 
            { 
                return m_UTCOffset; 
            }
        }

        /// <summary>
        /// EmitDefaultValue=false here and on the other members drops zero values from the JSON, so
        /// a zone without daylight saving serializes without DSTYear.
        /// </summary>
        [DataMember(Name = "DSTYear", EmitDefaultValue = false)]
        public ushort DSTYear
        {
            set
            {
                m_DSTYear = value;
            }
            get
            {
                return m_DSTYear;
            }
        }

        /// <summary>
        /// Private, but its DataMember attribute still makes DataContract serialization write and
        /// read it.
        /// </summary>
        [DataMember(Name = "DSTStartTime", EmitDefaultValue = false)]
        private uint DSTStartTime 
        {
            set
            {
                m_DSTStartTime = value;
            }
            get
            {
                return m_DSTStartTime;
            }
        }

        [DataMember(Name = "DSTEndTime", EmitDefaultValue = false)]
        public uint DSTEndTime 
        {
            set
            {
                m_DSTEndTime = value;
            }
            get
            {
                return m_DSTEndTime;
            }
        }

        [DataMember(Name = "TimeZone", EmitDefaultValue = false)]
        public string TimeZoneAbbreviation
        {
            set
            {
                m_TimeZoneAbbreviation = value;
            }
            get
            {
                return m_TimeZoneAbbreviation;
            }
        }

        [DataMember(Name = "DTSOffset", EmitDefaultValue = false)]
        public ushort DTSOffset 
        {
            set
            {
                m_DTSOffset = value;
            }
            get
            {
                return m_DTSOffset;
            }
        }

        /// <summary>
        /// Enum.GetValues returns the IDs sorted by value, 0x0200 through 0x0208.
        /// </summary>
        protected override Array ClassAttributeEnumType()
        {
            eGatewayControlAttributes eEnum = new eGatewayControlAttributes();
            return Enum.GetValues(eEnum.GetType());
        }

        /// <summary>
        /// Writes every DataMember through DataContractJsonSerializer into memory and decodes the
        /// bytes as UTF-8; any failure is rethrown wrapped with this class name.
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
                throw new Exception("uDHSP_GatewayControl:JsonSerialization failed: ", ex);
            }
            return (jsonString);
        }

        /// <summary>
        /// The serializer builds the object without running the constructor, so Init and field
        /// initializers are skipped. Members missing from the JSON stay zero or null: a missing
        /// GatewayControlType means Sync_Clock, and a missing TimeZone leaves the abbreviation
        /// null.
        /// </summary>
        public static uDHSP_GatewayControl JsonDeserialization(string jsonString)
        {
            uDHSP_GatewayControl inputControl = null;

            try
            {
                // A null string throws here and surfaces wrapped in the exception below.
                byte[] bytes = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, bytes, 0);
                using (MemoryStream stream1 = new MemoryStream(bytes))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(uDHSP_GatewayControl));
                    inputControl = (uDHSP_GatewayControl)ser.ReadObject(stream1);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_GatewayControl:JsonDeserialization failed: ", ex);
            }
            return (inputControl);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Reads a two-byte value from the attribute payload through uDHSP.DeSerialize; the boxed
        /// zero ushort only tells DeSerialize which type to produce.
        /// </summary>
        private void MapOnWhichCommand(object oData)
        {
            //Get the Command to tell on which one the Gateway should operate
            byte[] bData = (byte[])oData;
            ushort bySelectedCommand = 0;
            object[] oET = new object[1];
            oET[0] = (object)bySelectedCommand;
            uDHSP.DeSerialize(ref bData, 2, oET[0].GetType(), ref oET[0]);
            bySelectedCommand = Convert.ToUInt16(oET[0]);
            // The cast accepts any number; a code that matches no member makes MapToAttributs
            // return false for every ID.
            SelectedCommand = (eCommandTypeMasks)bySelectedCommand;
        }

        protected override int GetMessageItemCT()
        {
            return (1);
        }

        /// <summary>
        /// Handles only the transaction ID (0xF000) and the control attribute; other IDs are
        /// ignored and still return true. Failures are rethrown wrapped rather than returned as
        /// false.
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
                            // The size passed is the byte size of TransactionID's type, and its
                            // current value only supplies the type to decode into.
                            uDHSP.DeSerialize(ref bData, Marshal.SizeOf(TransactionID), oET[0].GetType(), ref oET[0]);
                            TransactionID = Convert.ToUInt32(oET[0]);
                            lbRetVal = true;
                            break;
                        }//TransactionID
                    case (ushort)eGatewayControlAttributes.ESGIP_CONTROL_GATEWAY_CONTROL:
                        MapOnWhichCommand(oData);
                        break;
                }
            }
            catch (Exception ex)
            {
                lbRetVal = false;
                throw new Exception("DHSP_GatewayControl:MapFromAttributs failed: ", ex);
            }
            return (lbRetVal);
        }

        /// <summary>
        /// Called with one attribute ID at a time; returns false when that ID carries nothing for
        /// the selected command. The outputs are reset first, so IDs that no branch handles come
        /// back null.
        /// </summary>
        protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool lbRetVal = true;
            oData = default(object);
            AType = default(eAttributeTypes);

            try
            {
                if (ID == (ushort)eGatewayControlAttributes.ESGIP_CONTROL_GATEWAY_CONTROL)
                {
                    // This byte form keeps only the low eight bits, so Reboot (0x4000) would give
                    // 0. Each command branch below that accepts the control ID replaces it with
                    // the full 16-bit value.
                    byte bTemp = (byte)SelectedCommand;
                    oData = (object)bTemp;
                    AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                }
                switch (SelectedCommand)
                {
                    // Factory reset and reboot both send the command code plus a reset token
                    // stamped at the moment of mapping.
                    case (eCommandTypeMasks.Reset_To_Factory):
                        switch ((eGatewayControlAttributes)ID)
                        {
                            case (eGatewayControlAttributes.ESGIP_CONTROL_GATEWAY_CONTROL):
                                ushort SelectedCommandValue = (ushort)SelectedCommand;
                                oData = (ushort)SelectedCommandValue;
                                AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                                break;
                            case (eGatewayControlAttributes.ESGIP_CONTROL_RESET_TOKEN):
                                oData = ResetToken;
                                AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                                break;
                            default:
                                lbRetVal = false;
                                break;
                        }
                        break;
                    // Clock sync carries the seven time attributes; the control ID is not among
                    // them and falls to the default.
                    case (eCommandTypeMasks.Sync_Clock):
                        switch ((eGatewayControlAttributes)ID)
                        {
                            case (eGatewayControlAttributes.ESGIP_CONTROL_SET_GATEWAY_CLOCK):
                                oData = SetGatewayClock;
                                AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                                break;
                            // UTCOffset and the DST year and offset are held unsigned but tagged
                            // with signed ZCL types; m_UTCOffset shows how a negative offset is
                            // carried.
                            case (eGatewayControlAttributes.ESGIP_CONTROL_UTC_OFFSET):
                                oData = UTCOffset;
                                AType = eAttributeTypes.ZCL_INT32S_ATTRIBUTE_TYPE;
                                break;
                            case (eGatewayControlAttributes.ESGIP_CONTROL_DST_YEAR):
                                oData = DSTYear;
                                AType = eAttributeTypes.ZCL_INT16S_ATTRIBUTE_TYPE;
                                break;
                            case (eGatewayControlAttributes.ESGIP_CONTROL_DST_START_TIME):
                                oData = DSTStartTime;
                                AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                                break;
                            case (eGatewayControlAttributes.ESGIP_CONTROL_DST_END_TIME):
                                oData = DSTEndTime;
                                AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                                break;
                            // Sent as the raw UTF-8 bytes of the abbreviation.
                            case (eGatewayControlAttributes.ESGIP_CONTROL_TIME_ZONE):
                                oData = Encoding.UTF8.GetBytes(TimeZoneAbbreviation);
                                AType = eAttributeTypes.ZCL_CHAR_STRING_ATTRIBUTE_TYPE;
                                break;
                            case (eGatewayControlAttributes.ESGIP_CONTROL_DTS_OFFSET):
                                oData = DTSOffset;
                                AType = eAttributeTypes.ZCL_INT16S_ATTRIBUTE_TYPE;
                                break;
                            default:
                                lbRetVal = false;
                                break;
                        }
                        break;
                    case (eCommandTypeMasks.Reboot):
                        switch ((eGatewayControlAttributes)ID)
                        {
                            case (eGatewayControlAttributes.ESGIP_CONTROL_GATEWAY_CONTROL):
                                ushort iSelectedCommand = (ushort)SelectedCommand;
                                oData = (ushort)iSelectedCommand;
                                AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                                break;
                            case (eGatewayControlAttributes.ESGIP_CONTROL_RESET_TOKEN):
                                oData = ResetToken;
                                AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                                break;
                            default:
                                lbRetVal = false;
                                break;
                        }
                        break;
                    // These status-style commands carry only the control code; every other ID
                    // returns false.
                    case (eCommandTypeMasks.Gateway_Identify):
                    case (eCommandTypeMasks.Gateway_Status):
                    case (eCommandTypeMasks.Device_Status):
                    case (eCommandTypeMasks.Firmware_Store_Status):
                    case (eCommandTypeMasks.Event_Log):
                    case (eCommandTypeMasks.SetCommunicationState):
                    case (eCommandTypeMasks.PasswordRecoveryMode):
                        if (ID == (ushort)eGatewayControlAttributes.ESGIP_CONTROL_GATEWAY_CONTROL)
                        {
                            ushort iSelectedCommand = (ushort)SelectedCommand;
                            oData = (ushort)iSelectedCommand;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        }
                        else
                        {
                            lbRetVal = false;
                        }
                        break;
                    default:
                        lbRetVal = false;
                        break;
                };
            }
            catch (Exception ex)
            {
                lbRetVal = false;
                throw new Exception("uDHSP_GatewayControl:MapToAttributs failed: ", ex);
            }
            return (lbRetVal);
        }

        /// <summary>
        /// Pairs a wall-clock value with the zone's standard offset, whether or not daylight saving
        /// is in force at that moment.
        /// </summary>
        private DateTimeOffset DateTimeWithZone(DateTime dateTime, TimeZoneInfo timeZone)
        {
            DateTimeOffset dateWithOffset = new DateTimeOffset(dateTime, timeZone.BaseUtcOffset);
            return dateWithOffset;
        }

        /// <summary>
        /// Turns a rule's transition into a date in the given year. Fixed rules use their month and
        /// day directly; floating rules pick the Nth given weekday of the month, with week 5
        /// meaning the last one.
        /// </summary>
        public static DateTime GetAdjustmentDate(TimeZoneInfo.TransitionTime transitionTime, int year)
        {
            if (transitionTime.IsFixedDateRule)
                return new DateTime(year, transitionTime.Month, transitionTime.Day,
                  transitionTime.TimeOfDay.Hour, transitionTime.TimeOfDay.Minute, transitionTime.TimeOfDay.Second);
            {
                // floating rule
                var calendar = CultureInfo.CurrentCulture.Calendar;
                // Day of the month on which the requested week starts: week 1 starts on day 1,
                // week 2 on day 8, and so on.
                var firstDayOfWeek = transitionTime.Week * 7 - 6;
                var firstDayOfMonthDayOfWeek = (int)calendar.GetDayOfWeek(new DateTime(year, transitionTime.Month, 1));
                var transitionDay = (int)transitionTime.DayOfWeek;

                // Adds the days from that start to the next matching weekday. For example, the
                // second Sunday in a month whose 1st is a Friday: the start day is 8, Sunday (0)
                // is before Friday (5), so the result is 8 + (7 - 5 + 0) = 10.
                var resultDay = firstDayOfWeek +
                  (transitionDay < firstDayOfMonthDayOfWeek
                  ? (7 - firstDayOfMonthDayOfWeek + transitionDay)
                  : (transitionDay - firstDayOfMonthDayOfWeek));
                // Week 5 can run past the month end; stepping back a week gives the last such
                // weekday. In a 31-day month starting on a Tuesday, the last Sunday is 29 + 5 =
                // 34, minus 7 = 27.
                if (resultDay > calendar.GetDaysInMonth(year, transitionTime.Month))
                    resultDay -= 7;

                return new DateTime(year, transitionTime.Month, resultDay,
                  transitionTime.TimeOfDay.Hour, transitionTime.TimeOfDay.Minute, transitionTime.TimeOfDay.Second);
            }
        }

        #endregion
    }
}
