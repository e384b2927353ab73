/*
 * Wraps SQL Server access: it builds a connection string from application settings or constructor
 * arguments, then runs statements, stored procedures and maintenance tasks such as create, attach,
 * detach, backup, restore and log cleanup. Each database call opens its own short-lived
 * SqlConnection, either on the configured database (sConn) or on master, and closes and disposes
 * it when done. Most failures are caught, given a context prefix and raised again as a plain
 * Exception by assigning to ThrowError, so many bool results are either true or an exception. A
 * constructor must run first, because it sets the timeouts and calls SetSqlConnectionString, whose
 * sConn and possibly decrypted credentials every later call relies on. Stored procedures called by
 * name go through QueryByStoredProc, which reads INFORMATION_SCHEMA.PARAMETERS, builds
 * SqlParameter objects from a Hashtable and copies output values back into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using EVVETIA.GEN.Tools;

namespace EVVETIA.GEN.Server.Tools
{
    /// <summary>
    /// Instances keep credentials, timeouts and sConn as mutable fields. SetSqlConnectionString may
    /// swap in decrypted credentials, and the five-argument RestoreDatabase raises sqlTimeout for
    /// the length of one call, so every caller sharing an instance sees those changes.
    /// </summary>
    public class CSqlDbUtilities
    {
        #region Private Members

        /// <summary>
        /// Connection string for the configured database, set by SetSqlConnectionString at the end
        /// of each constructor. ConnectToSqlDb, ExecuteSqlCommand and ExecuteSqlCommandDS all use
        /// it, and the latter two skip execution while it is empty.
        /// </summary>
        private string sConn = string.Empty;
        private string serverName = string.Empty;
        /// <summary>
        /// Raw sqlServerType setting, defaulted by the constructors to SQL2005 and interpreted by
        /// GetSqlServerType.
        /// </summary>
        private string serverType = string.Empty;
        private string dbName = string.Empty;
        private string userName = string.Empty;
        private string userPass = string.Empty;
        /// <summary>
        /// Resolved by m_tools from the hostComputerName setting in the constructors.
        /// </summary>
        private string computerName = string.Empty;
        /// <summary>
        /// Command timeout in seconds for most commands. The constructors keep it at 30 or more,
        /// and only the five-argument RestoreDatabase changes it, and then only for one call.
        /// </summary>
        private int sqlTimeout = 30;
        /// <summary>
        /// Connection timeout in seconds, kept at 5 or more by the constructors and placed only
        /// into the connection strings of the VerifySqlStartupConnection overloads.
        /// </summary>
        private int sqlTimeoutConnection = 5;

        /// <summary>
        /// Holds the last result of GetSqlServerType, which recomputes it on every call.
        /// </summary>
        private EVVETIATools.SQLServerType sqlServerType = EVVETIATools.SQLServerType.SQLServer2005;
        private EVVETIATools m_tools;
        /// <summary>
        /// Used only to decrypt the user name and password after the plain credentials fail to open
        /// a connection.
        /// </summary>
        private Encryptor crypto;

        private System.Configuration.AppSettingsReader readCfg;
        /// <summary>
        /// Set by the first failed VerifySqlStartupConnection call that raises an error. No member
        /// resets it, so later failures of either overload return false without an exception.
        /// </summary>
        private bool bErrorLogged = false;
        /// <summary>
        /// Write-only property whose setter throws a plain Exception carrying the assigned text.
        /// "ThrowError = msg" therefore acts as a throw statement that keeps only the message and
        /// not the inner exception.
        /// </summary>
        private string ThrowError
        {
            set
            {
                throw new Exception(value);
            }
        }

        #endregion


        #region Public Member Functions

        /// <summary>
        /// CSqlDbUtilities - Constructor 1
        /// 
        /// Reads database settings from the application configuration file:
        /// sqlServerName, sqlDatabaseName, sqlUserName, sqlUserPassword, hostComputerName
        /// </summary>
        public CSqlDbUtilities()
		{
            // Any exception in this block skips the remaining reads and lands in the catch below.
            // The finally still builds sConn from whatever fields were set by then.
            try
            {
                // create the tools class
                m_tools = new EVVETIATools();

                // create an instance of the Encryptor class
                crypto = new Encryptor();
                
                // read web/app config settings
                readCfg = new AppSettingsReader();
                try
                {
                    computerName = m_tools.GetComputerName(	(string)readCfg.GetValue("hostComputerName", typeof(string)) );
                }
                catch
                {
                    computerName = m_tools.GetComputerName("127.0.0.1");
                }
                // AppSettingsReader.GetValue throws when a key is absent, so these four keys are
                // required. If one is missing, the keys after it are not read and their fields
                // stay empty.
                serverName	= (string)readCfg.GetValue("sqlServerName", typeof(string));
                dbName		= (string)readCfg.GetValue("sqlDatabaseName", typeof(string));
                userName	= (string)readCfg.GetValue("sqlUserName", typeof(string));
                userPass	= (string)readCfg.GetValue("sqlUserPassword", typeof(string));

                // get sqlTimeout
                if (m_tools.IsAppSettingsKeyExists("sqlTimeout"))
                {
                    // read from app settings
                    sqlTimeout = (int)readCfg.GetValue("sqlTimeout", typeof(int) );

                    // overwrite; 30s is the minimum SQL select command timeout
                    if (sqlTimeout < 30)
                    {
                        // Configured values below 30 are raised, so sqlTimeout=10 gives 30 while
                        // 45 stays 45. A value that cannot convert to int makes GetValue throw,
                        // and the outer catch restores the defaults.
                        sqlTimeout = 30;
                    }
                }
                else
                {
                    // default
                    sqlTimeout = 30;
                }

                // get sqlTimeoutConnection
                if (m_tools.IsAppSettingsKeyExists("sqlTimeoutConnectionSeconds"))
                {
                    // read from app settings
                    sqlTimeoutConnection = (int)readCfg.GetValue("sqlTimeoutConnectionSeconds", typeof(int));

                    // overwrite; 5s is the minimum SQL connection timeout
                    if (sqlTimeoutConnection < 5)
                    {
                        // The connection timeout has the same kind of floor: 2 becomes 5 and 15
                        // stays 15.
                        sqlTimeoutConnection = 5;
                    }
                }
                else
                {
                    // default
                    sqlTimeoutConnection = 5;
                }

                // get SQL Server type
                if (m_tools.IsAppSettingsKeyExists("sqlServerType"))
                {
                    // The raw string is kept as it is. GetSqlServerType later maps only the exact
                    // text SQL2000 to SQLServer2000 and everything else to SQLServer2005.
                    serverType = (string)readCfg.GetValue("sqlServerType", typeof(string));
                }
                else
                {
                    // default
                    serverType = "SQL2005";
                }
            }
            catch
            {
                // Only the timeouts and the server type are reset here. Server, database and
                // credential fields keep whatever was read before the failure, possibly empty, and
                // SetSqlConnectionString in the finally still runs with them.
                sqlTimeout = 30;
                sqlTimeoutConnection = 5;
                serverType = "SQL2005";
            }
            finally 
            {
                // set the connection string from correspondingly defined privileges
                SetSqlConnectionString();
            }
		}


        /// <summary>
        /// CSqlDbUtilities - Constructor 2
        /// 
        /// Reads database settings from the passed parameters: sqlServerName, sqlDatabaseName, sqlUserName, sqlUserPassword
        /// Reads database settings from the application configuration file: hostComputerName <optional>
        /// </summary>
        /// <param name="sqlServerName"></param>
        /// <param name="sqlDbName"></param>
        /// <param name="sqlUserName"></param>
        /// <param name="sqlUserPassword"></param>
        public CSqlDbUtilities(string sqlServerName, string sqlDbName,
                               string sqlUserName, string sqlUserPassword)
        {
            // Runs the same sequence as the parameterless constructor, except that server,
            // database and credentials come from the arguments. The timeouts, the server type and
            // hostComputerName are still read from the application settings.
            try
            {
                // create the tools class
                m_tools = new EVVETIATools();

                // create an instance of the Encryptor class
                crypto = new Encryptor();

                // read web/app config settings
                readCfg = new AppSettingsReader();
                try
                {
                    computerName = m_tools.GetComputerName((string)readCfg.GetValue("hostComputerName", typeof(string)));
                }
                catch
                {
                    computerName = m_tools.GetComputerName("127.0.0.1");
                }
                // Arguments are stored as given. SetSqlConnectionString may later replace userName
                // and userPass with decrypted values.
                serverName = sqlServerName;
                dbName = sqlDbName;
                userName = sqlUserName;
                userPass = sqlUserPassword;

                // get sqlTimeout
                if (m_tools.IsAppSettingsKeyExists("sqlTimeout"))
                {
                    // read from app settings
                    sqlTimeout = (int)readCfg.GetValue("sqlTimeout", typeof(int));

                    // overwrite; 30s is the minimum SQL select command timeout
                    if (sqlTimeout < 30)
                    {
                        sqlTimeout = 30;
                    }
                }
                else
                {
                    // default
                    sqlTimeout = 30;
                }

                // get sqlTimeoutConnection
                if (m_tools.IsAppSettingsKeyExists("sqlTimeoutConnectionSeconds"))
                {
                    // read from app settings
                    sqlTimeoutConnection = (int)readCfg.GetValue("sqlTimeoutConnectionSeconds", typeof(int));

                    // overwrite; 5s is the minimum SQL connection timeout
                    if (sqlTimeoutConnection < 5)
                    {
                        sqlTimeoutConnection = 5;
                    }
                }
                else
                {
                    // default
                    sqlTimeoutConnection = 5;
                }

                // get SQL Server type
                if (m_tools.IsAppSettingsKeyExists("sqlServerType"))
                {
                    serverType = (string)readCfg.GetValue("sqlServerType", typeof(string));
                }
                else
                {
                    // default
                    serverType = "SQL2005";
                }
            }
            catch
            {
                // A failure after the arguments were assigned leaves them in place, because only
                // the timeouts and the server type are reset.
                sqlTimeout = 30;
                sqlTimeoutConnection = 5;
                serverType = "SQL2005";
            }
            finally
            {
                // set the connection string from correspondingly defined privileges
                SetSqlConnectionString();
            }
        }


		/// <summary>
		/// GetSqlServerType - determines what SQL Server is available
		/// </summary>
		public EVVETIATools.SQLServerType GetSqlServerType()
		{
			// default
			sqlServerType = EVVETIATools.SQLServerType.SQLServer2005;

            // The field is reset on every call, so the result depends only on serverType. The
            // exact, case-sensitive text SQL2000 yields SQLServer2000, and anything else, such as
            // sql2000 or an empty string, yields SQLServer2005.
            try
            {
                if (serverType == "SQL2000")
	            {
		            sqlServerType = EVVETIATools.SQLServerType.SQLServer2000;
	            }
            }
            catch(Exception)
            {
                sqlServerType = EVVETIATools.SQLServerType.SQLServer2005;
            }

			return sqlServerType;
		}


		/// <summary>
        /// AttachDatabase - attach db to the server
		/// </summary>
        /// <param name="db" type="string"></param>
        /// <param name="SqlServerType" type="EVVETIATools.SQLServerType"></param>
        /// <returns>bool</returns>
		public bool AttachDatabase(string db, EVVETIATools.SQLServerType SqlServerType)
		{
			// Builds its own master connection from the stored credentials instead of using sConn,
			// so the database being attached does not need to be reachable through sConn.
			bool			bRes = false;
            string			sError = string.Empty;
			string			strConn = "Password=" + userPass +
                                      ";Persist Security Info=True;User ID=" + userName + 
                                      ";Initial Catalog=master;Data Source=" + serverName;
            SqlConnection	myCon = new SqlConnection(strConn);
			// The file path is <SQL directory>\Data\<db>.mdf, so a directory C:\SQL\MSSQL and db
			// dbA give C:\SQL\MSSQL\Data\dbA.mdf. GetSqlDirectory opens its own master connection
			// and throws on failure, before the try below is entered.
			string			sSqlDir = this.GetSqlDirectory(SqlServerType);
			string			fileName = sSqlDir + "\\Data\\" + db + ".mdf";
			// Only the primary data file is passed to sp_attach_db. Both db and the path go in as
			// N'' literals with their single quotes doubled.
			string			sSql = "USE master " +
                                   "EXEC sp_attach_db @dbname = N'" + EscapeSqlString(db) + "'," +
                                   "@filename1 = N'" + EscapeSqlString(fileName) + "'";
            SqlCommand      Cmd = new SqlCommand(sSql, myCon);

            // set timeout
            Cmd.CommandTimeout = sqlTimeout;

			try
			{
				// open
				myCon.Open();

				// attach db
				Cmd.ExecuteNonQuery();

				// success
				bRes = true;
			}
			catch(Exception ex)
			{
				// The error is only recorded here. The finally first disposes the connection and
				// command and then raises the error through ThrowError, so the caller sees either
				// true or an exception with this prefix.
				sError = "Attach database failed: " + ex.Message;
			}
			finally
			{
                if (myCon != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(myCon.State))
                    {
                        myCon.Close();
                    }
                    myCon.Dispose();
                }
                if (Cmd != null)
                {
                    Cmd.Dispose();
                }
                // sError is non-empty only when the attach failed, so this raises exactly in that
                // case.
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
			}

			return bRes;
		}

		
		/// <summary>
		/// BackupDatabase - backup db
		/// </summary>
		public bool BackupDatabase(string db, string bkpFile)
		{
			// Runs through ExecuteSqlStatement on the configured connection, with USE master
			// switching context inside the same batch. WITH INIT overwrites the backup sets
			// already in bkpFile instead of appending, and the method returns true or throws.
			string sql = "USE master " + 
						 "BACKUP DATABASE [" + EscapeSqlIdentifier(db) + "] " +
						 "TO  DISK =  N'" + EscapeSqlString(bkpFile) + "' " +
						 "WITH INIT , NOSKIP";

			// execute backup sql statement and throw exception if any
			ExecuteSqlStatement(sql);

			// success
			return true;
		}

        /// <summary>
        /// Cleans up the log file by detaching and reattaching the database. iMsg records the stage
        /// reached so the catch can name the failing step: 1 is kill connections, 2 is detach, 3 is
        /// delete log files and 4 is attach. For example, an error while deleting dbA_log.ldf is
        /// reported as "Cleanup database log file failed - Delete database log file: ...".
        /// </summary>
        public bool CleanupDbLogFile(string db, EVVETIATools.SQLServerType SqlServerType)
        {
            bool	bRes = false;
            int		iMsg = 0;
			string	sError = string.Empty;
			FileInfo	file;

            try 
            {
				// initialize
				iMsg = 1;

				// kill the db active connections
                this.KillActiveConnections(db);

				// detach db
				iMsg = 2;
				// The sequence goes on whenever DetachDatabase returns without an exception,
				// whatever its bool result.
				this.DetachDatabase(db);

				// delete .ldf file
				iMsg = 3;
				// mdfFile holds the base path without an extension, such as C:\SQL\MSSQL\Data\dbA.
				// Both dbA.ldf and dbA_log.ldf are tried, and a file that does not exist is
				// skipped.
				string mdfFile = this.GetSqlDirectory(SqlServerType) + "\\Data\\" + db;
				file = new FileInfo(mdfFile + ".ldf");
				if (file.Exists)
				{
					file.Delete();
				}

				// delete _log.ldf file
				file = new FileInfo(mdfFile + "_log.ldf");
				if (file.Exists)
				{
					file.Delete();
				}

				// attach db
				iMsg = 4;
				// AttachDatabase passes only the .mdf, so the database is attached without the
				// deleted log files. Its own failures arrive here already prefixed with "Attach
				// database failed:".
				this.AttachDatabase(db, SqlServerType);

				// success
				bRes = true;
			} 
			catch (Exception ex)
			{
				switch (iMsg)
				{
					case 1:
						sError = "Cleanup database log file failed - Kill the active connections: " + ex.Message;
						break;
					case 2:
						sError = "Cleanup database log file failed - Detach database: " + ex.Message;
						break;
					case 3:
						sError = "Cleanup database log file failed - Delete database log file: " + ex.Message;
						break;
					case 4:
						sError = "Cleanup database log file failed - Attach database: " + ex.Message;
						break;
					default:
						sError = ex.Message;
						break;
				}
                // Each staged message is non-empty, so a failure in any stage ends in an exception
                // rather than a false result.
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
			}

			return bRes;
        }

        public bool CleanupDbLogFile(string db)
        {
            // Changes no files. In one batch on the configured connection, it switches the
            // database to SIMPLE recovery, shrinks it and sets FULL recovery. The database always
            // ends in FULL recovery, whatever model it had before.
            string sSql = "ALTER DATABASE [" + EscapeSqlIdentifier(db) + "]" +
            " SET RECOVERY SIMPLE" +
            " DBCC SHRINKDATABASE ([" + EscapeSqlIdentifier(db) + "])" +
            " ALTER DATABASE [" + EscapeSqlIdentifier(db) + "]" +
            " SET RECOVERY FULL"; 

            // execute cleanup db log file sql statement and throw exception if any
            ExecuteSqlStatement(sSql);

            // success
            return true;
        }
        
        /// <summary>
		/// ConnectToSqlDb
		/// </summary>
		private SqlConnection ConnectToSqlDb()
		{
            // Returns an unopened connection on sConn, and the caller opens, closes and disposes
            // it. If sConn is still empty, Open fails because no connection string is set.
            SqlConnection conn = new SqlConnection(sConn);
            return conn;
		}
        
		/// <summary>
		/// ConnectToSqlMasterDb
		/// </summary>
		private SqlConnection ConnectToSqlMasterDb()
		{
            // Uses the same credentials and server as sConn but with master as the initial
            // catalog. GetSQLServerFolder uses it, so the file queries report master's own files.
            string strConn = "Password=" + this.userPass +
                ";Persist Security Info=True;User ID=" + this.userName +
                ";Initial Catalog=master; Data Source=" + this.serverName;

            SqlConnection conn = new SqlConnection(strConn);
            return conn;
		}


		/// <summary>
        /// CreateDatabase - create database
		/// </summary>
        /// <param name="db" type="string"></param>
        /// <param name="datFile" type="string"></param>
        /// <param name="logFile" type="string"></param>
        /// <returns>bool</returns>
		public bool CreateDatabase(string db, string datFile, string logFile)
		{
			// Runs on its own master connection. Existing files are cleared first: an existing
			// datFile is copied to a time-stamped name and deleted, and an existing logFile is
			// deleted without a copy. CREATE DATABASE then places the new files at exactly these
			// paths.
			bool			bRes = false;
            string			sError = string.Empty;
			string			strConn = "Password=" + userPass + 
                                      ";Persist Security Info=True;User ID=" + userName + 
                                      ";Initial Catalog=master;Data Source=" + serverName;
            SqlConnection	myCon = new SqlConnection(strConn);
			// SIZE = 10 has no unit, which SQL Server reads as megabytes, so the data file starts
			// at 10 MB and the log at 5 MB. Both grow by 10% with no maximum size.
			string			sSql = "USE master " + 
                                   "CREATE DATABASE [" + EscapeSqlIdentifier(db) + "] " + 
								   "ON " + 
								   " ( NAME = [" + EscapeSqlIdentifier(db) + "_dat], " + 
								   "FILENAME = '" + EscapeSqlString(datFile) + "', " + 
								   "SIZE = 10, " + 
								   "MAXSIZE = UNLIMITED," + 
								   "FILEGROWTH = 10% " + 
								   ") " + 
								   "LOG ON " +
                                   " ( NAME = [" + EscapeSqlIdentifier(db) + "_log], " + 
								   "FILENAME = '" + EscapeSqlString(logFile) + "', " + 
                                   "SIZE = 5MB," + 
                                   "MAXSIZE = UNLIMITED," + 
                                   "FILEGROWTH = 10% " + 
								   ")";
            SqlCommand      Cmd = new SqlCommand(sSql, myCon);

			// timeout
			Cmd.CommandTimeout = sqlTimeout;

			// The file steps run before the connection is opened. If Open or CREATE then fails,
			// the old .mdf survives only as its time-stamped copy and the old .ldf is already
			// gone.
			try
			{
				// delete database .mdf and .ldf files
				FileInfo file = new FileInfo(datFile);
				if (file.Exists)
				{
					// rename the old .mdf file
					DateTime dm = System.DateTime.Now;
                    // The copy keeps the full original file name and appends a space plus the
                    // local time formatted as yyyyMMdd HHmmss. Overwrite=true replaces a copy made
                    // within the same second.
                    file.CopyTo(datFile + dm.ToString(" yyyyMMdd HHmmss"), true);

					// delete .mdf
					file.Delete();
				}

				// delete .ldf
				file = new FileInfo(logFile);
				if (file.Exists)
				{
					file.Delete();
				}

				// open
				myCon.Open();

				// create database
				Cmd.ExecuteNonQuery();

				// success
				bRes = true;
			}
			catch (SqlException sqlEx)
			{
                // A SqlException leaves unchanged, without the "Create database failed:" prefix,
                // and the finally still disposes the connection and command. Other exceptions are
                // recorded and raised from the finally.
                throw sqlEx;
			}
			catch (Exception ex)
			{
				sError = "Create database failed: " + ex.Message;
			}
			finally
			{
                if (myCon != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(myCon.State))
                    {
                        myCon.Close();
                    }
                    myCon.Dispose();
                }
                if (Cmd != null)
                {
                    Cmd.Dispose();
                }
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
			}

			return bRes;
		}

        
        /// <summary>
        /// CreateSQLParametersList - prepare parameters for a sql object that process this data table
        /// </summary>
        /// <param name="dataParamTable" type="DataTable"></param>
        /// <param name="paramsList" type="Hashtable"></param>
        /// <param name="arrCmdParams" type="SqlParameter[]"></param>
        /// <returns>bool</returns>
        private bool CreateSQLParametersList(
            ref DataTable dataParamTable, 
            ref Hashtable paramsList, 
            ref SqlParameter[] arrCmdParams)
        {
            // Builds the SqlParameter array for QueryByStoredProc. Slot 0 holds @RETURN_VALUE and
            // the following slots take the metadata rows in their order, so the array is
            // completely filled only when every row's PARAMETER_NAME is found in paramsList. An
            // empty table returns true and leaves arrCmdParams as passed in.
            bool bRes = false;
            SqlParameter    sqlParam = null;
            string          paramName = string.Empty;

            try
            {
                // The static Equals with null is a plain null test. A null table raises "Invalid
                // dataParamTable".
                if (!System.Data.DataTable.Equals(dataParamTable, null))
                {
                    long    lCntRow = 0;
                    DataRowCollection rows = dataParamTable.Rows;
                    if (rows.Count != 0)
                    {
                        // For example, 3 parameter rows give an array of 4, with index 0 for
                        // @RETURN_VALUE and indexes 1 to 3 for the rows.
                        arrCmdParams = new System.Data.SqlClient.SqlParameter[(rows.Count + 1)];

                        // set the return value param
                        Type    valueType = null;
                        string sReturnValueId = "@RETURN_VALUE";
                        // paramsList is changed in place. A missing @RETURN_VALUE entry is added
                        // as int 0, so the caller's Hashtable gains this key.
                        if(!paramsList.ContainsKey(sReturnValueId))
                        {
                            paramsList[sReturnValueId] = 0;
                        }
                        valueType = paramsList[sReturnValueId].GetType();
                        // The CLR type of the hashtable entry picks the SQL type of the return
                        // parameter: Int32 gives Int of size 4, Boolean gives Bit, String gives
                        // NVarChar(255) and Int64 gives BigInt of size 8. Any other type, a short
                        // for example, raises "Unknown parameter type".
                        if (valueType.FullName.Equals("System.Int32"))
                        {
                            sqlParam = new SqlParameter(
                                sReturnValueId, System.Data.SqlDbType.Int, 4, 
                                System.Data.ParameterDirection.ReturnValue,
                                false, ((System.Byte)(0)), ((System.Byte)(0)),
                                string.Empty, System.Data.DataRowVersion.Current, null);
                            arrCmdParams.SetValue(sqlParam, lCntRow);
                            arrCmdParams[lCntRow].Value = Convert.ToInt32(paramsList[sReturnValueId]);
                        }
                        else if(valueType.FullName.Equals("System.Boolean"))
                        {
                            sqlParam = new SqlParameter(
                                sReturnValueId, System.Data.SqlDbType.Bit, 4, 
                                System.Data.ParameterDirection.ReturnValue,
                                false, ((System.Byte)(0)), ((System.Byte)(0)),
                                string.Empty, System.Data.DataRowVersion.Current, null);
                            arrCmdParams.SetValue(sqlParam, lCntRow);
                            arrCmdParams[lCntRow].Value = Convert.ToBoolean(paramsList[sReturnValueId]);
                        }
                        else if(valueType.FullName.Equals("System.String"))
                        {
                            sqlParam = new SqlParameter(
                                sReturnValueId, System.Data.SqlDbType.NVarChar, 255, 
                                System.Data.ParameterDirection.ReturnValue,
                                false, ((System.Byte)(0)), ((System.Byte)(0)),
                                string.Empty, System.Data.DataRowVersion.Current, null);
                            arrCmdParams.SetValue(sqlParam, lCntRow);
                            arrCmdParams[lCntRow].Value = Convert.ToString(paramsList[sReturnValueId]);
                        }
                        else if (valueType.FullName.Equals("System.Int64"))
                        {
                            sqlParam = new SqlParameter(
                                sReturnValueId, System.Data.SqlDbType.BigInt, 8, 
                                System.Data.ParameterDirection.ReturnValue,
                                false, ((System.Byte)(0)), ((System.Byte)(0)),
                                string.Empty, System.Data.DataRowVersion.Current, null);
                            arrCmdParams.SetValue(sqlParam, lCntRow);
                            arrCmdParams[lCntRow].Value = Convert.ToInt64(paramsList[sReturnValueId]);
                        }
                        else
                        {
                            // Assigning ThrowError throws, so this branch leaves with an exception
                            // rather than through the return.
                            ThrowError = "CreateSQLParametersList() -> Unknown parameter type " + valueType.FullName;
                            return false;
                        }

                        // set the other params
                        lCntRow++;
                        // Each metadata row needs a matching key in paramsList, compared
                        // case-sensitively as the exact string, such as @id. The first missing key
                        // ends the build with "Parameter ... not found in Hashtable".
                        foreach (DataRow row in rows)
                        {
                            paramName = Convert.ToString(row["PARAMETER_NAME"]);

                            if (paramsList.ContainsKey(paramName))
                            {
                                // parameter direction
                                string pms = Convert.ToString(row["PARAMETER_MODE"]);
                                // PARAMETER_MODE must be IN, OUT or INOUT. The ReturnValue start
                                // value is overwritten on every accepted path, and any other text
                                // raises "Unknown parameter direction".
                                System.Data.ParameterDirection pmsd = System.Data.ParameterDirection.ReturnValue;
                                if (string.Equals(pms, "IN"))
                                {
                                    pmsd = System.Data.ParameterDirection.Input;
                                }
                                else if (string.Equals(pms, "OUT"))
                                {
                                    pmsd = System.Data.ParameterDirection.Output;
                                }
                                else if (string.Equals(pms, "INOUT"))
                                {
                                    pmsd = System.Data.ParameterDirection.InputOutput;
                                }
                                else
                                {
                                    ThrowError = "CreateSQLParametersList() -> Unknown parameter direction ";
                                    return false;
                                }

                                // parameter data type
                                string pdt = Convert.ToString(row["DATA_TYPE"]);
                                // Only the listed INFORMATION_SCHEMA type names are mapped.
                                // Others, such as uniqueidentifier, money or date, raise "Unknown
                                // parameter type", so procedures using them cannot go through
                                // QueryByStoredProc.
                                System.Data.SqlDbType pdts = System.Data.SqlDbType.Variant;
                                if (string.Equals(pdt, "nvarchar"))
                                {
                                    pdts = System.Data.SqlDbType.NVarChar;
                                }
                                else if (string.Equals(pdt, "varchar"))
                                {
                                    pdts = System.Data.SqlDbType.VarChar;
                                }
                                else if (string.Equals(pdt, "int"))
                                {
                                    pdts = System.Data.SqlDbType.Int;
                                }
                                else if (string.Equals(pdt, "smallint"))
                                {
                                    pdts = System.Data.SqlDbType.SmallInt;
                                }
                                else if (string.Equals(pdt, "bit"))
                                {
                                    pdts = System.Data.SqlDbType.Bit;
                                }
                                else if (string.Equals(pdt, "float"))
                                {
                                    pdts = System.Data.SqlDbType.Float;
                                }
                                else if (string.Equals(pdt, "tinyint"))
                                {
                                    pdts = System.Data.SqlDbType.TinyInt;
                                }
                                else if (string.Equals(pdt, "datetime"))
                                {
                                    pdts = System.Data.SqlDbType.DateTime;
                                }
                                else if (string.Equals(pdt, "smalldatetime"))
                                {
                                    pdts = System.Data.SqlDbType.SmallDateTime;
                                }
                                else if (string.Equals(pdt, "bigint"))
                                {
                                    pdts = System.Data.SqlDbType.BigInt;
                                }
                                else if (string.Equals(pdt, "ntext"))
                                {
                                    pdts = System.Data.SqlDbType.NText;
                                }
                                else if (string.Equals(pdt, "decimal"))
                                {
                                    pdts = System.Data.SqlDbType.Decimal;
                                }
                                else if (string.Equals(pdt, "binary"))
                                {
                                    pdts = System.Data.SqlDbType.Binary;
                                }
                                else if (string.Equals(pdt, "varbinary"))
                                {
                                    pdts = System.Data.SqlDbType.VarBinary;
                                }
                                else
                                {
                                    ThrowError = "CreateSQLParametersList() -> Unknown parameter type ";
                                    return false;
                                }

                                // The size comes from a column chosen by type: character and
                                // binary types use CHARACTER_MAXIMUM_LENGTH, the two datetime
                                // types use DATETIME_PRECISION, bit uses a fixed 2 and all others
                                // use NUMERIC_PRECISION. Convert.ToInt32 throws if the chosen
                                // column holds DBNull.
                                int iSize = 0;
                                if (string.Equals(pdt, "nvarchar") ||
                                    string.Equals(pdt, "varchar") ||
                                    string.Equals(pdt, "ntext") ||
                                    string.Equals(pdt, "binary") ||
                                    string.Equals(pdt, "varbinary"))
                                {
                                    // For character and binary types the size is the declared length, for
                                    // example 50 for nvarchar(50). For nvarchar(max)
                                    // INFORMATION_SCHEMA reports -1.
                                    iSize = Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]);
                                }
                                else if (string.Equals(pdt, "smalldatetime") ||
                                         string.Equals(pdt, "datetime"))
                                {
                                    iSize = Convert.ToInt32(row["DATETIME_PRECISION"]);
                                }
                                else if (string.Equals(pdt, "bit"))
                                {
                                    iSize = 2; //2 bytes to insert a bit value
                                }
                                else
                                {
                                    // For the remaining numeric types the size comes
                                    // from NUMERIC_PRECISION, for example 10 for int.
                                    iSize = Convert.ToInt32(row["NUMERIC_PRECISION"]);
                                }

                                // create new parameter
                                sqlParam = new SqlParameter(
                                    paramName, pdts, iSize, pmsd,
                                    false, ((System.Byte)(0)), ((System.Byte)(0)),
                                    string.Empty, System.Data.DataRowVersion.Current, null);
                                // lCntRow advances only after a row is stored, so row k of the
                                // table lands at index k + 1. For example, the second row goes to
                                // index 2.
                                arrCmdParams.SetValue(sqlParam, lCntRow);

                                // an empty string is only accepted for string parameters
                                if (paramsList[paramName].GetType().Name == "String")
                                {
                                    string tmp = Convert.ToString(paramsList[paramName]);
                                    // The value is rejected only when it is blank after trimming
                                    // and the parameter is not a character type. An empty or
                                    // all-space string for an int parameter raises "Invalid
                                    // parameter type", while an empty string for an nvarchar
                                    // parameter is allowed. A non-blank string such as "12" passes
                                    // on to the conversions below.
                                    if (arrCmdParams[lCntRow].DbType != System.Data.DbType.AnsiString &&
                                        arrCmdParams[lCntRow].DbType != System.Data.DbType.AnsiStringFixedLength &&
                                        arrCmdParams[lCntRow].DbType != System.Data.DbType.String &&
                                        arrCmdParams[lCntRow].DbType != System.Data.DbType.StringFixedLength &&
                                        String.Equals(tmp.Trim(), String.Empty))
                                    {
                                        ThrowError = "Invalid parameter type " + paramName;
                                        return false;
                                    }
                                }
                                
								// DBNull values are passed unchanged, so SQL NULL reaches the
								// procedure. Int, BigInt and SmallInt parameters convert the
								// hashtable value, so "12" becomes 12 and a non-numeric string
								// throws FormatException. All other types, tinyint and bit
								// included, take the value as stored.
								if (paramsList[paramName].GetType().Name == "DBNull")
								{
									arrCmdParams[lCntRow].Value = paramsList[paramName];
								}
								else if (arrCmdParams[lCntRow].DbType == System.Data.DbType.Int32)
								{
									arrCmdParams[lCntRow].Value = Convert.ToInt32(paramsList[paramName]);
								}
								else if (arrCmdParams[lCntRow].DbType == System.Data.DbType.Int64)
								{
									arrCmdParams[lCntRow].Value = Convert.ToInt64(paramsList[paramName]);
								}
								else if (arrCmdParams[lCntRow].DbType == System.Data.DbType.Int16)
								{
									arrCmdParams[lCntRow].Value = Convert.ToInt16(paramsList[paramName]);
								}
								else
								{
									arrCmdParams[lCntRow].Value = paramsList[paramName];
								}
                                lCntRow++;
                            }
                            else
                            {
                                // Assigning ThrowError throws here as well, so the whole build
                                // stops at the first missing key.
                                ThrowError = "Parameter " + paramName + " not found in Hashtable";
                                return false;
                            }
                        }
                        bRes = true;
                    }
                    else
                    {
                        // A table with no rows succeeds with arrCmdParams left as passed in, which
                        // is null when the call comes from QueryByStoredProc.
                        bRes = true;
                    }
                }
                else
                {
                    ThrowError = "Invalid dataParamTable";
                    bRes = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return bRes;
        }


		/// <summary>
		/// DatabaseExists - determines if db exists
		/// </summary>
        /// <param name="db" type="string"></param>
        /// <returns>bool</returns>
        public bool DatabaseExists(string db)
        {
            // Looks up db by exact name in master's sysdatabases, over a separate master
            // connection that does not depend on the database sConn targets. Any matching row
            // gives true.
            bool			bDbExists = false;
            string			sError = string.Empty;
			string			strConn = "Password=" + userPass + 
                                      ";Persist Security Info=True;User ID=" + userName + 
                                      ";Initial Catalog=master;Data Source=" + serverName;
            SqlConnection	myCon = new SqlConnection(strConn);
			string			sSQL = "USE master SELECT * FROM sysdatabases WHERE name = '" + EscapeSqlString(db) + "'";
            SqlDataAdapter	myDataAdapter = new SqlDataAdapter(sSQL, myCon);
            DataSet			myDataSet = new DataSet();

			// set timeout
			myDataAdapter.SelectCommand.CommandTimeout = sqlTimeout;

			try
			{
				// open
				myCon.Open();

				// query
				myDataAdapter.Fill(myDataSet);
				// Fill of a SELECT always creates Tables[0], even when it has no rows, so a
				// missing database yields false rather than an error.
				if (myDataSet.Tables[0].Rows.Count > 0)
				{
					bDbExists = true;
				}
			}
			catch (Exception ex)
			{
				sError = "Detect if the database exists failed: " + ex.Message;
			}
			finally
			{
                if (myCon != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(myCon.State))
                    {
                        myCon.Close();
                    }
                    myCon.Dispose();
                }
                if (myDataSet != null)
                {
                    myDataSet.Dispose();
                }
                if (myDataAdapter != null)
                {
                    myDataAdapter.Dispose();
                }
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
			}

			return bDbExists;
        }


		/// <summary>
        /// DeleteDatabase - delete the current sql database
		/// </summary>
        /// <param name="db" type="string"></param>
        /// <returns>bool</returns>
		public bool DeleteDatabase(string db)
		{
			bool			bRes = false;
            string			sError = string.Empty;
            SqlConnection	myCon = this.ConnectToSqlDb();
			string			sSql = "USE master DROP DATABASE [" + EscapeSqlIdentifier(db) + "]";
            SqlCommand       cmd = new SqlCommand(sSql, myCon);

			// set timeout
			cmd.CommandTimeout = sqlTimeout;

			// The drop runs through ExecuteSqlStatement on the configured connection, and USE
			// master moves the batch out of the database being dropped. That call's error already
			// carries its own prefix, so a failure reads "Delete database failed: Execute sql
			// string failed: ...".
			try
			{
				// delete database
				this.ExecuteSqlStatement(sSql);

				// success
				bRes = true;
			}
			catch (Exception ex)
			{
				sError = "Delete database failed: " + ex.Message;
			}
			finally
			{
                if (myCon != null)
                {
                    myCon.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
			}

			return bRes;
		}

		
		/// <summary>
		/// DetachDatabase - detach db from the sql server
		/// </summary>
        /// <param name="db" type="string"></param>
        /// <returns>bool</returns>
		public bool DetachDatabase(string db)
		{
			bool bRes = false;
            // sp_detach_db receives the name as a string literal plus the positional values 'true'
            // to skip the statistics update and 'false' to not keep full-text index files.
            string sSql = string.Format("USE master EXEC sp_detach_db '{0}', 'true', 'false'", EscapeSqlString(db));

			// execute query
            this.ExecuteSqlStatement(sSql);

			// if database is successfully detached
			if (this.DatabaseExists(db) == false)
			{
				// success
				bRes = true;
			}
            
			// True only when DatabaseExists no longer finds the name after the detach. An error in
			// either step throws instead.
			return bRes;
		}



		/// <summary>
		/// ExecuteSqlCommand - executes an sql command
		/// </summary>
        /// <param name="sqlCom" type="SqlCommand"></param>
        /// <returns>int</returns>
		public int ExecuteSqlCommand(ref SqlCommand sqlCom)
		{
            // Returns -1 without running anything when sConn is empty. Otherwise the caller's own
            // command is bound to a new connection, so its output and return parameters can be
            // read from sqlCom afterwards. The using block closes the connection, and exceptions
            // reach the caller unwrapped.
            int iRet = -1;

            if (!string.Equals(sConn, string.Empty))
            {
                // open the db connection
                using (SqlConnection myCon = new SqlConnection(sConn))
                {
                    // set timeout
                    sqlCom.Connection = myCon;
                    // Replaces any timeout the caller set on sqlCom.
                    sqlCom.CommandTimeout = sqlTimeout;

                    // open
                    myCon.Open();

                    // execute command
                    iRet = sqlCom.ExecuteNonQuery();
                }
            }

            return iRet;
        }


		/// <summary>
		/// ExecuteSqlCommand - executes an sql command and return ds
		/// </summary>
        /// <param name="sqlCom" type="SqlCommand"></param>
        /// <returns>DataSet</returns>
		public DataSet ExecuteSqlCommandDS(ref SqlCommand sqlCom)
		{
            // Returns an empty DataSet when sConn is empty. The adapter's Fill opens the closed
            // connection itself and closes it again, and exceptions reach the caller unwrapped.
            DataSet myDataSet = new DataSet();

            if (!string.Equals(sConn, string.Empty))
            {
                // set timeout
                sqlCom.CommandTimeout = sqlTimeout;

                // create data adapter
                using (SqlDataAdapter myDataAdapter = new SqlDataAdapter(sqlCom))
                {
                    // open the db connection
                    using (SqlConnection myCon = new SqlConnection(sConn))
                    {
                        // execute command
                        sqlCom.Connection = myCon;
                        myDataAdapter.Fill(myDataSet);
                    }
                }
            }

            return myDataSet;
        }

		/// <summary>
		/// ExecuteSqlCommand - executes an sql command and get results in ds
		/// </summary>
		public bool ExecuteSqlCommandInDS(SqlCommand sqlCom, ref DataSet ds)
		{
            // check
            if (ds == null)
            {
                // A null ds returns false without throwing, and no DataSet is created for the
                // caller.
                return false;
            }

            bool bRetVal = true;
            string sErr = string.Empty;
            SqlConnection myCon = this.ConnectToSqlDb();
            // The text, the command type and the parameters of sqlCom are copied onto a new
            // command.
            SqlCommand myCom = new SqlCommand(sqlCom.CommandText, myCon);
            myCom.CommandType = sqlCom.CommandType;
            // The command is copied rather than reused, so output parameter values stay on myCom
            // and never reach sqlCom.
            CopyParameters(sqlCom, myCom);

            // set timeout
            myCom.CommandTimeout = sqlTimeout;

            try {
                // open
                myCon.Open();

                // query
                using (SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCom))
                {
                    // add sql result into the specified dataset
                    int iTable = ds.Tables.Count;
                    // The table name comes from the current table count, so a DataSet holding 2
                    // tables gets tbl2. Fill puts the first result set there and further result
                    // sets into tbl21, tbl22 and so on. If a table of that name already exists,
                    // Add throws and the failure is raised as "Execute sql command failed".
                    string sTable = "tbl" + iTable.ToString();
                    ds.Tables.Add( sTable );

                    // execute command
                    myDataAdapter.Fill(ds, sTable);
                }
            }
			catch (Exception ex)
			{
				// bRetVal becomes false here, but ThrowError in the finally throws, so callers see
				// an exception rather than false.
				sErr = "Execute sql command failed: " + ex.Message;
                bRetVal = false;
            }
            finally
            {
                if (myCon != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(myCon.State))
                    {
                        myCon.Close();
                    }
                    myCon.Dispose();
                }
                if (myCom != null)
                {
                    myCom.Dispose();
                }
                if (sErr != string.Empty)
                {
                    ThrowError = sErr;
                }
            }

            return bRetVal;
        }

		/// <summary>
		/// ExecuteSqlStatement - executes a sql statement
		/// </summary>
        /// <param name="sSQL" type="string"></param>
        /// <returns>int</returns>
		public int ExecuteSqlStatement(string sSQL)
		{
			// Runs a text batch on a fresh connection to the configured database and returns
			// ExecuteNonQuery's count. That count is -1 for batches that change no rows through
			// INSERT, UPDATE or DELETE. Failures are raised with the prefix "Execute sql string
			// failed:".
			int		iAffectedRows = 0;
            string	sError = string.Empty;
            SqlConnection myCon = this.ConnectToSqlDb();
            SqlCommand myCom = new SqlCommand(sSQL, myCon);

            // set timeout
            myCom.CommandTimeout = sqlTimeout;

            try
			{
				// open
				myCon.Open();

				// execute query
                iAffectedRows = myCom.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				sError = "Execute sql string failed: " + ex.Message;
			}
			finally
			{
                if (myCon != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(myCon.State))
                    {
                        myCon.Close();
                    }
                    myCon.Dispose();
                }
                if (myCom != null)
                {
                    myCom.Dispose();
                }
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
			}

			return iAffectedRows;
		}


        /// <summary>
        /// ExecuteSqlStatement
        /// </summary>
        /// <param name="sqlCom" type="SqlCommand"></param>
        /// <returns>int</returns>
        public int ExecuteSqlStatement(SqlCommand sqlCom)
        {
            // Executes a copy of sqlCom's text, command type and parameters on a fresh connection
            // to the configured database. The caller's command is never bound to a connection, and
            // the copy runs with sqlTimeout.
            int iAffectedRows = 0;
            string sError = string.Empty;
            SqlConnection myCon = this.ConnectToSqlDb();
            SqlCommand myCom = new SqlCommand(sqlCom.CommandText, myCon);
            myCom.CommandType = sqlCom.CommandType;

            // set timeout
            myCom.CommandTimeout = sqlTimeout;

            try
            {
                // open
                myCon.Open();

                // parameters
                // The parameters are copied onto a fresh command. Output values therefore
                // stay on myCom and are never written back to sqlCom.
                CopyParameters(sqlCom, myCom);

                // execute query
                iAffectedRows = myCom.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The prefix says "command" rather than "string", which tells the two overloads
                // apart in the raised message.
                sError = "Execute sql command failed: " + ex.Message;
            }
            finally
            {
                if (myCon != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(myCon.State))
                    {
                        myCon.Close();
                    }
                    myCon.Dispose();
                }
                if (myCom != null)
                {
                    myCom.Dispose();
                }
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
            }

            return iAffectedRows;
        }


		/// <summary>
		/// ExecuteStoredProc - execute a specified stored proc
		/// </summary>
		/// <param name="string" type="spName"></param>
		/// <param name="SqlParameter" type="spParams"></param>
		/// <returns>the stored proc return value</returns> 
		public int ExecuteStoredProc(string spName, SqlParameter[] spParams)
		{
            // Copies spParams onto a new stored-procedure command, runs it and returns the value
            // of the parameter named @RETURN_VALUE. spParams must contain that parameter with
            // ReturnValue direction and an int result. Without it, the name lookup throws and the
            // call fails with "Execute stored-procedure ... failed".
            int iSpRetVal = -1;
            string sError = string.Empty;
            SqlConnection sqlcon = this.ConnectToSqlDb();
            SqlCommand cmd = new SqlCommand(spName, sqlcon);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;

            // set timeout
            cmd.CommandTimeout = sqlTimeout;

            try
            {
                // open
                sqlcon.Open();

                // parsing param array
                // create param array
                if (spParams != null)
                {
                    // The copies are added in array order, so cmd.Parameters[i] matches
                    // spParams[i] by position for the write-back below.
                    for (int i = 0; i < spParams.Length; i++)
                    {
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(spParams[i].ParameterName,
                                            spParams[i].SqlDbType, spParams[i].Size, spParams[i].Direction,
                                            false, ((System.Byte)(0)), ((System.Byte)(0)), string.Empty,
                                            System.Data.DataRowVersion.Default, spParams[i].Value));
                    }
                }

                // execute
                cmd.ExecuteNonQuery();

				// retval
				iSpRetVal = (int)cmd.Parameters["@RETURN_VALUE"].Value;

				// assign values
				if (spParams != null)
				{
					// Output and InputOutput values are written back into the caller's array by
					// index. This happens only after the return value was read, so a failing
					// @RETURN_VALUE lookup leaves the outputs unset.
					for (int i = 0; i < spParams.Length; i++)
					{
						if (cmd.Parameters[i].Direction == System.Data.ParameterDirection.Output ||
							cmd.Parameters[i].Direction == System.Data.ParameterDirection.InputOutput)
						{
							spParams[i].Value = cmd.Parameters[i].Value;
						}
					}
				}
			}
			catch (SqlException sqlEx)
			{
                // A SqlException leaves unchanged, without the procedure name, and the finally
                // still closes and disposes.
                throw sqlEx;
			}
            catch (Exception ex)
            {
                sError = "Execute stored-procedure " + spName + " failed: " + ex.Message;
                if (iSpRetVal == 0)
                {
                    iSpRetVal = -1;
                }
			}
			finally
			{
                if (sqlcon != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(sqlcon.State))
                    {
                        sqlcon.Close();
                    }
                    sqlcon.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
            }

			return iSpRetVal;
		}


        /// <summary>
        /// ExecuteStoredProc - executes a specified stored proc
        /// </summary>
        /// <param name="string" type="spName"></param>
        /// <param name="SqlParameter" type="spParams"></param>
        /// <returns>the stored proc return value</returns>
        public int ExecuteStoredProc(string db, string spName, SqlParameter[] spParams)
        {
            // Qualifies the procedure with the database and an empty schema part, so dbA and
            // spList give dbA..spList. That name resolves in dbA's default schema while the
            // connection stays on sConn's database.
            return ExecuteStoredProc(db + ".." + spName, spParams);
        }



        /// <summary>
        /// ExecuteStoredProcInDS - executes a specified stored proc and get results in ds
        /// </summary>
        /// <param name="string" type="spName"></param>
        /// <param name="SqlParameter" type="spParams"></param>
        /// <param name="DataSet" type="ds"></param>
        /// <returns>bool</returns>
        public bool ExecuteStoredProcInDS(string spName, SqlParameter[] spParams, ref DataSet ds)
        {
			// Works like ExecuteStoredProc, but the result sets are filled into ds and the return
			// value is never read, so no @RETURN_VALUE parameter is needed.
			SqlConnection conn = this.ConnectToSqlDb();
			SqlCommand cmd = new SqlCommand(spName, conn);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;

			// set timeout
			cmd.CommandTimeout = sqlTimeout;

            bool bRetVal = true;
			string sErr = string.Empty;
            try
            {
                // check
                if (ds == null)
                {
                    // Because ds is passed by ref, a null argument is replaced by a new DataSet
                    // that the caller receives.
                    ds = new DataSet();
				}

				// open db
				conn.Open();

				// create param array
				if (spParams != null)
				{
					for (int i = 0; i < spParams.Length; i++)
					{
						cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(spParams[i].ParameterName,
											spParams[i].SqlDbType, spParams[i].Size, spParams[i].Direction,
											false, ((System.Byte)(0)), ((System.Byte)(0)), string.Empty,
											System.Data.DataRowVersion.Default, spParams[i].Value));
					}
				}

                // create a data adapter
                SqlDataAdapter myDataAdapter = new SqlDataAdapter(cmd);

                // fill data adapter and get dataset
                myDataAdapter.Fill(ds);

				// assign values
				if (spParams != null)
				{
					// Uses the same positional write-back as ExecuteStoredProc, limited to Output
					// and InputOutput. ReturnValue parameters in spParams are left untouched.
					for (int i = 0; i < spParams.Length; i++)
					{
						if (cmd.Parameters[i].Direction == System.Data.ParameterDirection.Output ||
							cmd.Parameters[i].Direction == System.Data.ParameterDirection.InputOutput)
						{
							spParams[i].Value = cmd.Parameters[i].Value;
						}
					}
				}
			}
			catch (Exception ex)
			{
                // Every error, SqlException included, is raised from the finally with the
                // procedure name, so callers never see a false return.
                bRetVal = false;
				sErr = "Execute stored-procedure " + spName + " failed: " + ex.Message;
			}
            finally
            {
                if (conn != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(conn.State))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (sErr != string.Empty)
                {
                    ThrowError = sErr;
                }
            }

            return bRetVal;
        }


		/// <summary>
		/// GetDatabaseStatus - database status bits
		/// </summary>
		public string GetDatabaseStatus(string db)
		{
			// Reads db's numeric status from master's sysdatabases through GetScalar on the
			// configured connection and turns it into a label.
			string sDbStatus = "";
			long lStatus = 0;

			// sql
			string sSql = string.Format("USE master " +
								   "SELECT status " + 
								   "FROM sysdatabases " +
								   "WHERE name = '" + EscapeSqlString(db) + "'");
			object obj = GetScalar(sSql);
			if (obj != null)
			{
				lStatus = Convert.ToInt64(obj);
			}

			// Only a status equal to exactly one listed value gets a label. Combined flags fall to
			// the default and return the plain number, so 24 (8 + 16) returns "24" while 8 returns
			// "8: trunc. log on chkpt.".
			switch (lStatus)
			{
				case 1	: 
					sDbStatus = "1: autoclose";	
					break;
				case 4	: 
					sDbStatus = "4: select into";		
					break;
				case 8	: 
					sDbStatus = "8: trunc. log on chkpt.";		
					break;
				case 16	: 
					sDbStatus = "16: torn page detection";		
					break;
				case 32	: 
					sDbStatus = "32: loading";		
					break;
				case 64	: 
					sDbStatus = "64: pre recovery";		
					break;
				case 128: 
					sDbStatus = "128: recovering";		
					break;
				case 256: 
					sDbStatus = "256: pre recovery";		
					break;
				case 512: 
					sDbStatus = "512: offline";		
					break;
				case 1024: 
					sDbStatus = "1024: read only";		
					break;
				case 2048: 
					sDbStatus = "2048: dbo use only";		
					break;
				case 4096: 
					sDbStatus = "4096: single user";		
					break;
				case 32768: 
					sDbStatus = "32768: emergency mode";		
					break;
				case 4194304: 
					sDbStatus = "4194304: 4autoshrink";		
					break;
				case 1073741824: 
					sDbStatus = "1073741824: cleanly shutdown";		
					break;
				default	: 
					sDbStatus = lStatus.ToString();		
					break;
			}

			return sDbStatus;
		}


		/// <summary>
		/// GetDataSet - get ds for a specified sql query single string
		/// </summary>
        /// <param name="sSQL" type="string"></param>
        /// <returns>DataSet</returns>
		public DataSet GetDataSet(string sSQL)
		{
            // Fills a DataSet from a text query on the configured database with sqlTimeout. Unlike
            // the timeout overload, its failure message also includes the query text.
            DataSet		myDataSet = new DataSet();
			string		sError = string.Empty;
            SqlConnection myCon = this.ConnectToSqlDb();
            SqlDataAdapter myDataAdapter = new SqlDataAdapter(sSQL, myCon);

			// set adapter timeout
			myDataAdapter.SelectCommand.CommandTimeout = sqlTimeout;

			try
			{
				// open
				myCon.Open();

				// query
				myDataAdapter.Fill(myDataSet);
			}
			catch (Exception ex)
			{
				sError = "Get data set from sql query failed: " + ex.Message + " Cmd: " + sSQL;
			}
			finally
			{
                if (myCon != null)
                {
                    if (ConnectionState.Open.Equals(myCon.State))
                    {
                        myCon.Close();
                    }
                    myCon.Dispose();
                }
                if (myDataAdapter != null)
                {
                    myDataAdapter.Dispose();
                }
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
			}

			return myDataSet;
		}

        /// <summary>
        /// GetDataSet - get ds for a specified sql query with cmd specific timeout
        /// </summary>
        /// <param name="sSQL" type="string"></param>
        /// <param name="sqlCommandTimeoutSeconds" type="int"></param>
        /// <returns>DataSet</returns>
        public DataSet GetDataSet(string sSQL, int sqlCommandTimeoutSeconds)
        {
            // Uses the caller's timeout as it is, without the 30-second floor: 5 gives 5 seconds
            // and 0 means no command time limit.
            DataSet myDataSet = new DataSet();
            string sError = string.Empty;
            SqlConnection conn = this.ConnectToSqlDb();
            SqlDataAdapter myDataAdapter = new SqlDataAdapter(sSQL, conn);

            // set adapter timeout
            myDataAdapter.SelectCommand.CommandTimeout = sqlCommandTimeoutSeconds;

            try
            {
                // open
                conn.Open();

                // query
                myDataAdapter.Fill(myDataSet);
            }
            catch (Exception ex)
            {
                sError = "Get data set from sql query failed: " + ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(conn.State))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
                if (myDataAdapter != null)
                {
                    myDataAdapter.Dispose();
                }
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
            }

            return myDataSet;
        }

		/// <summary>
		/// GetDataSet - get ds for a specified spName and parameters
		/// </summary>
        /// <param name="spName" type="string"></param>
        /// <param name="spParams" type="SqlParameter[]"></param>
        /// <returns>DataSet</returns>
		public DataSet GetDataSet(string spName, SqlParameter[] spParams)
		{
            // Stored-procedure variant: copies spParams onto the adapter's select command, fills a
            // new DataSet, then copies Output, InputOutput and ReturnValue values back into
            // spParams by position. QueryByStoredProc relies on this write-back.
            DataSet myDataSet = new DataSet();
            string sError = string.Empty;
            SqlConnection conn = this.ConnectToSqlDb();
            SqlDataAdapter myDataAdapter = new SqlDataAdapter(spName, conn);

            // set sql command type and timeout
            myDataAdapter.SelectCommand.CommandType = System.Data.CommandType.StoredProcedure;
			myDataAdapter.SelectCommand.CommandTimeout = sqlTimeout;

            try
            {
                // open
                conn.Open();
                
                // add spName params
				if (spParams != null)
				{
					for (int i = 0; i < spParams.Length; i++)
					{
                        myDataAdapter.SelectCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter(
                                                spParams[i].ParameterName,
												spParams[i].SqlDbType, spParams[i].Size, spParams[i].Direction,
												false, ((System.Byte)(0)), ((System.Byte)(0)), string.Empty,
												System.Data.DataRowVersion.Default, spParams[i].Value));
					}
				}

				// query
                myDataAdapter.Fill(myDataSet);

				// assign values
				if (spParams != null)
				{
                    // myCom is the same command the parameters were added to, so index i still
                    // matches spParams[i].
                    SqlCommand myCom = myDataAdapter.SelectCommand;
                    for (int i = 0; i < spParams.Length; i++)
					{
						if (myCom.Parameters[i].Direction == System.Data.ParameterDirection.Output ||
                            myCom.Parameters[i].Direction == System.Data.ParameterDirection.InputOutput ||
                            myCom.Parameters[i].Direction == System.Data.ParameterDirection.ReturnValue)
						{
							spParams[i].Value = myCom.Parameters[i].Value;
						}
					}
				}
			}
            catch(SqlException sqlEx)
            {
                // A SqlException leaves unwrapped, which QueryByStoredProc catches separately.
                throw sqlEx;
            }
			catch (Exception ex)
			{
                sError = "Get data set from stored-procedure " + spName + " failed: " + ex.Message;
			}
			finally
			{
                if (conn != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(conn.State))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
                if (myDataAdapter != null)
                {
                    myDataAdapter.Dispose();
                }
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
			}

			return myDataSet;
		}


		/// <summary>
		/// GetDbName
		/// </summary>
        /// <returns>string</returns>
        public string GetDbName()
        {
            // Plain read of dbName, the Initial Catalog of sConn. The short UpdateDatabase
            // overload passes this value on.
            string dbName = "";
            try
            {
                dbName = this.dbName;
            }
			catch (Exception ex)
			{
                ThrowError = "Get database name failed: " + ex.Message;
			}

			return dbName;
        }


		/// <summary>
		/// GetDbVersion
		/// </summary>
        /// <param name="table" type="string"></param>
        /// <param name="column" type="string"></param>
        /// <returns>string</returns>
        public string GetDbVersion(string table, string column)
        {
			// column and table are inserted verbatim, so they must already be valid SQL names,
			// bracketed if needed. Rows are ordered by a column literally named dateversion, and
			// the newest value comes back as a string, or as an empty string when the table has no
			// rows.
			string sql = "select top 1 " + column + " from " + table + " order by dateversion desc";
			return (GetScalar(sql));
        }


		/// <summary>
		/// GetDbVersion = column = 'version' and columnSortBy = 'dateversion'
		/// </summary>
        /// <param name="table" type="string"></param>
        /// <param name="column" type="string"></param>
        /// <param name="columnSortBy" type="string"></param>
        /// <returns>string</returns>
        public string GetDbVersion(string table, string column, string columnSortBy)
        {
			// Works like the two-argument form, but the caller chooses the sort column, which is
			// also inserted verbatim.
			string sql = "select top 1 " + column + " from " + table + " order by " + 
                          columnSortBy + " desc";
			return (GetScalar(sql));
        }


		/// <summary>
		/// GetScalar - get a scalar for a specified string sql
		/// </summary>
        /// <param name="sSQL" type="string"></param>
        /// <returns>string</returns>
        public string GetScalar(string sSQL)
        {
            // Returns the first column of the first row as text from the configured database. No
            // row gives an empty string, and so does a NULL value, because DBNull converts to an
            // empty string.
            string		sRet = string.Empty;
            string		sError = string.Empty;
            SqlConnection conn = this.ConnectToSqlDb();
            SqlCommand  Cmd = new SqlCommand(sSQL, conn);

			// set timeout
			Cmd.CommandTimeout = sqlTimeout;

			try
			{
				// open
				conn.Open();

				// execute query
				object obj = Cmd.ExecuteScalar();
				if (obj != null)
				{
					sRet = obj.ToString();
				}
			}
			catch (Exception ex)
			{
				sError = "Get scalar from sql query failed: " + ex.Message;
			}
			finally
			{
                if (conn != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(conn.State))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
                if (Cmd != null)
                {
                    Cmd.Dispose();
                }
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
			}

			return sRet;
        }


		/// <summary>
		/// GetSqlDirectory - returns the sql directory path from the location of the database files
		/// </summary>
        /// <param name="SqlServerType" type="EVVETIATools.SQLServerType"></param>
        /// <returns>string</returns>
		public string GetSqlDirectory(EVVETIATools.SQLServerType SqlServerType)
		{
            // Finds the server's base folder from master's primary data file by dropping the file
            // name and one directory. For example, C:\SQL\MSSQL\Data\master.mdf gives
            // C:\SQL\MSSQL, to which callers append \Data\. A type that matches neither case
            // returns an empty string.
            string sErr = string.Empty;
    		string sSqlDir = string.Empty;
	
            try
            {
                switch (SqlServerType)
                {
                    case EVVETIATools.SQLServerType.SQLServer2000:
						// In SQL Server 2000, sysfiles lists the database files, and fileid 1 is
						// the primary data file.
						string tmpPath = GetSQLServerFolder("select top 1 [filename] FROM [sysfiles] where fileid=1");
						sSqlDir = Path.GetDirectoryName(Path.GetDirectoryName(tmpPath));
						break;

                    case EVVETIATools.SQLServerType.SQLServer2005:
					    string tmpPath1 = GetSQLServerFolder("select top 1 physical_name from sys.database_files where type = 0");
					    // In later versions, sys.database_files lists the files, and type 0 marks
					    // data files; top 1 picks one of them.
					    sSqlDir = Path.GetDirectoryName(Path.GetDirectoryName(tmpPath1));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure, including GetSQLServerFolder's own exception, in this
                // message and raises it from the finally.
                sErr = "Get SQL Server path from registry failed: " + ex.Message ;
            }
            finally
            {
                if (sErr != string.Empty)
                {
                    ThrowError = sErr;
                }
			}
            
            return sSqlDir;
		}

		
		/// <summary>
		/// GetSQLServerFolder - helps determine sql server directory
		/// </summary>
        /// <param name="sSQL" type="string"></param>
        /// <returns>string</returns>
        public string GetSQLServerFolder(string sSQL)
        {
            // Runs a scalar query on master and returns the first column as text, or an empty
            // string when no row comes back. Within this class only GetSqlDirectory calls it.
            string		sRet = string.Empty;
            string		sError = string.Empty;
            SqlConnection conn = this.ConnectToSqlMasterDb();
            SqlCommand  Cmd = new SqlCommand(sSQL, conn);

			// set timeout
			Cmd.CommandTimeout = sqlTimeout;

			try
			{
				// open
				conn.Open();

				// execute query
				object obj = Cmd.ExecuteScalar();
				if (obj != null)
				{
					sRet = obj.ToString();
				}
			}
			catch (Exception ex)
			{
				sError = "GetSQLServerFolder failed: " + ex.Message;
			}
			finally
			{
                if (Cmd != null)
                {
                    Cmd.Dispose();
                }
                if (conn != null)
                {
                    if (ConnectionState.Open.Equals(conn.State))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
                if (sError != string.Empty)
                {
                    ThrowError = sError;
                }
			}

			return sRet;
        }


		/// <summary>
		/// GetSqlServerName
		/// </summary>
        /// <returns>string</returns>
        public string GetSqlServerName()
        {
            string sqlServerName = "";
            try
            {
                sqlServerName = this.serverName;
            }
            catch (Exception ex)
            {
                ThrowError = "Get SQL Server name failed: " + ex.Message;
            }

            return sqlServerName;
        }


		/// <summary>
		/// GetSqlUserName
		/// </summary>
        /// <returns>srting</returns>
        public string GetSqlUserName()
        {
            // Returns the decrypted user name if SetSqlConnectionString replaced the configured
            // one.
            string sqlUserName = "";
            try
            {
                sqlUserName = this.userName;
            }
            catch (Exception ex)
            {
                ThrowError = "Get SQL user name failed: " + ex.Message;
            }

            return sqlUserName;
        }


		/// <summary>
		/// GetSqlUserPassword
		/// </summary>
        /// <returns>srting</returns>
        public string GetSqlUserPassword()
        {
            // Returns the decrypted password if SetSqlConnectionString replaced the configured
            // one.
            string sqlUserPassword = "";
            try
            {
                sqlUserPassword = this.userPass;
            }
            catch (Exception ex)
            {
                ThrowError = "Get SQL user password failed: " + ex.Message;
            }

            return sqlUserPassword;
        }



        /// <summary>
        /// GetTableStoredProcParameters
        /// </summary>
        private DataTable GetTableStoredProcParameters(string strStoredProc)
        {
            // Reads a procedure's parameter metadata from INFORMATION_SCHEMA.PARAMETERS in the
            // configured database, matching on SPECIFIC_NAME alone. strStoredProc must therefore
            // be the bare name, without schema or brackets. A procedure with no parameters, or a
            // name with no match, gives an empty table.
            DataSet ds = null;
            DataTable dt = new DataTable();
            
            // No ORDER BY is given, so the row order, and with it the array positions built by
            // CreateSQLParametersList, follows the order the server returns.
            string strSQL =	"SELECT ORDINAL_POSITION,\r\n" + 
							"\t\t\t\t\t\t\t\t\tPARAMETER_MODE,\r\n" + 
							"\t\t\t\t\t\t\t\t\tIS_RESULT,\r\n" + 
							"\t\t\t\t\t\t\t\t\tPARAMETER_NAME,\r\n" + 
							"\t\t\t\t\t\t\t\t\tDATA_TYPE,\r\n" + 
							"\t\t\t\t\t\t\t\t\tCHARACTER_MAXIMUM_LENGTH,\r\n" + 
							"\t\t\t\t\t\t\t\t\tNUMERIC_PRECISION,\r\n" + 
							"                                    DATETIME_PRECISION\r\n" + 
							"\t\t\t\t\t\t\t\t\tFROM INFORMATION_SCHEMA.PARAMETERS \r\n" + 
							"\t\t\t\t\t\t\t\t\tWHERE SPECIFIC_NAME = '" + EscapeSqlString(strStoredProc) + "'";
            try
            {
                ds = GetDataSet(strSQL);
                // A SELECT always produces one table, so dt is that table even when it has no
                // rows.
                if (ds != null && ds.Tables.Count > 0)
                {
                    dt = ds.Tables[0];
                }

                return dt;
            }
            catch (SqlException sqlEx)
            {
                int nError;
                string strError = string.Empty;
                // Joins every server error message of the SqlException into the raised text, one
                // per line.
                for (nError = 0; nError < sqlEx.Errors.Count; nError++)
                {
                    strError = strError + sqlEx.Errors[nError].Message + System.Environment.NewLine;
                }
                ThrowError = " Database Error: " + strError;
                return null;
            }
        }


		/// <summary>
		/// KillActiveConnections
		/// </summary>
        /// <param name="db" type="string"></param>
		public bool KillActiveConnections(string db)
		{
			// Lists sessions with sp_who and kills each one whose dbname equals db exactly,
			// comparing case-sensitively. It also returns true when no session matches.
			bool bRes = false;
            string sSql = "use master exec sp_who";
            DataSet myDataSet = new DataSet();

			try
			{
				// get ds
                myDataSet = GetDataSet(sSql);

				// check if has processes
				if (myDataSet.Tables[0].Rows.Count > 0)
				{
					// make sure we kill only from the selected database
					for (int i = 0; i < myDataSet.Tables[0].Rows.Count; i++)
					{
						// sp_who returns spid as smallint, which arrives as a boxed short, so it
						// is unboxed directly to short.
						if (myDataSet.Tables[0].Rows[i]["dbname"].ToString() == db)
						{
							// get process id
							short spid = (short)myDataSet.Tables[0].Rows[i]["spid"];

							// kil process
                            sSql = "use master kill " + spid.ToString();
                            // Each KILL runs as its own batch on a fresh connection. A failure
                            // stops the loop and is raised as "Kill active connections failed:
                            // ...".
                            ExecuteSqlStatement(sSql);
						}
					}
				}

				// success
				bRes = true;

			}
			catch (Exception ex)
			{
                ThrowError = "Kill active connections failed: " + ex.Message;
			}

			return bRes;
		}


		/// <summary>
		/// QueryByStoredProc
		/// </summary>
        public DataSet QueryByStoredProc(string strStoredProc, string strDbName, ref Hashtable paramsList)
        {
            // Calls a stored procedure by name with values from paramsList. Metadata comes from
            // GetTableStoredProcParameters, parameters from CreateSQLParametersList and execution
            // from GetDataSet, and then Output and InputOutput values are copied back into
            // paramsList under their parameter names. strDbName appears only in the SqlException
            // message.
            DataSet dsResults = new DataSet();
            try
            {
                DataTable dataParamTable = this.GetTableStoredProcParameters(strStoredProc);
                if (!System.Data.DataTable.Equals(dataParamTable, null))
                {
                    SqlParameter[] arrCmdParams = null;
                    // arrCmdParams stays null when the procedure has no parameter rows, and
                    // GetDataSet then runs the procedure without parameters.
                    if (this.CreateSQLParametersList(ref dataParamTable, ref paramsList, ref arrCmdParams))
                    {
                        dsResults = this.GetDataSet(strStoredProc, arrCmdParams);
                        
                        // out parameters
                        if (!System.Data.DataSet.Equals(dsResults, null) &&
                            !System.Array.Equals(arrCmdParams, null))
                        {
                            // The ReturnValue entry at index 0 is not copied back, so
                            // paramsList["@RETURN_VALUE"] keeps the value it held before, 0 if
                            // CreateSQLParametersList added it.
                            for (int i = 0; i < arrCmdParams.Length; i++)
                            {
                                if (arrCmdParams[i].Direction == System.Data.ParameterDirection.Output ||
                                    arrCmdParams[i].Direction == System.Data.ParameterDirection.InputOutput)
                                {
                                    string paramName = arrCmdParams[i].ParameterName;
                                    paramsList[paramName] = arrCmdParams[i].Value;
                                }
                            }
                       }
                       return dsResults;
                    }
                    else
                    {
                        ThrowError = "CreateSQLParametersList() failed";
                        return null;
                    }
                }
                else
                {
                    ThrowError = "Invalid dataParamTable";
                    return null;
                }
            }
            catch (SqlException sqlEx)
            {
                int nError;
                string strError = string.Empty;
                for (nError = 0; nError < sqlEx.Errors.Count; nError++)
                {
                    strError = strError + sqlEx.Errors[nError].Message + System.Environment.NewLine;
                }
                // Handles SqlExceptions that arrive unwrapped, such as the one GetDataSet(spName,
                // spParams) rethrows. The joined messages are raised together with strDbName.
                ThrowError = " Database " + strDbName + ": " + strError;
                return dsResults;
            }
        }


		/// <summary>
        /// RestoreDatabase - restore db from bkp file
		/// </summary>
        /// <param name="db" type="string"></param>
        /// <param name="restoreFile" type="string"></param>
        /// <param name="SqlServerType" type="EVVETIATools.SQLServerType"></param>
        /// <returns>bool</returns>
		public bool RestoreDatabase(string db, string restoreFile, EVVETIATools.SQLServerType SqlServerType)
		{
            // Passes clearPool as false.
            return RestoreDatabase(db, restoreFile, SqlServerType, false);
        }

        
		/// <summary>
        /// RestoreDatabase - restore db from bkp file
		/// </summary>
        /// <param name="db" type="string"></param>
        /// <param name="restoreFile" type="string"></param>
        /// <param name="SqlServerType" type="EVVETIATools.SQLServerType"></param>
        /// <param name="clearPool" type="bool"></param>
        /// <returns>bool</returns>
        public bool RestoreDatabase(string db, string restoreFile, EVVETIATools.SQLServerType SqlServerType, bool clearPool)
		{
            // Restores db from restoreFile through ExecuteSqlStatement on the configured
            // connection, with USE master in the same batch.
            bool bRes = false;
            string sSql = "";

			try
			{
                // close all db connections
                if (clearPool)
                {
					// ClearAllPools empties every connection pool of the process, not only those
					// of this instance, so pooled connections to the database are released before
					// the restore.
					SqlConnection.ClearAllPools();
                }

                // build and execute sql
                sSql = "USE master RESTORE DATABASE [" + EscapeSqlIdentifier(db) + "]" + 
                       " FROM DISK = N'" + EscapeSqlString(restoreFile) + "'";
                // REPLACE, which lets the restore overwrite an existing database, is added only
                // for SQLServer2005. For SQLServer2000 the plain RESTORE is sent.
                if (SqlServerType == EVVETIATools.SQLServerType.SQLServer2005)
                {
			        sSql += " WITH REPLACE";
                }
                // ExecuteNonQuery reports -1 for a RESTORE batch, so a completed restore counts as
                // true and only a returned 0 gives false. Errors throw with the SQL text in the
                // message.
                bRes = (this.ExecuteSqlStatement(sSql) != 0);
            }
            catch (Exception ex)
            {
				ThrowError = "Restore database failed: " + sSql.ToString() + " " + ex.Message;
			}

			return bRes;
        }

        
		/// <summary>
        /// RestoreDatabase - restore db from bkp file
		/// </summary>
        /// <param name="db" type="string"></param>
        /// <param name="restoreFile" type="string"></param>
        /// <param name="SqlServerType" type="EVVETIATools.SQLServerType"></param>
        /// <param name="clearPool" type="bool"></param>
        /// <param name="iCmdTimeOut" type="int"></param>
        /// <returns>bool</returns>
        public bool RestoreDatabase(string db, string restoreFile, EVVETIATools.SQLServerType SqlServerType, bool clearPool, int iCmdTimeOut)
		{
            // Wraps the restore in SINGLE_USER WITH ROLLBACK IMMEDIATE, which disconnects other
            // sessions and rolls back their work, followed by MULTI_USER, all in one batch.
            bool bRes = false;
            string sSql = "";

			try
			{
                // close all db connections
				if (clearPool)
				{
					SqlConnection.ClearAllPools();
				}

                // build and execute sql
				sSql = "USE master;" +
                       "ALTER DATABASE [" + EscapeSqlIdentifier(db) + "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;" +
                       "RESTORE DATABASE [" + EscapeSqlIdentifier(db) + "] FROM DISK = N'" + EscapeSqlString(restoreFile) + "'";
                if (SqlServerType == EVVETIATools.SQLServerType.SQLServer2005)
                {
					sSql += " WITH REPLACE;";
                }
				// With semicolons between the statements, the batch for dbA on SQLServer2005
				// reads: USE master;ALTER DATABASE [dbA] SET SINGLE_USER WITH ROLLBACK
				// IMMEDIATE;RESTORE DATABASE [dbA] FROM DISK = N'...' WITH REPLACE;ALTER DATABASE
				// [dbA] SET MULTI_USER;
				sSql += "ALTER DATABASE [" + EscapeSqlIdentifier(db) + "] SET MULTI_USER;";

                // set timeout
                int iOldTimeout = sqlTimeout;
                // The shared sqlTimeout is raised for this one call only. With sqlTimeout 30, an
                // iCmdTimeOut of 600 runs with 600 and then returns to 30, while an iCmdTimeOut of
                // 10 leaves 30. Any other call on the same instance during the restore also uses
                // the raised value.
                if (iCmdTimeOut > sqlTimeout)
                {
                    sqlTimeout = iCmdTimeOut;
                }

                try
                {
                    bRes = (this.ExecuteSqlStatement(sSql) != 0);
                }
                finally
                {
                    // Restoring the timeout in the finally keeps a raised value from outliving a
                    // failed restore.
                    sqlTimeout = iOldTimeout;
                }
            }
            catch (Exception ex)
            {
				ThrowError = "Restore database failed: " + sSql.ToString() + " " + ex.Message;
			}

			return bRes;
        }


		/// <summary>
        /// SetDatabaseOffline - sets db offline
		/// </summary>
        /// <param name="db" type="string"></param>
        /// <returns>bool</returns>
        public bool SetDatabaseOffline(string db)
        {
			// ROLLBACK IMMEDIATE ends other sessions' open transactions, so SET OFFLINE does not
			// wait for them. The method returns true or throws through ExecuteSqlStatement.
			string sSql = string.Format("USE master ALTER DATABASE [{0}] SET OFFLINE WITH ROLLBACK IMMEDIATE", EscapeSqlIdentifier(db));

			// execute query
            this.ExecuteSqlStatement(sSql);
        
			return true;
        }


        /// <summary>
        /// Builds sConn from the current fields and test-opens it. On any failure it treats
        /// userName and userPass as possibly encrypted: each one is replaced by its decrypted form
        /// only when decryption gives a non-empty string, and sConn is rebuilt only when both end
        /// up non-empty. The rebuilt string is not opened again, and every exception in this method
        /// is swallowed.
        /// </summary>
        void SetSqlConnectionString()
        {
            SqlConnection conn = null;

            try
            {
                sConn = "Password=" + this.userPass +
                        ";Persist Security Info=True" + 
                        ";User ID=" + this.userName +
                        ";Initial Catalog=" + this.dbName + 
                        ";Data Source=" + this.serverName;

                // open connection - to make sure the connection works
                conn = new SqlConnection(sConn);
                // The test connection only checks that the credentials work. When Open succeeds,
                // sConn keeps the plain form and the finally closes the test connection.
                conn.Open();
            }
            catch
            {
                // A partial result is possible: if userName decrypts but userPass then throws,
                // userName has already changed while sConn keeps the earlier form. If crypto was
                // never created, the exception is swallowed and nothing changes.
                try
                {
                    // decrypt user name
                    var temp = crypto.decryptToString(userName);
                    if (!string.IsNullOrEmpty(temp))
                    {
                        userName = temp;
                    }

                    // decrypt password
                    temp = crypto.decryptToString(userPass);
                    if (!string.IsNullOrEmpty(temp))
                    {
                        userPass = temp;
                    }

                    // build connection string
                    if (!String.IsNullOrEmpty(userName) && !String.IsNullOrEmpty(userPass))
                    {
                        // Uses the same layout as the first attempt, now with the decrypted
                        // credentials. Later calls, including the Get... accessors, see the
                        // decrypted values.
                        sConn = "Password=" + this.userPass +
                                ";Persist Security Info=True" +
                                ";User ID=" + this.userName +
                                ";Initial Catalog=" + this.dbName +
                                ";Data Source=" + this.serverName;
                    }
                }
                catch
                {
                }
            }
            finally
            {
                if (conn != null)
                {
                    if (ConnectionState.Open.Equals(conn.State))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
        }

		/// <summary>
		/// TraceSqlCommand - writes the command parameters to the debug file
		/// </summary>
        /// <param name="spName" type="string"></param>
        /// <param name="command" type="System.Data.SqlClient.SqlCommand"></param>
        /// <param name="methodName" type="string"></param>
		private void TraceSqlCommand(string spName, System.Data.SqlClient.SqlCommand command, string methodName)
		{
			// Writes a separator line, the procedure name, the calling method's name and one line
			// per parameter to the debug file through EVVETIATools. A null command writes nothing.
			var outstr = string.Empty;

			if (command != null)
			{
				EVVETIATools.WriteToDebugFile("////////////////////////////////////////////////////////////////////////////////////////////////////////////////");
				EVVETIATools.WriteToDebugFile("spName: " + spName);

				EVVETIATools.WriteToDebugFile("SqlCommand params as processed by " + methodName);
				var x = command.Parameters;
				foreach (System.Data.Common.DbParameter p in x)
				{
					outstr = string.Empty;
					// SqlParameter.ToString gives the parameter name, and Convert.ToString turns
					// null and DBNull into an empty string, producing lines such as "param @id,
					// value = 12".
					outstr = "param " + p.ToString() + ", value = " + Convert.ToString(p.Value);
					EVVETIATools.WriteToDebugFile(outstr);
				}
			}
		}

        /// <summary>
        /// UpdateDatabase - executes an sql file that updates an existing database
        /// Note: the sql file may contains images, but no goto statements
        /// </summary>
        /// <param name="inFile"></param>
        /// <param name="outFile"></param>
        /// <param name="outError"></param>
        /// <returns></returns>
        public bool UpdateDatabase(string inFile, string outFile, ref string outError)
        {
            // Uses the database name from the configuration or the constructor.
            return UpdateDatabase(GetDbName(), inFile, outFile, ref outError);
        }

        /// <summary>
        /// UpdateDatabase - executes an sql file that updates an existing database
        /// Note: the sql file may contains images, but no goto statements
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="inFile"></param>
        /// <param name="outFile"></param>
        /// <param name="outError"></param>
        /// <returns></returns>
        public bool UpdateDatabase(string dbName, string inFile, string outFile, ref string outError)
        {
            // Calls the stored procedure [spUpdateDatabase] in the configured database through
            // ExecuteSqlCommand, passing the server name, the target database and the two file
            // paths. @outError carries the procedure's message back.
            bool bRetVal = false;
            outError = string.Empty;
            SqlCommand sqlCom = new SqlCommand();

            // set timeout
            sqlCom.CommandTimeout = sqlTimeout;

            try
            {
                // construct the sql command
                sqlCom.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4,
                                      System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)),
                                      "", System.Data.DataRowVersion.Current, null));
                sqlCom.Parameters.Add(new System.Data.SqlClient.SqlParameter("@sqlServerName", GetSqlServerName()));
                sqlCom.Parameters.Add(new System.Data.SqlClient.SqlParameter("@dbName", dbName));
                sqlCom.Parameters.Add(new System.Data.SqlClient.SqlParameter("@inFile", inFile));
                sqlCom.Parameters.Add(new System.Data.SqlClient.SqlParameter("@outFile", outFile));
                sqlCom.Parameters.Add(new System.Data.SqlClient.SqlParameter("@outError", outError));
                sqlCom.Parameters["@outError"].Direction = System.Data.ParameterDirection.Output;
                // Size -1 makes @outError an output of unlimited length, so long messages are not
                // cut off. Its NVarChar type is inferred from the initial string value.
                sqlCom.Parameters["@outError"].Size = -1;
                sqlCom.CommandType = System.Data.CommandType.StoredProcedure;
                sqlCom.CommandText = "[spUpdateDatabase]";

                // execute the sql command
                ExecuteSqlCommand(ref sqlCom);
                // ExecuteSqlCommand returns -1 without running anything when sConn is empty, and
                // that case also reaches this line, so true means only that no exception was
                // thrown.
                bRetVal = true;
            }
            catch (Exception ex)
            {
                outError = "UpdateDatabase failed. " + ex.Message;
            }
            finally
            {
                // ExecuteSqlCommand ran sqlCom itself, so @outError holds the procedure's output
                // at this point, and a non-NULL value replaces outError.
                object output = sqlCom.Parameters["@outError"].Value;
                if (!System.Convert.IsDBNull(output))
                {
                    outError = System.Convert.ToString(output);
                }
                if (!bRetVal)
                {
                    // On failure this generic message replaces both the exception text from the
                    // catch and any @outError value, so the caller sees only this text and the
                    // script path.
                    outError = "UpdateDatabase failed: the update script " + inFile + " was not properly executed."; 
                }

                // sqlCom
                if (sqlCom != null)
                {
                    sqlCom.Dispose();
                }
            }

            return bRetVal;
        }

        
		/// <summary>
		/// VerifySqlConnection
		/// </summary>
        /// <param name="secondsTimeout" type="int"></param>
        /// <returns>bool</returns>
        public bool VerifySqlConnection(int secondsTimeout)
        {
            // Waits secondsTimeout seconds before test-opening sConn, so 3 waits 3000 ms. A
            // negative value makes Thread.Sleep throw, which surfaces as the "Cannot connect"
            // error. Success returns true, and every failure throws with the server, database and
            // user in the message.
            bool bConnOK = false;
            SqlConnection conn = null;

            try
            {
                conn = this.ConnectToSqlDb();

                // sleep timeout - the timeout (in seconds)
                // should be a number between 2 (sec) and 7 (seconds)
                System.Threading.Thread.Sleep(secondsTimeout * 1000);

                // open connection
                conn.Open();
                bConnOK = true;
            }
            catch (Exception ex)
            {
                ThrowError = "Cannot connect to SQL Server:" + this.serverName + "; database:" + 
                    this.dbName + "; user:" + this.userName + ". "  + ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(conn.State))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return bConnOK;
        }


        /// <summary>
        /// VerifySqlStartupConnection
        /// </summary>
        /// <returns>bool</returns>
        public bool VerifySqlStartupConnection()
        {
            // Test-opens a connection built from the fields, with sqlTimeoutConnection as
            // Connection Timeout and Encrypt=False. Only the first failure on this instance
            // throws; bErrorLogged stays set after it.
            bool bConnOK = false;
            SqlConnection conn = null;

            try
            {
                var strConn = "Password=" + this.userPass +
                                      ";Persist Security Info=True;User ID=" + this.userName +
                                      ";Initial Catalog=" + this.dbName + 
                                      ";Data Source=" + this.serverName + 
                                      ";Connection Timeout=" + sqlTimeoutConnection + 
                                      ";Encrypt=False;";

                // open connection - to make sure the connection works
                conn = new SqlConnection(strConn);
                conn.Open();
                bConnOK = true;
            }
            catch (Exception ex)
            {
                // For example, a first failing call throws "Cannot connect to SQL Server:..." and
                // a second failing call returns false with no exception.
                if (!bErrorLogged)
                {
                    bErrorLogged = true;
                    ThrowError = "Cannot connect to SQL Server:" + this.serverName + "; database:" +
                        this.dbName + "; user:" + this.userName + ". " + ex.Message;
                }
            }
            finally
            {
                if (conn != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(conn.State))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return bConnOK;
        }


        /// <summary>
        /// VerifySqlStartupConnection
        /// </summary>
        /// <returns>bool</returns>
        public bool VerifySqlStartupConnection(string serverName, string dbName, string userName, string userPass)
        {
            // Runs the same check against explicit arguments, which hide the fields and leave them
            // unchanged. After opening, it also requires sys.databases to report state 0 for
            // dbName. A database that is, for example, offline returns false without an exception,
            // and a missing name gives a null scalar and also false.
            bool bConnOK = false;
            SqlConnection conn = null;

            try
            {
                var strConn = "Password=" + userPass +
                                      ";Persist Security Info=True;User ID=" + userName +
                                      ";Initial Catalog=" + dbName +
                                      ";Data Source=" + serverName +
                                      ";Connection Timeout=" + sqlTimeoutConnection +
                                      ";Encrypt=False;";

                // open connection - to make sure the connection works
                conn = new SqlConnection(strConn);
                conn.Open();

                // check sql database status
                var sSql = "SELECT state FROM sys.databases WHERE name = '" + EscapeSqlString(dbName) + "'";
                // The state query runs on the already open connection, whose initial catalog is
                // dbName, so it runs only after that database accepted the login.
                var cmd = new SqlCommand(sSql, conn);
                var obj = cmd.ExecuteScalar();

                // 0 - "ONLINE"
                if ((obj != null) && (Convert.ToInt32(obj) == 0))
                {
                    bConnOK = true;
                }
            }
            catch (Exception ex)
            {
                // Shares bErrorLogged with the parameterless overload, so a failure raised by
                // either one turns later failures of both into a plain false.
                if (!bErrorLogged)
                {
                    bErrorLogged = true;
                    ThrowError = "Cannot connect to SQL Server:" + serverName + "; database:" +
                        dbName + "; user:" + userName + ". " + ex.Message;
                }
            }
            finally
            {
                if (conn != null)
                {
                    if (System.Data.ConnectionState.Open.Equals(conn.State))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return bConnOK;
        }

        /// <summary>
        /// CopyParameters - adds a copy of each parameter of source to target
        /// </summary>
        private static void CopyParameters(SqlCommand source, SqlCommand target)
        {
            // Copies name, SqlDbType, size, direction and value into new parameters in the same
            // order. Precision, scale and all other properties take the constructor's values. The
            // copies are separate objects, so values written to target during execution never
            // reach source.
            for (int i = 0; i < source.Parameters.Count; i++)
            {
                target.Parameters.Add(new System.Data.SqlClient.SqlParameter(
                    source.Parameters[i].ParameterName,
                    source.Parameters[i].SqlDbType,
                    source.Parameters[i].Size,
                    source.Parameters[i].Direction,
                    false, ((System.Byte)(0)), ((System.Byte)(0)),
                    string.Empty, DataRowVersion.Default, source.Parameters[i].Value));
            }
        }

        /// <summary>
        /// EscapeSqlString - doubles single quotes for use inside a sql string literal
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            // Doubles single quotes for use in '...' or N'...' literals, so it's becomes it''s;
            // null becomes an empty string.
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// EscapeSqlIdentifier - doubles closing brackets for use inside a bracketed sql identifier
        /// </summary>
        private static string EscapeSqlIdentifier(string value)
        {
            // Doubles closing brackets for use in [...] names, so a]b becomes a]]b and is written
            // as [a]]b]; null becomes an empty string.
            return (value ?? string.Empty).Replace("]", "]]");
        }

        #endregion

    }
}
