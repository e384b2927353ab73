/*
 * Writes timestamped lines to one of two files in turn, keeping total disk use near a configured
 * size. The constructor resolves both file names against a base directory and makes sure the first
 * file exists. Log then appends to whichever file the static activefile selects; once that file
 * grows past half of nMaxLogSizeK kilobytes, Log deletes the other file and switches to it. All
 * writes from any instance go through one static lock. Because activefile and nMaxLogSizeK are
 * also static, every instance shares the same active-file choice and size limit.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace EVVETIA.GEN.Tools 
{
    public class CFileLog
    {
        public  object objLogSpecialFileSyncAccess = "LogSpecialFileSyncAccess";
        /// <summary>
        /// Static lock that Log holds around each append and rotation. String literals are
        /// interned, so this is the same object as any other identical literal in the process,
        /// including the file lock in LogMessages.
        /// </summary>
        public static object objLogFileSyncAccess = "LogFileSyncAccess";
        public string filename1 = "Log1.txt";
        public string filename2 = "Log2.txt";
        public string basedir = string.Empty;
        /// <summary>
        /// Shared by all instances, and each constructor call overwrites it. A value of zero or
        /// less makes Log return without writing anything.
        /// </summary>
        public static long nMaxLogSizeK = 10000;
        /// <summary>
        /// Selects the file Log appends to: 1 means filename1 and any other value means filename2.
        /// It is static, so all instances share it.
        /// </summary>
        public static int activefile = 1;

        public bool EnableLog
        {
            set { bEnableLog = value; }
            get { return bEnableLog; }
        }

        private bool bEnableLog = true;

        /// <summary>
        /// An empty file name falls back to its default, while a null name does not equal
        /// string.Empty and is kept as given. A null or empty base directory falls back to the
        /// application base directory.
        /// </summary>
        public CFileLog(long MaxLogSizeK, string sBaseDirectory, string sFileName1, string sFileName2, bool resetLog = false)
        {
            nMaxLogSizeK = MaxLogSizeK;
            if (sFileName1 == string.Empty)
            {
                filename1 = "Log1.txt";
            }
            else
            {
                filename1 = sFileName1;
            }
            if (sFileName2 == string.Empty)
            {
                filename2 = "Log2.txt";
            }
            else
            {
                filename2 = sFileName2;
            }

            if (string.IsNullOrEmpty(sBaseDirectory))
            {
                basedir = AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                basedir = sBaseDirectory;
            }

            CreateLogFiles(resetLog);
        }
        /// <summary>
        /// Prefixes each name with basedir unless it already starts with it, so later calls from
        /// Log do not prefix twice. Only filename1 is created here, with a header line; filename2
        /// comes into being on the first append to it.
        /// </summary>
        private void CreateLogFiles(bool resetLog = false)
        {
            if (!filename1.StartsWith(basedir))
                filename1 = basedir + filename1;

            if (!filename2.StartsWith(basedir))
                filename2 = basedir + filename2;

            // Only the first file is reset. Any failure to delete it is ignored, and the existing
            // file is then kept.
            if (resetLog == true)
            {
                
                try
                {
                    File.Delete(filename1);
                }
                catch
                {

                }

       
            }

            if (File.Exists(filename1) == false)
            {
                StreamWriter sw = File.CreateText(filename1);
                sw.Write("FILE CREATED: " + DateTime.Now.ToString() + "\r\n\r\n");
                sw.Close();
            }

        }
        public void Log(string sMessage, bool justWriteMessage = false)
        {
            if (bEnableLog == false)
                return;

            // An empty message writes nothing. A null message throws here, before the lock is
            // taken.
            if (sMessage.Length == 0)
                return;

            if (nMaxLogSizeK <= 0)
                return;
            

                    try
                    {

                        // calling Monitor.Enter(object) will block the calls to
                        System.Threading.Monitor.Enter(objLogFileSyncAccess);

                        StreamWriter swd;
                        if (activefile == 1)
                        {
                            swd = File.AppendText(filename1);
                        }
                        else
                        {
                           swd = File.AppendText(filename2);
                        }


                        if (justWriteMessage == false)
                        {
                            // The prefix has the form
                            // hour:minute:second.millisecond-month/day/year, followed by " - " and
                            // the message. With justWriteMessage set, the text is written raw,
                            // with no prefix and no line break.
                            String CurrenTime = String.Format("{0:HH}:{0:mm}:{0:ss}.{0:fff}-{0:MM}/{0:dd}/{0:yyyy}", DateTime.Now);
                            swd.Write(CurrenTime + " - " + sMessage + "\r\n");
                        }
                        else
                        {
                            swd.Write(sMessage);
                        }

                        swd.Close();

                        // The size is checked after the write, so a file can pass the threshold by
                        // up to one message. Example: with nMaxLogSizeK = 10000 the threshold is
                        // 10000 * 1024 / 2 = 5,120,000 bytes, so both files together stay near
                        // 10,000 KB.
                        if (activefile == 1)
                        {
                            FileInfo fi1 = new FileInfo(filename1);
       
                           

                            long fSize = fi1.Length;
                            if (fSize > (nMaxLogSizeK*1024)/2)
                            {

                                // Empties the file that is about to become active. CreateLogFiles
                                // does not recreate filename2, so the next append creates it
                                // without a header.
                                File.Delete(filename2);
                                CreateLogFiles(false);

                                activefile = 2;

                            }

                        }
                        else
                        {
                            FileInfo fi2 = new FileInfo(filename2);
                            long fSize = fi2.Length;
                            if (fSize > (nMaxLogSizeK * 1024) / 2)
                            {

                                // Deleting filename1 here lets CreateLogFiles recreate it at once
                                // with a fresh header before it becomes active again.
                                File.Delete(filename1);
                                CreateLogFiles(false);

                                activefile = 1;

                            }
                        }
                        

               
                    }
                    finally
                    {
                        // calling Monitor.Exit(object) will allow the other threads to log again
                        System.Threading.Monitor.Exit(objLogFileSyncAccess);

                    }

                
            }
         




    }

}
