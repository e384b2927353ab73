/*
 * Wraps SQL Server access for the host application. A constructor fills the server, database,
 * credential and timeout fields from the application settings or from its arguments, then
 * SetSqlConnectionString builds the connection string kept in sConn, which most query helpers
 * reuse through ConnectToSqlDb. The administrative methods (create, attach, detach, backup,
 * restore, shrink, take offline, kill sessions) build T-SQL text in which names and paths pass
 * through SqlLiteral or SqlIdentifier, and they reach master either through a separate master
 * connection string or with a leading "USE master". Every helper opens its own short-lived
 * connection. Nearly all of them log failures through LogEvent and return a default value (false,
 * 0, -1, an empty string or an empty DataSet) instead of rethrowing. QueryByStoredProc chains
 * GetTableStoredProcParameters, CreateSQLParametersList and GetDataSet to call a procedure from a
 * Hashtable of named values and write its output values back into that Hashtable.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;

namespace EVVETIA.GEN.Server.Tools
{
	/// <summary>
	/// Summary description for DbServices.	
	/// </summary>
	public class CSqlDbServices
	{
		/// <summary>
		/// Cached result of GetSqlServerType; only that method writes it.
		/// </summary>
		private EVVETIA.GEN.Tools.EVVETIATools.SQLServerType sqlServerType;
		/// <summary>
		/// Logger shared by every error path; the constructors create it only after the application
		/// name has been resolved.
		/// </summary>
		protected EVVETIA.GEN.Tools.LogMessages LogEvent;
		private EVVETIA.GEN.Tools.EVVETIATools m_tools;
		/// <summary>
		/// Used only by SetSqlConnectionString, to decrypt the user name and password when a first
		/// connection with the values as given fails to open.
		/// </summary>
		private Encryptor crypto;
	    private AppSettingsReader readCfg;
	    /// <summary>
	    /// Set after the first startup connection failure has been logged, so later failures in
	    /// either VerifySqlStartupConnection overload are not logged again for this instance;
	    /// nothing shown resets it.
	    /// </summary>
	    private bool bErrorLogged;

        private string strMsgToLogger;

        /// <summary>
        /// Assigning this property also writes the text to LogEvent as a plain message, so each
        /// assignment in CreateSQLParametersList, GetTableStoredProcParameters and
        /// QueryByStoredProc is logged at once; the getter only returns the last text.
        /// </summary>
        private string LogMsgToLogger
        {
            get { return strMsgToLogger; }
            set
            {
                strMsgToLogger = value;
                LogEvent.LogMessage(strMsgToLogger);
            }
        }


        /// <summary>
        /// Connection string for the configured database; it stays empty until
        /// SetSqlConnectionString runs, and ExecuteSqlCommand and ExecuteSqlCommandDS return early
        /// without touching the server while it is empty.
        /// </summary>
        private string sConn = String.Empty;
		private string serverName = String.Empty;
		private string serverType = String.Empty;
		private string dbName = String.Empty;
		private string userName = String.Empty;
		private string userPass = String.Empty;
        private string computerName = String.Empty;
        /// <summary>
        /// Default application name for the logger, replaced when a non-empty hostAppName setting
        /// exists.
        /// </summary>
        private string appName = "SYMELOR";
		/// <summary>
		/// Command timeout in seconds applied by almost every helper; the constructors never let it
		/// go below 30, and one RestoreDatabase overload raises it for the length of a single call.
		/// </summary>
		private int sqlTimeout = 30;
		/// <summary>
		/// Connect timeout in seconds used only by the VerifySqlStartupConnection overloads; the
		/// constructors never let it go below 5.
		/// </summary>
		private int sqlTimeoutConnection = 5;
        private string val = String.Empty;

        /// <summary>
        /// Reads every setting from the application configuration. If any step in the outer try
        /// throws, for example because AppSettingsReader.GetValue finds no sqlDatabaseName key, the
        /// two timeouts and the server type go back to their defaults while the names read so far
        /// are kept. The finally block makes SetSqlConnectionString run in every case.
        /// </summary>
        public CSqlDbServices()
		{
			try
			{
                m_tools = new EVVETIA.GEN.Tools.EVVETIATools();
                crypto = new Encryptor();

				readCfg = new AppSettingsReader();

                // host aplicatie, preia setarea din fisierul de configurare
                val = m_tools.IsAppSettingsKeyExists("hostAppName") ? (string)readCfg.GetValue("hostAppName", typeof(String)) : String.Empty;
                // An empty or absent hostAppName keeps the default application name.
                if (val != String.Empty)
                {
                    appName = val;
                }

                LogEvent = new EVVETIA.GEN.Tools.LogMessages(appName);

                // A missing hostComputerName key or a failing lookup falls back to resolving the
                // loopback address instead of aborting the constructor.
                try
                {
                    // preia denumirea calculatorului host din fisierul de configurare
                    computerName = m_tools.GetComputerName((string)readCfg.GetValue("hostComputerName", typeof(String)));
                }
                catch
                {
                    computerName = m_tools.GetComputerName("127.0.0.1");
                }

                
				// Each GetValue throws when its key is missing, which skips the remaining reads;
				// for example, with no sqlUserName key, serverName and dbName are set but userName
				// and userPass stay empty.
				serverName	= (string)readCfg.GetValue("sqlServerName",typeof(String));
				dbName		= (string)readCfg.GetValue("sqlDatabaseName",typeof(String));
				userName	= (string)readCfg.GetValue("sqlUserName",typeof(String));
				userPass	= (string)readCfg.GetValue("sqlUserPassword",typeof(String));

                // timeout, in seconds, din fisierul de configurare
                if (m_tools.IsAppSettingsKeyExists("sqlTimeout"))
                {
                    // The value must convert to int or GetValue throws into the outer catch; a
                    // configured 10 becomes 30, while 120 is kept.
                    sqlTimeout = (int)readCfg.GetValue("sqlTimeout", typeof(int));
                    if (sqlTimeout < 30)
                    {
                        sqlTimeout = 30;
                    }
                }
                else
                {
                    sqlTimeout = 30;
                }

                if (m_tools.IsAppSettingsKeyExists("sqlTimeoutConnectionSeconds"))
                {
                    // A configured 2 becomes 5; larger values are kept as they are.
                    sqlTimeoutConnection = (int)readCfg.GetValue("sqlTimeoutConnectionSeconds", typeof(int));
                    if (sqlTimeoutConnection < 5)
                    {
                        sqlTimeoutConnection = 5;
                    }
                }
                else
                {
                    sqlTimeoutConnection = 5;
                }

                // SQL SERVER type, versiunea de SQL Server, din fisierul de configurare
                if (m_tools.IsAppSettingsKeyExists("sqlServerType"))
                {
                    // Only the exact text "SQL2000" changes what GetSqlServerType reports; any
                    // other value counts as SQL Server 2005.
                    serverType = (string)readCfg.GetValue("sqlServerType", typeof(String));
                }
                else
                {
                    serverType = "SQL2005";
                }
            }
			catch(System.Exception)
			{
				// Fallback values after any configuration error; the credentials already read are
				// left as they were.
				sqlTimeout = 30;
				sqlTimeoutConnection = 5;
				serverType = "SQL2005";
			}

			finally
			{
				// Runs even after a configuration failure, so sConn is built from whatever names
				// were read.
				SetSqlConnectionString();
			}
		}

		/// <summary>
		/// Same setup as the parameterless constructor, except that server, database, user and
		/// password come from the arguments; they still go through the decryption fallback in
		/// SetSqlConnectionString.
		/// </summary>
		public CSqlDbServices(string sqlServerName, string sqlDbName, string sqlUserName, string sqlUserPassword)
		{
			try
			{
                m_tools = new EVVETIA.GEN.Tools.EVVETIATools();
                crypto = new Encryptor();

                readCfg = new AppSettingsReader();

                // host aplicatie, preia setarea din fisierul de configurare
                val = m_tools.IsAppSettingsKeyExists("hostAppName") ? (string)readCfg.GetValue("hostAppName", typeof(String)) : String.Empty;
                if (val != String.Empty)
                {
                    appName = val;
                }

                LogEvent = new EVVETIA.GEN.Tools.LogMessages(appName);

                try
                {
                    // preia denumirea calculatorului host din fisierul de configurare
                    computerName = m_tools.GetComputerName((string)readCfg.GetValue("hostComputerName", typeof(String)));
                }
                catch
                {
                    computerName = m_tools.GetComputerName("127.0.0.1");
                }

                
                // Assigned inside the outer try, after the logger and computer name are set up.
                serverName = sqlServerName;
                dbName = sqlDbName;
                userName = sqlUserName;
                userPass = sqlUserPassword;

                // timeout, in seconds, din fisierul de configurare
                if (m_tools.IsAppSettingsKeyExists("sqlTimeout"))
                {
                    sqlTimeout = (int)readCfg.GetValue("sqlTimeout", typeof(int));
                    if (sqlTimeout < 30)
                    {
                        sqlTimeout = 30;
                    }
                }
                else
                {
                    sqlTimeout = 30;
                }

                if (m_tools.IsAppSettingsKeyExists("sqlTimeoutConnectionSeconds"))
                {
                    sqlTimeoutConnection = (int)readCfg.GetValue("sqlTimeoutConnectionSeconds", typeof(int));
                    if (sqlTimeoutConnection < 5)
                    {
                        sqlTimeoutConnection = 5;
                    }
                }
                else
                {
                    sqlTimeoutConnection = 5;
                }
                
                // SQL SERVER type, versiunea de SQL Server, din fisierul de configurare
                if (m_tools.IsAppSettingsKeyExists("sqlServerType"))
                {
                    serverType = (string)readCfg.GetValue("sqlServerType", typeof(String));
                }
                else
                {
                    serverType = "SQL2005";
                }
            }
			catch(System.Exception)
			{
				sqlTimeout = 30;
				sqlTimeoutConnection = 5;
				serverType = "SQL2005";
			}
			
			finally
			{
				SetSqlConnectionString();
			}
		}

		/// <summary>
		/// Doubles single quotes so the value stays inside an N'...' or '...' literal, for example
		/// O'Hara becomes O''Hara; null passes through, and concatenating null into a string adds
		/// nothing.
		/// </summary>
		private static string SqlLiteral(string value)
		// escape a value placed inside a quoted sql string literal
		{
			return value == null ? value : value.Replace("'", "''");
		}

		/// <summary>
		/// Doubles closing brackets so the value stays inside [...], for example a]b becomes a]]b;
		/// null passes through.
		/// </summary>
		private static string SqlIdentifier(string value)
		// escape a value placed inside a bracketed sql identifier
		{
			return value == null ? value : value.Replace("]", "]]");
		}

		/// <summary>
		/// Attaches db from its primary data file through its own connection to master, built from
		/// the current credentials. CleanupDbLogFile calls this after deleting the log files, and
		/// only the .mdf path is passed to sp_attach_db. Returns false and logs when opening or
		/// executing throws.
		/// </summary>
		public bool AttachDatabase(string db, EVVETIA.GEN.Tools.EVVETIATools.SQLServerType SqlServerType)
		// attach a database
		{
			bool bRet = false;

			string connStr;
			SqlConnection sqlConn;

			// Same shape as the string in ConnectToSqlMasterDb, apart from spacing; it carries no
			// connect timeout, so the SqlClient default applies.
			connStr = "Password=" + userPass + ";Persist Security Info=True;User ID=" + userName + ";Initial Catalog=master;Data Source=" + serverName;
			sqlConn = new SqlConnection( connStr );
			
			string sqlDir = GetSqlDirectory(SqlServerType);
			// The folder comes from the master database's file location; for example, if sqlDir is
			// C:\SQL\MSSQL and db is Sales, the file is C:\SQL\MSSQL\Data\Sales.mdf. An empty
			// sqlDir gives the relative path \Data\Sales.mdf.
			string fullDBFile = sqlDir + @"\Data\" + db + ".mdf";

			string cmdStr = "USE master EXEC sp_attach_db @dbname = N'" + SqlLiteral(db) + "',@filename1 = N'" + SqlLiteral(fullDBFile) + "'";

			SqlCommand cmd = new SqlCommand( cmdStr, sqlConn );
			cmd.CommandTimeout = sqlTimeout;
			try
			{
				sqlConn.Open();
				cmd.ExecuteNonQuery();
				bRet = true;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Attach database failed: " + sysEx.Message);
			}
			finally
			{
				if(sqlConn != null)
				{
					if (sqlConn.State.Equals(System.Data.ConnectionState.Open))
					{
						sqlConn.Close();
					}
					sqlConn.Dispose();
				}

				
				if(cmd != null)
					cmd.Dispose();
			}
			return bRet;
		}
		
		/// <summary>
		/// Writes a full backup of db to bkpFile, which the server resolves on its own machine.
		/// WITH INIT overwrites the backup sets already in the file and NOSKIP keeps the server's
		/// expiration checks. The command runs through ExecuteSqlCommand on the sConn connection,
		/// and "USE master" switches context first. Success means only that no exception was
		/// thrown; the returned count is not checked.
		/// </summary>
		public bool BackupDatabase(string db, string bkpFile)
		{
			bool bRet = false;
			string cmdStr = "USE master BACKUP DATABASE [" + SqlIdentifier(db) + "] TO  DISK =  N'" + SqlLiteral(bkpFile) + "' WITH INIT , NOSKIP";
		
			try
			{
				SqlCommand cmd = new SqlCommand(cmdStr);
				ExecuteSqlCommand(ref cmd);
				bRet = true;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Backup database failed: " + sysEx.Message);
			}
			return bRet;
		}

		/// <summary>
		/// Deletes a database's log files by taking the database off the server and bringing it
		/// back: kill its sessions, detach, delete the .ldf files, then attach again. iInd records
		/// which stage was running so the logged message names it.
		/// </summary>
		public bool CleanupDbLogFile(string db, EVVETIA.GEN.Tools.EVVETIATools.SQLServerType SqlServerType)
		// delete the log database file
		{
			bool bRet = false;
			int iInd = 0;
			try
			{
				iInd = 1;
				// Sessions still using the database would block sp_detach_db, so they are ended
				// first.
				KillActiveConnections(db);
				iInd = 2;
				// The false result of DetachDatabase is not checked; it logs its own errors and
				// the method goes on to the file deletion.
				DetachDatabase(db);
				iInd = 3;
				string sqlDir = GetSqlDirectory(SqlServerType);
				// Both common log file names are tried; for db Sales in C:\SQL\MSSQL they are
				// C:\SQL\MSSQL\Data\Sales.ldf and C:\SQL\MSSQL\Data\Sales_log.ldf. FileInfo works
				// on paths as this process sees them.
				string fullDBFile = sqlDir + @"\Data\" + db;
				// The finally block reattaches even when a delete throws. That exception then
				// still reaches the outer catch, which sets the result to false and logs stage 3,
				// so the attach outcome is replaced.
				try
				{
					FileInfo fi = new FileInfo(fullDBFile + ".ldf");
					if (fi.Exists)
						fi.Delete();
					FileInfo fi1 = new FileInfo(fullDBFile + "_log.ldf");
					if (fi1.Exists)
						fi1.Delete();
				}
				finally
				{
					// reattach the database even if the log file could not be deleted
					bRet = AttachDatabase(db, SqlServerType);
				}
			}
			catch(System.Exception sysEx)
			{
				bRet = false;
				// Picks the log text for the stage that failed.
				switch(iInd)
				{
					case 1:
						LogEvent.LogError("Cleanup database log file failed - Kill the active connections: " + sysEx.Message);
						break;
						
					case 2:
						LogEvent.LogError("Cleanup database log file failed - Detach database: " + sysEx.Message);
						break;
						
					case 3:
						LogEvent.LogError("Cleanup database log file failed - Delete database log file: " + sysEx.Message);
						break;

					case 4:
						LogEvent.LogError("Cleanup database log file failed - Attach database: " + sysEx.Message);
						break;
				} // switch(iInd)
			}
			return bRet;
		}

		/// <summary>
		/// Shrinks db in one batch on the sConn connection: it switches the database to SIMPLE
		/// recovery, runs DBCC SHRINKDATABASE, then sets FULL recovery. The database ends in FULL
		/// recovery whatever model it had before. Exceptions from ExecuteSqlCommand are logged
		/// together with the database name, and false is returned.
		/// </summary>
		public bool CleanupDbLogFile(string db)
		// delete the log database file
		{
			bool bRet = false;
			string cmdStr = "";
			try
			{
				cmdStr = 
					"ALTER DATABASE [" + SqlIdentifier(db) + "] " +
					"SET RECOVERY SIMPLE " +
					"DBCC SHRINKDATABASE (N'" + SqlLiteral(db) + "') " +
					"ALTER DATABASE [" + SqlIdentifier(db) + "] " +
					"SET RECOVERY FULL";
				SqlCommand cmd = new SqlCommand(cmdStr);
				ExecuteSqlCommand(ref cmd);
				bRet = true;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Cleanup database log file failed for database: " + db, sysEx);
			}
			return bRet;
		}


		/// <summary>
		/// Returns an unopened connection on sConn; the caller must open and dispose it.
		/// </summary>
		private SqlConnection ConnectToSqlDb()
		// make a connection to the configured database
		{
			SqlConnection cnn = new SqlConnection(sConn);
			return cnn;
		}

		/// <summary>
		/// Returns an unopened connection to master with the same credentials and server; only
		/// GetSQLServerFolder uses it.
		/// </summary>
		private SqlConnection ConnectToSqlMasterDb()
		// make a connection to master database
		{
			string connStr;
			connStr = "Password=" + userPass + ";Persist Security Info=True;User ID=" + userName + ";Initial Catalog=master; Data Source=" + serverName;
			SqlConnection cnn = new SqlConnection(connStr);
			return cnn;
		}

		/// <summary>
		/// Creates db with a data file of 10 MB and a log file of 5 MB, both unlimited with 10%
		/// growth, through a master connection. Any data file already at datFile is first copied to
		/// datFile followed by a space, the date as yyyyMMdd, a space and the time as HHmmss, and
		/// then deleted; an old log file is deleted without a copy. The file steps act on paths as
		/// this process sees them, while CREATE DATABASE resolves the paths on the server. Any
		/// exception is logged and false is returned.
		/// </summary>
		public bool CreateDatabase(string db, string datFile, string logFile)
		// create a database
		{
			bool bRet = false;

			string connStr;
			SqlConnection sqlConn;

			connStr = "Password=" + userPass + ";Persist Security Info=True;User ID=" + userName + ";Initial Catalog=master;Data Source=" + serverName;
			sqlConn = new SqlConnection( connStr );
			
			string cmdStr = "USE master CREATE DATABASE [" + SqlIdentifier(db) + "] ON " +
							" ( NAME = [" + SqlIdentifier(db) + "_dat], FILENAME = '" + SqlLiteral(datFile) + "', SIZE = 10, MAXSIZE = UNLIMITED,FILEGROWTH = 10% )" +
							" LOG ON  ( NAME = [" + SqlIdentifier(db) + "_log], FILENAME = '" + SqlLiteral(logFile) + "', SIZE = 5MB,MAXSIZE = UNLIMITED,FILEGROWTH = 10% )";
			
			
			SqlCommand cmd = new SqlCommand( cmdStr, sqlConn );
			cmd.CommandTimeout = sqlTimeout;

			try
			{
				FileInfo filedat = new FileInfo(datFile);
				// The copy-then-delete keeps the old data file under a timestamped name so CREATE
				// DATABASE does not find a file already there.
				if (filedat.Exists)
				{
					DateTime d = DateTime.Now;
					filedat.CopyTo(datFile + d.ToString(" yyyyMMdd HHmmss"), true);
					filedat.Delete();
				}
				FileInfo filelog = new FileInfo(logFile);
				if (filelog.Exists)
				{
					filelog.Delete();
				}


				// The connection opens only after the file steps, so a failed copy or delete skips
				// the CREATE.
				sqlConn.Open();
				cmd.ExecuteNonQuery();
				bRet = true;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Create database failed: " + sysEx.Message);
			}
			finally
			{
				if(sqlConn != null)
				{
					if (sqlConn.State.Equals(System.Data.ConnectionState.Open))
					{
						sqlConn.Close();
					}
					sqlConn.Dispose();
				}

				
				if(cmd != null)
					cmd.Dispose();
			}
			return bRet;
		}

		private bool CreateSQLParametersList(ref System.Data.DataTable dataParamTable, ref System.Collections.Hashtable paramsList, ref System.Data.SqlClient.SqlParameter[] arrCmdParams)
		/****************************************************************************************************************
		* DataTable dataParamTable																						*
		* param 0:  ORDINAL_POSITION																					*
		* param 1:  PARAMETER_MODE							(IN, OUT, INOUT, RETURNVALUE)								*
		* param 2:  IS_RESULT																							*
		* param 3:  PARAMETER_NAME																						*
		* param 4:  DATA_TYPE								(nvarchar, varchar, int, smallint, float, tinyint, datetime)*
		* param 5:  CHARACTER_MAXIMUM_LENGTH			    (for nvarchar and varchar)									*
		* param 6:  NUMERIC_PRECISION					    (for int, smallint, tinyint, float)							*
		****************************************************************************************************************/
		{
			bool bValidSqlStatement = false;
			int param_idx = 0;
			try
			{
				if(dataParamTable != null)
				{
					DataRowCollection rows = dataParamTable.Rows;

					if(rows.Count>0)
					{
						// One extra slot because @RETURN_VALUE always sits at index 0, ahead of
						// the procedure's own parameters.
						arrCmdParams = new System.Data.SqlClient.SqlParameter[rows.Count + 1];
						System.Data.SqlClient.SqlParameter objCmd = null;

						// the stored procedures always return the value of RETURN_VALUE parameters
						System.Type p = null;
						string s_param_name  = "@RETURN_VALUE";
						param_idx = 0;
						// paramsList is changed here: a missing @RETURN_VALUE key is added with
						// the boxed int 0, which selects an Int return parameter.
						if(!paramsList.ContainsKey(s_param_name))
							paramsList[s_param_name] = 0;
						// The CLR type of the stored value picks the SQL type: Int32 gives Int,
						// Boolean gives Bit, String gives NVarChar(255), Int64 gives BigInt. Any
						// other type, such as decimal, ends the method with false, and a null
						// value makes GetType throw, which the catch rethrows.
						p = paramsList[s_param_name].GetType();
						if(p.FullName.Equals("System.Int32"))
						{
							objCmd = new System.Data.SqlClient.SqlParameter(s_param_name, System.Data.SqlDbType.Int,4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null);
							arrCmdParams.SetValue(objCmd, param_idx);
							arrCmdParams[param_idx].Value = Convert.ToInt32(paramsList[s_param_name]);
						}
						else if(p.FullName.Equals("System.Boolean"))
						{
							objCmd = new System.Data.SqlClient.SqlParameter(s_param_name, System.Data.SqlDbType.Bit,4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null);
							arrCmdParams.SetValue(objCmd, param_idx);
							arrCmdParams[param_idx].Value = Convert.ToBoolean(paramsList[s_param_name]);
						}
						else if(p.FullName.Equals("System.String"))
						{
							objCmd = new System.Data.SqlClient.SqlParameter(s_param_name, System.Data.SqlDbType.NVarChar, 255, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null);
							arrCmdParams.SetValue(objCmd, param_idx);
							arrCmdParams[param_idx].Value = Convert.ToString(paramsList[s_param_name]);
						}
						else if(p.FullName.Equals("System.Int64"))
						{
							objCmd = new System.Data.SqlClient.SqlParameter(s_param_name, System.Data.SqlDbType.BigInt,8, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null);
							arrCmdParams.SetValue(objCmd, param_idx);
							arrCmdParams[param_idx].Value = Convert.ToInt64(paramsList[s_param_name]);
						}
						else
						{
							LogMsgToLogger = "CreateSQLParametersList() -> Unknown parameter type " + p.FullName;
							bValidSqlStatement = false;
							return bValidSqlStatement;
						}
						// Procedure parameters start at index 1, in the order the metadata rows
						// arrive.
						param_idx ++; // the RETURN_VALUE param is always the first param

						foreach(System.Data.DataRow row in rows)
						{
							// The Hashtable key must match PARAMETER_NAME exactly, including the
							// leading @ and letter case, because Hashtable compares string keys
							// with case.
							s_param_name = Convert.ToString(row["PARAMETER_NAME"]);

							if(paramsList.ContainsKey(s_param_name))
							{
								string sMode = Convert.ToString(row["PARAMETER_MODE"]);
								// The ReturnValue start value is only a placeholder; any mode
								// other than IN, OUT or INOUT returns false before it is used.
								System.Data.ParameterDirection objDir = System.Data.ParameterDirection.ReturnValue;
								if(string.Equals(sMode, "IN"))
								{
									objDir = System.Data.ParameterDirection.Input;
								}
								else if(string.Equals(sMode, "OUT"))
								{
									objDir = System.Data.ParameterDirection.Output;
								}
								else if(string.Equals(sMode, "INOUT"))
								{
									objDir = System.Data.ParameterDirection.InputOutput;
								}
								else
								{
									LogMsgToLogger = "CreateSQLParametersList() -> Unknown parameter direction ";
									bValidSqlStatement = false;
									return bValidSqlStatement;
								}

								// Type names are compared with case and only those listed are
								// accepted; for example numeric, money, char or uniqueidentifier
								// parameters make the method return false.
								string sType  = Convert.ToString(row["DATA_TYPE"]);
								System.Data.SqlDbType objassociatedDbType = System.Data.SqlDbType.Variant;
								if(string.Equals(sType, "nvarchar"))
									objassociatedDbType = System.Data.SqlDbType.NVarChar;
								else if(string.Equals(sType, "varchar"))
									objassociatedDbType = System.Data.SqlDbType.VarChar;
								else if(string.Equals(sType, "int"))
									objassociatedDbType = System.Data.SqlDbType.Int;
								else if(string.Equals(sType, "smallint"))
									objassociatedDbType = System.Data.SqlDbType.SmallInt;
								else if(string.Equals(sType, "bit"))
									objassociatedDbType = System.Data.SqlDbType.Bit;
								else if(string.Equals(sType, "float"))
									objassociatedDbType = System.Data.SqlDbType.Float;
								else if(string.Equals(sType, "tinyint"))
									objassociatedDbType = System.Data.SqlDbType.TinyInt;
								else if(string.Equals(sType, "datetime"))
									objassociatedDbType = System.Data.SqlDbType.DateTime;
								else if(string.Equals(sType, "smalldatetime"))
									objassociatedDbType = System.Data.SqlDbType.SmallDateTime;
								else if(string.Equals(sType, "bigint"))
									objassociatedDbType = System.Data.SqlDbType.BigInt;
								else if(string.Equals(sType, "ntext"))
									objassociatedDbType = System.Data.SqlDbType.NText;
								else if(string.Equals(sType, "decimal"))
									objassociatedDbType = System.Data.SqlDbType.Decimal;
								else if(string.Equals(sType, "binary"))
									objassociatedDbType = System.Data.SqlDbType.Binary;
								else if(string.Equals(sType, "varbinary"))
									objassociatedDbType = System.Data.SqlDbType.VarBinary;
								else
								{
									LogMsgToLogger = "CreateSQLParametersList() -> Unknown parameter type ";
									bValidSqlStatement = false;
									return bValidSqlStatement;
								}

								// Size comes from the metadata column that fits the type. For a
								// varchar(max) or nvarchar(max) parameter CHARACTER_MAXIMUM_LENGTH
								// is -1, which SqlClient treats as max. The datetime types use
								// DATETIME_PRECISION, bit is fixed at 2, and the rest use
								// NUMERIC_PRECISION, for example 10 for int. A DBNull in the
								// column read makes Convert.ToInt32 throw.
								int iSize = 0;
								if(string.Equals(sType, "nvarchar") || string.Equals(sType, "varchar") || string.Equals(sType, "ntext") || string.Equals(sType, "binary") || string.Equals(sType, "varbinary"))
									iSize = Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]);
								else if(string.Equals(sType, "smalldatetime") || string.Equals(sType, "datetime"))
									iSize = Convert.ToInt32(row["DATETIME_PRECISION"]);
								else if(string.Equals(sType, "bit"))
									iSize = 2;
								else
									iSize = Convert.ToInt32(row["NUMERIC_PRECISION"]);

								objCmd = new System.Data.SqlClient.SqlParameter(s_param_name, objassociatedDbType, iSize, objDir, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null);
								arrCmdParams.SetValue(objCmd, param_idx);
								// attach all type of variables
								if(paramsList[s_param_name].GetType().Name == "String")
								{
									string strValue = Convert.ToString(paramsList[s_param_name]);
									if(!(arrCmdParams[param_idx].DbType.Equals(System.Data.DbType.AnsiString))
										&& !(arrCmdParams[param_idx].DbType.Equals(System.Data.DbType.AnsiStringFixedLength))
										&& !(arrCmdParams[param_idx].DbType.Equals(System.Data.DbType.String))
										&& !(arrCmdParams[param_idx].DbType.Equals(System.Data.DbType.StringFixedLength))
										&& strValue.Trim() == String.Empty)
									{
										LogMsgToLogger = "Invalid parameter type " + s_param_name;
										bValidSqlStatement = false;
										return bValidSqlStatement;
									}

								}
								
								// DBNull is passed through unchanged. Int32, Int64 and Int16
								// parameters are converted, so the string "42" becomes the number
								// 42. Every other DbType, including the Byte of tinyint, gets the
								// stored object as is.
								if(paramsList[s_param_name].GetType().Name == "DBNull")
									arrCmdParams[param_idx].Value = paramsList[s_param_name];
								else if(arrCmdParams[param_idx].DbType.Equals(System.Data.DbType.Int32))
									arrCmdParams[param_idx].Value = Convert.ToInt32(paramsList[s_param_name]);
								else if(arrCmdParams[param_idx].DbType.Equals(System.Data.DbType.Int64))
									arrCmdParams[param_idx].Value = Convert.ToInt64(paramsList[s_param_name]);
								else if(arrCmdParams[param_idx].DbType.Equals(System.Data.DbType.Int16))
									arrCmdParams[param_idx].Value = Convert.ToInt16(paramsList[s_param_name]);
								else
									arrCmdParams[param_idx].Value = paramsList[s_param_name];

								// Only matched rows advance the index, but any unmatched row
								// returns false before this point, so every slot gets filled.
								param_idx ++;
							}
							else
							{
								LogMsgToLogger = "Parameter " + s_param_name + " not found in Hashtable";
								bValidSqlStatement = false;
								return bValidSqlStatement;
							}
						}
						// Reached only when every row produced a parameter.
						bValidSqlStatement = true;
					}
					else
					{
						// there is no parameter to the stored procedure
						bValidSqlStatement = true;
					}
				}
				else
				{
					// A null table means the metadata lookup produced nothing; the array is left
					// unchanged.
					LogMsgToLogger = "Invalid dataParamTable";
					bValidSqlStatement = false;
				}

			}
			
			catch(Exception e)
			{
				throw e;
			}
			return bValidSqlStatement;

		}
		

		/// <summary>
		/// Looks db up in master's sysdatabases through its own master connection. A failure to
		/// connect or query is logged and reported as false, the same result as a missing database.
		/// </summary>
		public bool DatabaseExists(string db)
		// check if the database exists
		{
			bool bRet = false;

			
			string connStr = "Password=" + userPass + ";Persist Security Info=True;User ID=" + userName + ";Initial Catalog=master;Data Source=" + serverName;
			SqlConnection conn = new SqlConnection( connStr );

			string cmdStr = "USE master SELECT * FROM sysdatabases WHERE name = '" + SqlLiteral(db) + "'";

			SqlDataAdapter dataAdap = new SqlDataAdapter(cmdStr, conn);
			System.Data.DataSet ds = new System.Data.DataSet();

			dataAdap.SelectCommand.CommandTimeout = sqlTimeout;

			try
			{
				conn.Open();
				dataAdap.Fill(ds);
				// Fill creates one table for the single SELECT, so Tables[0] exists whenever no
				// exception was thrown.
				if (ds.Tables[0].Rows.Count > 0)
					bRet = true;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Detect if the database exists failed: " + sysEx.Message);
			}
			finally
			{
				if(conn != null)
				{
					if (conn.State.Equals(System.Data.ConnectionState.Open))
					{
						conn.Close();
					}
					conn.Dispose();
				}

				
				if(ds != null)
					ds.Dispose();
				if(dataAdap != null)
					dataAdap.Dispose();
			}
			return bRet;
		}

		/// <summary>
		/// Drops db. The command is given a connection from ConnectToSqlDb, but ExecuteSqlCommand
		/// replaces it with its own and resets the timeout, so conn is never opened and is only
		/// disposed here. DROP DATABASE is refused while other sessions use the database;
		/// KillActiveConnections can end them first.
		/// </summary>
		public bool DeleteDatabase(string db)
		// delete a database
		{
			bool bRet = false;

			SqlConnection conn = ConnectToSqlDb();

			string cmdStr = "USE master DROP DATABASE [" + SqlIdentifier(db) + "]";

			SqlCommand cmd = new SqlCommand( cmdStr, conn );
			cmd.CommandTimeout = sqlTimeout;

			try
			{
				ExecuteSqlCommand(ref cmd);
				bRet = true;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Delete database failed: " + sysEx.Message);
			}
			finally
			{
				if(conn != null)
					conn.Dispose();
				if(cmd != null)
					cmd.Dispose();
			}
			return bRet;
		}

		/// <summary>
		/// Detaches db with sp_detach_db, passing 'true' for skipping the statistics update and
		/// 'false' for the full-text index file argument. ExecuteSqlStatement logs and swallows its
		/// own errors, so success is judged by DatabaseExists no longer finding the name.
		/// </summary>
		public bool DetachDatabase(string db)
		// detach a database
		{
			bool bRet = false;
			string cmdStr = string.Format("USE master EXEC sp_detach_db '{0}', 'true', 'false'", SqlLiteral(db));
		
			try
			{
				ExecuteSqlStatement(cmdStr);
				if (!this.DatabaseExists(db))
					bRet = true;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Detach database failed: " + sysEx.Message);
			}
			return bRet;
		}

		/// <summary>
		/// Runs a non-query command on a new connection built from sConn. Any connection already
		/// set on sqlCom is replaced and its timeout is overwritten with sqlTimeout. Exceptions are
		/// not caught here; they reach the caller, which is why BackupDatabase, UpdateDatabase and
		/// the others wrap the call. Returns the affected-row count, which is -1 for statements
		/// that report no rows; -1 is also returned without running anything when sConn is empty.
		/// Output parameter values stay on sqlCom after the call, and UpdateDatabase reads them
		/// there.
		/// </summary>
		public int ExecuteSqlCommand(ref System.Data.SqlClient.SqlCommand sqlCom)
		// execute a sql stored proc
		{
			int iRet = -1;

			if (sConn == String.Empty)
				return iRet;

			SqlConnection sqlConn = new SqlConnection(sConn);
			sqlCom.Connection = sqlConn;
			sqlCom.CommandTimeout = sqlTimeout;

			using (sqlConn)
			{
				sqlConn.Open();
				iRet = sqlCom.ExecuteNonQuery();
			}
			return iRet;
		}

		/// <summary>
		/// Fills a new DataSet from sqlCom on a new sConn connection; Fill opens and closes the
		/// connection itself. Exceptions propagate to the caller. An empty DataSet without tables
		/// comes back when sConn is empty.
		/// </summary>
		public System.Data.DataSet  ExecuteSqlCommandDS(ref System.Data.SqlClient.SqlCommand sqlCom)
		// execute a sql stored proc
		{
			System.Data.DataSet ds = new System.Data.DataSet();

			if (sConn == String.Empty)
				return ds;

			sqlCom.CommandTimeout = sqlTimeout;

			using (SqlDataAdapter da = new SqlDataAdapter(sqlCom))
			using (SqlConnection sqlConn = new SqlConnection(sConn))
			{
				sqlCom.Connection = sqlConn;
				da.Fill(ds);
			}
			return ds;
		}

		/// <summary>
		/// Copies text, type, timeout and each parameter, including precision and scale, into a new
		/// command on the sConn connection. It adds the result to ds under a new table named from
		/// the current table count, for example "tbl2" when ds already holds two tables. A null ds
		/// returns false without logging, and any exception is logged and returns false. Output
		/// values are not copied back to sqlCom.
		/// </summary>
		public bool ExecuteSqlCommandInDS(System.Data.SqlClient.SqlCommand sqlCom, ref System.Data.DataSet ds)
		{
			if (ds == null)
				return false;

			bool bRet = false;

			SqlConnection conn = ConnectToSqlDb();
			SqlCommand cmd = new SqlCommand(sqlCom.CommandText, conn);
			cmd.CommandType = sqlCom.CommandType;
			cmd.CommandTimeout = sqlTimeout;
			for (int k = 0; k < sqlCom.Parameters.Count; k++)
			{
				cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(sqlCom.Parameters[k].ParameterName, sqlCom.Parameters[k].SqlDbType, sqlCom.Parameters[k].Size, sqlCom.Parameters[k].Direction, false, sqlCom.Parameters[k].Precision, sqlCom.Parameters[k].Scale, "", System.Data.DataRowVersion.Default, sqlCom.Parameters[k].Value));
			}

			try
			{
				conn.Open();

                using (SqlDataAdapter dataAdap = new SqlDataAdapter(cmd))
                {
                    int tblCount = ds.Tables.Count;
                    string strTable = "tbl" + tblCount.ToString();
                    // The table is created before Fill so the rows land under the chosen name
                    // instead of the adapter's default "Table".
                    ds.Tables.Add(strTable);
                    dataAdap.Fill(ds, strTable);
                }
				bRet = true;
			}
			catch(Exception sysEx)
			{
				LogEvent.LogError("Execute sql command failed: " + sysEx.Message);
				bRet = false;
			}
			finally
			{
				if(conn != null)
				{
					if (conn.State.Equals(System.Data.ConnectionState.Open))
					{
						conn.Close();
					}
					conn.Dispose();
				}
				
				if(cmd != null)
					cmd.Dispose();
			}
			return bRet;
		}


		/// <summary>
		/// Convenience overload that always logs failures.
		/// </summary>
		public int ExecuteSqlStatement(string sSQL)
		// execute a sql statemenet
		{
			// need to log problems
			return ExecuteSqlStatement(sSQL, true);
		}

		/// <summary>
		/// Runs sSQL on a new sConn connection and returns ExecuteNonQuery's count. 0 means an
		/// exception was caught, though a statement can also legitimately affect 0 rows; statements
		/// that report no row count give -1. Pass logError as false to run statements whose failure
		/// is expected without writing to the log.
		/// </summary>
		public int ExecuteSqlStatement(string sSQL, bool logError)
		// execute a sql statemenet
		{
			int iRet = 0;

			SqlConnection conn = ConnectToSqlDb();
			SqlCommand cmd = new SqlCommand( sSQL, conn );

			cmd.CommandTimeout = sqlTimeout;

			try
			{
				conn.Open();
				iRet = cmd.ExecuteNonQuery();
			}
			catch(Exception sysEx)
			{
				if (logError)
					LogEvent.LogError("Execute sql string failed: " + sysEx.Message);
			}
			finally
			{
				if(conn != null)
				{
					if (conn.State.Equals(System.Data.ConnectionState.Open))
					{
						conn.Close();
					}
					conn.Dispose();
				}
				
				if(cmd != null)
					cmd.Dispose();
			}
			return iRet;
		}

        /// <summary>
        /// Copies the command text, type and parameters onto a new sConn connection and runs it.
        /// Unlike ExecuteSqlCommandInDS, precision and scale are set to 0 instead of being copied,
        /// and output values are not written back to sqlCom. Returns the affected-row count, or 0
        /// after a logged exception.
        /// </summary>
        public int ExecuteSqlStatement(SqlCommand sqlCom)
        // execute a sql statement
        {
	        int iRet = 0;

	        SqlConnection conn = ConnectToSqlDb();
	        SqlCommand cmd = new SqlCommand( sqlCom.CommandText, conn );

	        cmd.CommandType = sqlCom.CommandType;
	        cmd.CommandTimeout = sqlTimeout;

	        try
	        {
		        conn.Open();

				if (sqlCom.Parameters.Count > 0)
				{
					for (int k = 0; k < sqlCom.Parameters.Count; k++)
					{
						cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(sqlCom.Parameters[k].ParameterName, sqlCom.Parameters[k].SqlDbType, sqlCom.Parameters[k].Size, sqlCom.Parameters[k].Direction, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Default, sqlCom.Parameters[k].Value));
					}
				}
		        iRet = cmd.ExecuteNonQuery();
	        }
	        catch (Exception sysEx)
	        {
				LogEvent.LogError("Execute sql command failed: " + sysEx.Message);
	        }
	        finally
	        {
		        if(conn != null)
		        {
			        if (conn.State.Equals(System.Data.ConnectionState.Open))
			        {
				        conn.Close();
			        }
			        conn.Dispose();
		        }
		        
		        if(cmd != null)
			        cmd.Dispose();
	        }
	        return iRet;
        }

		public int ExecuteStoredProc(string spName, SqlParameter[] spParams, int iCmdTimeOut = 0)
		// execute a sql stored proc; a caller's longer timeout wins, as in RestoreDatabase
		{
			int i_returnValue = -1;

			SqlConnection conn = ConnectToSqlDb();
			SqlCommand cmd = new SqlCommand(spName, conn);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandTimeout = iCmdTimeOut > sqlTimeout ? iCmdTimeOut : sqlTimeout;
		
			try
			{
				conn.Open();

				if (spParams != null)
				{
					for (int i = 0; i < spParams.Length; i++)
					{
						cmd.Parameters.Add(new SqlParameter(spParams[i].ParameterName, spParams[i].SqlDbType, spParams[i].Size, spParams[i].Direction, false, ((byte)(0)), ((byte)(0)), "", DataRowVersion.Default, spParams[i].Value));
					}
				}

				cmd.ExecuteNonQuery();

				// The unboxing cast needs an Int32 value; a return parameter declared with another
				// type, such as BigInt, makes it throw into the catch.
				i_returnValue = (int)(cmd.Parameters["@RETURN_VALUE"].Value);
				if (spParams != null)
				{
					for (int i = 0; i < spParams.Length; i++)
					{
						if ((cmd.Parameters[i].Direction == ParameterDirection.Output) || (cmd.Parameters[i].Direction == ParameterDirection.InputOutput))
						{
							spParams[i].Value = cmd.Parameters[i].Value;
						}
					}
				}
			}
			catch (Exception sysEx)
			{
				LogEvent.LogError("Execute stored-procedure " + spName + " failed: " + sysEx.Message);
				// An exception after a return value of 0 was read still reports -1, so 0 is never
				// returned from a failed call; a non-zero value already read is kept.
				if (i_returnValue == 0)
					i_returnValue = -1;
			}
			finally
			{
				if(conn != null)
				{
					if (conn.State.Equals(System.Data.ConnectionState.Open))
					{
						conn.Close();
					}
					conn.Dispose();
				}
				if(cmd != null)
					cmd.Dispose();
			}
			return i_returnValue;
		}

		/// <summary>
		/// Builds a three-part name, for example db Sales and spName spList give "Sales..spList",
		/// which resolves the procedure in that database under the default schema; the default
		/// timeout applies.
		/// </summary>
		public int ExecuteStoredProc(string db, string spName, SqlParameter[] spParams)
		// execute a sql stored proc, same server, same user, different database
		{
			return ExecuteStoredProc(db + ".." + spName, spParams);
		}

		/// <summary>
		/// Runs a stored procedure into ds, creating ds when null, which the caller sees through
		/// the ref. Fill adds the result sets under the adapter's default names; if ds already
		/// holds a table named "Table", the new rows are merged into it. Output and InputOutput
		/// values, but not the return value, are copied back into spParams. Returns false only
		/// after a logged exception.
		/// </summary>
		public bool ExecuteStoredProcInDS(string spName, SqlParameter[] spParams, ref DataSet ds)
		// execute a sql stored proc
		{
			SqlConnection conn = ConnectToSqlDb();
			SqlCommand cmd = new SqlCommand(spName, conn);
			bool bRet = true;
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandTimeout = sqlTimeout;

			try
			{
				if(ds == null)
                    ds = new DataSet();
				conn.Open();
				
				if (spParams != null)
				{
					for (int i = 0; i < spParams.Length; i++)
					{
                        cmd.Parameters.Add(new SqlParameter(spParams[i].ParameterName, spParams[i].SqlDbType, spParams[i].Size, spParams[i].Direction, false, ((byte)(0)), ((byte)(0)), "", DataRowVersion.Default, spParams[i].Value));
					}
				}

				SqlDataAdapter dataAdap = new SqlDataAdapter(cmd);
				dataAdap.Fill(ds);

				if (spParams != null)
				{
					for (int i = 0; i < spParams.Length; i++)
					{
						if ((cmd.Parameters[i].Direction == ParameterDirection.Output) || (cmd.Parameters[i].Direction == ParameterDirection.InputOutput))
						{
							spParams[i].Value = cmd.Parameters[i].Value;
						}
					}
				}
			}
			catch (Exception sysEx)
			{
				LogEvent.LogError("Execute stored-procedure " + spName + " failed: " + sysEx.Message);
				bRet = false;
			}
			finally
			{
				if(conn != null)
				{
					if (conn.State.Equals(System.Data.ConnectionState.Open))
					{
						conn.Close();
					}
					conn.Dispose();
				}
				if(cmd != null)
					cmd.Dispose();

			}
			return bRet;
		}

		/// <summary>
		/// Reads db's status column from master's sysdatabases through GetScalar and maps it to a
		/// label. The column is a bit mask and the switch matches single values only, so a
		/// combination such as 9 (1 and 8) falls to default and comes back as the text "9". When
		/// the database is not found, GetScalar returns an empty string, Convert.ToInt64 throws,
		/// and control goes to the catch with the result still empty.
		/// </summary>
		public string GetDatabaseStatus(string db)
		// get the database status
		{
			string sRet="";
			long iStatus = 0;
			string cmdStr = string.Format("USE master SELECT status FROM sysdatabases WHERE name = '" + SqlLiteral(db) + "'");
		
			try
			{
				// GetScalar returns a string, never null, so the null check does not catch a
				// missing row.
				object obj = GetScalar(cmdStr);
				if(obj != null)
					iStatus = Convert.ToInt64(obj);
				switch (iStatus)
				{
					case 1:	// Database cannot be recovered automatically when starting SQL Server.
						sRet = "1: autoclose";
						break;
					case 4: // Nonlogged operations such as SELECT INTO and WRITETEXT are allowed with causing recovery and backup problems. (This option is obsolete.)
						sRet = "4: select into";
						break;
					case 8: // Allow log to be cleared when doing a checkpoint on the master. If this option is not set, the SQL Server transaction log will be kept until it is cleared by doing a backup or restore of the master database. This option is enabled by default for the master database.
						sRet = "8: trunc. log on chkpt.";
						break;
					case 16: // This option is not supported in version 7.0 of SQL Server.
						sRet = "16: torn page detection";
						break;
					case 32:// Database is in the process of being loaded. (For internal SQL Server use only. The database will not be accessible.)
						sRet = "32: loading";
						break;
					case 64:// No SQL Server processes can access the database during pre-recovery. (For internal SQL Server use only. The database will not be accessible.)
						sRet = "64: pre recovery";
						break;
					case 128:// Database is marked for recovery. (For internal SQL Server use only. The database will not be accessible.)
						sRet = "128: recovering";
						break;
					case 256:// Database is marked as suspect. (For internal SQL Server use only. The database will not be accessible.)
						sRet = "256: suspect";
						break;
					case 512:// Database cannot be accessed for any reason.
						sRet = "512: offline";
						break;
					case 1024:// Users can only read data from the database; they cannot modify data. This option is similar to the sp_dboption 'read only' option.
						sRet = "1024: read only";
						break;
					case 2048:// Only members of the db_owner, dbcreator, or sysadmin roles can use the database.
						sRet = "2048: dbo use only";
						break;
					case 4096:// Only one user at a time can access the database. This option is similar to the sp_dboption 'single user' option.
						sRet = "4096: single user";
						break;
					case 32768://Database is in Emergency-only mode. In this mode, the database is read-only, logging is disabled, and access is limited to members of the sysadmin role. Emergency-only mode should be used only as a last resort when a database will not start because of a corrupted transaction log.
						sRet = "32768: emergency mode";
						break;
					case 4194304: // New for SQL Server 2000. When set, the database will free up space automatically. The database must be set to truncate the log when doing a checkpoint. This is best used on small databases, that resync constantly like replicated sql express databases.
						sRet = "4194304: 4autoshrink";
						break;
					case 1073741824: // indicates a database was shut down but without errors.
						sRet = "1073741824: cleanly shutdown";
						break;
					default:
						sRet = iStatus.ToString();
						break;
				}
			}
			catch(System.Exception sysEx)
			{
				((System.Diagnostics.EventLog)LogEvent).WriteEntry("GetDatabaseStatus failed: " + sysEx.Message, System.Diagnostics.EventLogEntryType.Error);
			}

			return sRet;
		}

		/// <summary>
		/// Runs a query on the sConn connection and returns the filled DataSet. On failure it logs
		/// the error with the SQL text and returns a DataSet with no tables, so callers that read
		/// Tables[0] without checking will throw; KillActiveConnections relies on its own catch for
		/// that.
		/// </summary>
		public System.Data.DataSet GetDataSet(string sSQL)
		// get dataset from the queried string
		{
			System.Data.DataSet ds = new System.Data.DataSet();

			SqlConnection conn = ConnectToSqlDb();

			SqlDataAdapter dataAdap = new SqlDataAdapter(sSQL, conn);

			dataAdap.SelectCommand.CommandTimeout = sqlTimeout;

			try
			{
				conn.Open();
				dataAdap.Fill(ds);
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Get data set from sql query failed: " + sysEx.Message + " Cmd: " + sSQL);
			}
			finally
			{
				if(conn != null)
				{
					if (conn.State.Equals(System.Data.ConnectionState.Open))
					{
						conn.Close();
					}
					conn.Dispose();
				}
				
				if(dataAdap != null)
					dataAdap.Dispose();
			}

			return ds;
		}

		/// <summary>
		/// Same as the overload above, but the caller's timeout is used exactly, with no 30-second
		/// floor; 0 means no time limit for SqlCommand. The SQL text is not logged here.
		/// </summary>
		public System.Data.DataSet GetDataSet(string sSQL, int sqlCommandTimeoutSeconds)
		// get dataset from the queried string
		{
			System.Data.DataSet ds = new System.Data.DataSet();

			SqlConnection conn = ConnectToSqlDb();

			SqlDataAdapter dataAdap = new SqlDataAdapter(sSQL, conn);

			dataAdap.SelectCommand.CommandTimeout = sqlCommandTimeoutSeconds;

			try
			{
				conn.Open();
				dataAdap.Fill(ds);
			}
			catch (System.Exception sysEx)
			{
				LogEvent.LogError("Get data set from sql query failed: " + sysEx.Message);
			}
			finally
			{
				if(conn != null)
				{
					if (conn.State.Equals(System.Data.ConnectionState.Open))
					{
						conn.Close();
					}
					conn.Dispose();
				}
				
				if(dataAdap != null)
					dataAdap.Dispose();
			}

			return ds;
		}

		public System.Data.DataSet GetDataSet(string spName, SqlParameter[] spParams)
		// get dataset from stored proc with params
		{
			System.Data.DataSet ds = new System.Data.DataSet();

			SqlConnection conn = ConnectToSqlDb();

			SqlDataAdapter dataAdap = new SqlDataAdapter(spName, conn);

			dataAdap.SelectCommand.CommandType = System.Data.CommandType.StoredProcedure;
			dataAdap.SelectCommand.CommandTimeout = sqlTimeout;

			try
			{
				conn.Open();
	
				if (spParams != null)
				{
					for (int i = 0; i < spParams.Length; i++)
					{
						dataAdap.SelectCommand.Parameters.Add(new SqlParameter(spParams[i].ParameterName, spParams[i].SqlDbType, spParams[i].Size, spParams[i].Direction, false, ((byte)(0)), ((byte)(0)), "", DataRowVersion.Default, spParams[i].Value));
					}
				}

				dataAdap.Fill(ds);

				if (spParams != null)
				{
					SqlCommand cmd = dataAdap.SelectCommand;
					for (int i = 0; i < spParams.Length; i++)
					{
						// Parameter i of the command is the copy of spParams[i], because both
						// arrays were filled in the same order.
						if ((cmd.Parameters[i].Direction == ParameterDirection.Output) || (cmd.Parameters[i].Direction == ParameterDirection.InputOutput) || (cmd.Parameters[i].Direction == ParameterDirection.ReturnValue))
						{
							spParams[i].Value = cmd.Parameters[i].Value;
						}
					}
				}
			}
			catch (Exception sysEx)
			{
				LogEvent.LogError("Get data set from stored-procedure " + spName + " failed: " + sysEx.Message);
			}
			finally
			{
				if(conn != null)
				{
					if (conn.State.Equals(System.Data.ConnectionState.Open))
					{
						conn.Close();
					}
					conn.Dispose();
				}
				if(dataAdap != null)
					dataAdap.Dispose();
			}
			return ds;
		}

		public string GetDbName()
		// return the database name
		{
			string sRet = "";
			try
			{
				sRet = dbName;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Get database name failed: " + sysEx.Message);
			}
			return sRet;
		}

		/// <summary>
		/// Returns, as text, the column value from the row with the latest dateversion. table and
		/// column go into the query unchanged, so they may include brackets or a schema, and table
		/// must have a dateversion column. The result is empty when there are no rows or the query
		/// fails, since GetScalar logs and swallows its own errors.
		/// </summary>
		public string GetDbVersion(string table, string column)
		// get database version from the queried table
		{
			string iRet = String.Empty;
			try
			{
				string cmdStr = "select top 1 " + column + " from " + table + " order by dateversion desc";
				iRet = GetScalar(cmdStr);
			}
			catch(System.Exception sysEx)
			{
				((System.Diagnostics.EventLog)LogEvent).WriteEntry("GetDbVersion failed: " + sysEx.Message);
			}
			return iRet;
		}

		/// <summary>
		/// Same as the overload above, with the caller choosing the descending sort column.
		/// </summary>
		public string GetDbVersion(string table, string column, string columnSortBy)
		// get database version from the queried table
		{
			string iRet = String.Empty;
			try
			{
				string cmdStr = "select top 1 " + column + " from " + table + " order by " + columnSortBy + " desc";
				iRet = GetScalar(cmdStr);
			}
			catch(System.Exception sysEx)
			{
				((System.Diagnostics.EventLog)LogEvent).WriteEntry("GetDbVersion failed: " + sysEx.Message);
			}
			return iRet;
		}

		/// <summary>
		/// Returns the first column of the first row as text through a new sConn connection. No
		/// rows, a failed query and a NULL cell all give an empty string, because DBNull converts
		/// to "".
		/// </summary>
		public string GetScalar(string sSQL)
		// return 1 cell from the SQL query
		{
			string strRet = String.Empty;
			object cellResult = null;

			SqlConnection conn = ConnectToSqlDb();

			SqlCommand cmd = new SqlCommand( sSQL, conn );
			cmd.CommandTimeout = sqlTimeout;

			try
			{
				conn.Open();
				cellResult = cmd.ExecuteScalar();
				if (cellResult != null)
					strRet = cellResult.ToString();
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Get scalar from sql query failed: " + sysEx.Message);
			}
			finally
			{
				if(conn != null)
				{
					if (conn.State.Equals(System.Data.ConnectionState.Open))
					{
						conn.Close();
					}
					conn.Dispose();
				}
				if(cmd != null)
					cmd.Dispose();
			}
			return strRet;
		}

		/// <summary>
		/// Finds the server's instance folder from the path of master's primary data file and
		/// strips two levels, for example C:\SQL\MSSQL\Data\master.mdf becomes C:\SQL\MSSQL;
		/// AttachDatabase and CleanupDbLogFile append \Data\ to it. The SQL Server 2000 case
		/// queries sysfiles for file id 1, and the 2005 case queries sys.database_files for the
		/// rows data file. Any other enum value leaves the result empty, and errors are logged as a
		/// warning with an empty result.
		/// </summary>
		public string GetSqlDirectory(EVVETIA.GEN.Tools.EVVETIATools.SQLServerType SqlServerType)
		// return sql folder
		{
			// SQL Server 2000
			// data directory: C:\Program Files\Microsoft SQL Server\MSSQL\Data
			// DatabaseFileName: C:\Program Files\Microsoft SQL Server\MSSQL\Data\master.mdf

			// SQL Server 2005
			// server name: .\SQLEXPRESS
			// data directory: C:\Program Files\Microsoft SQL Server\90\Tools\
			// DatabaseFileName: C:\Program Files\Microsoft SQL Server\90\Tools\Binn\..\Data\master.mdf
			string sRet = String.Empty;
			string strRegValue = String.Empty;
			string serverNameVal = "";

			try
			{
				switch (SqlServerType)
				{
					case EVVETIA.GEN.Tools.EVVETIATools.SQLServerType.SQLServer2000:
						strRegValue = GetSQLServerFolder("select top 1 [filename] FROM [sysfiles] where fileid=1");
						sRet = Path.GetDirectoryName(Path.GetDirectoryName(strRegValue)); 
						break;

					case EVVETIA.GEN.Tools.EVVETIATools.SQLServerType.SQLServer2005:
						strRegValue = GetSQLServerFolder("select top 1 physical_name from sys.database_files where type = 0");
						sRet = Path.GetDirectoryName(Path.GetDirectoryName(strRegValue));
						break;
				}
			}
			catch(System.Exception sysEx)
			{
                LogEvent.LogWarning("Get SQL Server path from registry failed: " + sysEx.Message);
			}
			return sRet;
		}

		/// <summary>
		/// Same as GetScalar, but through a master connection, so the catalog queries in
		/// GetSqlDirectory describe master's own files.
		/// </summary>
		public string GetSQLServerFolder(string sSQL)
		// return 1 cell from the SQL query
		{
			string strRet = String.Empty;
			object cellResult = null;

			SqlConnection conn = ConnectToSqlMasterDb();

			SqlCommand cmd = new SqlCommand( sSQL, conn );
			cmd.CommandTimeout = sqlTimeout;

			try
			{
				conn.Open();
				cellResult = cmd.ExecuteScalar();
				if (cellResult != null)
					strRet = cellResult.ToString();
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("GetSQLServerFolder failed: " + sysEx.Message);
			}
			finally
			{
				if(cmd != null)
					cmd.Dispose();

				if(conn != null)
				{
					if (conn.State.Equals(System.Data.ConnectionState.Open))
					{
						conn.Close();
					}
					conn.Dispose();
				}
			}
			return strRet;
		}

		public string GetSqlServerName()
		// return the SQL Server name
		{
			string sRet = "";
			try
			{
				sRet = serverName;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Get SQL Server name failed: " + sysEx.Message);
			}
			return sRet;
		}

		/// <summary>
		/// Maps the configured text to the enum; only the exact, case-sensitive "SQL2000" gives
		/// SQLServer2000, so "sql2000" or a missing setting yields SQLServer2005.
		/// </summary>
		public EVVETIA.GEN.Tools.EVVETIATools.SQLServerType GetSqlServerType()
		// return the SQL Server type
		{
            sqlServerType = EVVETIA.GEN.Tools.EVVETIATools.SQLServerType.SQLServer2005;
			try
			{
				if (serverType == "SQL2000") 
				{
					sqlServerType = EVVETIA.GEN.Tools.EVVETIATools.SQLServerType.SQLServer2000;
				}
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Get SQL Server type failed: " + sysEx.Message);
                sqlServerType = EVVETIA.GEN.Tools.EVVETIATools.SQLServerType.SQLServer2005;
			}
			return sqlServerType;
		}

		public string GetSqlUserName()
		// return the SQL user name
		{
			string sRet = "";
			try
			{
				sRet = userName;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Get SQL user name failed: " + sysEx.Message);
			}
			return sRet;
		}

		/// <summary>
		/// Returns the password as currently held, which is the decrypted form when
		/// SetSqlConnectionString had to decrypt it.
		/// </summary>
		public string GetSqlUserPassword()
		// return the SQL user password
		{
			string sRet = "";
			try
			{
				sRet = userPass;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Get SQL user password failed: " + sysEx.Message);
			}
			return sRet;
		}

		/// <summary>
		/// Reads the parameter metadata of strStoredProc from INFORMATION_SCHEMA.PARAMETERS in the
		/// configured database. The match is on the bare procedure name, so "dbo.spX" or "[spX]"
		/// finds nothing, and the same name in two schemas returns both sets of rows. GetDataSet
		/// swallows query errors, so a failure yields null, while a procedure without parameters
		/// yields an empty table.
		/// </summary>
		private System.Data.DataTable GetTableStoredProcParameters(string strStoredProc)
		{
			System.Data.DataTable rtnTable;

			DataSet ds = null;
			System.Data.DataTable result= null;

			string strSql = @"SELECT ORDINAL_POSITION,
										PARAMETER_MODE,
										IS_RESULT,
										PARAMETER_NAME,
										DATA_TYPE,
										CHARACTER_MAXIMUM_LENGTH,
										NUMERIC_PRECISION,
                                        DATETIME_PRECISION
										FROM INFORMATION_SCHEMA.PARAMETERS 
										WHERE SPECIFIC_NAME = '" + SqlLiteral(strStoredProc) + "'";
			try
			{
				ds = GetDataSet(strSql);
				if (ds != null && ds.Tables.Count > 0)
					result = ds.Tables[0];
				
				return result;
			}
			catch (SqlException e)
			{
				string strError = string.Empty;
				for(int i=0;i<e.Errors.Count;i++)
					strError += e.Errors[i].Message + System.Environment.NewLine;

				LogMsgToLogger =  " Database Error: " + strError;
				rtnTable = null;
			}
			return rtnTable;
		}

		/// <summary>
		/// Ends every session that sp_who reports in database db. The name comparison uses C# ==,
		/// so it is exact and case-sensitive. Each kill runs through ExecuteSqlStatement, which
		/// logs and ignores its own failures, so the loop goes on. The result is false only when
		/// the sp_who query fails, because GetDataSet then returns no tables and Tables[0] throws
		/// into the catch.
		/// </summary>
		public bool KillActiveConnections(string db)
		// kill the active connections to a database
		{
			bool bRet = false;
			string cmdStr;

            cmdStr = "use master exec sp_who";
            DataSet ds = new DataSet();
            try
            {
                ds = GetDataSet(cmdStr);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        if (ds.Tables[0].Rows[i]["dbname"].ToString() == db)
                        {
                            // sp_who reports spid as smallint, which arrives boxed as Int16, so
                            // the cast to short unboxes it exactly.
                            short iSpId = (short)ds.Tables[0].Rows[i]["spid"];
                            cmdStr = "use master kill " + iSpId.ToString();
                            ExecuteSqlStatement(cmdStr);
                        }
                    }
                }

                bRet = true;
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Kill active connections failed: " + sysEx.Message);
			}
			return bRet;
		}

		public DataSet QueryByStoredProc(string strStoredProc, string strDbName, ref Hashtable paramsList)
		// execute queries only by stored proc. There is no update on caller data
		{
			DataSet dsRet = new DataSet();

			try
			{
				System.Data.DataTable sqlparamtable = this.GetTableStoredProcParameters(strStoredProc);
				if (sqlparamtable != null)
				{
					
					SqlParameter[] spParams = null;
					// With zero metadata rows, spParams stays null and the procedure is called
					// with no parameters at all, not even a return value.
					if(CreateSQLParametersList(ref sqlparamtable, ref paramsList, ref spParams))
					{
						// READING DATA
						dsRet = GetDataSet(strStoredProc, spParams);

						if(dsRet != null && spParams != null)
						{
							// GET PARAMETERS VALUES RETURNED FROM STORED PROC
							for (int i = 0; i < spParams.Length; i++)
							{
								if ((spParams[i].Direction == ParameterDirection.Output) || (spParams[i].Direction == ParameterDirection.InputOutput))
								{
									string s_paramName = spParams[i].ParameterName;
									paramsList[s_paramName] = spParams[i].Value;

									Trace.Write(null);
								}// if ((spParams[i].Direction == ParameterDirection.Output) || (spParams[i].Direction == ParameterDirection.InputOutput))
							}// for (int i = 0; i < spParams.Length; i++)
						}
						return dsRet;
					}// if CreateSQLParametersList
					else
					{
						LogMsgToLogger = "CreateSQLParametersList() failed";
						return null;
					}
				}// if (sqlparamtable != null)
				else
				{
					LogMsgToLogger = "Invalid dataParamTable";
					return null;
				}
			}
			catch(SqlException e)
			{
				string strError = string.Empty;
				for(int i=0;i<e.Errors.Count;i++)
					strError += e.Errors[i].Message + System.Environment.NewLine;

				LogMsgToLogger = " Database " + strDbName + ": " + strError;
				return dsRet;
			}
		}

		public bool RestoreDatabase(string db, string restoreFile, EVVETIA.GEN.Tools.EVVETIATools.SQLServerType SqlServerType)
		// return database restore status
		{
			// Overload that restores without clearing the connection pools.
			return RestoreDatabase(db, restoreFile, SqlServerType, false);
		}

		/// <summary>
		/// Restores db from restoreFile through ExecuteSqlStatement, adding WITH REPLACE only for
		/// the 2005 type. ExecuteSqlStatement returns 0 when it catches an error, while a RESTORE
		/// batch reports no row count, so a successful run gives -1, which counts as success here.
		/// </summary>
		public bool RestoreDatabase(string db, string restoreFile, EVVETIA.GEN.Tools.EVVETIATools.SQLServerType SqlServerType, bool clearPool)
		// return database restore status
		{
			bool bRet = false;
			string cmdStr = "";
			try
			{
				// discover the connections via the connection pooling
				if (clearPool)
				{
					// Closes this process's idle pooled connections so they do not keep sessions
					// open in the database being restored; sessions of other processes are not
					// affected.
					SqlConnection.ClearAllPools();
				}

				cmdStr = "USE master RESTORE DATABASE [" + SqlIdentifier(db) + "] FROM DISK = N'" + SqlLiteral(restoreFile) + "'";
			
				if (SqlServerType == EVVETIA.GEN.Tools.EVVETIATools.SQLServerType.SQLServer2005)
				{
					cmdStr = cmdStr + " WITH REPLACE";
				}

				bRet = (ExecuteSqlStatement(cmdStr) !=0  ? true : false);
			}
			catch(System.Exception sysEx)
			{
				LogEvent.LogError("Restore database failed: " + cmdStr.ToString() + " "  + sysEx.Message);
			}
			return bRet;
		}

        /// <summary>
        /// Restores in a single batch: it sets the database to SINGLE_USER WITH ROLLBACK IMMEDIATE,
        /// which rolls back and disconnects other sessions, runs RESTORE, then sets MULTI_USER
        /// again. ExecuteSqlStatement reads the sqlTimeout field, so a longer iCmdTimeOut is
        /// applied by changing that field for the call and restoring it in the finally block. While
        /// the call runs, other use of this instance sees the raised value. Example: iCmdTimeOut
        /// 1800 with sqlTimeout 30 runs the batch with 1800, then puts back 30.
        /// </summary>
        public bool RestoreDatabase(string db, string restoreFile, EVVETIA.GEN.Tools.EVVETIATools.SQLServerType SqlServerType , bool clearPool, int iCmdTimeOut)
        // return database restore status
        {
            bool bRet = false;
            string cmdStr = "";
            int iPrevTimeout = this.sqlTimeout;
            try
            {
                // discover the connections via the connection pooling
                if (clearPool)
                {
                    SqlConnection.ClearAllPools();
                }

                cmdStr = "USE master;ALTER DATABASE [" + SqlIdentifier(db) + "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;RESTORE DATABASE [" + SqlIdentifier(db) + "] FROM DISK = N'" + SqlLiteral(restoreFile) + "'";

                if (SqlServerType == EVVETIA.GEN.Tools.EVVETIATools.SQLServerType.SQLServer2005)
                {
                    cmdStr = cmdStr + " WITH REPLACE;";
                }

                cmdStr = cmdStr + "ALTER DATABASE [" + SqlIdentifier(db) + "] SET MULTI_USER;";

                if (iCmdTimeOut > this.sqlTimeout)
                    this.sqlTimeout = iCmdTimeOut;

                bRet = (ExecuteSqlStatement(cmdStr) != 0 ? true : false);
            }
            catch (System.Exception sysEx)
            {
                LogEvent.LogError("Restore database failed: " + cmdStr.ToString() + " " + sysEx.Message);
            }
            finally
            {
                this.sqlTimeout = iPrevTimeout;
            }
            return bRet;
        }
      
	    /// <summary>
	    /// Takes db offline with ROLLBACK IMMEDIATE, which rolls back and disconnects other
	    /// sessions first. The command runs through ExecuteSqlCommand, whose exceptions reach this
	    /// catch and return false.
	    /// </summary>
	    public bool SetDatabaseOffline(string db)
		// set a database offline
		{
			bool bRet = false;
			string cmdStr = string.Format("USE master ALTER DATABASE [{0}] SET OFFLINE WITH ROLLBACK IMMEDIATE", SqlIdentifier(db));
		
			try
			{
				SqlCommand cmd = new SqlCommand(cmdStr);
				ExecuteSqlCommand(ref cmd);

				bRet = true;
			}
			catch (System.Exception ex)
			{
				LogEvent.LogError("Detach database failed for " + db, ex);
			}
			return bRet;
		}

		/// <summary>
		/// Sets sConn from the current fields, then tests it by opening a connection. The string is
		/// stored before the test, so sConn is never left empty by a failed open. Any failure to
		/// open, whether bad credentials or an unreachable server, is taken as a sign that the
		/// credentials are encrypted. Each one that decrypts to a non-empty text replaces the
		/// field, and sConn is rebuilt only when both are non-empty. The rebuilt string is not
		/// tested again, and a decryption exception keeps the first string. The string sets no
		/// connect timeout, so the constructor waits for the SqlClient default when the server does
		/// not answer.
		/// </summary>
		private void SetSqlConnectionString()
		{
		    SqlConnection conn = null;
			try
			{
                string connStr = "Password=" + userPass + ";Persist Security Info=True;User ID=" + userName + ";Initial Catalog=" + dbName + ";Data Source=" + serverName;
				sConn = connStr;

                conn = new SqlConnection(connStr);
                conn.Open();
            }
			catch
			{
                // decrypt the SQL user/pass
				try
				{
					string decryptedText = crypto.decryptToString(userName);
					if (!String.IsNullOrEmpty(decryptedText))
					    userName = decryptedText;

					decryptedText = crypto.decryptToString(userPass);
					if (!String.IsNullOrEmpty(decryptedText))
    					userPass = decryptedText;

				    if (!String.IsNullOrEmpty(userName) && !String.IsNullOrEmpty(userPass))
				    {
				        string connStr = "Password=" + userPass + ";Persist Security Info=True;User ID=" + userName + ";Initial Catalog=" + dbName + ";Data Source=" + serverName;
				        sConn = connStr;
				    }
				}
				catch
				{
				    // who cares
				}
			}
			finally
			{
			    // close all objects
                if (conn != null)
                {
                    if (conn.State.Equals(System.Data.ConnectionState.Open))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
			}

		}

	    /// <summary>
	    /// Writes a separator line, the procedure name, the calling method's name and one line per
	    /// parameter with its name and value to the debug file; any exception while writing is
	    /// ignored.
	    /// </summary>
	    private void TraceSqlCommand(string spName, SqlCommand command, string methodName)
		// Traces (writes to a debug file) all the parameters
		// processed by command when calling database script 'name'
		{
			string sError = string.Empty;
			try
			{
				if (command != null)
				{
                    EVVETIA.GEN.Tools.EVVETIATools.WriteToDebugFile("////////////////////////////////////////////////////////////////////////////////////////////////////////////////");
					EVVETIA.GEN.Tools.EVVETIATools.WriteToDebugFile("spName: " + spName);
                    EVVETIA.GEN.Tools.EVVETIATools.WriteToDebugFile("SqlCommand params as processed by " + methodName);
					foreach (SqlParameter param in command.Parameters)
					{
						sError = string.Empty;
						sError = "param " + param.ToString() + ", value = " + Convert.ToString(param.Value);

                        EVVETIA.GEN.Tools.EVVETIATools.WriteToDebugFile(sError);
					}
				}
			}
			catch (System.Exception ex)
			{
				string str = ex.Message;
			}
		}


		/// <summary>
		/// Uses the configured database name.
		/// </summary>
		public bool UpdateDatabase(string inFile, string outFile, ref string outError)
		// update the SQL database with the changes
		{
			return UpdateDatabase(GetDbName(), inFile, outFile, ref outError);
		}

		public bool UpdateDatabase(string dbName, string inFile, string outFile, ref string outError)
		// update the SQL database with the changes
		{
			bool bRet = false;
			outError = String.Empty;

			SqlCommand cmd = new SqlCommand();
            cmd.CommandTimeout = sqlTimeout;

			try
			{	
				// @RETURN_VALUE int
				cmd.Parameters.Add(new SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
				cmd.Parameters.Add(new SqlParameter("@sqlServerName", GetSqlServerName()));
				cmd.Parameters.Add(new SqlParameter("@dbName", dbName));
				cmd.Parameters.Add(new SqlParameter("@inFile", inFile));
				cmd.Parameters.Add(new SqlParameter("@outFile", outFile));
				// Created from the empty string, so SqlClient infers NVarChar; size and direction
				// are then set to make it an unlimited output.
				cmd.Parameters.Add(new SqlParameter("@outError", outError));
				cmd.Parameters["@outError"].Size = -1;
				cmd.Parameters["@outError"].Direction = ParameterDirection.Output; 
				cmd.CommandType = CommandType.StoredProcedure;

				cmd.CommandText = "[spUpdateDatabase]";
				ExecuteSqlCommand(ref cmd);
				bRet = true;
			}
			catch(System.Exception sysEx)
			{
				((System.Diagnostics.EventLog)LogEvent).WriteEntry("UpdateDatabase failed. " + sysEx.Message, System.Diagnostics.EventLogEntryType.Error);
			}
			finally
			{
				// A procedure that never assigns @outError leaves DBNull, and then outError keeps
				// its empty start value.
				object val = (object)cmd.Parameters["@outError"].Value;
				if (!Convert.IsDBNull(val))
					outError = Convert.ToString(val); 
				if (!bRet)
					outError = "UpdateDatabase failed: the update script " + inFile + " was not properly executed.";

				if(cmd != null)
					cmd.Dispose();
			}
			return bRet;
		}


        /// <summary>
        /// Waits secondsTimeout seconds on the calling thread before one open attempt on sConn; for
        /// example 10 blocks for 10000 ms. The value is a delay before connecting, not a connect
        /// timeout, which stays the SqlClient default. Every failure is logged.
        /// </summary>
        public bool VerifySqlConnection(int secondsTimeout)
        {
            bool bRet = false;
            SqlConnection conn = null;

            try
            {
                conn = ConnectToSqlDb();
                System.Threading.Thread.Sleep(secondsTimeout * 1000);
                conn.Open();
                bRet = true;
            }
            catch (System.Exception ex)
            {
                LogEvent.LogError("Cannot connect to SQL Server:" + serverName + "; database:" + dbName + "; user:" + userName + ". " + ex.Message);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(System.Data.ConnectionState.Open))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Tests the configured server, database and credentials with a connect timeout of
        /// sqlTimeoutConnection (at least 5 seconds) and Encrypt=False, without changing sConn.
        /// Only the first failure of this instance is logged.
        /// </summary>
        public bool VerifySqlStartupConnection()
        {
            bool bRet = false;
            string connStr = string.Empty;
            SqlConnection conn = null;

            try
            {
                connStr = "Password=" + userPass + ";Persist Security Info=True;User ID=" + userName + ";Initial Catalog=" + dbName + ";Data Source=" + serverName + ";" + "Connection Timeout=" + sqlTimeoutConnection.ToString() + ";" + "Encrypt=False;";
                conn = new SqlConnection(connStr);
                conn.Open();
                bRet = true;
            }
            catch (System.Exception ex)
            {
                if (!bErrorLogged)
                {
                    LogEvent.LogError("Cannot connect to SQL Server:" + serverName + "; database:" + dbName + "; user:" + userName + ". " + ex.Message);
                    bErrorLogged = true;
                }
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(System.Data.ConnectionState.Open))
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return bRet;
        }
		
		/// <summary>
		/// Verifies SQL connection to a server, db, user. Returns true if connection OK.
		/// </summary>
		/// <param name="serverName">SQL Server Name</param>
		/// <param name="dbName">Database Name</param>
		/// <param name="userName">SQL User Name</param>
		/// <param name="userPass">SQL User Password</param>
		/// <returns></returns>
		public bool VerifySqlStartupConnection(string serverName, string dbName, string userName, string userPass)
		{
			bool bRet = false;
			string connStr = String.Empty;
			SqlConnection conn = null;
			try
			{
				connStr = "Password=" + userPass + ";Persist Security Info=True;User ID=" + userName + ";Initial Catalog=" + dbName + ";Data Source=" + serverName + ";" + "Connection Timeout=" + this.sqlTimeoutConnection.ToString() + ";" + "Encrypt=False;";
				conn = new SqlConnection( connStr );
				conn.Open();

				// check if the dabase is online
				string cmdStr = "SELECT state FROM sys.databases WHERE name = '" + SqlLiteral(dbName) + "'"; 
				SqlCommand cmd = new SqlCommand(cmdStr, conn);
				object obj = cmd.ExecuteScalar();
				if (obj != null)
				{
					if (Convert.ToInt32(obj) == 0)
					{
						LogEvent.LogMessage("Database " + dbName + "is ONLINE");
						bRet = true;
					}
				}
			}
			catch (System.Exception ex)
			{
				if (!bErrorLogged)
				{
					LogEvent.LogError("Cannot connect to SQL Server:" + serverName + "; database:" + dbName + "; user:" + userName + ". " + ex.Message);
					bErrorLogged = true;
				}
			}
			finally
			{
				if(conn != null)
				{
					if (conn.State.Equals(System.Data.ConnectionState.Open))
					{
						conn.Close();
					}
					conn.Dispose();
				}
			}
			return bRet;
		}
	}

}
