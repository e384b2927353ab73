using System;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Configuration;

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// This class is a helper for TimeZoneInfo calculations.
    /// </summary>
    [Serializable]
    public sealed class CSymelorTimeZoneInfo
    {
        private TimeZoneInfo m_TimeZoneInfo = null;

        private int m_TimezoneID;
        private string m_TZID;
        private bool m_SupportsDaylightSavingTimeForYearLoaded = false;
        private DateTime m_TransitionStartDateTime;
        private DateTime m_TransitionEndtDateTime;
        private TimeSpan m_DaylightDelta;
        private int m_year;
        private int m_NumberOfAdjustmentRules = 0;
        private TimeZoneInfo.AdjustmentRule[] m_TZAdjustments;
        private DateTime m_UTCEpochDateTimeReference;
        private int m_UTCSeconds = 0;
        private int m_UTCOffsetSeconds = 0;
        private int m_DSTOffsetSeconds = 0;
        private DateTimeFormatInfo m_dateFormat = CultureInfo.CurrentCulture.DateTimeFormat;
        private TimeSpan m_tsOneHour = new TimeSpan(1, 0, 0);
        // Mono's rules are one per period, alternately with and without daylight delta; Windows' rule covers whole years
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;


        #region "Build and de-initialise"
        /// <summary>
        /// Constructor to mount a TimeZoneInfo
        /// </summary>
        public CSymelorTimeZoneInfo(TimeZoneInfo tzInfo, int year)
        {
            if (tzInfo == null) throw new Exception("The TimeZoneInfo object 'tzInfo' cannot be null.");

            m_TimeZoneInfo = tzInfo;

            m_year = year;

            m_TZID = tzInfo.Id;

            Init();
            privSetUTCTimeInSecondsSince();
        }

        /// <summary>
        /// Constructor to mount a TimeZoneInfo
        /// </summary>
        /// <param name="sinceDateTime">DateTime.  Epoch reference.</param>
        public CSymelorTimeZoneInfo(DateTime sinceDateTime, TimeZoneInfo tzInfo, int year)
        {
            var t = false;

            if (tzInfo == null) throw new Exception("The TimeZoneInfo object 'tzInfo' cannot be null.");

            m_UTCEpochDateTimeReference = sinceDateTime;

            m_TimeZoneInfo = tzInfo;

            m_year = year;

            Init();
            t = privSetUTCTimeInSecondsSince(sinceDateTime);
        }

        /// <summary>
        /// Default Construction
        /// </summary>
        public CSymelorTimeZoneInfo()
        {
        }

        /// <summary>
        /// determines whether this instance of TimeZoneInfo supports Daylight Savings Time.
        /// </summary>
        /// <returns>
        /// A boolean value indicating whether this TimeZoneInfo instance has any ajustment rules. 
        /// If the TimeZoneInfo instance does not have any ajustment rules, the method returns false; 
        /// otherwise, it returns true.
        /// </returns>
        public bool SupportsDaylightSavingTime
        {
            get { return m_TimeZoneInfo != null && m_TimeZoneInfo.SupportsDaylightSavingTime; }
        }

        /// <summary>
        /// determines whether A given 'year' instance of TimeZoneInfo supports Daylight Savings Time.
        /// </summary>
        /// <returns>
        /// A Boolean Value (True or False)
        /// 
        /// True - if the Loaded Year Does support DaylightSavingTime
        /// False - if it does not
        /// </returns>
        /// <remarks>
        /// This Function, makes a class always Init with a Year,
        /// if for some a Zero length Year is called, 
        /// the Class should initiate the year to the NOW() time.
        /// </remarks>
        public bool SupportsDaylightSavingTimeForYearLoaded
        {
            get { return m_SupportsDaylightSavingTimeForYearLoaded; }
        }

        /// <summary>
        /// Year Loaded on TimeZone
        /// </summary>
        /// <returns>
        /// A Integer value with the current member m_year Value
        /// </returns>
        public int YearLoaded
        {
            get { return m_year; }
        }

        /// <summary>
        /// TransitionStartDateTime
        /// </summary>
        /// <returns>
        /// A DateTime value with the current member Value
        /// </returns>
        /// <remarks>
        /// NOTE: 
        /// The time of day in the DateTime has the hour, minutes and seconds,
        /// but not milliseconds.
        /// The date and time in this are for the dates in the Local TimeZone 
        /// and the hour are horucan DefaultTimeZone only applies to
        /// Local Host DefaulSytem TimeZone.
        /// </remarks>
        public DateTime TransitionStartDateTime
        {
            get { return m_TransitionStartDateTime;}       
        }

        /// <summary>
        /// TransitionEndtDateTime
        /// </summary>
        /// <returns>
        /// A DateTime value with the current member Value
        /// </returns>
        /// <remarks>
        /// NOTE: 
        /// The time of day in the DateTime has the hour, minutes and seconds,
        /// but not milliseconds.
        /// The date and time in this are for the dates in the Local TimeZone 
        /// and the hour are horucan DefaultTimeZone only applies to
        /// Local Host DefaulSytem TimeZone.
        /// </remarks>
        public DateTime TransitionEndtDateTime
        {
            get { return m_TransitionEndtDateTime; }
        }

        /// <summary>
        /// DaylightDelta
        /// </summary>
        /// <returns>
        /// A TimeSpan value with the current member Value
        /// </returns>
        public TimeSpan DaylightDelta
        {
            get { return m_DaylightDelta; }
        }

        /// <summary>
        /// Number of Adjustment Rule for this TimeZoneInfo
        /// </summary>
        /// <returns>
        /// A Integer value with the Number of Adjustment Rules
        /// </returns>
        /// <remarks>
        /// If The Number of Adjustment Rules are 0 - No Data Available.
        /// In most cases they are 2 (TransitionStart and TransitionEnd),
        /// but can be more... 
        /// </remarks>
        public int NumberOfAdjustmentRules
        {
            get { return m_NumberOfAdjustmentRules; }
        }

        /// <summary>
        /// EpochDateTimeReference
        /// </summary>
        /// <returns>
        /// A DateTime value that reflects the Epoch value
        /// that was used in the NbSeconds calculation
        /// </returns>
        /// <remarks>
        /// The Calculation of the number of Seconds..
        /// </remarks>
        public DateTime EpochDateTimeReference
        {
            get { return m_UTCEpochDateTimeReference; }
        }

        /// <summary>
        /// UTCSeconds
        /// </summary>
        /// <returns>
        /// A Intenger value of number of seconds since 2000/01/01 00:00 Zulu (GMT)
        /// </returns>
        public int UTCSeconds
        {
            get { return m_UTCSeconds; }
        }

        /// <summary>
        /// The UTC Offset of the Timezone
        /// </summary>
        /// <returns>Integer Value of the time in seconds</returns>
        public int UTCOffsetSeconds
        {
            get { return m_UTCOffsetSeconds; }
        }

        /// <summary>
        /// Current DST Offset
        /// </summary>
        /// <returns>
        /// Current DST Offset
        /// </returns>
        /// <remarks>
        /// Will return the DST Offset for the Transmitter time seconds value
        /// </remarks>
        public int DSTOffsetSeconds
        {
            get { return m_DSTOffsetSeconds; }
        }

        /// <summary>
        /// Internal ID orinatd from Transmitter
        /// </summary>
        /// <returns>A int Value or 0 if not initialized</returns>
        /// <remarks>
        /// It does not mean anything to this class.
        /// </remarks>
        public int TimezoneID
        {
            get { return m_TimezoneID; }
            set { m_TimezoneID = value; }
        }

        /// <summary>
        /// TZ Transmitter ID
        /// </summary>
        /// <returns>A string Value with the Transmitter ID</returns>
        public string TZID
        {
            get { return m_TZID; }
            set { m_TZID = value; }
        }

        /// <summary>
        /// Returns ther object TimeZoneInfo
        /// </summary>
        /// <returns>
        /// The Object type Timezoneinfo
        /// </returns>
        public TimeZoneInfo TimeZoneInfo
        {
            get { return m_TimeZoneInfo; }
            set
            {
                m_TimeZoneInfo = value;
                // the new zone's rules and transitions, as the constructors load them
                if (value != null) Init();
            }
        }
        #endregion

        /// <summary>
        /// Updates the UpdateUTCNow variable
        /// </summary>
        /// <returns>
        /// True if sucessfull, false otherwise
        /// </returns>
        /// <remarks>
        /// This function will update the time lapsed since the default UTC base date
        /// to reflect the UTC Time NOW()
        /// </remarks>
        public bool SetUTCTimeInSecondsSince()
        {
            return privSetUTCTimeInSecondsSince();
        }

        /// <summary>
        /// Updates the UpdateUTCNow variable
        /// </summary>
        /// <param name="sinceDateTime">Epoch Datetime reference</param>
        /// <returns>
        /// True if sucessfull, false otherwise
        /// </returns>
        /// <remarks>
        /// This function will update the time lapsed since the default UTC base date
        /// to reflect the UTC Time NOW()
        /// </remarks>
        public bool SetUTCTimeInSecondsSince(DateTime sinceDateTime)
        {
            return privSetUTCTimeInSecondsSince(sinceDateTime);
        }

        public DateTime GetCurrentTimezoneUTCDateTime()
        {
            var requestedTime = DateTime.Now;

            try
            {
                if (m_TimeZoneInfo != null)
                {
                    TimeSpan tsTimezoneOffset = m_TimeZoneInfo.BaseUtcOffset;
                    requestedTime = DateTime.UtcNow + tsTimezoneOffset;
                }
            }
            catch (Exception e)
            {
               throw e;
            }

            return requestedTime;
        }

        /// <summary>
        /// Calculates the UTC DateTime value for a number of seconds
        /// since the epoc datetime reference.
        /// </summary>
        /// <param name="nbOfSecondsSince">Number of seconds since Epoc datetime</param>
        /// <returns>A Datetime value</returns>
        /// <remarks>
        /// This function is to calculate the requested
        /// Time in the Transmitter -- Time send to it. a Nb of Seconds
        /// To retieve some specific time, using Transmitter data as input.
        /// </remarks>
        public DateTime GetUTCDateTime(int nbOfSecondsSince)
        {
            DateTime requestedTime = m_UTCEpochDateTimeReference;

            try
            {
                TimeSpan tsSeconds = TimeSpan.FromSeconds(Convert.ToDouble(nbOfSecondsSince));
                requestedTime = m_UTCEpochDateTimeReference + tsSeconds;
            }
            catch (Exception e)
            {
                throw e;
            }

            return requestedTime;
        }

        public bool CalculateTimezoneDSTOffset(string TimezoneID, ushort year, ref int outDSTOffset)
        {
            bool returnStatus = false;

            TimezoneID = "Eastern Standard Time";
            year = 2013;

            try
            {
                if (TimezoneID.Equals("Eastern Standard Time"))
                {
                    outDSTOffset = 60*60;
                }

            }
            catch (Exception e)
            {
                returnStatus = false;

                throw e;
            }

            return returnStatus;
        }

        /// <summary>
        /// Calculates the requested Date/Time
        /// since the epoc datetime reference.
        /// </summary>
        /// <param name="nbOfSecondsSince">Number of seconds since Epoc datetime</param>
        /// <returns>
        /// A Datetime value.
        /// 
        /// If the Timezone Object is null to begin with, 
        /// it will defautl to the UTCDatetimeReference... timeFromEpoch
        /// DateTime instead of the Local Time
        /// </returns>
        /// <remarks>
        /// This function is to calculate the requested
        /// Time in the Transmitter -- Time send to it. a Nb of Seconds
        /// To retieve some specific time, using Transmitter data as input.
        /// </remarks>
        public DateTime GetLocalDateTime(int nbOfSecondsSince)
        {
            DateTime dtUTCNow = DateTime.UtcNow;
            DateTime requestedTime = m_UTCEpochDateTimeReference;

            try
            {
                TimeSpan tsSeconds = TimeSpan.FromSeconds(Convert.ToDouble(nbOfSecondsSince));
                dtUTCNow = m_UTCEpochDateTimeReference + tsSeconds;

                requestedTime = dtUTCNow + TimeSpan.FromSeconds(m_UTCOffsetSeconds);

            }
            catch (Exception e)
            {
                 throw e;
            }

            return requestedTime;
        }


        /// <summary>
        /// Calculates the UTC Datetime.Now requested Date/Time
        /// </summary>
        /// <returns>
        /// A Datetime value.
        /// 
        /// If the Timezone Object is null to begin with, 
        /// it will defautl to the DateTimeFormatInfo.DateTime.UtcNow value
        /// odify it with any dew
        /// </returns>
        /// <remarks>
        /// This function is used to calculate the current UTC date and time and
        /// ait suports dsts
        /// </remarks>
        public DateTime CalculateUTCNow()
        {
            DateTime dtUTCNow = DateTime.UtcNow;

            if (m_TimeZoneInfo != null)
            {
                if (m_TimeZoneInfo.SupportsDaylightSavingTime)
                {
                    if (m_TimeZoneInfo.IsDaylightSavingTime(dtUTCNow))
                    {

                        dtUTCNow += m_tsOneHour;

                    }

                }
            }
            return dtUTCNow;
        }

        /// <summary>
        /// Calculates the UTC DateTime value for a number of seconds
        /// since the epoc datetime reference.
        /// </summary>
        /// <param name="nbOfSecondsSince">Number of seconds since Epoc datetime</param>
        /// <returns>A Datetime value</returns>
        /// <remarks>
        /// This function is to calculate the requested
        /// Time in the Transmitter -- Time send to it. a Nb of Seconds
        /// To retieve some specific time, using Transmitter data as input.
        /// </remarks>
        public DateTime GetUTCDateTimeSince(int nbOfSecondsSince)
        {
            DateTime requestedTime = m_UTCEpochDateTimeReference;

            try
            {
                TimeSpan tsSeconds = TimeSpan.FromSeconds(Convert.ToDouble(nbOfSecondsSince));
                requestedTime = m_UTCEpochDateTimeReference + tsSeconds;
            }
            catch (Exception e)
            {
                throw e;
            }

            return requestedTime;
        }

        /// <summary>
        /// Calculates the requested Date/Time
        /// since the epoc datetime reference.
        /// </summary>
        /// <param name="nbOfSecondsSince">Number of seconds since Epoc datetime</param>
        /// <returns>
        /// A Datetime value.
        /// 
        /// If the Timezone Object is null to begin with, 
        /// it will defautl to the UTCDatetimeReference... timeFromEpoch
        /// DateTime instead of the Local Time
        /// </returns>
        /// <remarks>
        /// This function is to calculate the requested
        /// Time in the Transmitter -- Time send to it. a Nb of Seconds
        /// To retieve some specific time, using Transmitter data as input.
        /// </remarks>
        public DateTime GetLocalDateTimeSince(int nbOfSecondsSince)
        {
            var dtUTCSince = DateTime.UtcNow;
            var requestedTime = m_UTCEpochDateTimeReference;

            try
            {
                TimeSpan tsSeconds = TimeSpan.FromSeconds(Convert.ToDouble(nbOfSecondsSince));
                dtUTCSince = m_UTCEpochDateTimeReference + tsSeconds;

                requestedTime = dtUTCSince + TimeSpan.FromSeconds(m_UTCOffsetSeconds);

            }
            catch (Exception e)
            {
                throw e;
            }

            return requestedTime;
        }

        public DateTime GetCurrentTimezoneDateTime()
        {
            var bIsDST = false;
            var requestedTime = DateTime.Now;
            var tsDSTOffset = new TimeSpan(0);
            var tsTimezoneOffset = new TimeSpan(0, 0, 0);
            var sLogInfo = string.Empty;

            try
            {
                if (m_TimeZoneInfo != null)
                {

                    requestedTime = GetTimezoneLocalDateTime();

                    if (m_TimeZoneInfo.SupportsDaylightSavingTime)
                    {
                        bIsDST = m_TimeZoneInfo.IsDaylightSavingTime(requestedTime);

                        if (bIsDST)
                        {
                            m_year = requestedTime.Year;

                            bool t = GetThisDSTOffset(ref tsDSTOffset);

                            requestedTime += tsDSTOffset;
                        }
                    }

                    // this is temporary, it has to be a callback to BSP process transmitter Timezones to
                    // make the appropriate DateTime Offset correction -- outside the dll
                    requestedTime += tsTimezoneOffset;

                    sLogInfo = "GetCurrentTimezoneDateTime \r\n";
                    sLogInfo += "   TimeZoneInfo DisplayName: " + m_TimeZoneInfo.DisplayName + "\r\n";
                    sLogInfo += "                BaseUtcOffset: " + m_TimeZoneInfo.BaseUtcOffset.ToString(@"hh\:mm\:ss") + "\r\n";
                    sLogInfo += "                tsDSTOffset: " + tsDSTOffset.ToString(@"hh\:mm\:ss") + "\r\n";
                    sLogInfo += "                CurrentTimezone Time: " + requestedTime.TimeOfDay.ToString(@"hh\:mm\:ss") + "\r\n";
                    sLogInfo += "                Local UTC Time: " + DateTime.UtcNow.ToString(@"hh\:mm\:ss") + "\r\n\r\n";

                    EVVETIATools.WriteTrace(sLogInfo);
                    EVVETIATools.WriteToDebugFile(sLogInfo);

                }
            }
            catch (Exception e)
            {

                throw e;
            }

            return requestedTime;
        }

        #region "Private Functions"
        private void Init()
        {

            try
            {
                SetMembers();

                //Set a Default Year, IF in some cases the
                // Year is not initialize
                if (0 >= m_year) m_year = DateTime.Now.Year;

                if (m_TimeZoneInfo.SupportsDaylightSavingTime)
                    SetTransitionStartEndDates();
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        private void SetMembers()
        {
            m_TZAdjustments = m_TimeZoneInfo.GetAdjustmentRules();
        }

        private void SetTransitionStartEndDates()
        {
            int endYear = m_year;

            TimeZoneInfo.AdjustmentRule adj = null;

            try
            {

                string sDebugInfo = "SetTransitionStartEndDates\r\n";

                adj = GetAdjustment(m_year);

                if (adj != null)
                {

                    // Useful for, Wild Card, Day of Week rule entries....that Repeat on diferent week rules.
                    m_DaylightDelta = adj.DaylightDelta;

                    m_NumberOfAdjustmentRules = m_TZAdjustments.Length;

                    TimeZoneInfo.TransitionTime startTransition = adj.DaylightTransitionStart;

                    if (startTransition.IsFixedDateRule)
                    {
                        m_TransitionStartDateTime = new DateTime(m_year, startTransition.Month, startTransition.Day,
                            startTransition.TimeOfDay.Hour, startTransition.TimeOfDay.Minute,
                            startTransition.TimeOfDay.Second);
                    }
                    else
                    {
                        BuildFoatingDSTDate(startTransition, m_year, 0);
                    }

                    TimeZoneInfo.TransitionTime endTransition;

                    try
                    {
                        endTransition = adj.DaylightTransitionEnd;
                        sDebugInfo += string.Format("  - endTransition.Day: {0} - endTransition.Month: {1} endTransition.TimeOfDay: {2} - startTransition.Month: {3} - m_year: {4} - m_NumberOfAdjustmentRules: {5}\r\n", endTransition.Day,
                        endTransition.Month, endTransition.TimeOfDay, startTransition.Month, m_year, m_NumberOfAdjustmentRules);

                        LogToFile(sDebugInfo);

                        if (endTransition.Month < startTransition.Month)
                        {
                            LogToFile(string.Format("  - *** Found that the endTransition.Month is smaller than the startTransition.Month.  Gotta re-adjust the real endtransition. ***\r\n"));

                            //This means that endtransitionmonth is next year...
                            TimeZoneInfo.AdjustmentRule adjn = IsMono ? adj : GetAdjustment(m_year + 1);  // Mono's rule holds the whole period
                            if (adjn != null)
                            {
                                endTransition = adjn.DaylightTransitionEnd;
                                endYear += 1;
                                LogToFile(string.Format("  - *** endTransition.Month: {0} - endTransition.Day: {1} - endYear: {2}\r\n", endTransition.Month, endTransition.Day, endYear));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception(string.Format("SetTransitionStartEndDates failed: {0}", e.Message));
                    }



                    LogToFile(string.Format("  - *** endTransition.IsFixedDateRule: {0}\r\n", endTransition.IsFixedDateRule));

                    if (endTransition.IsFixedDateRule)
                    {
                        m_TransitionEndtDateTime = new DateTime(endYear, endTransition.Month, endTransition.Day,
                            endTransition.TimeOfDay.Hour, endTransition.TimeOfDay.Minute,
                            endTransition.TimeOfDay.Second);

                    }
                    else
                    {
                        BuildFoatingDSTDate(endTransition, endYear, 1);
                    }


                     LogToFile(string.Format("  - *** m_TransitionStartDateTime: {0} - m_TransitionEndtDateTime: {1}\r\n", m_TransitionStartDateTime, m_TransitionEndtDateTime));


                    m_SupportsDaylightSavingTimeForYearLoaded = true;

                }
                else
                {
                    m_SupportsDaylightSavingTimeForYearLoaded = false;
                }

            }
            catch (Exception e)
            {
                m_SupportsDaylightSavingTimeForYearLoaded = false;

                throw e;
            }

        }

        private TimeZoneInfo.AdjustmentRule GetAdjustment(int year)
        {
            //Check to see if the current year is
            // within daylight savings start and end dates
            // for this time zone
            //If the adjustment has an existing year rule and
            // the current year lies within the start and end dates
            // then daylight savings time is supported

            try
            {
                LogToFile("    - GetAdjustment =>");

                foreach (TimeZoneInfo.AdjustmentRule adjustment in m_TZAdjustments)
                {
                    if (DateTime.Today.Year < year)
                    {
                        LogToFile(string.Format("        - adjustment.DateStart.Year: {0} - adjustment.DateEnd.Year: {1}", adjustment.DateStart.Year, adjustment.DateEnd.Year));
                    }

                    // under Mono: the daylight period that starts in the year
                    if (IsMono ? adjustment.DateStart.Year == year && adjustment.DaylightDelta != TimeSpan.Zero
                               : adjustment.DateStart.Year <= year && (!(adjustment.DateEnd.Year < year)))
                    {
                        LogToFile(string.Format("         ** - Returning found Adjustment.DateEnd: {0}\r\n", adjustment.DateEnd.ToString(CultureInfo.InvariantCulture)));

                        return adjustment;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("GetAdjustment failed: {0}", e.Message));
            }

             LogToFile(string.Format("        - GetAdjustment => Returning null as adjustment -> No rule found that equals to the search adjustment.DateStart.Year <= year && adjustment.DateEnd.Year >= year {0}\r\n", year));
             
            return null;
        }

        private bool BuildFoatingDSTDate(TimeZoneInfo.TransitionTime transition, int year, int StartEnd)
        {
            var returnStatus = true;

            int weekDay = 0;
            int firstWeekDay = 0;
            int sepWeekDay = 0;
            int indAdd = 0;

            try
            {
                var calendar = CultureInfo.CurrentCulture.Calendar;

                //first sunday fo the  month
                weekDay = (transition.Week * 7) - 6;

                //first day of the selected month
                firstWeekDay = (int)calendar.GetDayOfWeek(new DateTime(year, transition.Month, 1));

                // day of the week that starts the daylight saving
                sepWeekDay = (int)transition.DayOfWeek;

                //If the first day of week is greater than the transition week day
                //add 7 - (firstWeekDay - sepWeekDay) to get the difference
                //else, add to the first weekDay just the difference of sepWeekDay - firstWeekDay
                if (!(firstWeekDay > sepWeekDay))
                {
                    indAdd = weekDay + (sepWeekDay - firstWeekDay);
                }
                else
                {
                    //if not we must add 7 to firstweekdate to obtain the difference
                    indAdd = weekDay + (7 - firstWeekDay + sepWeekDay);
                }

                //Lets revise to know is the day belongs to the current month
                if (indAdd > calendar.GetDaysInMonth(year, transition.Month)) indAdd -= 7;

                switch (StartEnd)
                {
                    case 0:
                        m_TransitionStartDateTime = new DateTime(year, transition.Month, indAdd,
                            transition.TimeOfDay.Hour, transition.TimeOfDay.Minute, transition.TimeOfDay.Second);
                        break;
                    case 1:
                        m_TransitionEndtDateTime = new DateTime(year, transition.Month, indAdd,
                            transition.TimeOfDay.Hour, transition.TimeOfDay.Minute, transition.TimeOfDay.Second);
                        break;
                }
            }
            catch (Exception e)
            {
                returnStatus = false;

                throw e;
            }


            return returnStatus;
        }


        /// <summary>
        /// UTC Time since DateTime.Now Utc() Time
        /// </summary>
        private bool privSetUTCTimeInSecondsSince()
        {
            bool returnCode = false;
            int epochHour = 0, epochMinute = 0, epochSeconds = 0, epochMiliSec = 0;

            epochHour = 0; epochMinute = 0; epochSeconds = 0; epochMiliSec = 0;

            m_UTCEpochDateTimeReference = new DateTime(2000, 1, 1, epochHour, epochMinute, epochSeconds, DateTimeKind.Utc);

            if (returnCode = SetUTCTimeInSeconds())
                if (returnCode = SetUTCOffsetSeconds()) returnCode = SetDSTOffsetSeconds();

            return returnCode;
        }

        /// <summary>
        /// UTC Time since DateTime.Now Utc() Time plus, when UTC time is 00:00
        /// UTC Time since DateTime.Now Utc() Time with all time everything to zero!
        /// </summary>
        private bool privSetUTCTimeInSecondsSince(DateTime sinceDateTime)
        {
            var returnCode = false;

            var utcSinceTime = new DateTime(sinceDateTime.Year, sinceDateTime.Month, sinceDateTime.Day, 0, 0, 0, DateTimeKind.Utc);
            m_UTCEpochDateTimeReference = utcSinceTime;

            if (returnCode = SetUTCTimeInSeconds())
                if (returnCode = SetUTCOffsetSeconds()) returnCode = SetDSTOffsetSeconds();

            return returnCode;
        }

        private bool SetUTCTimeInSeconds()
        {
            bool returnCode = false;

            try
            {
                DateTime dtUTCNow = DateTime.UtcNow;

                TimeSpan result = dtUTCNow - m_UTCEpochDateTimeReference;

                m_UTCSeconds = Convert.ToInt32(result.TotalSeconds);

                returnCode = true;
            }
            catch (Exception e)
            {
                returnCode = false;

                throw e;
            }

            return returnCode;
        }

        private bool SetUTCOffsetSeconds()
        {
            bool returnCode = false;

            try
            {
                m_UTCOffsetSeconds = Convert.ToInt32(m_TimeZoneInfo.BaseUtcOffset.TotalSeconds);
                returnCode = true;
            }
            catch (Exception e)
            {
                returnCode = false;

                throw e;
            }

            return returnCode;
        }

        private bool SetDSTOffsetSeconds()
        {
            bool returnCode = false;
            bool isDST = false;
            try
            {
                DateTime requestedTime;
                TimeSpan tsDSTOffset = m_TimeZoneInfo.BaseUtcOffset;
                requestedTime = DateTime.UtcNow + tsDSTOffset;

                isDST = m_TimeZoneInfo.IsDaylightSavingTime(requestedTime);

                if (isDST)
                    m_DSTOffsetSeconds = Convert.ToInt32(m_DaylightDelta.TotalSeconds);
                else
                    m_DSTOffsetSeconds = 0;

                returnCode = true;
            }
            catch (Exception e)
            {
                returnCode = false;

                throw e;
            }

            return returnCode;
        }

        private void LogToFile(string textToWrite)
        {

            try
            {
                bool logToFile = Convert.ToBoolean(ConfigurationManager.AppSettings[@"EnableLogSymelorTimezonesToFile"]);

                if (logToFile)
                {
                    string sFileName = AppDomain.CurrentDomain.BaseDirectory + @"GeoTZWatchdog Log.txt";

                    using (StreamWriter sw = new StreamWriter(sFileName, true))
                    {
                        sw.WriteLine(textToWrite);
                    }
                } 
                 
            }
            catch
            {
            }
        }

        private bool GetThisDSTOffset(ref TimeSpan outTimeSpan)
        {
            bool returnCode = false;

            try
            {
                SetTransitionDates();

                outTimeSpan = m_DaylightDelta;
                returnCode = true;
            }
            catch (Exception e)
            {
                returnCode = false;
                throw e;
            }

            return returnCode;
        }

        private void SetTransitionDates()
        {
            int endYear = m_year;

            TimeZoneInfo.AdjustmentRule adj = null;

            try
            {
                adj = GetAdjustment(m_year);

                if (adj != null)
                {

                    // Useful for, Wild Card, Day of Week rule entries....that Repeat on diferent week rules.
                    m_DaylightDelta = adj.DaylightDelta;

                    m_NumberOfAdjustmentRules = m_TZAdjustments.Length;

                    TimeZoneInfo.TransitionTime startTransition = adj.DaylightTransitionStart;

                    if (startTransition.IsFixedDateRule)
                    {
                        m_TransitionStartDateTime = new DateTime(m_year, startTransition.Month, startTransition.Day,
                            startTransition.TimeOfDay.Hour, startTransition.TimeOfDay.Minute,
                            startTransition.TimeOfDay.Second);
                    }
                    else
                    {
                        BuildFoatingDSTDate(startTransition, m_year, 0);

                    }

                    TimeZoneInfo.TransitionTime endTransition = adj.DaylightTransitionEnd;
                    if (endTransition.Month < startTransition.Month)
                    {
                        //This means that endtransitionmonth is next year...
                        endTransition = (IsMono ? adj : GetAdjustment(m_year + 1)).DaylightTransitionEnd;  // Mono's rule holds the whole period
                        endYear += 1;
                    }

                    if (endTransition.IsFixedDateRule)
                    {
                        m_TransitionEndtDateTime = new DateTime(endYear, endTransition.Month, endTransition.Day,
                            endTransition.TimeOfDay.Hour, endTransition.TimeOfDay.Minute,
                            endTransition.TimeOfDay.Second);

                    }
                    else
                    {
                        BuildFoatingDSTDate(endTransition, endYear, 1);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns Current (Now()) DateTime for current Timezone
        /// </summary>
        private DateTime GetTimezoneLocalDateTime()
        {
            DateTime dtUTCNow = DateTime.UtcNow + m_TimeZoneInfo.BaseUtcOffset;

            DateTimeOffset localTime = DateTimeOffset.Now;

            return dtUTCNow;
        }

        #endregion
    }

}
