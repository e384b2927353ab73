/*
 * Exposes SQL Server administration tasks through one class, each wrapping a call into
 * SqlServices, EvvetiaTools or the config file. Nearly every public method first checks its
 * session ticket with MonitoringManager, then does its work inside try/catch. On a failure it logs
 * through LogEvent and returns a default (false, empty string, zero, DateTime.Now or
 * SQLServerType.none) instead of throwing. Stored-procedure calls fill a SqlCommand's parameter
 * list and hand it over through EvvetiaTools.LoadSqlParameters, while job-creation calls build
 * T-SQL text with string.Format. Purge and backup-time settings are stored as key/value entries in
 * a caller-named config file, so matching Set and Get methods must use the same keys.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using EVVETIA.GEN.Tools;

namespace EVVETIA.GEN.Server.Tools
{
	/// <summary>
	/// Holds no fields, so each call depends only on its arguments and on the static services it
	/// calls. Callers cannot tell a rejected ticket from a failed operation, because both return
	/// the same default value.
	/// </summary>
	public class CSqlDbManager : CMarshalByRefObjectBase
	{
		#region Construction & Destruction

		public CSqlDbManager() : base()
		{
		}

		#endregion
		#region Exposed methods

		/// <summary>
		/// Returns true only when the ticket is valid and SqlServices.AttachDatabase returns true.
		/// An exception is logged with its message only and gives false, the same as a rejected
		/// ticket.
		/// </summary>
		public bool AttachDatabase(string db, EVVETIATools.SQLServerType SqlServerType, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Attach database
				if (SqlServices.AttachDatabase(db, SqlServerType))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("AttachDatabase failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Follows the same validate, delegate, catch and log pattern as AttachDatabase. The
		/// database name and backup file path are passed through unchanged.
		/// </summary>
		public bool BackupDatabase(string db, string bkpFile, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Backup database
				if (SqlServices.BackupDatabase(db, bkpFile))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("BackupDatabase failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// This overload passes the server type on to SqlServices; the overload below calls the
		/// variant without it.
		/// </summary>
		public bool CleanupDbLogFile(string db, EVVETIATools.SQLServerType SqlServerType, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Cleanup database file
				if (SqlServices.CleanupDbLogFile(db, SqlServerType))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("CleanupDbLogFile failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Same as the overload above, but without a server type.
		/// </summary>
		public bool CleanupDbLogFile(string db, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Cleanup database file
				if (SqlServices.CleanupDbLogFile(db))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("CleanupDbLogFile failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Sends all scheduling values unchecked to the stored procedure spCreateJobBackup. The
		/// database and login names come from GetDatabaseName and GetSqlUserName, which check the
		/// same ticket a second time.
		/// </summary>
		public bool CreateBackupJob(string jobName, string scheduleName, int scheduleType,
			string bkpFile, string activeStartDate, string activeStartTime, int occursEvery, int daysInWeek, int dayInMonth, 
			string activeEndDate, string activeEndTime, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			// The using block disposes the command even when building the parameters throws. The
			// command is never executed itself and serves only as a container for the parameter
			// list.
			using (SqlCommand cmd = new SqlCommand())
			{
				// Any result from ExecuteStoredProc other than -1 counts as success.
				try
				{
					// Create parameter list for sending
					// (preserve this order for sending)
					cmd.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
					// Both getters log their own errors and return an empty string, so the
					// procedure may receive empty names rather than this method failing.
					cmd.Parameters.Add(new SqlParameter("@dbName", GetDatabaseName(ulSessionTicket)));
					cmd.Parameters.Add(new SqlParameter("@userName", GetSqlUserName(ulSessionTicket)));
					cmd.Parameters.Add(new SqlParameter("@jobName", jobName));
					cmd.Parameters.Add(new SqlParameter("@schName", scheduleName));
					cmd.Parameters.Add(new SqlParameter("@schType", scheduleType));
					cmd.Parameters.Add(new SqlParameter("@bkpLocation", bkpFile));
					cmd.Parameters.Add(new SqlParameter("@activeStartDate", activeStartDate));
					cmd.Parameters.Add(new SqlParameter("@activeStartTime", activeStartTime));
					cmd.Parameters.Add(new SqlParameter("@occursEvery", occursEvery));
					cmd.Parameters.Add(new SqlParameter("@daysInWeek", daysInWeek));
					cmd.Parameters.Add(new SqlParameter("@dayInMonth", dayInMonth));
					cmd.Parameters.Add(new SqlParameter("@activeEndDate", activeEndDate));
					cmd.Parameters.Add(new SqlParameter("@activeEndTime", activeEndTime));

					// Initiate command
					bSucceeded = SqlServices.ExecuteStoredProc("[spCreateJobBackup]", EvvetiaTools.LoadSqlParameters(cmd)) != -1;
				}

				catch (Exception e)
				{
					// Error occurred..
					LogEvent.LogError("CreateBackupJob failed: " + e.Message);
				}
			}

			return bSucceeded;
		}

		public bool CreateDatabase(string db, string datFile, string logFile, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Create database
				if (SqlServices.CreateDatabase(db, datFile, logFile))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("CreateDatabase failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Builds and runs a T-SQL batch that switches to the application database and calls
		/// spCreateJobBackupKeepLastWeek with the login name, the backup folder and the start time.
		/// </summary>
		public bool CreateJobBackupKeepLastWeek(EVVETIATools.SQLServerType SqlServerType, string activeTime, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			// Active time is sent unquoted, so it must be numeric
			int iActiveTime;
			// For example, "230000" parses to 230000 and is accepted, while "23:00" fails the
			// parse, so the method logs and returns false before any SQL is built.
			if (!int.TryParse(activeTime, out iActiveTime))
			{
				LogEvent.LogError("CreateJobBackupKeepLastWeek failed: invalid active time.");
				return bSucceeded;
			}

			// The backup folder is the server's SQL directory with "\BACKUP" added, so "D:\Sql"
			// becomes "D:\Sql\BACKUP".
			string bkpLocation = GetSqlDirectory(SqlServerType, ulSessionTicket) + "\\BACKUP";

			// The two quoted arguments go through EscapeSqlLiteral so that any quote inside them
			// stays inside the literal. The number is the parsed integer, and the database name
			// after USE is inserted as it comes.
			string strQuery = string.Format("USE {0} EXEC spCreateJobBackupKeepLastWeek '{1}', '{2}', {3}",
				GetDatabaseName(ulSessionTicket),
				EscapeSqlLiteral(GetSqlUserName(ulSessionTicket)),
				EscapeSqlLiteral(bkpLocation),
				iActiveTime);

			try
			{
				// Success here only means that ExecuteSqlStatement returned without throwing; no
				// result value is checked.
				SqlServices.ExecuteSqlStatement(strQuery);
				bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("CreateJobBackupKeepLastWeek failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Depending on enabled, either creates the purge job through spCreateJobPurge or deletes
		/// the SQL Agent job named PurgeTransactions. strMethod names the branch taken so the log
		/// message says which action failed.
		/// </summary>
		public bool CreateJobPurgeTransactions(bool enabled, int frequency, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			string strQuery = string.Empty;
			string strMethod = string.Empty;

			// Create or delete
			if (enabled)
			{
				strMethod = "CreateJobPurgeTransactions";
				// frequency is an int formatted without quotes, and the login name is escaped for
				// its quoted position.
				strQuery = string.Format("USE {0} EXEC spCreateJobPurge '{1}', {2}", GetDatabaseName(ulSessionTicket), EscapeSqlLiteral(GetSqlUserName(ulSessionTicket)), frequency);
			}

			else
			{
				strMethod = "DeleteJobPurgeTransactions";
				// The deletion runs only when msdb.dbo.sysjobs holds a job with that name.
				// Disabling when no job exists therefore still succeeds without an error.
				strQuery = "IF (SELECT COUNT(*) FROM msdb.dbo.sysjobs WHERE name = N'PurgeTransactions') > 0  " +
					"begin use msdb exec sp_delete_job @job_name = 'PurgeTransactions' end";
			}

			try
			{
				SqlServices.ExecuteSqlStatement(strQuery);
				bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError(strMethod + " failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Returns false both when the database is missing and when the check throws, so the two
		/// cases look the same to the caller.
		/// </summary>
		public bool DatabaseExists(string db, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Determine database existance
				if (SqlServices.DatabaseExists(db))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("DatabaseExists failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Same wrapper pattern; true only when SqlServices.DeleteDatabase reports success.
		/// </summary>
		public bool DeleteDatabase(string db, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Delete database
				if (SqlServices.DeleteDatabase(db))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("DeleteDatabase failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Same wrapper pattern around SqlServices.DetachDatabase.
		/// </summary>
		public bool DetachDatabase(string db, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Detach database
				if (SqlServices.DetachDatabase(db))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("DetachDatabase failed: " + e.Message);
			}

			return bSucceeded;
		}

		public bool ExecuteBackupKeepLastWeek(string bkpLocation, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			// Alocate resources
			SqlCommand cmd = new SqlCommand();

			try
			{
				// Create parameter list for sending
				// (preserve this order for sending)
				cmd.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
				cmd.Parameters.Add(new SqlParameter("@file", bkpLocation));

				// Initiate command
				bSucceeded = SqlServices.ExecuteStoredProc("[spExecuteBackupKeepLastWeek]", EvvetiaTools.LoadSqlParameters(cmd)) != -1;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("ExecuteBackupKeepLastWeek failed: ", e);
			}

			finally
			{
				// Release resources
				cmd.Dispose();
			}

			return bSucceeded;
		}

		public bool ExecuteBackupKeepLastWeek(string dbName, string bkpLocation, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			// Alocate resources
			SqlCommand cmd = new SqlCommand();

			try
			{
				// Create parameter list for sending
				// (preserve this order for sending)
				cmd.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
				cmd.Parameters.Add(new SqlParameter("@dbname", dbName));
				cmd.Parameters.Add(new SqlParameter("@file", bkpLocation));

				// Initiate command
				bSucceeded = SqlServices.ExecuteStoredProc("[spExecuteBackupKeepLastWeek]", EvvetiaTools.LoadSqlParameters(cmd)) != -1;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("ExecuteBackupKeepLastWeek failed: ", e);
			}

			finally
			{
				// Release resources
				cmd.Dispose();
			}

			return bSucceeded;
		}

		/// <summary>
		/// Sets CommandTimeout from the caller and then reads it back as the third argument to
		/// ExecuteStoredProc, so the timeout reaches the call that runs the procedure.
		/// </summary>
		public bool ExecuteBackupKeepLastWeek(string bkpLocation, ulong ulSessionTicket, Int32 iCmdTimeOut)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			// Alocate resources
			SqlCommand cmd = new SqlCommand();

			try
			{
				//set new timeout 
				cmd.CommandTimeout = iCmdTimeOut; 
				
				// Create parameter list for sending
				// (preserve this order for sending)
				cmd.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
				cmd.Parameters.Add(new SqlParameter("@file", bkpLocation));

				// Initiate command
				bSucceeded = SqlServices.ExecuteStoredProc("[spExecuteBackupKeepLastWeek]", EvvetiaTools.LoadSqlParameters(cmd), cmd.CommandTimeout) != -1;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("ExecuteBackupKeepLastWeek failed: ", e);
			}

			finally
			{
				// Release resources
				cmd.Dispose();
			}

			return bSucceeded;
		}

		public bool ExecutePurge(int noMonths, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			// Alocate resources
			SqlCommand cmd = new SqlCommand();

			try
			{
				// Create parameter list for sending
				// (preserve this order for sending)
				cmd.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
				cmd.Parameters.Add(new SqlParameter("@frequency", noMonths));

				// Initiate command
				bSucceeded = SqlServices.ExecuteStoredProc("[spExecutePurge]", EvvetiaTools.LoadSqlParameters(cmd)) != -1;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("ExecutePurgeTransactions failed: ", e);
			}

			finally
			{
				// Release resources
				cmd.Dispose();
			}

			return bSucceeded;
		}

		/// <summary>
		/// Same as the overload above, but with a caller-given command timeout passed through to
		/// ExecuteStoredProc.
		/// </summary>
		public bool ExecutePurge(int noMonths, ulong ulSessionTicket, Int32 iCmdTimeOut)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			// Alocate resources
			SqlCommand cmd = new SqlCommand();

			try
			{
				//set new timeout 
				cmd.CommandTimeout = iCmdTimeOut; 
				
				// Create parameter list for sending
				// (preserve this order for sending)
				cmd.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
				cmd.Parameters.Add(new SqlParameter("@frequency", noMonths));

				// Initiate command
				bSucceeded = SqlServices.ExecuteStoredProc("[spExecutePurge]", EvvetiaTools.LoadSqlParameters(cmd), cmd.CommandTimeout) != -1;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("ExecutePurgeTransactions failed: ", e);
			}

			finally
			{
				// Release resources
				cmd.Dispose();
			}

			return bSucceeded;
		}

		public bool ExecutePurgeByDayOrMonth(int noUnits, int UnitType, ulong ulSessionTicket, Int32 iCmdTimeOut)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if(!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			// Alocate resources
			SqlCommand cmd = new SqlCommand();

			try
			{
				//set new timeout 
				cmd.CommandTimeout = iCmdTimeOut; 
				
				// Create parameter list for sending
				// (preserve this order for sending)
				cmd.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
				cmd.Parameters.Add(new SqlParameter("@frequency", noUnits));
				cmd.Parameters.Add(new SqlParameter("@unitType", UnitType));

				// Initiate command
				bSucceeded = SqlServices.ExecuteStoredProc("[spExecutePurge]", EvvetiaTools.LoadSqlParameters(cmd), cmd.CommandTimeout) != -1;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("ExecutePurgeTransactions failed: ", e);
			}

			finally
			{
				// Release resources
				cmd.Dispose();
			}

			return bSucceeded;
		}

		/// <summary>
		/// Reads the backup start time saved by SetActiveTimeBackupKeepLastWeek from the config
		/// file. It returns DateTime.Now when the ticket is invalid, the entry is empty, or the
		/// text does not parse.
		/// </summary>
		public DateTime GetActiveTimeBackupKeepLastWeek(string configFile, string key, ulong ulSessionTicket)
		{
			DateTime dtTime = DateTime.Now;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return dtTime;

			try
			{
				// Get last schedule
				string timeString = EvvetiaTools.GetKeyValueFromConfigFile(configFile, key);
				if (timeString != string.Empty)
				{
					// Convert to DateTime format
					try
					{
						// A time-only string such as "11:00 PM" converts to today's date at that
						// time, so only the time part carries saved information.
						dtTime = Convert.ToDateTime(timeString);
					}

					catch
					{
						dtTime = DateTime.Now;
					}
				}
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("GetActiveTimeBackupKeepLastWeek failed.", e);
			}

			return dtTime;
		}

		/// <summary>
		/// Returns the database name from SqlServices, or an empty string when the ticket is
		/// rejected or the call throws. Several methods here build SQL from this value.
		/// </summary>
		public string GetDatabaseName(ulong ulSessionTicket)
		{
			string dbName = String.Empty;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return dbName;

			try
			{
				// Get database name
				dbName = SqlServices.GetDbName();
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("GetDatabaseName failed: " + e.Message);
			}

			return dbName;
		}

		/// <summary>
		/// Looks up a version string in the given table and column, or returns empty on a rejected
		/// ticket or an error.
		/// </summary>
		public string GetDbVersion(string table, string column, ulong ulSessionTicket)
		{
			string dbVersion = String.Empty;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return dbVersion;

			try
			{
				// Get database version
				dbVersion = SqlServices.GetDbVersion(table, column);
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("GetDbVersion failed: " + e.Message);
			}

			return dbVersion;
		}

		/// <summary>
		/// Same as the overload above, but it also passes a column to sort by.
		/// </summary>
		public string GetDbVersion(string table, string column, string columnSortBy, ulong ulSessionTicket)
		{
			string dbVersion = String.Empty;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return dbVersion;

			try
			{
				// Get database version
				dbVersion = SqlServices.GetDbVersion(table, column, columnSortBy);
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("GetDbVersion failed: " + e.Message);
			}

			return dbVersion;
		}

		/// <summary>
		/// Returns the date and MOREINFO text of the newest matching TRANSACTIONS row as "date -
		/// info". It returns an empty string when no row matches or an error occurs.
		/// </summary>
		public string GetLastScheduleInfo(ulong ulSessionTicket)
		{
			string strResult = "";

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return strResult;

			DataSet dsTemp = new DataSet();
			// Keeps only rows with OPERATIONID 141 and TRANSSTATUSID 0; TOP 1 with descending
			// TRANSACTDATE picks the latest of them.
			string strQuery = "SELECT TOP 1 TRANSACTDATE, MOREINFO " +
				"FROM TRANSACTIONS WHERE (OPERATIONID = 141) AND (TRANSSTATUSID = 0) " +
				"ORDER BY TRANSACTDATE DESC";

			try
			{
				// Retrieve data
				dsTemp = SqlServices.GetDataSet(strQuery);
				// The exact check for one row leaves the result empty when the table has no
				// matching rows.
				if (dsTemp.Tables[0].Rows.Count == 1)
					strResult = dsTemp.Tables[0].Rows[0]["TRANSACTDATE"].ToString() + 
						" - " + dsTemp.Tables[0].Rows[0]["MOREINFO"].ToString();
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("GetLastScheduleInfo failed: " + e.Message);
			}

			finally
			{
				// Disposes whichever DataSet dsTemp refers to at this point: the one GetDataSet
				// returned, or the first one created if the call threw.
				dsTemp.Dispose();
			}

			return strResult;
		}

		/// <summary>
		/// Reads a month count from the config file. An empty entry gives 0, text that does not
		/// convert gives 6, and any other exception is logged and gives 0.
		/// </summary>
		public int GetPurgeFrequency(string configFile, string key, ulong ulSessionTicket)
		{
			int monthFrequency = 0;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return monthFrequency;

			try
			{
				// Get purge frequency
				string freqString = EvvetiaTools.GetKeyValueFromConfigFile(configFile, key);
				if (freqString != string.Empty)
				{
					// Convert if necessary
					try
					{
						// For example, "3" gives 3, while "three" throws here and falls back to 6.
						monthFrequency = Convert.ToInt32(freqString);
					}

					catch
					{
						// old behaviour
						monthFrequency = 6;
					}
				}
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("GetPurgeFrequency failed.", e);
			}

			return monthFrequency;
		}

		/// <summary>
		/// Returns the purge count and sets PurgeUnitType to 0 for months or 1 for days. Every
		/// failure path returns 0: a rejected ticket, an empty value, an unknown unit, or any
		/// exception.
		/// </summary>
		public int GetPurgeFrequencyByDayOrMonth(string configFile, string keyPurgeFrequencyVal, 
			string keyPurgeFrequencyUnit, ref int PurgeUnitType, ulong ulSessionTicket)
		{
			try
			{
				// The unit is reset first, so the caller sees 0 on every path that does not reach
				// a matching unit.
				PurgeUnitType=0;

				if (MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				{
					// Get purge frequency
					string timeString = EvvetiaTools.GetKeyValueFromConfigFile(configFile, keyPurgeFrequencyVal);

					// Test if purge frequency was specified
					if(timeString.Length!=0)
					{
						// A non-numeric value throws here and is caught by the outer catch, which
						// returns 0 without logging.
						int iNoUnits = Convert.ToInt32(timeString);
					
						// Get purge unit string and check if is 'month' or 'day'
						timeString = EvvetiaTools.GetKeyValueFromConfigFile(configFile, keyPurgeFrequencyUnit);
						// ToUpper makes the comparison ignore case, so "Day", "day" and "DAY" all
						// select the day unit.
						if(timeString.ToUpper().CompareTo("MONTH") == 0)
						{
							// If unit type is 'month', return months number
							PurgeUnitType = 0;
							return iNoUnits;
						}
						else if(timeString.ToUpper().CompareTo("DAY") == 0)
						{
							// If unit type is 'day', return days number
							PurgeUnitType = 1;
							return iNoUnits;
						}
						else
							return 0;
					}
					else
						return 0;
				}
				else
					return 0;
			}
			catch
			{
				// Error occurred..
				return 0;
			}
		}

		/// <summary>
		/// Returns the SQL directory for the given server type, or empty on failure.
		/// CreateJobBackupKeepLastWeek builds its backup folder from this value.
		/// </summary>
		public string GetSqlDirectory(EVVETIATools.SQLServerType SqlServerType, ulong ulSessionTicket)
		{
			string strResult = String.Empty;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return strResult;

			try
			{
				// Get SQL directory
				strResult =  SqlServices.GetSqlDirectory(SqlServerType);
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("GetSqlDirectory failed: " + e.Message);
			}

			return strResult;
		}

		/// <summary>
		/// Same wrapper pattern; returns the server name or an empty string.
		/// </summary>
		public string GetSqlServerName(ulong ulSessionTicket)
		{
			string sqlServerName = String.Empty;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return sqlServerName;

			try
			{
				// Get SQL server name
				sqlServerName = SqlServices.GetSqlServerName();
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("GetSqlServerName failed: " + e.Message);
			}

			return sqlServerName;
		}

		/// <summary>
		/// Returns SQLServerType.none both for a rejected ticket and for an exception.
		/// </summary>
		public EVVETIATools.SQLServerType GetSqlServerType(ulong ulSessionTicket)
		{
			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return EVVETIATools.SQLServerType.none;

			try
			{
				// Get SQL server type
				return SqlServices.GetSqlServerType();
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("GetSqlServerType failed: " + e.Message);
			}

			return EVVETIATools.SQLServerType.none;
		}

		/// <summary>
		/// Returns the SQL login name, which the job-creation methods pass to their procedures.
		/// </summary>
		public string GetSqlUserName(ulong ulSessionTicket)
		{
			string sqlUserName = String.Empty;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return sqlUserName;

			try
			{
				// Get SQL login name
				sqlUserName = SqlServices.GetSqlUserName();
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("GetSqlUserName failed: " + e.Message);
			}

			return sqlUserName;
		}

		/// <summary>
		/// Same wrapper pattern; returns the login password or an empty string.
		/// </summary>
		public string GetSqlUserPassword(ulong ulSessionTicket)
		{
			string sqlUserPassword = String.Empty;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return sqlUserPassword;

			try
			{
				// Get SQL login password
				sqlUserPassword = SqlServices.GetSqlUserPassword();
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("GetSqlUserPassword failed: " + e.Message);
			}

			return sqlUserPassword;
		}

		/// <summary>
		/// True only when SqlServices.KillActiveConnections reports success for the named database.
		/// </summary>
		public bool KillActiveConnections(string db, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Kill active connections
				if (SqlServices.KillActiveConnections(db))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("KillActiveConnections failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Delegates to the overload below with clearPool set to false.
		/// </summary>
		public bool RestoreDatabase(string db, string restoreFile, EVVETIATools.SQLServerType SqlServerType, ulong ulSessionTicket)
		{
			return RestoreDatabase(db, restoreFile, SqlServerType, ulSessionTicket, false);
		}

		/// <summary>
		/// Passes clearPool through to SqlServices.RestoreDatabase; it does not use the pool flag
		/// itself.
		/// </summary>
		public bool RestoreDatabase(string db, string restoreFile, EVVETIATools.SQLServerType SqlServerType, ulong ulSessionTicket,
			bool clearPool)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Retore database from file
				if (SqlServices.RestoreDatabase(db, restoreFile, SqlServerType, clearPool))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("RestoreDatabase failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Same as the overload above, but it also forwards a command timeout to SqlServices.
		/// </summary>
		public bool RestoreDatabase(string db, string restoreFile, EVVETIATools.SQLServerType SqlServerType, ulong ulSessionTicket,
		bool clearPool,Int32 iCmdTimeOut)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Retore database from file
				if (SqlServices.RestoreDatabase(db, restoreFile, SqlServerType, clearPool, iCmdTimeOut))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("RestoreDatabase failed: " + e.Message);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Saves the time as ToShortTimeString text, which uses the current culture and drops the
		/// date. GetActiveTimeBackupKeepLastWeek reads it back in that form.
		/// </summary>
		public bool SetActiveTimeBackupKeepLastWeek(string configFile, string key, DateTime activeTime, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Set file entry
				EvvetiaTools.WriteAppSettingsInConfigFile(configFile, key, activeTime.ToShortTimeString());
				bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("SetActiveTimeBackupKeepLastWeek failed.", e);
			}

			return bSucceeded;
		}

		public bool SetPurgeFrequency(string configFile, string key, int noMonths, ulong ulSessionTicket)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			// A month count of zero deletes the key instead of writing "0"; GetPurgeFrequency then
			// reads an empty entry and returns 0.
			try
			{
				// Set file entry
				if (noMonths != 0)
					EvvetiaTools.WriteAppSettingsInConfigFile(configFile, key, noMonths.ToString());
				else
					EvvetiaTools.DeleteAppSettingsInConfigFile(configFile, key);
				bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("SetPurgeFrequency failed.", e);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Writes or removes the purge count and unit keys after checking the ticket, the key names
		/// and the range of the count. It returns true only when all checks pass and no config
		/// write throws.
		/// </summary>
		public bool SetPurgeFrequencyByDayOrMonth(string configFile, string strValueKey, string strUnitKey, 
			int unitType, int noUnits, ulong ulSessionTicket)
		{
			// bS is a failure flag: each check sets it, later steps are skipped once it is set,
			// and the method returns its inverse.
			bool bS = false;
			string strUnit = string.Empty;

			try
			{
				// Validate Session Ticket
                if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
                    bS = true;

                // Empty key names are rejected; a null key name throws here and is handled by the
                // catch, which also marks failure.
                if (!bS)
                {
                    // Validate input strings
                    if (strValueKey.Length <= 0 || strUnitKey.Length <= 0)
                        bS = true;
                }

                if (!bS)
                {
                    // Validate input values
                    switch (unitType)
                    {
                        // Months accept 0 to 12; for example, 13 sets the failure flag and nothing
                        // is written.
                        case 0:
                            strUnit = "month";
                            if (!(noUnits >= 0 && noUnits <= 12))
                                bS = true;
                            break;

                        // Days accept 0 to 365, and the unit text "day" is what
                        // GetPurgeFrequencyByDayOrMonth matches when reading.
                        case 1:
                            strUnit = "day";
                            if (!(noUnits >= 0 && noUnits <=365))
                                bS = true;
                            break;

                        // Any unit type other than 0 or 1 fails without touching the file.
                        default:
                            bS = true;
                            break;
                    }
                }

                if (!bS)
                {
                    // Set file entry
                    if (noUnits != 0)
                    {
                        // The count is written before the unit, so a failure on the second write
                        // leaves the new count stored with the old unit.
                        EvvetiaTools.WriteAppSettingsInConfigFile(configFile, strValueKey, noUnits.ToString());
                        EvvetiaTools.WriteAppSettingsInConfigFile(configFile, strUnitKey, strUnit);
                    }
                    else
                    {
                        // A count of zero removes both keys, so a later read finds no value and
                        // returns 0.
                        EvvetiaTools.DeleteAppSettingsInConfigFile(configFile, strValueKey);
                        EvvetiaTools.DeleteAppSettingsInConfigFile(configFile, strUnitKey);
                    }
                }
			}
			catch (Exception e)
			{
				// Logged under the name SetPurgeFrequency, so both setters share one log message.
				LogEvent.LogError("SetPurgeFrequency failed.", e);
                bS = true;
			}

			// For example, unitType 1 with noUnits 30 passes every check, writes "30" and "day",
			// leaves bS false and returns true.
			return !bS;
		}

		/// <summary>
		/// Uses the database name from GetDatabaseName. When the ticket is rejected that name is
		/// empty, and the overload below also rejects the ticket and returns false.
		/// </summary>
		public bool UpdateDatabase(string inFile, string outFile, ulong ulSessionTicket, ref string outError)
		{
			// Update specified database
			return UpdateDatabase(GetDatabaseName(ulSessionTicket), inFile, outFile, ulSessionTicket, ref outError);
		}

		/// <summary>
		/// outError is handed to SqlServices by reference; when an exception occurs, the database
		/// name is logged and outError is not changed here.
		/// </summary>
		public bool UpdateDatabase(string dbName, string inFile, string outFile, ulong ulSessionTicket, ref string outError)
		{
			bool bSucceeded = false;

			// Validate Session Ticket
			if (!MonitoringManager.ValidateSessionTicket(ulSessionTicket))
				return bSucceeded;

			try
			{
				// Update
				if (SqlServices.UpdateDatabase(dbName, inFile, outFile, ref outError))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("UpdateDatabase failed for " + dbName, e);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Takes no session ticket, so it runs without validation; the timeout in seconds is passed
		/// straight to SqlServices.
		/// </summary>
		public bool VerifySqlConnection(int secondsTimeout)
		{
			bool bSucceeded = false;

			try
			{
				if (SqlServices.VerifySqlConnection(secondsTimeout))
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("Cannot connect to SQL Server.", e);
			}

			return bSucceeded;
		}

		/// <summary>
		/// Also runs without a ticket check; any exception is logged and reported as false.
		/// </summary>
		public bool VerifySqlStartupConnection()
		{
			bool bSucceeded = false;

			try
			{
				if (SqlServices.VerifySqlStartupConnection())
					bSucceeded = true;
			}

			catch (Exception e)
			{
				// Error occurred..
				LogEvent.LogError("Cannot connect to SQL Server.", e);
			}

			return bSucceeded;
		}

		#endregion
		#region Helpers

		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted T-SQL literal, for
		/// example "it's" becomes "it''s". A null input becomes an empty string.
		/// </summary>
		private static string EscapeSqlLiteral(string value)
		{
			// Double single quotes for use inside a quoted SQL literal
			return value == null ? string.Empty : value.Replace("'", "''");
		}

		#endregion
	}
}
