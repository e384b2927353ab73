/*
 * Provides small Windows file helpers: a raw byte writer over Win32 handles, a one-shot file
 * deleter, a size-capped text log, and conversions between seconds and a fixed epoch. FileWrite
 * sends every value through one private single-byte writer, so each multi-byte method is a
 * sequence of one-byte WriteFile calls on the same open handle. TextLogger keeps its path, size
 * cap and cross-process mutex in static fields, so SetLogFile must run before WriteLog or
 * WriteSingleLog, which return silently while the path is empty. When the log outgrows its cap, it
 * is copied aside and then recreated.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Reflection;

namespace EVVETIA.GEN.Tools
{
	public class FileWrite
	{
		private const uint GENERIC_READ = 0x80000000;
		private const uint GENERIC_WRITE = 0x40000000;
		private const uint CREATE_NEW = 1;
		private const uint CREATE_ALWAYS = 2;
		private const uint OPEN_EXISTING = 3;

		/// <summary>
		/// Raw Win32 handle from the constructor; a failed CreateFile leaves INVALID_HANDLE_VALUE
		/// (-1) here, and every later write then returns false.
		/// </summary>
		public int handle = 0;

		[DllImport("kernel32", SetLastError = true)]
		static extern int CreateFile(
		string filename,
		uint desiredAccess,
		uint shareMode,
		uint attributes,
		uint creationDisposition,
		uint flagsAndAttributes,
		uint templateFile);

		[DllImport("kernel32", SetLastError = true)]
		static extern bool CloseHandle(int hFile);

		[DllImport("kernel32", SetLastError = true)]
		static extern unsafe bool ReadFile(int hFile, void* lpBuffer,
		int nBytesToRead, int* nBytesRead, int overlapped);

		[DllImport("kernel32", SetLastError = true)]
		static extern unsafe bool WriteFile(int hFile, void* lpBuffer,
		int nBytesToWrite, int* nBytesWritten, int overlapped);

		[DllImport("kernel32", SetLastError = true)]
		static extern unsafe uint GetFileSize(int hFile,
		uint* lpFileSizeHigh);

		public FileWrite(string filename)
		{
            // OPEN_EXISTING means the file must already exist, and writing starts at offset 0,
            // overwriting existing bytes rather than appending; share mode 0 locks out other
            // openers until CloseFile.
            handle = CreateFile(filename, GENERIC_WRITE, 0, 0, OPEN_EXISTING, 0, 0);
		}

		public bool WriteByte(byte Val)
		{
			return (Write(Val));
		}

		public bool WriteUShort(UInt16 Val)
		{
			// Most significant byte first: 0x1234 is written as 0x12 then 0x34. A failure on the
			// second byte leaves the first already on disk.
			if (!Write((byte)(Val >> 8 & 0xff)))
				return false;

            if (!Write((byte)(Val >> 0 & 0xff)))
                return false;

			return true;

		}

		public bool WriteUInt(UInt32 Val)
		{
			if (!Write((byte)((Val >> 24) & 0xff)))
				return false;
			if (!Write((byte)((Val >> 16) & 0xff)))
				return false;
			if (!Write((byte)((Val >> 8) & 0xff)))
				return false;
			if (!Write((byte)((Val >> 0) & 0xff)))
				return false;

			return true;
		}

		public bool WriteUIntBE(UInt32 Val)
		{
			// Least significant byte first: 0x12345678 is written as 78 56 34 12.
			if (!Write((byte)(Val & 0xff)))
			{
				return false;
			}
			if (!Write((byte)((Val >> 8) & 0xff)))
			{
				return false;
			}
			if (!Write((byte)((Val >> 16) & 0xff)))
			{
				return false;
			}
			if (!Write((byte)((Val >> 24) & 0xff)))
			{
				return false;
			}
			return true;
		}

		public bool WriteULong(UInt64 Val)
		{
            if (!Write((byte)((Val >> 56) & 0xff)))
                return false;
            if (!Write((byte)((Val >> 48) & 0xff)))
                return false;
            if (!Write((byte)((Val >> 40) & 0xff)))
                return false;
            if (!Write((byte)((Val >> 32) & 0xff)))
                return false;
            if (!Write((byte)((Val >> 24) & 0xff)))
                return false;
            if (!Write((byte)((Val >> 16) & 0xff)))
                return false;
            if (!Write((byte)((Val >> 8) & 0xff)))
                return false;
            if (!Write((byte)((Val >> 0) & 0xff)))
                return false;
            return true;
		}

		public bool WriteByteBuffer(Byte[] Buffer)
		{
			// Stops at the first failed byte, so earlier bytes of the buffer remain written.
			for (int c = 0; c < Buffer.Length; c++)
				if (!Write(Buffer[c]))
					return (false);
			return (true);
		}

		/// <summary>
		/// Passes the address of the by-value parameter as a one-byte buffer; the byte count
		/// written is discarded and only WriteFile's success flag is returned.
		/// </summary>
		unsafe private bool Write(Byte Val)
		{
			int l = 0;

			int size = Marshal.SizeOf(Val);

			return (WriteFile(handle, &Val, 1, &l, 0));
		}

		public void CloseFile()
		{
			CloseHandle(handle);
		}

		public unsafe UInt32 GetSize()
		{
			UInt32 l;

			// Only the low 32 bits of the size are returned; the high part lands in l and is
			// dropped.
			return (GetFileSize(handle, &l));
		}

		public bool WriteUShortRev(UInt16 Val)
		{
			// Swaps the two bytes and then writes high-first, so the net order is low byte first:
			// 0x1234 becomes 0x3412 and is written as 0x34, 0x12.
			UInt16 RevVal = 0;
			RevVal |= (UInt16)((Val << 8) & (0xFF00));
			RevVal |= (UInt16)((Val >> 8) & (0x00FF));
			Val = RevVal;

			if (!Write((byte)(Val >> 8 & 0xff)))
				return false;

			if (!Write((byte)(Val >> 0 & 0xff)))
				return false;

			return true;

		}

		public bool WriteUIntRev(UInt32 Val)
		{
			UInt32 RevVal = 0;

			// Full byte reversal: 0x12345678 becomes 0x78563412, which the high-first writes below
			// emit as 78 56 34 12.
			RevVal |= ((Val << 24) & (0xFF000000));
			RevVal |= ((Val << 8) & (0x00FF0000));
			RevVal |= ((Val >> 8) & (0x0000FF00));
			RevVal |= ((Val >> 24) & (0x000000FF));

			Val = RevVal;

			if (!Write((byte)((Val >> 24) & 0xff)))
				return false;
			if (!Write((byte)((Val >> 16) & 0xff)))
				return false;
			if (!Write((byte)((Val >> 8) & 0xff)))
				return false;
			if (!Write((byte)((Val >> 0) & 0xff)))
				return false;

			return true;
		}
	}

	public class FileDelete
	{
		[DllImport("kernel32", SetLastError = true)]
		static extern bool DeleteFile(string filename);

		bool bResult;

		public FileDelete(string filename)
		{
			// Deletion happens immediately on construction; the Win32 result is kept only in
			// bResult.
			bResult = DeleteFile(filename);
		}
	}

	public class TextLogger
	{
        /// <summary>
        /// Named mutex, so every process opening the same name shares this lock around WriteLog.
        /// </summary>
        private static Mutex mutexLog = new Mutex(false, "objSymelorMutexLog");
        private static string m_strFullPath = string.Empty;
        /// <summary>
        /// Size cap in bytes; a log larger than this is copied aside and recreated on the next
        /// write.
        /// </summary>
        private static int m_nMaxSize = 1024000;
        public static bool bUseSecurity = true;

		public TextLogger()
		{
		}

		public static bool SetLogFile(params object[] paramslist)
		{
			try
			{
				// The first argument sets the path only if it is a string, and the second sets the
				// cap only if it is a positive Int32; SetLogFile("a.log", 0) keeps the current
				// cap. A null element throws on GetType and makes the method return false.
				if (paramslist.Length > 0 && object.Equals(paramslist[0].GetType().Name, "String"))
					m_strFullPath = paramslist[0].ToString();

				if (paramslist.Length > 1 && object.Equals(paramslist[1].GetType().Name, "Int32"))
				{
					int nTmpInt = Convert.ToInt32(paramslist[1]);
					m_nMaxSize = (nTmpInt > 0) ? nTmpInt : m_nMaxSize;
				}

				if (!bUseSecurity)
					return true;

				// Grants full control of the mutex to the machine's ASPNET account and to NETWORK
				// SERVICE; if either account cannot be resolved the method returns false, though
				// the path and cap are already updated.
				MutexSecurity mutexSecurity = mutexLog.GetAccessControl();
				string strMachine = Environment.MachineName + @"\ASPNET";
				MutexAccessRule aclOne = new MutexAccessRule(strMachine, MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
				mutexSecurity.AddAccessRule(aclOne);
				mutexLog.SetAccessControl(mutexSecurity);

				string strNTWS = @"NETWORK SERVICE";
				aclOne = new MutexAccessRule(strNTWS, MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
				mutexSecurity.AddAccessRule(aclOne);
				mutexLog.SetAccessControl(mutexSecurity);

			}
			catch (Exception ex)
			{
				return (false);
			}

			return (true);
		}

		public static void WriteLog(string strInString)
		{
			bool bLocked = false;
			try
			{
				string strThread = "Thread was being aborted";
				// Messages containing this text are dropped without logging.
				if ((strInString.IndexOf(strThread) >= 0))
					return;
				if (object.Equals(m_strFullPath, null) || object.Equals(m_strFullPath, string.Empty))
					return;

				DateTime now = DateTime.Now;
				string strInData = now.ToShortDateString() + " " + now.ToLongTimeString();

				// Rotation and the write both happen under the mutex; bLocked lets the catch
				// release it only if it was taken.
				mutexLog.WaitOne();
				bLocked = true;
				string strLogInfo = String.Empty;
				StreamWriter tw = null;
				if (File.Exists(m_strFullPath))
				{
					FileInfo objFileInfo = new FileInfo(m_strFullPath);
					// If the copy fails, the oversized file is simply appended to rather than
					// recreated.
					if (objFileInfo.Length > m_nMaxSize && CopyPrevLog())
					{
						CreateNewLog(ref tw);
					}
					else
						tw = File.AppendText(m_strFullPath);
				}
				else
				{
					CreateNewLog(ref tw);
				}

				// Names the assembly whose code called WriteLog, so each line reads "date time -->
				// caller ==> message".
				Assembly assembly = Assembly.GetCallingAssembly();
				strLogInfo = strInData + " --> " + assembly.GetName().Name + " ==> " + strInString;
				// If CreateNewLog failed before opening the file, tw is null here and the
				// resulting exception is swallowed by the catch, which still releases the mutex.
				tw.WriteLine(strLogInfo);

				tw.Close();
				tw.Dispose();
				tw = null;

				bLocked = false;
				mutexLog.ReleaseMutex();
			}
			catch (Exception ex)
			{
				if (bLocked)
					mutexLog.ReleaseMutex();
			}
		}

		/// <summary>
		/// Same flow as WriteLog, but with no mutex and no access rules on a new file, so
		/// concurrent writers are not coordinated.
		/// </summary>
		public static void WriteSingleLog(string strInString)
		{
			try
			{
				string strThread = "Thread was being aborted";
				if ((strInString.IndexOf(strThread) >= 0))
					return;
				if (object.Equals(m_strFullPath, null) || object.Equals(m_strFullPath, string.Empty))
					return;

				DateTime now = DateTime.Now;
				string strInData = now.ToShortDateString() + " " + now.ToLongTimeString();

				string strLogInfo = String.Empty;
				StreamWriter tw = null;
				if (File.Exists(m_strFullPath))
				{
					FileInfo objFileInfo = new FileInfo(m_strFullPath);
					if (objFileInfo.Length > m_nMaxSize && CopyPrevLog())
					{
						CreateSingleNewLog(ref tw);
					}
					else
						tw = File.AppendText(m_strFullPath);
				}
				else
				{
					CreateSingleNewLog(ref tw);
				}

				Assembly assembly = Assembly.GetCallingAssembly();
				strLogInfo = strInData + " --> " + assembly.GetName().Name + " ==> " + strInString;
				tw.WriteLine(strLogInfo);

				tw.Close();
				tw.Dispose();
				tw = null;
			}
			catch (Exception ex)
			{
			}
		}

		private static bool CopyPrevLog()
		{
			try
			{
				// The copy goes next to the executable, named after it plus "_Copy" and a
				// fourteen-digit local timestamp; PadLeft makes month 3 become "03".
				String fileName = System.IO.Path.GetFileNameWithoutExtension(Application.ExecutablePath);

				string suffix = DateTime.Now.Year.ToString() +
								DateTime.Now.Month.ToString().PadLeft(2, '0') +
								DateTime.Now.Day.ToString().PadLeft(2, '0') +
								DateTime.Now.Hour.ToString().PadLeft(2, '0') +
								DateTime.Now.Minute.ToString().PadLeft(2, '0') +
								DateTime.Now.Second.ToString().PadLeft(2, '0');
				string copyPath = Path.GetDirectoryName(Application.ExecutablePath) + @"\" + fileName + "_Copy" + suffix + @".log";
				// Copy does not overwrite, so a second rotation within the same second fails and
				// returns false.
				File.Copy(m_strFullPath, copyPath);
				return true;
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		private static void CreateNewLog(ref StreamWriter streamWriter)
		{
			try
			{
				// CreateText truncates any existing file. If an access rule below fails, the
				// writer stays open but the header line is skipped.
				streamWriter = File.CreateText(m_strFullPath);
				string strMachine = Environment.MachineName + @"\ASPNET";
				AddFileSecurity(m_strFullPath, strMachine, FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
				string strNTWS = @"NETWORK SERVICE";
				AddFileSecurity(m_strFullPath, strNTWS, FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);

				DateTime now = DateTime.Now;
				string strInData = now.ToShortDateString() + " " + now.ToLongTimeString();
				streamWriter.WriteLine("Log File created at " + strInData + Environment.NewLine);
			}
			catch (Exception ex)
			{
				;
			}
		}

		private static void CreateSingleNewLog(ref StreamWriter streamWriter)
		{
			try
			{
				streamWriter = File.CreateText(m_strFullPath);

				DateTime now = DateTime.Now;
				string strInData = now.ToShortDateString() + " " + now.ToLongTimeString();
				streamWriter.WriteLine("Log File created at " + strInData + Environment.NewLine);
			}
			catch (Exception ex)
			{
				;
			}
		}

		public static void AddFileSecurity(string fileName, string account,
			 FileSystemRights rights, System.Security.AccessControl.AccessControlType controlType)
		{
			// Get a FileSecurity object that represents the
			// current security settings.
			FileSecurity fSecurity = File.GetAccessControl(fileName);
			// Add the FileSystemAccessRule to the security settings.
			fSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));
			// Set the new access settings.
			File.SetAccessControl(fileName, fSecurity);
		}
	}

	public class TimeConversion
	{
		public void ConvertSecondsToDateTimeFrom1980(ulong ulSeconds, ref DateTime dtDateTime)
		{
            DateTime dtCompare1980 = new DateTime(1980, 1, 1, 0, 0, 0, 0);
            DateTime dtCompare1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			TimeSpan ts = new TimeSpan();
            ts = dtCompare1980.Subtract(dtCompare1970);
            // Adds ulSeconds to the epoch built above, so 86400 yields one day after it.
            dtDateTime = dtCompare1980.AddSeconds(ulSeconds);
		}

		public void ConvertDateTimeFrom1980ToSeconds(ref ulong ulSeconds, DateTime dtDateTime)
		{
            DateTime dtCompare1980 = new DateTime(1980, 1, 1, 0, 0, 0, 0);
			TimeSpan ts = dtDateTime.Subtract(dtCompare1980);
			// The cast truncates fractional seconds, so 1.9 seconds after the epoch yields 1.
			ulSeconds = (ulong)(ts.TotalSeconds);
		}
		
	}
}
