/*
 * Wraps one text file that is opened either for writing or for reading, with its path built by
 * joining FileDirectory and FileName. The setters normalize the directory, clamp the size limit
 * and lock the access mode while a stream is open. Open chooses between append, truncate and
 * create from the overwrite flag and whether the file exists. Close flushes or discards buffers
 * and releases whichever stream exists. Backup closes an open file, moves it to a .bak copy when
 * it exceeds MaxSize or when no limit is set, then reopens it in append mode; BackupAndOpen runs
 * that rotation before opening.
 */
using System;
using System.IO;


namespace EVVETIA.GEN.Tools
{
    public class CLogTextFile
    {
        /// <summary>
        /// Only the stream that matches OpenMode is expected to be in use; IsOpen and the read and
        /// write methods check the mode before they use a stream.
        /// </summary>
        private StreamWriter LogFileWrite = null;
        private StreamReader LogFileRead = null;
        private eOpenMode OpenMode = eOpenMode.Write;

        private string sFileDirectory = string.Empty;
        private string sFileName = string.Empty;
        /// <summary>
        /// -1 means no size limit; Backup treats any value of zero or less as no limit and moves
        /// the file unconditionally.
        /// </summary>
        private int iMaxFileSize = -1;
        /// <summary>
        /// Open sets this flag and Close clears it; while it is true, changes to AccessMode are
        /// ignored.
        /// </summary>
        private bool bIsLogFileOpen = false;
        /// <summary>
        /// When true, Open truncates an existing file instead of appending to it.
        /// </summary>
        private bool bOverwrite = false;

	public enum eOpenMode
	{
		Read = 1,
		Write = 2
	}

        public CLogTextFile()
        {
            // The value goes through the AccessMode setter, which accepts it because the open flag
            // is still false at this point.
            this.AccessMode = CLogTextFile.eOpenMode.Write;
            LogFileWrite = null;
            LogFileRead = null;
            this.sFileDirectory = string.Empty;
            this.sFileName = string.Empty;
            this.iMaxFileSize = -1;
            this.bIsLogFileOpen = false;
            this.bOverwrite = false;
        }

        public CLogTextFile(string sLogName, string sLogDirectory, eOpenMode eAccessMode, int iLogMaxSize, bool bOverwriteLog)
        {
            this.AccessMode = eAccessMode;
            LogFileWrite = null;
            LogFileRead = null;
            // The values are assigned through the setters, so the directory gains its trailing
            // backslash, a null name becomes empty and a MaxSize below -1 is clamped.
            this.FileDirectory = sLogDirectory;
            this.FileName = sLogName;
            this.MaxSize = iLogMaxSize;
            this.OverwriteMode = bOverwriteLog;
            this.bIsLogFileOpen = false;
        }

        ~CLogTextFile()
        {
            try
            {
                // Any exception from closing is swallowed, because an exception escaping a
                // finalizer would end the process.
                bool bCode = this.Close();
            }
            catch (Exception)
            {
            }
        }

        public string FileDirectory
        {
            get { return this.sFileDirectory; }

            set
            {

                if (null == value)
                    this.sFileDirectory = string.Empty;
                else
                {
                    this.sFileDirectory = Convert.ToString(value);
                    if (string.Empty != this.sFileDirectory)
                    {

                        // A trailing backslash is appended so that the directory and the file name
                        // can be joined by plain concatenation; "C:\logs" becomes "C:\logs\",
                        // while an empty directory stays empty and leaves the name relative to the
                        // working directory.
                        if ('\\' != this.sFileDirectory[this.sFileDirectory.Length - 1])
                        {
                            this.sFileDirectory += '\\';
                        }
                    }
                }
            }
        }

        public string FileName
        {
            get { return this.sFileName; }

            set
            {
                if (null == value)
                    this.sFileName = string.Empty;
                else
                {
                    this.sFileName = Convert.ToString(value);
                }

            }
        }


        public int MaxSize
        {
            get { return this.iMaxFileSize; }

            set
            {
                this.iMaxFileSize = Convert.ToInt32(value);
                // Any value below -1 is clamped, so -5 becomes -1; zero and positive values are
                // kept as given.
                if (-1 > this.iMaxFileSize) this.iMaxFileSize = -1;
            }
        }


        public bool OverwriteMode
        {
            get { return this.bOverwrite; }

            set
            {
                this.bOverwrite = Convert.ToBoolean(value);
            }
        }

        public eOpenMode AccessMode
        {
            get { return this.OpenMode; }
            set
            {
                // Changes are ignored while a stream is open, so the mode stays matched to the
                // open stream.
                if (false == this.bIsLogFileOpen)
                {
                    int iOpen = Convert.ToInt32(value);

                    // Out-of-range values are folded: 0 or below maps to Read, and 3 or above maps
                    // to Write.
                    if ((int)eOpenMode.Read >= iOpen)
                    {
                        OpenMode = eOpenMode.Read;
                    }
                    else if ((int)eOpenMode.Write <= iOpen)
                    {
                        OpenMode = eOpenMode.Write;
                    }
                }
            }
        }

        public bool FileExists()
        {
            // An open file is reported as existing without checking the disk.
            if (true == this.IsOpen())
                return true;
            else
            {
                FileInfo fiFile = new FileInfo(this.sFileDirectory + this.sFileName);
                return fiFile.Exists;
            }
        }

        public bool IsOpen()
        {
            bool bCode = false;
            if (eOpenMode.Read == this.OpenMode)
            {
                if (null == LogFileRead)
                    bCode = false;
                else
                    bCode = this.bIsLogFileOpen;
            }
            else if (eOpenMode.Write == this.OpenMode)
            {
                if (null == LogFileWrite)
                    bCode = false;
                else
                    bCode = this.bIsLogFileOpen;
            }
            return bCode;
        }

        public bool Backup(string sBackupDirectory)
        {
            if (null == sBackupDirectory)
            {
                sBackupDirectory = string.Empty;
            }
            else
            {
                if (string.Empty != sBackupDirectory)
                {

                    // This is the same normalization as in FileDirectory, so the backup path can
                    // be built by concatenation.
                    if ('\\' != sBackupDirectory[sBackupDirectory.Length - 1])
                    {
                        sBackupDirectory += '\\';
                    }
                }
            }

            if (null == this.sFileName)
            {
                return false;
            }
            else if (string.Empty == this.sFileName)
            {
                return false;
            }
            else if (false == this.FileExists())
            {
                return false;
            }

            //if the file is open, close it first and reopen it afterwards

            bool bCode = true;
            bool bRestore = false;

            // The file is closed first so that this object holds no stream on it during the move;
            // bRestore records that it must be reopened afterwards.
            if (true == this.IsOpen())
            {
                bCode = this.Close();
                bRestore = true;
            }


            //If the file exists its name has to be diferent to the maximum 
            //log file so... name it using the diferent file name convention
            string sBackupFile = string.Empty;


            // A single backup generation is kept: the file name plus ".bak", placed in the backup
            // directory.
            sBackupFile = sBackupDirectory + this.sFileName + ".bak";


            FileInfo iLogFile = new FileInfo(this.sFileDirectory + this.sFileName);

            if (false == iLogFile.Exists)
            {
                //file does not exist... so it cannot be backed up
                return false;
            }
            else
            {
                bool bMove = true;
                // With a positive limit, the file is rotated only once it is larger than the
                // limit; with MaxSize 1000, a 1500-byte file is moved and the method returns true,
                // while an 800-byte file stays and the method returns false.
                if (0 < this.iMaxFileSize)
                {
                    if (this.iMaxFileSize < iLogFile.Length)
                    {
                        // An older backup is deleted first, because FileInfo.MoveTo throws when
                        // the destination already exists.
                        if (File.Exists(sBackupFile)) File.Delete(sBackupFile);
                        iLogFile.MoveTo(sBackupFile);
                    }
                    else
                    {
                        bMove = false;
                    }
                }
                else
                {
                    if (File.Exists(sBackupFile)) File.Delete(sBackupFile);
                    iLogFile.MoveTo(sBackupFile);
                }

                if (bRestore)
                {
                    bool bSavedOverwrite = this.bOverwrite;
                    // Overwrite is forced off for the reopen, so a file that was not moved is
                    // appended to rather than truncated, and a moved file is simply created anew;
                    // the finally block restores the caller's setting even if Open throws.
                    this.bOverwrite = false;
                    try
                    {
                        bCode = this.Open();
                    }
                    finally
                    {
                        this.bOverwrite = bSavedOverwrite;
                    }
                }

                // The result reports whether a move happened, not whether the reopen succeeded.
                return bMove;
            }
        }

        public bool Backup()
        {
            bool bCode = false;
            // Without an argument, the backup goes to the root of drive C.
            bCode = this.Backup(@"C:\");
            return bCode;
        }

        public bool Open()
        {
            bool bCode = true;
            // Calling Open on a file that is already open does nothing and returns true.
            if (false == this.IsOpen())
            {

                this.bIsLogFileOpen = false;

                try
                {
                    if (eOpenMode.Write == this.OpenMode)
                    {
                        //lets open the file
                        if (true == FileExists())
                        {
                            // An existing file is appended to unless OverwriteMode is set, in
                            // which case CreateText truncates it; a missing file is created.
                            if (false == this.bOverwrite)
                                LogFileWrite = File.AppendText(this.sFileDirectory + this.sFileName);
                            else
                                LogFileWrite = File.CreateText(this.sFileDirectory + this.sFileName);
                            this.bIsLogFileOpen = true;
                        }
                        else
                        {
                            LogFileWrite = File.CreateText(this.sFileDirectory + this.sFileName);
                            this.bIsLogFileOpen = true;
                        }
                    }

                    if (eOpenMode.Read == this.OpenMode)
                    {
                        // In read mode the file must already exist; File.OpenText throws
                        // otherwise, and the exception is rethrown.
                        LogFileRead = File.OpenText(this.sFileDirectory + this.sFileName);
                        this.bIsLogFileOpen = true;

                    }

                }
                catch (Exception e)
                {
                    bCode = false;

                    throw e;
                }


            }
            return bCode;
        }

        public bool BackupAndOpen(string sBackupDirectory)
        {
            bool bCode = true;
            bool bBackup = true;

            // Rotation happens only when the file is not already open; otherwise the method
            // returns true without making a backup.
            if (false == this.IsOpen())
            {

                this.bIsLogFileOpen = false;

                try
                {
                    if (true == this.FileExists())
                    {
                        // Whether the file was moved does not affect the result, which comes from
                        // Open alone.
                        bBackup = this.Backup(sBackupDirectory);
                    }

                    bCode = Open();
                }
                catch (Exception e)
                {
                    bCode = false;

                    throw e;
                }


            }
            return bCode;
        }

        public bool BackupAndOpen()
        {
            bool bCode = false;
            bCode = this.BackupAndOpen(@"C:\");
            return bCode;
        }

        public bool Close()
        {
            bool bCode = true;

            string sInfo = string.Empty;

            try
            {
                // Both streams are checked, so whichever one exists is released regardless of the
                // current mode.
                if (null != LogFileWrite)
                {
                    if (eOpenMode.Write == this.OpenMode)
                    {
                        // Buffered text is flushed only for a writer that is flagged open; the
                        // writer is closed in every case.
                        if (true == this.bIsLogFileOpen)
                        {
                            LogFileWrite.Flush();
                        }
                    }
                    LogFileWrite.Close();
                    LogFileWrite = null;
                }
                if (null != LogFileRead)
                {
                    if (eOpenMode.Read == this.OpenMode)
                    {
                        if (true == this.bIsLogFileOpen)
                        {
                            LogFileRead.DiscardBufferedData();
                        }
                    }

                    LogFileRead.Close();
                    LogFileRead = null;
                }


                // Calling Close with nothing open just clears the flag and returns true.
                this.bIsLogFileOpen = false;
            }
            catch (Exception e)
            {
                bCode = false;

                throw e;
            }


            return bCode;
        }

        public bool Write(string sInfo)
        {
            bool bWritten = true;

            // The result is false only in read mode; with no writer or a null string, nothing is
            // written but true is still returned.
            if (eOpenMode.Write == this.OpenMode)
            {

                if (null != LogFileWrite)
                {
                    //lets write it!
                    if (null != sInfo)
                    {
                        try
                        {
                            LogFileWrite.Write(sInfo);
                        }
                        catch (Exception e)
                        {
                            bWritten = false;

                            throw e;
                        }
                    }
                }
            }
            else
            {
                bWritten = false;
            }
            return bWritten;
        }

        public bool WriteLine(string sInfo)
        {
            bool bWritten = true;

            if (eOpenMode.Write == this.OpenMode)
            {

                if (null != LogFileWrite)
                {
                    //lets write it!
                    if (null != sInfo)
                    {
                        try
                        {
                            // A literal CRLF is appended rather than Environment.NewLine, so line
                            // endings are Windows-style on every platform.
                            sInfo = sInfo += "\r\n";
                            LogFileWrite.Write(sInfo);
                        }
                        catch (Exception e)
                        {
                            bWritten = false;

                            throw e;
                        }
                    }
                }
            }
            else
            {
                bWritten = false;
            }

            return bWritten;

        }

        public bool Read(ref string sInfo)
        {
            bool bRead = true;

            if (eOpenMode.Read == this.OpenMode)
            {

                sInfo = string.Empty;
                try
                {
                    // This returns everything from the current position to the end, so a second
                    // call after a full read yields an empty string.
                    sInfo = LogFileRead.ReadToEnd();
                }
                catch (Exception e)
                {
                    bRead = false;

                    throw e;
                }
            }
            else
            {
                bRead = false;
            }


            return bRead;

        }

        public bool ReadLine(ref string sInfo)
        {
            bool bRead = false;
            if (eOpenMode.Read == this.OpenMode)
            {
                sInfo = string.Empty;
                try
                {
                    sInfo = LogFileRead.ReadLine();
                    // At end of file StreamReader.ReadLine returns null, so the result becomes
                    // false and sInfo is null; in write mode the method returns false and leaves
                    // sInfo unchanged.
                    bRead = (null != sInfo);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            return bRead;
        }

        public void Flush()
        {
            // Only an open writer is flushed; in read mode the call does nothing.
            if (eOpenMode.Write == this.OpenMode)
            {
                try
                {
                    if (null != LogFileWrite)
                    {
                        if (true == this.IsOpen())
                        {
                            LogFileWrite.Flush();
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }
    }
}
