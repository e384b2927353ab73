/*
 * Builds the byte image that programs a door lock: Create writes the identity, settings, second
 * settings, schedule, holiday, master-user and user-list files, in that order, into one
 * MemoryStream and returns its bytes. Each file is framed as an open-file command, an optional
 * file header, numbered record writes and a close-file command, and every message carries its own
 * length byte and an XOR check byte from CalcLRC. The schedule file fixes an order of schedules
 * that the user records later point to by bit position. The user list stores each user's links in
 * two balanced search trees, one keyed by PIN and one by prox value. All methods are static and
 * share no state beyond the stream passed between them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Multi_Segment_Gateway_Commmands;
using PPCLists;

namespace Multi_SegmentRESTLibrary
{
    /// <summary>
    /// Stateless encoder. Callers only use Create, plus the two public helpers GetWeekOfMonth and
    /// ReadMessage, which need no setup.
    /// </summary>
    public class LockProgramming
    {

        #region "FIELDS"

        /// <summary>
        /// Entry n is bit n of the 16-bit schedule-select word in a user record, and it selects the
        /// schedule stored in record n of the schedule file. Index 15 is the always schedule, which
        /// is always written to record 15.
        /// </summary>
        private static readonly UInt16[] m_SchSelectFlags = { 0x0001, 0x0002, 0x0004, 0x0008, 0x0010, 0x0020, 0x0040, 0x0080, 0x0100, 0x0200, 0x0400, 0x0800, 0x1000, 0x2000, 0x4000, 0x8000 };
        /// <summary>
        /// 0x8000. User and guest records get this bit to reach the always schedule in record 15.
        /// </summary>
        private static readonly UInt16 SchSelectFlagAlways = m_SchSelectFlags[15];
        
        /// <summary>
        /// WriteFileHeader shifts these values into the high nibble of header byte 12. For example,
        /// AVLFile (0x0A) becomes 0xA0 before the flag bits are added.
        /// </summary>
        private enum LockProgrammingFileTypes
        {
            SystemFile = 0x0,
            RecordFile = 0x03,
            CircularFile = 0x06,
            AVLFile = 0x0A,
            DeletedFile = 0x0D,
            Unknown = -1
        }

        /// <summary>
        /// Selects which file a message targets. ConvertLockProgrammingTypeToString turns each
        /// value into the ASCII name sent in open-file and header messages.
        /// </summary>
        private enum LockProgrammingTypes
        {
            Identity = 0,
            Settings = 1,
            Holidays = 2,
            Schedules = 3,
            MasterUser = 4,
            UserList = 5,
            VoidFile = 6,
            AuditList = 7,
            BootFile = 8,
            Settings2 = 9,
            Unknown = 10
        }

        /// <summary>
        /// Holds the values that WriteFileHeader packs into a header message. In that message the
        /// file type and the three Boolean flags share a single byte.
        /// </summary>
        private class LockHeaderFile
        {
            private int _nextFilePtr;               //Offset 1-as, 2-bs
            private int _version;                   //Offset 3
            private int _FirstEmptyRecord;          //Offset 5-as, 6-bs            
            private int _recordSize;                //Offset 7
            private Boolean _writeProtected;        //Offset 8
            private Boolean _circBufferFull;        //Offset 8
            private Boolean _fileOpen;              //Offset 8
            private LockProgrammingFileTypes _fileType;    //Offset 8            
            private LockProgrammingTypes _fileID;          //Offset 9-16 (8 ASCII characters)

            public int NextFilePtr
            {
                get { return _nextFilePtr; }
                set { _nextFilePtr = value; }
            }

            public int Version
            {
                get { return _version; }
                set { _version = value; }
            }
            public int FirstEmptyRecord
            {
                get { return _FirstEmptyRecord; }
                set { _FirstEmptyRecord = value; }
            }
            public int RecordSize
            {
                get { return _recordSize; }
                set { _recordSize = value; }
            }
            public Boolean WriteProtected
            {
                get { return _writeProtected; }
                set { _writeProtected = value; }
            }
            public Boolean CircBufferFull
            {
                get { return _circBufferFull; }
                set { _circBufferFull = value; }
            }
            public Boolean FileOpen
            {
                get { return _fileOpen; }
                set { _fileOpen = value; }
            }
            public LockProgrammingFileTypes FileType
            {
                get { return _fileType; }
                set { _fileType = value; }
            }
            public LockProgrammingTypes FileID
            {
                get { return _fileID; }
                set { _fileID = value; }
            }

            public LockHeaderFile()
            { }
        }

        /// <summary>
        /// Per-user bookkeeping for the user list, kept in a Hashtable keyed by user ID. Index is
        /// the user's record number. The child fields hold child user IDs in the PIN and prox
        /// trees, with -1 meaning no child. The balances hold -1, 0 or 1. Because this is a struct
        /// boxed inside the Hashtable, any copy read out must be stored back for a change to stick.
        /// </summary>
        private struct AVLData
        {
            public int Index;
            public bool IsPINRoot;
            public bool IsProxRoot;
            public long UserID;
            public long LeftPINChildUserID;
            public long RightPINChildUserID;
            public long LeftProxChildUserID;
            public long RightProxChildUserID;
            public int ProxBalance;
            public int PINBalance;
        }

        #endregion
        
        #region "CONSTANTS"

        /// <summary>
        /// Command byte that follows the length byte in each message. Open, header, record and
        /// close commands frame every file.
        /// </summary>
        private const byte CmdOPEN_FILE = 0x30; //'0'
        private const byte CmdWRITE_FILE_HDR = 0x32;
        private const byte CmdWRITE_FILE_RECORD = 0x34;
        private const byte CmdCLOSE_FILE = 0x35;
        private const byte ModeFlags = 0x02;
        /// <summary>
        /// Bits of the 16-bit user flags word, which records store big-endian in bytes 21 and 22.
        /// </summary>
        private const UInt16 UserFlagUserEnabled = 0x8000;
        private const UInt16 UserFlagFirstEntryPassAuth = 0x4000;
        private const UInt16 UserFlagDBOverride = 0x2000;
        private const UInt16 UserFlagHolOverride = 0x1000;
        private const UInt16 UserFlagAccessKeypadMenu = 0x0800; 
        private const UInt16 UserFlagAutoExpire = 0x0400;       
        private const UInt16 UserFlagOpenLock = 0x0200;
        private const UInt16 UserFlagHasProxCard = 0x0100;
        private const UInt16 UserFlagMUUser = 0x0020;
        private const UInt16 UserFlagServiceUser = 0x0010;
        private const UInt16 UserFlagGuestUser = 0x0008;
        private const UInt16 UserFlagAccessUser = 0x0004;
        private const UInt16 UserFlagManagerUser = 0x0002;
        private const UInt16 UserFlagMasterUser = 0x0001;
        /// <summary>
        /// Bits of the single additional-flags byte at record byte 23.
        /// </summary>
        private const byte AddUserFlagOverrideLockout = 0x01;
        private const byte allowP3 = 0x02;

        private const byte FileStatus5700_Open = 0x01;
        private const byte FileStatus5700_CircFull = 0x02;
        private const byte FileStatus5700_WriteProtected = 0x04;
        #endregion

        #region "PUBLIC METHODS"

        /// <summary>
        /// Writes the seven files in a fixed order and returns the whole stream. A master
        /// credential must exist. Without one, an exception is thrown after the first five files
        /// are already encoded, and those bytes are discarded with the stream. Exceptions from the
        /// writers reach the caller.
        /// </summary>
        public static byte[] Create(LockSettings settings)
        {
            MemoryStream ms;
            try
            {
                // The capacity is only a starting size; the stream grows if the image is larger.
                ms = new MemoryStream(5000);

                WriteIdentityFile(ref ms, settings);
                WriteSettingsFile(ref ms, settings);
                WriteSettings2File(ref ms, settings);
                WriteScheduleFile(ref ms, settings.Schedules);
                WriteHolidaysFile(ref ms, settings.Holidays);

                // Only the first master found goes into the master file. WriteUserFile skips every
                // master credential, so any further masters are not written at all.
                Credential cre = settings.Credentials.FirstOrDefault(c => c.UserType == UserTypes.Master);
                if (cre == null) throw new Exception("Unable to write Master User - No Master found");

                WriteMasterUserFile(ref ms, settings.LockType, cre);
                WriteUserFile(ref ms, settings.LockType, settings.Credentials, settings.Schedules);

                // Rewinds the stream and copies everything written so far, so the result is all
                // messages laid end to end.
                return ReadMessage(ref ms);
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region "PRIVATE METHODS - CONFIG FILES"

        /// <summary>
        /// Writes three 33-byte records, numbered 0, 1 and 2: the door group name; the door name
        /// with function code and device ID; and the 16-byte key with lock model code and door
        /// number. All three share one frame. Byte 0 is 32, the count of bytes after it. Byte 1 is
        /// the record-write command. Bytes 3 and 4 are the big-endian record number. Byte 5 is 25,
        /// the number of data bytes held in 6 to 30. Byte 31 is zero and byte 32 is the check byte.
        /// </summary>
        private static void WriteIdentityFile(ref MemoryStream ms, LockSettings settings)
        {
            try
            {
                int i = 0;
                WriteMessage(ref ms, OpenFile(LockProgrammingTypes.Identity));
                byte[] buf = new byte[33];
                //Door Group
                buf[0] = 0x20;
                buf[1] = CmdWRITE_FILE_RECORD;
                buf[2] = 0x02;
                buf[3] = 0x00;
                buf[4] = 0x00;
                buf[5] = 0x19;  //25
                // Copies up to 21 characters of the name into bytes 6 to 26 and zero-fills the
                // rest. Longer names are cut off, and a character above 255 makes Convert.ToByte
                // throw.
                for (i = 6; i <= 26; i++)
                {
                    if (i - 6 < settings.DoorGroupName.Length)
                        buf[i] = Convert.ToByte(settings.DoorGroupName[i - 6]);
                    else
                        buf[i] = (byte)0x00;
                }
                for (i = 27; i <= 30; i++)
                {
                    buf[i] = (byte)0x00;
                }
                buf[31] = (byte)0x00;
                // Must run after every other byte is set, because the check byte covers bytes 0 to
                // 31.
                buf[32] = CalcLRC(buf);
                WriteMessage(ref ms, buf);

                //Door Description
                buf = new byte[33];
                // Same frame as the door group record, with record number 1 in byte 4.
                buf[0] = 0x20;
                buf[1] = CmdWRITE_FILE_RECORD;
                buf[2] = 0x02;
                buf[3] = 0x00;
                buf[4] = 0x01;
                buf[5] = 0x19;
                // The door name uses the same 21-character cut and zero padding as the door group
                // name.
                for (i = 6; i <= 26; i++)
                {
                    if (i - 6 < settings.DoorName.Length)
                        buf[i] = Convert.ToByte(settings.DoorName[i - 6]);
                    else
                        buf[i] = 0x00;
                }

                // Function code at byte 27. A function type not listed here leaves the byte at
                // zero.
                switch (settings.FunctionType)
                {
                    case FunctionTypes.RegularAccess:
                        buf[27] = 0x04;
                        break;
                    case FunctionTypes.Lockdown:
                        buf[27] = 0x15;
                        break;
                    case FunctionTypes.RestrictAccess:
                        buf[27] = 0x08;
                        break;
                    case FunctionTypes.AudioMessages:
                        buf[27] = 0x65;
                        break;
                    case FunctionTypes.ReaderOnly:
                        buf[27] = 0x54;
                        break;
                }

                buf[28] = 0x00;
                // Throws OverflowException if the device ID is outside 0 to 65535. The value is
                // stored big-endian in bytes 29 and 30; for example, 300 gives 0x01, 0x2C.
                UInt16 devID = Convert.ToUInt16(settings.DeviceID);

                buf[29] = Convert.ToByte((devID >> 8) & 0xFF);
                buf[30] = Convert.ToByte(devID & 0xFF);
                buf[31] = 0x00;
                buf[32] = CalcLRC(buf);
                WriteMessage(ref ms, buf);

                //Crypto Key
                buf = new byte[33];
                buf[0] = 0x20;
                buf[1] = CmdWRITE_FILE_RECORD;
                buf[2] = 0x02;
                buf[3] = 0x00;
                buf[4] = 0x02;
                buf[5] = 0x19;

                // Only the first 16 key bytes are copied into bytes 6 to 21. A shorter key makes
                // the loop throw IndexOutOfRangeException.
                byte[] key = settings.CreateKey();
                for (i = 6; i <= 21; i++)
                    buf[i] = key[i - 6];

                // Lock model code at byte 22. An unlisted lock type leaves bytes 22 and 23 at
                // zero.
                switch (settings.LockType)
                {
                    case LockTypes.ML100:
                        buf[22] = 0x32;
                        buf[23] = 0x00;
                        break;

                    case LockTypes.MLMax:
                        buf[22] = 0x36;
                        buf[23] = 0x00;
                        break;

                    case LockTypes.PremiumLock:
                            buf[22] = 0x37;
                            buf[23] = 0x00;
                            break;

                    case LockTypes.Touchscreen:
                        buf[22] = 0x52;
                        buf[23] = 0x00;
                        break;

                    case LockTypes.Cypress:
                        buf[22] = 0x56;
                        buf[23] = 0x00;
                        break;

                    case LockTypes.ML20:
                        buf[22] = 0x79;
                        buf[23] = 0x00;
                        break;

                    case LockTypes.ML15:
                        buf[22] = 0x57;
                        buf[23] = 0x00;
                        break;
                }

                int doorNumber = settings.DoorNumber;
                // Writes the door number big-endian, filling bytes 27 down to 24; for example, 258
                // gives 00 00 01 02. A negative door number yields a negative remainder, which
                // makes Convert.ToByte throw.
                for (i = 27; i >= 24; i--)
                {
                    buf[i] = Convert.ToByte(doorNumber % 256);
                    doorNumber /= 256;
                }
                for (i = 28; i <= 30; i++)
                {
                    buf[i] = (byte)0x00;
                }
                if (settings.LockType == LockTypes.ML20)
                    buf[28] = 0x00;
                buf[31] = (byte)0x00;
                buf[32] = CalcLRC(buf);
                WriteMessage(ref ms, buf);

                // Ends the identity file. Each later writer opens its own file with a fresh open
                // message.
                WriteMessage(ref ms, CloseFile());
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes three 23-byte records to the settings file: a time record, the lock settings
        /// record, and the daylight-saving and time-zone record. The frame matches the identity
        /// file, but with 15 data bytes in 6 to 20, byte 21 zero and byte 22 the check byte.
        /// </summary>
        private static void WriteSettingsFile(ref MemoryStream ms, LockSettings settings)
        {
            try
            {
                int i = 0;
                WriteMessage(ref ms, OpenFile(LockProgrammingTypes.Settings));
                byte[] buf = new byte[23];
                //Time
                buf[0] = 0x16;
                buf[1] = CmdWRITE_FILE_RECORD;
                buf[2] = 0x02;
                buf[3] = 0x00;
                buf[4] = 0x00;
                buf[5] = 0x0F;
                for (i = 6; i <= 9; i++)
                {
                    uint power = Convert.ToUInt32(Math.Pow(256, 9 - i));
                    uint divideResult = 0u / power;
                    uint modResult = divideResult % 256;
                    buf[i] = Convert.ToByte(modResult);
                }
                for (i = 10; i <= 13; i++)
                {
                    uint power = Convert.ToUInt32(Math.Pow(256, 13 - i));
                    uint divideResult = 0u / power;
                    uint modResult = divideResult % 256;
                    buf[i] = Convert.ToByte(modResult);
                }

                // Only ML20 locks use bytes 14 and 15 for the P3 mode. Bit 0 marks P3 enabled and
                // puts the unlock time in byte 15. Bit 1 marks the buzzer-with-audio mode and bit
                // 2 audio only; with P3 disabled both bytes stay zero.
                if (settings.LockType == LockTypes.ML20)
                {
                    buf[14] = (byte)0x00;
                    buf[15] = (byte)0x00;

                    //P3
                    if (settings.P3Mode != Present3Modes.Disabled)
                    {
                        buf[14] |= 0x01;
                        buf[15] = (byte)settings.UnlockTime;
                    }

                    //Audio
                    if (settings.P3Mode == Present3Modes.ElecBuzzerAudio)
                        buf[14] |= 0x02;
                    else if (settings.P3Mode == Present3Modes.AudioOnly)
                        buf[14] |= 0x04;
                }
                else
                {
                    for (i = 14; i <= 15; i++)
                    {
                        uint power = Convert.ToUInt32(Math.Pow(256, 15 - i));
                        uint rem = 0u / power;
                        uint modResult = rem % 256;
                        buf[i] = Convert.ToByte(modResult);
                    }
                }

                for (i = 16; i <= 19; i++)
                {
                    uint power = Convert.ToUInt32(Math.Pow(256, 19 - i));
                    uint divideResult = 0u / power;
                    uint modResult = divideResult % 256;
                    buf[i] = Convert.ToByte(modResult);
                }

                //Flags
                buf[20] = (byte)0x00;
                // Byte 20 carries this record's flags, and only 0x10 is set.
                buf[20] |= 0x10; //TAMP

                buf[22] = CalcLRC(buf);
                WriteMessage(ref ms, buf);

                //Lock Settings
                buf = new byte[23];
                // Record 1 of the settings file, using the same 23-byte frame.
                buf[0] = 0x16;
                buf[1] = CmdWRITE_FILE_RECORD;
                buf[2] = 0x02;
                buf[3] = 0x00;
                buf[4] = 0x01;
                buf[5] = 0x0F;
                buf[6] = 0x00; //PwrClkMinutes
                // Bytes 7 to 10 are filled with 0xFF.
                for (i = 7; i <= 10; i++)
                {
                    buf[i] = 0xFF;
                }
                buf[11] = Convert.ToByte(8);
                // Any PIN length other than 7 is sent as 5.
                if(settings.PinLength == 7)
                    buf[12] = Convert.ToByte(7);
                else
                    buf[12] = Convert.ToByte(5);
                // Each of these settings must fit in a byte. Convert.ToByte throws
                // OverflowException for values outside 0 to 255.
                buf[13] = Convert.ToByte(settings.TamperCount);
                buf[14] = Convert.ToByte(settings.ShuntTimer);
                buf[15] = Convert.ToByte(settings.UnlockTime);
                buf[16] = Convert.ToByte(settings.BuzzerVolume);
                buf[17] = Convert.ToByte(1); //KeyExitAudio
                buf[18] = Convert.ToByte(1); //FCAudioMsg
                buf[19] = Convert.ToByte(settings.ManualPassageDuration);
                // Convert.ToByte(true) is 1.
                buf[20] = Convert.ToByte(true); //Door Warning
                buf[22] = CalcLRC(buf);
                WriteMessage(ref ms, buf);

                //DST and Time Zone
                buf = new byte[23];
                buf[0] = 0x16;
                buf[1] = CmdWRITE_FILE_RECORD;
                buf[2] = 0x02;
                buf[3] = 0x00;
                buf[4] = 0x02;
                buf[5] = 0x0F;

                // DST rules come from the time zone of the machine running this code, for the
                // current year. The lock's settings are not used here.
                TimeZone z = TimeZone.CurrentTimeZone;
                DaylightTime dltime = z.GetDaylightChanges(DateTime.Now.Year);
                // A positive delta means the zone observes daylight saving this year. Otherwise
                // the else branch writes a neutral January rule with no flags.
                if (dltime.Delta.Ticks > 0)
                {
                    buf[6] = Convert.ToByte(dltime.Start.Year % 100); //Starting Year
                    buf[7] = Convert.ToByte(dltime.Start.Month); //Month
                    buf[8] = 0; //x.StartDay;
                    buf[9] = Convert.ToByte(dltime.Start.Hour); //Hour
                    buf[10] = Convert.ToByte(dltime.Start.Minute); //Minute
                    // Bias in minutes; for example, a one-hour delta gives 60 (0x3C). Deltas above
                    // 255 minutes would make Convert.ToByte throw.
                    buf[11] = Convert.ToByte(dltime.Delta.TotalMinutes); //BiasMins
                    int weekofMonth = GetWeekOfMonth(dltime.Start); //Week of Month
                    int dow = Convert.ToInt32(dltime.Start.DayOfWeek);
                    if (weekofMonth > 5 || weekofMonth < 0 || dow < 0 || dow > 6)
                        throw new Exception("Invalid Auto DST parameters");
                    // Packs the week of month into the high nibble and the day of week (Sunday 0
                    // to Saturday 6) into the low nibble; for example, week 2 on a Sunday gives
                    // 0x20. The range check just above keeps both values within a nibble.
                    int resValue = (int)(weekofMonth * 16) + dow;
                    buf[12] = Convert.ToByte(resValue);
                    buf[13] = Convert.ToByte(dltime.End.Year % 100); //Ending year
                    buf[14] = Convert.ToByte(dltime.End.Month); //Month
                    buf[15] = 0; //x.StartDay;
                    buf[16] = Convert.ToByte(dltime.End.Hour); //Hour
                    buf[17] = Convert.ToByte(dltime.End.Minute); //Minute
                    buf[18] = Convert.ToByte(dltime.Delta.TotalMinutes); //Bias
                    // The end date goes through the same week-and-day packing into byte 19.
                    weekofMonth = GetWeekOfMonth(dltime.End); //Week of Month
                    dow = Convert.ToInt32(dltime.End.DayOfWeek);
                    if (weekofMonth > 5 || weekofMonth < 0 || dow < 0 || dow > 6)
                        throw new Exception("Invalid Auto DST parameters");
                    resValue = weekofMonth * 16 + dow;
                    buf[19] = Convert.ToByte(resValue);

                    //flags
                    buf[20] = (byte)0x00;
                    buf[20] |= 0x80; //Auto DST
                    buf[20] |= 0x02; //2 year
                }
                else
                {
                    // Without DST, both dates fall in January of this year on week 1, Sunday
                    // (0x10), with zero bias. The flags byte stays zero.
                    buf[6] = Convert.ToByte(DateTime.Now.Year % 100); //Starting Year
                    buf[7] = Convert.ToByte(1); //Month
                    buf[8] = 0; //x.StartDay;
                    buf[9] = Convert.ToByte(0); //Hour
                    buf[10] = Convert.ToByte(0); //Minute
                    buf[11] = Convert.ToByte(0); //Bias
                    int weekofMonth = 1; //Week of Month
                    int dow = Convert.ToInt32(DayOfWeek.Sunday);
                    int resValue = weekofMonth * 16 + dow;
                    buf[12] = Convert.ToByte(resValue);
                    buf[13] = Convert.ToByte(DateTime.Now.Year % 100); //Ending year
                    buf[14] = Convert.ToByte(1); //Month
                    buf[15] = 0; //Day
                    buf[16] = Convert.ToByte(0); //Hour
                    buf[17] = Convert.ToByte(0); //Minute
                    buf[18] = Convert.ToByte(0); //Bias
                    weekofMonth = 1; //Week of Month
                    dow = Convert.ToInt32(DayOfWeek.Sunday);
                    resValue = weekofMonth * 16 + dow;
                    buf[19] = Convert.ToByte(resValue);

                    //flags
                    buf[20] = (byte)0x00;
                }



                // The check byte goes last, after the branch has set bytes 6 to 20.
                buf[22] = CalcLRC(buf);
                WriteMessage(ref ms, buf);

                WriteMessage(ref ms, CloseFile());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Moves the date forward to the Saturday that ends its Sunday-to-Saturday week, then
        /// counts whole weeks from the 1st and adds one. If the 1st is a Sunday, the 1st to the 7th
        /// all advance to the 7th: 6 / 7 truncates to 0, giving week 1. The 8th to the 14th give 13
        /// / 7 = 1, giving week 2. A late date whose Saturday falls 35 or more days after the 1st
        /// gives 6, which WriteSettingsFile rejects.
        /// </summary>
        public static int GetWeekOfMonth(DateTime date)
        {
            DateTime beginningOfMonth = new DateTime(date.Year, date.Month, 1);

            while (date.Date.AddDays(1).DayOfWeek != DayOfWeek.Sunday)
                date = date.AddDays(1);

            return (int)Math.Truncate((double)date.Subtract(beginningOfMonth).TotalDays / 7f) + 1;
        }

        /// <summary>
        /// Writes one 23-byte record to the second settings file: a flag byte, the door-held-open
        /// time and twelve 0xFF bytes.
        /// </summary>
        private static void WriteSettings2File(ref MemoryStream ms, LockSettings settings)
        {
            try
            {
                int i = 0;
                WriteMessage(ref ms, OpenFile(LockProgrammingTypes.Settings2));
                byte[] buf = new byte[23];
                //Reserved
                buf[0] = 0x16;
                buf[1] = CmdWRITE_FILE_RECORD;
                buf[2] = 0x02;
                buf[3] = 0x00;
                buf[4] = 0x00;
                buf[5] = 0x0F;

                // Throws OverflowException for a negative door-held-open time.
                uint DHOTseconds = Convert.ToUInt32(settings.DoorHeldOpenTime);
                // Flag bits 0x10, 0x08, 0x04 and 0x01 are always set, giving 0x1D.
                buf[6] = 0;
                buf[6] |= 0x10; //DHOT
                buf[6] |= 0x08; //Automatic ADST
                buf[6] |= 0x04; //auto Centron Encode
                buf[6] |= 0x01; //Configured

                // Stores the seconds as a big-endian 16-bit value in bytes 7 and 8; for example,
                // 30 gives 0x00, 0x1E. Each byte is taken modulo 256, so values above 65535 lose
                // their upper bits.
                for (i = 7; i <= 8; i++)
                {
                    uint power = Convert.ToUInt32(Math.Pow(256, 8 - i));
                    uint divideResult = DHOTseconds / power;
                    uint modResult = divideResult % 256;
                    buf[i] = Convert.ToByte(modResult);
                }

                // Bytes 9 to 20 are filled with 0xFF, and byte 21 stays zero ahead of the check
                // byte.
                for (i = 9; i <= 20; i++)
                    buf[i] = 0xFF;

                buf[22] = CalcLRC(buf);
                WriteMessage(ref ms, buf);

                WriteMessage(ref ms, CloseFile());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the schedule file as a header followed by sixteen 14-byte records. Records 0 to
        /// 14 hold every schedule other than number 1, sorted by number, with unused slots zeroed.
        /// Record 15 always holds the all-day, all-week schedule, taking its flags from schedule
        /// number 1 if there is one. WriteUserFile relies on this record order when it turns a
        /// user's schedule numbers into bits of m_SchSelectFlags.
        /// </summary>
        private static void WriteScheduleFile(ref MemoryStream ms, ObservableCollection<Schedule> Schedules)
        {
            int i = 0;
            try
            {
                WriteMessage(ref ms, OpenFile(LockProgrammingTypes.Schedules));
                //write header
                LockHeaderFile header = new LockHeaderFile();
                header.CircBufferFull = false;
                header.FileID = LockProgrammingTypes.Schedules;
                header.FileOpen = false;
                header.FileType = LockProgrammingFileTypes.RecordFile;
                header.FirstEmptyRecord = 0xFFFF;
                header.NextFilePtr = 0x27;
                header.RecordSize = 7;  //7 byte schedule
                header.Version = 0;
                header.WriteProtected = false;
                WriteMessage(ref ms, WriteFileHeader(header));

                // Fifteen ordinary schedules plus the always schedule fill the sixteen slots, so a
                // sixteenth ordinary schedule is rejected.
                if (Schedules.Count(s => s.Number != 1) > 15) throw new Exception("Door is allowed the maximum of 16 schedules");

                Hashtable h = new Hashtable();

                // WriteUserFile uses the same filter and order for its lookup. Changing either one
                // breaks the mapping from schedule number to bit.
                foreach (Schedule s in Schedules.Where(s => s.Number != 1).OrderBy(s => s.Number))
                {
                    //length = 7 header bytes plus 7 of actual schedule data
                    byte[] schB = new byte[14];
                    // Frame: byte 0 is 13, the count of following bytes. Byte 4 is the record
                    // number and byte 5 is 6, the count of data bytes before the zero byte and the
                    // check byte.
                    schB[0] = Convert.ToByte(schB.Length - 1);
                    schB[1] = CmdWRITE_FILE_RECORD;
                    schB[2] = 0x02;
                    schB[3] = 0x00;
                    schB[4] = Convert.ToByte(i);
                    schB[5] = Convert.ToByte(schB.Length - 8);

                    //Byte 0 - Schedule Days
                    schB[6] = 0;
                    // Day bits run from Sunday (0x01) to Saturday (0x40).
                    if (s.Sunday) schB[6] |= 0x01;
                    if (s.Monday) schB[6] |= 0x02;
                    if (s.Tuesday) schB[6] |= 0x04;
                    if (s.Wednesday) schB[6] |= 0x08;
                    if (s.Thursday) schB[6] |= 0x10;
                    if (s.Friday) schB[6] |= 0x20;
                    if (s.Saturday) schB[6] |= 0x40;

                    //Byte 1,2 - Start Time
                    schB[7] = Convert.ToByte(s.StartTotalMinutes / 256);
                    // Minutes since midnight, big-endian. For example, 8:30 is 510 minutes, giving
                    // 0x01, 0xFE. Totals of 65536 or more make Convert.ToByte throw.
                    schB[8] = Convert.ToByte(s.StartTotalMinutes % 256);
                    //Byte 3,4 - End Time
                    schB[9] = Convert.ToByte(s.EndTotalMinutes / 256);
                    schB[10] = Convert.ToByte(s.EndTotalMinutes % 256);

                    //Byte 5 - Flags
                    schB[11] = 0x00;
                    // Passage mode sets 0x80 for manual or 0x40 for unlock. The bolt mode sets
                    // 0x02 for deadbolt, 0x01 for latchbolt, or 0x03 for both. The always record
                    // below reuses this encoding.
                    if (s.PassageMode == PassageModes.Manual) schB[11] |= 0x80;
                    if (s.PassageMode == PassageModes.Unlock) schB[11] |= 0x40;
                    if (s.ScheduleMode == ScheduleModes.Deadbolt) schB[11] |= 0x02;
                    else if (s.ScheduleMode == ScheduleModes.Latchbolt) schB[11] |= 0x01;
                    else if (s.ScheduleMode == ScheduleModes.Both)
                    {
                        schB[11] |= 0x01;
                        schB[11] |= 0x02;
                    }

                    //Byte 6 - Reserved
                    schB[12] = 0x00;

                    schB[13] = CalcLRC(schB);
                    WriteMessage(ref ms, schB);
                    i++;
                }

                //fill blank ones
                while (i < 15)
                {
                    // The zeroed slots keep record numbers contiguous up to 14, so the always
                    // schedule lands at 15 however many schedules exist.
                    byte[] schB = new byte[14];
                    schB[0] = Convert.ToByte(schB.Length - 1);
                    schB[1] = CmdWRITE_FILE_RECORD;
                    schB[2] = 0x02;
                    schB[3] = 0x00;
                    schB[4] = Convert.ToByte(i);
                    schB[5] = Convert.ToByte(schB.Length - 8);
                    for (int j = 6; j < 12; j++)
                        schB[j] = 0;
                    schB[12] = 0;
                    schB[13] = CalcLRC(schB);
                    WriteMessage(ref ms, schB);
                    i++;
                }

                //always schedule
                Schedule alwayssch = Schedules.FirstOrDefault(x => x.Number == 1);
                //Create Always Schedule (1)
                byte[] alwaysB = new byte[14];
                alwaysB[0] = Convert.ToByte(alwaysB.Length - 1);
                alwaysB[1] = CmdWRITE_FILE_RECORD;
                alwaysB[2] = 0x02;
                alwaysB[3] = 0x00;
                // Record 15, matching index 15 of m_SchSelectFlags.
                alwaysB[4] = 0x0F;
                alwaysB[5] = Convert.ToByte(alwaysB.Length - 8);
                // 0x7F sets all seven day bits. A start of 0x0000 and an end of 0x05A0 (1440
                // minutes) span the whole day.
                alwaysB[6] = 0x7F;
                alwaysB[7] = 0x00;
                alwaysB[8] = 0x00;
                alwaysB[9] = 0x05;
                alwaysB[10] = 0xA0;
                alwaysB[11] = 0x00;
                //Set flags
                if (alwayssch != null)
                {
                    // Reached only when a schedule number 1 exists. Otherwise the always record
                    // keeps flags 0x00.
                    if (alwayssch.PassageMode == PassageModes.Manual) alwaysB[11] |= 0x80;
                    if (alwayssch.PassageMode == PassageModes.Unlock) alwaysB[11] |= 0x40;
                    if (alwayssch.ScheduleMode == ScheduleModes.Deadbolt) alwaysB[11] |= 0x02;
                    else if (alwayssch.ScheduleMode == ScheduleModes.Latchbolt) alwaysB[11] |= 0x01;
                    else if (alwayssch.ScheduleMode == ScheduleModes.Both)
                    {
                        alwaysB[11] |= 0x01;
                        alwaysB[11] |= 0x02;
                    }
                }

                alwaysB[12] = 0x00;
                alwaysB[13] = CalcLRC(alwaysB);
                WriteMessage(ref ms, alwaysB);

                WriteMessage(ref ms, CloseFile());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the holiday file as a header followed by one 17-byte record per holiday, numbered
        /// from 0 in collection order. Each record holds the start and end as big-endian seconds
        /// since 2000-01-01. These are computed from the raw date values, without the time-zone and
        /// DST handling of ToSecondsSinceY2K. Bytes 14 and 15 are zero data, and byte 16 is the
        /// check byte.
        /// </summary>
        private static void WriteHolidaysFile(ref MemoryStream ms, ObservableCollection<Holiday> Holidays)
        {
            DateTime sDT = DateTime.MinValue;
            DateTime eDT = DateTime.MinValue;
            TimeSpan ts = TimeSpan.MinValue;
            DateTime dt2000 = new DateTime(2000, 1, 1);
            uint seconds = 0;
            int i = 0;

            try
            {
                WriteMessage(ref ms, OpenFile(LockProgrammingTypes.Holidays));
                //write header
                LockHeaderFile header = new LockHeaderFile();
                header.CircBufferFull = false;
                header.FileID = LockProgrammingTypes.Holidays;
                header.FileOpen = false;
                header.FileType = LockProgrammingFileTypes.RecordFile;
                // The first empty record is the count of holidays, i.e. the slot after the last
                // one written. From 32 holidays on it becomes 0xFFFF, the value used for no empty
                // record.
                UInt16 hols = Convert.ToUInt16(Holidays.Count());
                if (hols >= 32) hols = 0xFFFF;
                header.FirstEmptyRecord = hols;
                header.NextFilePtr = 0x1F;
                header.RecordSize = 10;  //10 byte holiday
                header.Version = 0;
                header.WriteProtected = false;
                WriteMessage(ref ms, WriteFileHeader(header));

                foreach (Holiday hol in Holidays)
                {
                    byte[] holb = new byte[17];
                    holb[0] = Convert.ToByte(holb.Length - 1);
                    holb[1] = CmdWRITE_FILE_RECORD;
                    holb[2] = 0x02;
                    holb[3] = 0x00;
                    holb[4] = Convert.ToByte(i);
                    holb[5] = Convert.ToByte(holb.Length - 8);

                    //start
                    sDT = hol.StartDate;
                    ts = TimeSpan.MinValue;
                    // Dates on or before 2000-01-01 are sent as zero. For example, 2000-01-02
                    // 00:00 is 86400 seconds, giving 00 01 51 80.
                    if (sDT > dt2000)
                    {
                        ts = sDT - dt2000;
                        // Convert.ToUInt32 rounds fractional seconds to the nearest whole second.
                        // It throws for spans beyond the 32-bit range.
                        seconds = Convert.ToUInt32(ts.TotalSeconds);
                        holb[6] = Convert.ToByte(seconds / 0x01000000);
                        holb[7] = Convert.ToByte((seconds / 0x00010000) % 256);
                        holb[8] = Convert.ToByte((seconds / 0x00000100) % 256);
                        holb[9] = Convert.ToByte(seconds % 256);
                    }
                    else
                    {
                        for (int j = 6; j <= 9; j++)
                            holb[j] = 0;
                    }

                    //end
                    eDT = hol.EndDate;
                    ts = TimeSpan.MinValue;
                    // The end date uses the same encoding into bytes 10 to 13.
                    if (eDT > dt2000)
                    {
                        ts = eDT - dt2000;
                        seconds = Convert.ToUInt32(ts.TotalSeconds);
                        holb[10] = Convert.ToByte(seconds / 0x01000000);
                        holb[11] = Convert.ToByte((seconds / 0x00010000) % 256);
                        holb[12] = Convert.ToByte((seconds / 0x00000100) % 256);
                        holb[13] = Convert.ToByte(seconds % 256);
                    }
                    else
                    {
                        for (int j = 10; j <= 13; j++)
                            holb[j] = 0;
                    }

                    holb[14] = 0x00;
                    holb[15] = 0x00;

                    holb[16] = CalcLRC(holb);
                    WriteMessage(ref ms, holb);
                    i++;
                }

                WriteMessage(ref ms, CloseFile());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region "PRIVATE METHODS - USER FILES"

        /// <summary>
        /// Writes a single 39-byte master record as record 0. It holds the BCD PIN in bytes 6 to 9,
        /// the prox value in 10 to 20, the flags in 21 and 22 and the additional flags in 23. Bytes
        /// 24 to 37 are zeros, ahead of the check byte.
        /// </summary>
        private static void WriteMasterUserFile(ref MemoryStream ms, LockTypes ThisLockType, Credential MasterCredential)
        {
            string masterPIN = string.Empty;
            string masterHEX = string.Empty;
            int i = 0;

            try
            {
                WriteMessage(ref ms, OpenFile(LockProgrammingTypes.MasterUser));

                byte[] masterMessage = new byte[39];

                masterMessage[0] = Convert.ToByte(masterMessage.Length - 1);
                masterMessage[1] = CmdWRITE_FILE_RECORD;
                masterMessage[2] = 0x02;
                masterMessage[3] = 0x00;
                masterMessage[4] = 0x00; //Master User is first user in MASTRUSR, so this is 0
                masterMessage[5] = Convert.ToByte(masterMessage.Length - 8);

                // Left-pads the PIN with zeros, so 1234 becomes 00001234. A PIN of more than eight
                // characters fails the next check.
                masterPIN = Convert.ToString(MasterCredential.PIN).PadLeft(8, '0');

                if (masterPIN.Length != 8) throw new Exception("Invalid PIN for Master User - must be eight digits");

                // Packs two decimal digits per byte. When i = 6 it reads characters 0 and 1, so
                // 12345678 gives 0x12, 0x34, 0x56, 0x78. A non-digit character makes
                // Convert.ToInt32 throw FormatException.
                for (i = 6; i <= 9; i++)
                {
                    string hexStr = masterPIN.Substring((2 * i) - 12, 1);
                    int asInt32 = Convert.ToInt32(hexStr);
                    byte asByte = Convert.ToByte(asInt32);
                    masterMessage[i] = asByte;
                    masterMessage[i] = (byte)(masterMessage[i] * 16);
                    hexStr = masterPIN.Substring((2 * i) - 11, 1);
                    asInt32 = Convert.ToInt32(hexStr);
                    asByte = Convert.ToByte(asInt32);
                    masterMessage[i] += asByte;
                }

                //User HEX
                masterHEX = MasterCredential.HEX;
                // Strips a leading 0x or 0X, then right-pads with '0' to 22 hex digits, the 11
                // bytes of 10 to 20. For example, 0xAB12 becomes AB12 followed by 18 zeros.
                if (masterHEX.Length > 2)
                {
                    if (masterHEX.Substring(0, 2).ToUpper().CompareTo("0X") == 0)
                        masterHEX = masterHEX.Substring(2);

                    while (masterHEX.Length < 22)
                    {
                        masterHEX = masterHEX + "0";
                    }
                }
                // Each byte takes two hex digits, high digit first. An empty value leaves all
                // eleven bytes at 0xFF.
                for (i = 10; i <= 20; i++)
                {
                    if (masterHEX.Length > 0)
                    {
                        string hexStr = masterHEX.Substring((2 * i) - 20, 1);
                        int asInt32 = Convert.ToInt32(hexStr, 16);
                        byte asByte = Convert.ToByte(asInt32);
                        asByte = (byte)(asByte * 16);
                        hexStr = masterHEX.Substring((2 * i) - 19, 1);
                        asInt32 = Convert.ToInt32(hexStr, 16);
                        asByte += Convert.ToByte(asInt32);
                        masterMessage[i] = asByte;
                    }
                    else
                        masterMessage[i] = 0xFF;
                }

                // With these defaults and the master bit, the word is 0xFA01. A prox value on an
                // ML20 lock adds 0x0100, giving 0xFB01.
                UInt16 flags = 0x0000;
                flags |= UserFlagUserEnabled;  //set defaults
                flags |= UserFlagFirstEntryPassAuth;
                flags |= UserFlagDBOverride;
                flags |= UserFlagHolOverride;
                flags |= UserFlagAccessKeypadMenu;
                flags |= UserFlagOpenLock;

                if (masterHEX.Length > 0 && ThisLockType == LockTypes.ML20)
                {
                    flags |= UserFlagHasProxCard;
                }

                flags |= UserFlagMasterUser;

                masterMessage[21] = Convert.ToByte(flags / 0x100);
                masterMessage[22] = Convert.ToByte(flags % 0x100);

                //additional flags, P3, for ML20
                byte AdditionalFlags = 0x00;
                // The master always overrides lockout. P3 is allowed only on ML20 locks, and only
                // when the credential has P3 set.
                AdditionalFlags |= AddUserFlagOverrideLockout; //override lockout 
                if (ThisLockType == LockTypes.ML20 && MasterCredential.P3)
                    AdditionalFlags |= allowP3;

                masterMessage[23] = AdditionalFlags;

                // The master gets no schedule select, validity dates or tree links; these bytes
                // are left zero.
                for (i = 24; i <= 36; i++)
                {
                    masterMessage[i] = 0;
                }

                masterMessage[37] = 0;

                masterMessage[38] = CalcLRC(masterMessage);

                WriteMessage(ref ms, masterMessage);

                WriteMessage(ref ms, CloseFile());
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the user list: a header, then record 0 holding the tree roots, then one 45-byte
        /// record per non-master credential that has a PIN. Records are numbered from 1 in
        /// collection order. Each record carries the record numbers of its left and right children
        /// in a PIN tree and in a prox tree built with AvlTree, together with their balance
        /// factors. The two passes over Credentials must filter alike, because the second pass
        /// looks up every user in avlList by ID.
        /// </summary>
        private static void WriteUserFile(ref MemoryStream ms, LockTypes ThisLockType, ObservableCollection<Credential> Credentials, ObservableCollection<Schedule> Schedules)
        {
            int i = 0;
            int RecNumber = 1;
            string userPIN = string.Empty;
            string userHEX = string.Empty;

            AVLData avData;
            // Both stay -1 until a tree walk marks its root.
            Int64 PINRootID = -1;
            Int64 ProxRootID = -1;
            // Maps each Int64 user ID to its AVLData. Adding a duplicate user ID throws
            // ArgumentException.
            Hashtable avlList = new Hashtable();

            //initialize all to -1
            avData.Index = -1;
            avData.IsPINRoot = false;
            avData.IsProxRoot = false;
            avData.UserID = -1;
            avData.LeftPINChildUserID = -1;
            avData.RightPINChildUserID = -1;
            avData.LeftProxChildUserID = -1;
            avData.RightProxChildUserID = -1;
            avData.ProxBalance = 0;
            avData.PINBalance = 0;

            try
            {
                WriteMessage(ref ms, OpenFile(LockProgrammingTypes.UserList));

                LockHeaderFile header = new LockHeaderFile();
                header.CircBufferFull = false;
                header.FileID = LockProgrammingTypes.UserList;
                header.FileOpen = false;
                header.FileType = LockProgrammingFileTypes.AVLFile;
                // Counts every credential, including the master. With one master and a PIN on
                // every other credential, this equals the first unused record number.
                header.FirstEmptyRecord = Convert.ToUInt16(Credentials.Count());
                if (ThisLockType == LockTypes.ML20)
                    header.NextFilePtr = 0xAF6D; //44909
                else
                    header.NextFilePtr = 0x1C03; //7171
                header.RecordSize = 38; //38-byte AVL record w/ 2-byte ptr
                header.Version = 0;
                header.WriteProtected = false;
                WriteMessage(ref ms, WriteFileHeader(header));

                //Build Sorted Lists of PIN Numbers and Prox Cards
                PPCLists.SortedList PINList = new PPCLists.SortedList();
                PPCLists.SortedList ProxList = new PPCLists.SortedList();
                //Build AVL Tree for easy traversal
                AvlTree<object, object> PINAVLTree = new AvlTree<Object, Object>();
                AvlTree<object, object> ProxAVLTree = new AvlTree<Object, Object>();

                foreach(Credential Cred in Credentials.Where(c => c.UserType != UserTypes.Master))
                {
                    string PIN = Convert.ToString(Cred.PIN);
                    object PINobj = Cred.PIN;
                    // A credential whose PIN string is empty gets no record number and no record.
                    // Its prox value is left out of the prox tree as well.
                    if (PIN.Length > 0)
                    {
                        PINList = PINList.Add(PINobj, Cred.ID);
                        PINAVLTree.Add(PINobj, Cred.ID);
                        if (!string.IsNullOrWhiteSpace(Cred.HEX))
                        {
                            ProxList = ProxList.Add(Cred.HEX, Cred.ID);
                            ProxAVLTree.Add(Cred.HEX, Cred.ID);
                        }

                        // The record number is assigned here in collection order. The tree walks
                        // below fill in the links.
                        avData.Index = RecNumber;
                        avData.UserID = Convert.ToInt64(Cred.ID);
                        avData.IsPINRoot = false;
                        avData.IsProxRoot = false;
                        avData.LeftPINChildUserID = -1;
                        avData.RightPINChildUserID = -1;
                        avData.LeftProxChildUserID = -1;
                        avData.RightProxChildUserID = -1;
                        avData.ProxBalance = 0;
                        avData.PINBalance = 0;
                        avlList.Add(Convert.ToInt64(Cred.ID), avData);

                        RecNumber++;
                    }
                }
                //create avl lists

                //PIN
                AvlTree<Object, Object>.AvlNodeEnumerator enumerator = (AvlTree<Object, Object>.AvlNodeEnumerator)PINAVLTree.GetEnumerator();
                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    // Unboxes a copy of the user's AVLData. The changes are kept only because of
                    // the write back at the end of the loop.
                    avData = (AVLData)avlList[Convert.ToInt64(enumerator.GetUserID())];
                    avData.IsPINRoot = enumerator.GetIsRoot();
                    if (avData.IsPINRoot)
                    {
                        PINRootID = Convert.ToInt64(enumerator.GetUserID());
                    }
                    object leftChild = null;
                    if (!enumerator.CurrentLeftIsNull)
                        leftChild = enumerator.CurrentLeft;
                    if (leftChild == null)
                        avData.LeftPINChildUserID = -1;
                    else
                        avData.LeftPINChildUserID = Convert.ToInt64(leftChild);
                    object rightChild = null;
                    if (!enumerator.CurrentRightIsNull)
                        rightChild = enumerator.CurrentRight;
                    if (rightChild == null)
                        avData.RightPINChildUserID = -1;
                    else
                        avData.RightPINChildUserID = Convert.ToInt64(rightChild);
                    avData.PINBalance = enumerator.LockSideCurrentBalance;
                    // Stores the changed copy back. Without this line the PIN links would be lost.
                    avlList[Convert.ToInt64(enumerator.GetUserID())] = avData;
                }

                //Prox
                AvlTree<Object, Object>.AvlNodeEnumerator enumeratorProx = (AvlTree<Object, Object>.AvlNodeEnumerator)ProxAVLTree.GetEnumerator();
                enumeratorProx.Reset();
                while (enumeratorProx.MoveNext())
                {
                    avData = (AVLData)avlList[Convert.ToInt64(enumeratorProx.GetUserID())];
                    avData.IsProxRoot = enumeratorProx.GetIsRoot();
                    if (avData.IsProxRoot)
                    {
                        ProxRootID = Convert.ToInt64(enumeratorProx.GetUserID());
                    }
                    object leftChild = null;
                    if (!enumeratorProx.CurrentLeftIsNull)
                        leftChild = enumeratorProx.CurrentLeft;
                    if (leftChild == null)
                        avData.LeftProxChildUserID = -1;
                    else
                        avData.LeftProxChildUserID = Convert.ToInt64(leftChild);
                    object rightChild = null;
                    if (!enumeratorProx.CurrentRightIsNull)
                        rightChild = enumeratorProx.CurrentRight;
                    if (rightChild == null)
                        avData.RightProxChildUserID = -1;
                    else
                        avData.RightProxChildUserID = Convert.ToInt64(rightChild);
                    avData.ProxBalance = enumeratorProx.LockSideCurrentBalance;
                    avlList[Convert.ToInt64(enumeratorProx.GetUserID())] = avData;
                }

                //write the AVL tree roots
                byte[] message = new byte[45];
                message[0] = Convert.ToByte(message.Length - 1);
                message[1] = CmdWRITE_FILE_RECORD;
                message[2] = 0x02;
                message[3] = 0x00;
                message[4] = 0x00;
                message[5] = Convert.ToByte(message.Length - 8);

                for (i = 6; i <= 33; i++)
                {
                    message[i] = (byte)0xFF;
                }

                //34,35 proxRoot
                UInt16 iprox = 0xFFFF;
                if (ProxRootID > 0)
                {
                    avData = (AVLData)avlList[ProxRootID];
                    // The root is stored by record number; for example, a root at record 3 gives
                    // 0x00, 0x03.
                    iprox = Convert.ToUInt16(avData.Index);
                }
                message[34] = Convert.ToByte(iprox / 0x100);
                message[35] = Convert.ToByte(iprox % 256);

                message[36] = (byte)0xFF;
                message[37] = (byte)0xFF;

                //38,39 PINRoot
                UInt16 ipin = 0xFFFF;
                if (PINRootID > 0)
                {
                    avData = (AVLData)avlList[PINRootID];
                    ipin = Convert.ToUInt16(avData.Index);
                }
                message[38] = Convert.ToByte(ipin / 0x100);
                message[39] = Convert.ToByte(ipin % 0x100);
                for (i = 40; i <= 42; i++)
                {
                    message[i] = (byte)0xFF;
                }
                message[43] = (byte)0x00;
                message[44] = CalcLRC(message);
                WriteMessage(ref ms, message);

                #region "USER RECORDS"

                // Uses the same filter and PIN test as the first pass, so every user written here
                // has an avlList entry and a record number.
                foreach (Credential Cred in Credentials.Where(c => c.UserType != UserTypes.Master))
                {
                    userPIN = Convert.ToString(Cred.PIN).PadLeft(8, '0');
                    if (Convert.ToString(Cred.PIN).Length > 0)
                    {
                        avData = (AVLData)avlList[Convert.ToInt64(Cred.ID)];
                        RecNumber = avData.Index;
                        //build the record
                        byte[] message2 = new byte[45];
                        message2[0] = Convert.ToByte(message2.Length - 1);
                        message2[1] = CmdWRITE_FILE_RECORD;
                        message2[2] = 0x02;
                        // Record number, big-endian; for example, record 300 gives 0x01, 0x2C.
                        message2[3] = Convert.ToByte(RecNumber / 0x100);
                        message2[4] = Convert.ToByte(RecNumber % 0x100);
                        message2[5] = Convert.ToByte(message2.Length - 8);

                        //PIN
                        if (userPIN.Length != 8) throw new Exception("Invalid User PIN - must be eight digits");
                        // Extracts the decimal digits by division and packs two per byte, so
                        // 00012345 gives 0x00, 0x01, 0x23, 0x45. Parsing throws for non-digits or
                        // values beyond Int32.
                        int pin = Convert.ToInt32(userPIN);
                        byte microByte = Convert.ToByte(((pin / 10000000) % 10) * 0x10);
                        byte lowByte = Convert.ToByte((pin / 1000000) % 10);
                        message2[6] = Convert.ToByte(microByte + lowByte);
                        microByte = Convert.ToByte(((pin / 100000) % 10) * 0x10);
                        lowByte = Convert.ToByte((pin / 10000) % 10);
                        message2[7] = Convert.ToByte(microByte + lowByte);
                        microByte = Convert.ToByte(((pin / 1000) % 10) * 0x10);
                        lowByte = Convert.ToByte((pin / 100) % 10);
                        message2[8] = Convert.ToByte(microByte + lowByte);
                        microByte = Convert.ToByte(((pin / 10) % 10) * 0x10);
                        lowByte = Convert.ToByte((pin / 1) % 10);
                        message2[9] = Convert.ToByte(microByte + lowByte);

                        //userHEX
                        // - trim off lead '0x' chars - prevent stray '0x'
                        userHEX = Cred.HEX ?? string.Empty;
                        if (!string.IsNullOrWhiteSpace(userHEX))
                        { 
                            if (userHEX.Substring(0, 2).ToUpper().CompareTo("0X") == 0)
                                userHEX = userHEX.Substring(2);
                            // Pads the value to 22 hex digits for bytes 10 to 20, as in the master
                            // record. An empty value gives eleven 0xFF bytes and no prox flag.
                            while (userHEX.Length < 22)
                                userHEX = userHEX + "0";
                        }


                        for (i = 10; i <= 20; i++)
                        {
                            if (userHEX != string.Empty)
                            {
                                string hexStr = userHEX.Substring((2 * i) - 20, 1);
                                int asInt32 = Convert.ToInt32(hexStr, 16);
                                byte asByte = Convert.ToByte(asInt32);
                                asByte = (byte)(asByte * 16);
                                hexStr = userHEX.Substring((2 * i) - 19, 1);
                                asInt32 = Convert.ToInt32(hexStr, 16);
                                asByte += Convert.ToByte(asInt32);
                                message2[i] = asByte;
                            }
                            else
                                message2[i] = 0xFF;
                        }
                        // Every user gets the enabled, first-entry and open-lock bits. The
                        // remaining bits depend on the user type and on whether a prox value is
                        // present.
                        UInt16 flags = 0x0000;
                        flags |= UserFlagUserEnabled;  //set defaults
                        flags |= UserFlagFirstEntryPassAuth;
                        if (Cred.UserType == UserTypes.User)
                            flags |= UserFlagDBOverride;
                        if (Cred.UserType == UserTypes.User)
                            flags |= UserFlagHolOverride;
                        if (Cred.UserType == UserTypes.User || Cred.UserType == UserTypes.Guest)
                            flags |= UserFlagAccessKeypadMenu;
                        if (Cred.UserType == UserTypes.Manager)
                            flags |= UserFlagAutoExpire;
                        flags |= UserFlagOpenLock;
                        if (userHEX.Length > 0)
                            flags |= UserFlagHasProxCard;  
                        switch (Cred.UserType)
                        {
                            case UserTypes.Manager:
                                flags |= UserFlagGuestUser; 
                                flags |= UserFlagAutoExpire;
                                break;
                            case UserTypes.User:
                                flags |= UserFlagManagerUser; 
                                break;
                            case UserTypes.Guest:
                                flags |= UserFlagMUUser; 
                                break;
                            case UserTypes.Master:
                                throw new Exception("Master User encountered in User List while writing User List");
                            default:
                                throw new Exception("Unknown User Type encountered while writing User List");
                        }

                        message2[21] = Convert.ToByte(flags / 0x100);
                        message2[22] = Convert.ToByte(flags % 0x100);


                        //additional flags, P3, for ML20
                        byte AdditionalFlags = 0x00;
                        // Lockdown override is set per credential here, whereas the master always
                        // has it.
                        if (Cred.LockdownAccess)
                            AdditionalFlags |= AddUserFlagOverrideLockout;

                        //allowP3
                        if (ThisLockType == LockTypes.ML20)
                        {
                            if(Cred.P3)
                                AdditionalFlags |= allowP3;
                        }

                        message2[23] = AdditionalFlags;

                        // Users and guests always get only the always-schedule bit, 0x80 0x00.
                        // Other types get bits for the schedules they list.
                        if (Cred.UserType == UserTypes.User
                            || Cred.UserType == UserTypes.Guest)
                        {
                            message2[24] = Convert.ToByte(SchSelectFlagAlways >> 8);
                            message2[25] = Convert.ToByte((SchSelectFlagAlways & 0x00FF));
                        }
                        else
                        {
                            if (Cred.AccessSchedules.Count > 0)
                            {
                                UInt16 cSchSelect = 0;
                                // Rebuilt with the same filter and order as WriteScheduleFile, so
                                // a schedule's list position equals its record number and its bit
                                // index.
                                List<Schedule> lSch = Schedules.Where(s => s.Number != 1).OrderBy(s => s.Number).ToList();

                                foreach (string s in Cred.AccessSchedules)
                                {
                                    // Schedule IDs are parsed as numbers. 1 and 256 select the
                                    // always bit, and numbers not found are skipped. For example,
                                    // with schedules 2, 5 and 9 at positions 0 to 2, IDs 5 and 1
                                    // give 0x0002 | 0x8000 = 0x8002.
                                    Int64 SchID = Convert.ToInt64(s);
                                    int index = -1;
                                    if (SchID == 256 || SchID == 1) //ALWAYS
                                        index = 15;
                                    else
                                        index = lSch.FindIndex(ind => ind.Number == SchID);

                                    if (index != -1)
                                    {
                                        UInt16 newI = m_SchSelectFlags[index];
                                        cSchSelect = Convert.ToUInt16(cSchSelect | newI);
                                    }
                                }

                                message2[24] = Convert.ToByte(cSchSelect >> 8);
                                message2[25] = Convert.ToByte(cSchSelect & 0x00FF);
                            }
                            else
                            {
                                // No listed schedules means no bits are set, so no schedule is
                                // selected.
                                message2[24] = 0x00;
                                message2[25] = 0x00;
                            }
                        }
                        i = 26;
                        // The validity dates go through ToSecondsSinceY2K and are stored
                        // big-endian in bytes 26-29 (from) and 30-33 (to).
                        DateTime dt2000 = Convert.ToDateTime(Cred.ValidFrom);
                        uint totalSec = ToSecondsSinceY2K(dt2000);
                        message2[26] = Convert.ToByte(totalSec / 0x01000000);
                        message2[27] = Convert.ToByte((totalSec / 0x00010000) % 256);
                        message2[28] = Convert.ToByte((totalSec / 0x00000100) % 256);
                        message2[29] = Convert.ToByte(totalSec % 256);

                        DateTime dt2014 = Convert.ToDateTime(Cred.ValidTo);
                        uint totalSec2 = ToSecondsSinceY2K(dt2014);
                        message2[30] = Convert.ToByte((totalSec2 / 0x01000000));
                        message2[31] = Convert.ToByte(((totalSec2 / 0x00010000) % 256));
                        message2[32] = Convert.ToByte(((totalSec2 / 0x00000100) % 256));
                        message2[33] = Convert.ToByte(totalSec2 % 256);

                        // Each link stores the child's record number, looked up from its user ID,
                        // as a big-endian pair: prox left at 34-35, prox right at 36-37, PIN left
                        // at 38-39 and PIN right at 40-41. 0xFFFF means no child.
                        if (avData.LeftProxChildUserID >= 0)
                        {
                            AVLData TempAVL = (AVLData)avlList[avData.LeftProxChildUserID];
                            message2[34] = Convert.ToByte(TempAVL.Index / 0x100);
                            message2[35] = Convert.ToByte(TempAVL.Index % 0x100);
                        }
                        else
                        {
                            message2[34] = (byte)0xFF;
                            message2[35] = (byte)0xFF;
                        }
                        if (avData.RightProxChildUserID >= 0)
                        {
                            AVLData TempAVL = (AVLData)avlList[avData.RightProxChildUserID];
                            message2[36] = Convert.ToByte(TempAVL.Index / 0x100);
                            message2[37] = Convert.ToByte(TempAVL.Index % 0x100);
                        }
                        else
                        {
                            message2[36] = (byte)0xFF;
                            message2[37] = (byte)0xFF;
                        }
                        if (avData.LeftPINChildUserID >= 0)
                        {
                            AVLData TempAVL = (AVLData)avlList[avData.LeftPINChildUserID];
                            message2[38] = Convert.ToByte(TempAVL.Index / 0x100);
                            message2[39] = Convert.ToByte(TempAVL.Index % 0x100);
                        }
                        else
                        {
                            message2[38] = (byte)0xFF;
                            message2[39] = (byte)0xFF;
                        }
                        if (avData.RightPINChildUserID >= 0)
                        {
                            AVLData TempAVL = (AVLData)avlList[avData.RightPINChildUserID];
                            message2[40] = Convert.ToByte(TempAVL.Index / 0x100);
                            message2[41] = Convert.ToByte(TempAVL.Index % 0x100);
                        }
                        else
                        {
                            message2[40] = (byte)0xFF;
                            message2[41] = (byte)0xFF;
                        }

                        // Byte 42 holds the prox balance in the high nibble and the PIN balance in
                        // the low nibble, with -1 as 0xF and +1 as 0x1. For example, prox -1 with
                        // PIN +1 gives 0xF1. Balances outside -1 to 1 throw.
                        message2[42] = 0x00;
                        if (avData.ProxBalance < -1 || avData.ProxBalance > 1)
                            throw new Exception("Invalid AVL Prox Balance");

                        switch (avData.ProxBalance)
                        {
                            case -1: //1 left high
                                message2[42] |= 0xF0;
                                break;
                            case 0: //balanced
                                break;
                            case 1: //1 right high
                                message2[42] |= 0x10;
                                break;
                        }
                        if (avData.PINBalance < -1 || avData.PINBalance > 1)
                            throw new Exception("Invalid AVL PIN Balance");

                        switch (avData.PINBalance)
                        {
                            case -1: //1 left high
                                message2[42] |= (byte)0x0F;
                                break;
                            case 0: //balanced
                                break;
                            case 1: //1 right high
                                message2[42] |= (byte)0x01;
                                break;
                        }

                        message2[44] = CalcLRC(message2);
                        WriteMessage(ref ms, message2);
                    }
                }
                #endregion

                WriteMessage(ref ms, CloseFile());
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception that carries only the message, so callers do not
                // see the original exception type.
                throw new Exception(e.Message);
            }
        }
        #endregion

        #region "PRIVATE METHODS - GENERAL HELPERS"

        /// <summary>
        /// Builds the 21-byte header message. It holds length 20, the header command, 0x02, 15, and
        /// the eight ASCII ID characters. Byte 12 has the file type in its high nibble and the
        /// open, full and write-protect flags in bits 0 to 2. Then come the record size, the
        /// big-endian first empty record, the version, the big-endian next-file pointer, a zero
        /// mode byte and the check byte. For the schedule header, byte 12 is 0x30, byte 13 is 7,
        /// bytes 14-15 are 0xFF 0xFF and bytes 17-18 are 0x00 0x27.
        /// </summary>
        private static byte[] WriteFileHeader(LockHeaderFile FH)
        {
            string FileID = ConvertLockProgrammingTypeToString(FH.FileID);
            byte[] buf = new byte[21];
            buf[0] = 20;
            buf[1] = CmdWRITE_FILE_HDR;
            buf[2] = 0x02;
            buf[3] = 15;

            //FileID 8 CHAR ASCII
            for (int i = 4; i <= 11; i++)
            {
                // Needs eight characters; a shorter ID string throws IndexOutOfRangeException.
                buf[i] = Convert.ToByte(FileID[i - 4]);
            }

            //FileType and 3 flags
            buf[12] = Convert.ToByte((int)ConvertLockProgrammingFileTypesToInt(FH.FileType) * 0x10);
            //Set Flag Bit Values According to Flags passed in
            if (FH.FileOpen) buf[12] |= 0x01;
            if (FH.CircBufferFull) buf[12] |= 0x02;
            if (FH.WriteProtected) buf[12] |= 0x04;

            //Record Size
            buf[13] = Convert.ToByte(FH.RecordSize);

            //First Empty Record
            buf[14] = Convert.ToByte(FH.FirstEmptyRecord / 0x100);
            buf[15] = Convert.ToByte(FH.FirstEmptyRecord % 0x100);

            //Version
            buf[16] = Convert.ToByte(FH.Version);

            //Next File Pointer
            buf[17] = Convert.ToByte(FH.NextFilePtr / 0x100);
            buf[18] = Convert.ToByte(FH.NextFilePtr % 0x100);

            //ModeFlags - not yet used within the lock
            buf[19] = 0x00;

            buf[20] = CalcLRC(buf);
            return buf;
        }

        /// <summary>
        /// Builds the 12-byte open message: length 11, the open command, the eight ASCII ID
        /// characters, a zero mode byte and the check byte.
        /// </summary>
        private static byte[] OpenFile(LockProgrammingTypes FileType)
        {
            string FileID = ConvertLockProgrammingTypeToString(FileType);

            //0x30 + FileID + mode + LRC
            byte[] buf = new byte[12];
            buf[0] = 0x0B;
            buf[1] = CmdOPEN_FILE;
            for (int i = 2; i <= 9; i++)
            {
                buf[i] = Convert.ToByte(FileID[i - 2]);
            }
            buf[10] = (byte)0x00; //mode
            buf[11] = CalcLRC(buf);
            return buf;
        }

        /// <summary>
        /// Always the same four bytes: 03 35 00, followed by the check byte 03 ^ 35 ^ 00 = 0x36.
        /// </summary>
        private static byte[] CloseFile()
        {
            byte[] buf = new byte[4];
            buf[0] = 0x03;
            buf[1] = CmdCLOSE_FILE;
            buf[2] = 0x00;
            buf[3] = CalcLRC(buf);
            return buf;
        }

        /// <summary>
        /// XORs bytes 0 through buf[0] - 1, i.e. every byte except the last slot, where callers
        /// store the result. It returns 0 when the array length is not buf[0] + 1. Callers must
        /// fill every other byte before calling. A byte-sized counter is enough, because buf[0] is
        /// itself a byte.
        /// </summary>
        private static byte CalcLRC(byte[] buf)
        {
            byte i = 0;
            byte lrc = 0;
            if (buf.Length == Convert.ToInt32(buf[0]) + 1)
            {
                while (i < buf[0])
                {
                    lrc = (byte)(lrc ^ buf[i]);
                    i++;
                }
            }
            return lrc;
        }

        /// <summary>
        /// Appends at the stream's current position. The position stays at the end, because nothing
        /// moves it before ReadMessage.
        /// </summary>
        private static void WriteMessage(ref MemoryStream ms, byte[] WriteBuffer)
        {
            ms.Write(WriteBuffer, 0, WriteBuffer.Length);
        }

        /// <summary>
        /// Copies the whole stream from position 0 and leaves the position at the end. A
        /// MemoryStream returns all requested bytes in one read.
        /// </summary>
        public static byte[] ReadMessage(ref MemoryStream ms)
        {
            byte[] AckBuffer = new byte[ms.Length];
            ms.Position = 0;
            int Result = ms.Read(AckBuffer, 0, AckBuffer.Length);
            return AckBuffer;
        }

        #endregion

        #region "PRIVATE CONVERSION HELPERS"

        /// <summary>
        /// Maps each known file type to an eight-character ASCII name. Unknown, and any other
        /// value, gives "Unknown".
        /// </summary>
        private static string ConvertLockProgrammingTypeToString(LockProgrammingTypes FileType)
        {
            switch(FileType)
            {
                case LockProgrammingTypes.Identity:
                    return "IDENTITY";

                case LockProgrammingTypes.Settings:
                    return "SETTINGS";

                case LockProgrammingTypes.Settings2:
                    return "SETTING2";

                case LockProgrammingTypes.Holidays:
                    return "HOLIDAYS";

                case LockProgrammingTypes.Schedules:
                    return "SCHEDULE";

                case LockProgrammingTypes.MasterUser:
                    return "MASTRUSR";

                case LockProgrammingTypes.UserList:
                    return "USERLIST";

                case LockProgrammingTypes.VoidFile:
                    return "VOIDFILE";

                case LockProgrammingTypes.AuditList:
                    return "AUDITLST";

                case LockProgrammingTypes.BootFile:
                    return "BOOTFILE";

                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Returns the same number as each enum value, and throws for undefined values. Unknown
        /// gives -1, which WriteFileHeader multiplies to -16 and Convert.ToByte then rejects with
        /// OverflowException.
        /// </summary>
        private static int ConvertLockProgrammingFileTypesToInt(LockProgrammingFileTypes val)
        {
            int newVal = 0;
            switch(val)
            {
                case LockProgrammingFileTypes.SystemFile:
                    newVal = 0;
                    break;

                case LockProgrammingFileTypes.RecordFile:
                    newVal = 3;
                    break;

                case LockProgrammingFileTypes.CircularFile:
                    newVal = 6;
                    break;

                case LockProgrammingFileTypes.AVLFile:
                    newVal = 10;
                    break;

                case LockProgrammingFileTypes.DeletedFile:
                    newVal = 13;
                    break;

                case LockProgrammingFileTypes.Unknown:
                    newVal = -1;
                    break;

                default:
                    throw new Exception("Unknown File Type");
            }

            return newVal;
        }

        /// <summary>
        /// Returns the seconds from local midnight on 2000-01-01 to val, with both taken to UTC, or
        /// 0 for times on or before that point. When val falls in local daylight time, the delta of
        /// the rule in force today is added first, not the rule for val's own date. Outside DST,
        /// 2000-01-01 01:00 gives 3600.
        /// </summary>
        private static UInt32 ToSecondsSinceY2K(DateTime val)
        {
            TimeZoneInfo localZone = TimeZoneInfo.Local;
            if (localZone.IsDaylightSavingTime(val))
            {
                var adjRule = localZone.GetAdjustmentRules().FirstOrDefault(r => r.DateStart <= DateTime.Now && r.DateEnd >= DateTime.Now);

                if (adjRule != null)
                    val = val.Add(adjRule.DaylightDelta);
            }

            UInt32 seconds = 0;
            // ToUniversalTime treats a value of kind Unspecified as local time.
            DateTime valUTC = val.ToUniversalTime();
            DateTime y2kUTC = new DateTime(2000, 1, 1).ToUniversalTime();
            if (valUTC > y2kUTC)
            {
                TimeSpan ts = valUTC - y2kUTC;
                // Rounds to the nearest second. Spans beyond the 32-bit range throw
                // OverflowException.
                seconds = Convert.ToUInt32(ts.TotalSeconds);
            }
            return seconds;
        }
        #endregion
    }
}
