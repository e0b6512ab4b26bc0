/*
 * Records a utility's health in a MySQL table named utility_status, keyed by product name and
 * module. Each update looks up the row for that pair, then either updates it or inserts a new one,
 * and can push NextRunTime forward by the seconds the caller's delegate supplies. The synchronous
 * UpdateStatus checks for the table itself on every call. UpdateStatusAsync instead relies on
 * IsTableAvailable, which only CheckIfSupportedAsync sets, so that check must run first. Failures
 * are not thrown; they are kept in LastException and HasError.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Threading.Tasks;

namespace ReaderUtils
{
	public class AgentStatus2
	{
		private readonly MySqlDbHelper db;
		/// <summary>
		/// Starts false and is set only by CheckIfSupportedAsync; while it is false,
		/// UpdateStatusAsync writes nothing.
		/// </summary>
		private bool IsTableAvailable = false;

		/// <summary> pass through flag if no database connection, allow the utility to run in "no database" mode. Default = true </summary>
		public bool IsDbEnabled = true;

		/// <summary>
		/// Rejects a null helper, a blank connection string or a null interval delegate with an
		/// argument exception. The product name, version, IP address and machine name are captured
		/// once here and reused in every status write.
		/// </summary>
		public AgentStatus2(MySqlDbHelper dbHelper, Func<int> getSecondsToNextRunTime, string targetModuleName = "Super Ticker")
		{
			if (dbHelper == null)
			{
				throw new ArgumentNullException("dbHelper", "A database connection helper must be available to the Agent Status to function.");
			}

			if (string.IsNullOrWhiteSpace(dbHelper.ConnectionString))
			{
				throw new ArgumentException("Connection string is missing. Did you create the db helper using complete connection parameters?", "dbHelper.ConnectionString");
			}

			if (getSecondsToNextRunTime == null)
			{
				throw new ArgumentNullException("getSecondsToNextRunTime", "A function to get the number of seconds to the next run time must be provided.");
			}

			ModuleName = targetModuleName;
			GetCurrentInterval = getSecondsToNextRunTime;

			db = dbHelper;
			ProductName = ReaderHelper.AppName;
			ProductVersion = ReaderHelper.AppVersion;

			MyIpAddress = ReaderHelper.GetMyIPaddress();
			MyMachineName = Environment.MachineName;
		}

		public string ModuleName { get; set; }
		/// <summary>
		/// Called once for each write that sets NextRunTime; its result is the number of seconds
		/// added to the server's current timestamp.
		/// </summary>
		public Func<int> GetCurrentInterval { get; set; }

		public string ProductName { get; private set; }
		public string ProductVersion { get; private set; }
		public string MyIpAddress { get; private set; }
		public string MyMachineName { get; private set; }
		public Exception LastException { get; private set; }
		public bool HasError { get; private set; }

		public void UpdateStatus(bool isOk, string statusDetail, bool setNextRunTime = true)
		{
			// dont do anything if no database is available or enabled
			if (IsDbEnabled == false) { return; }
			if (db == null) { return; }

			// The schema name is placed in the SQL text, so it is escaped; the row lookup below
			// uses parameters instead.
			string checkTableSql = $"SELECT count(*) FROM information_schema.tables WHERE table_schema = '{MySqlHelper.EscapeString(db.MySQLDbName)}' AND table_name = 'utility_status'";

			string sql = "SELECT `ID` FROM utility_status WHERE `UtilityName` = @utilityName AND `Module` = @module";

			try
			{
				using (var conn = new MySqlConnection { ConnectionString = db.ConnectionString })
				using (var cmd = new MySqlCommand(checkTableSql, conn))
				{
					conn.Open();

					int tableCount = Convert.ToInt32(cmd.ExecuteScalar());

					// With no utility_status table the call returns quietly, leaving HasError and
					// LastException as they were.
					if (tableCount == 0)
					{
						return;
					}
					else
					{
						cmd.CommandText = sql;

						// The ProductName and ModuleName pair picks the row, and only the first
						// matching ID is read.
						cmd.Parameters.AddWithValue("utilityName", ProductName);
						cmd.Parameters.AddWithValue("module", ModuleName);

						using (MySqlDataReader rdr = cmd.ExecuteReader())
						{
							if (rdr.HasRows)
							{
								rdr.Read();
								int id = rdr.GetInt32(0);

								if (setNextRunTime == true)
								{
									// The interval is formatted into the SQL text, so a delegate
									// returning 300 gives NextRunTime = CURRENT_TIMESTAMP +
									// INTERVAL 300 SECOND.
									cmd.CommandText = string.Format("UPDATE utility_status SET `StatusDetail`=@statusDetail, Status=@status, Version=@ver, SystemIP=@sysIP, SystemName=@sysName, NextRunTime=CURRENT_TIMESTAMP + INTERVAL {1} SECOND WHERE id={0}", id, GetCurrentInterval());
								}
								else
								{
									cmd.CommandText = string.Format("UPDATE utility_status SET `StatusDetail`=@statusDetail, Status=@status, Version=@ver, SystemIP=@sysIP, SystemName=@sysName WHERE id={0}", id);
								}
							}
							else
							{
								if (setNextRunTime == true)
								{
									cmd.CommandText = string.Format("INSERT INTO utility_status (`Module`, `UtilityName`, `Status`, `StatusDetail`, `Version`, `SystemIP`, `SystemName`, `NextRunTime`) VALUES (@module, @utilityName, @status, @statusDetail, @ver, @sysIP, @sysName, CURRENT_TIMESTAMP+INTERVAL {0} SECOND);", GetCurrentInterval());
								}
								else
								{
									cmd.CommandText = "INSERT INTO utility_status (`Module`, `UtilityName`, `Status`, `StatusDetail`, `Version`, `SystemIP`, `SystemName`)                VALUES (@module, @utilityName, @status, @statusDetail, @ver, @sysIP, @sysName);";
								}
							}
						}

						// These parameters are added after the reader is disposed. The lookup
						// parameters stay on the command and supply the INSERT's @module and
						// @utilityName. A true isOk is stored as G, anything else as R.
						cmd.Parameters.AddWithValue("status", isOk ? "G" : "R");
						cmd.Parameters.AddWithValue("statusDetail", statusDetail);
						cmd.Parameters.AddWithValue("ver", ProductVersion);
						cmd.Parameters.AddWithValue("sysIP", MyIpAddress);
						cmd.Parameters.AddWithValue("sysName", MyMachineName);

						cmd.ExecuteNonQuery();
					}

					HasError = false;
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a connection error, is kept rather than thrown, and
				// HasError stays true until a later update succeeds.
				LastException = ex;
				HasError = true;
			}
		}

		public async Task<bool> CheckIfSupportedAsync()
		{
			string checkTableSql = $"SELECT count(*) FROM information_schema.tables WHERE table_schema = '{MySqlHelper.EscapeString(db.MySQLDbName)}' AND table_name = 'utility_status'";

			try
			{
				// Reset first, so a failed check leaves the flag false.
				IsTableAvailable = false;
				if (db == null) { return false; }

				int tableCount = Convert.ToInt32(await MySqlHelper.ExecuteScalarAsync(db.ConnectionString, checkTableSql));

				// True only when exactly one table matches both the schema and the name.
				IsTableAvailable = (tableCount == 1);
			}
			catch (Exception)
			{
				IsTableAvailable = false;
			}

			return IsTableAvailable;
		}

		public async Task UpdateStatusAsync(bool isOk, string statusDetail, bool setNextRunTime = true)
		{
			// dont do anything if no database is available or enabled
			if (IsDbEnabled == false || IsTableAvailable == false) { return; }
			// A helper without a connection string also makes the call a no-op, not just a missing
			// helper.
			if (db?.ConnectionString == null) { return; }

			string sql = "SELECT `ID` FROM utility_status WHERE `UtilityName` = @utilityName AND `Module` = @module";

			try
			{
				// One parameter set serves both the lookup and the UPDATE or INSERT that follows;
				// each of those calls opens its own connection through MySqlHelper.
				var sqlParams = new[] {
					new MySqlParameter("utilityName",  ProductName ) ,
					new MySqlParameter("module", ModuleName),
					new MySqlParameter("status", isOk ? "G" : "R"),
					new MySqlParameter("statusDetail", statusDetail),
					new MySqlParameter("ver", ProductVersion),
					new MySqlParameter("sysIP", MyIpAddress),
					new MySqlParameter("sysName", MyMachineName),
				};

				string sqlCmd;

				// The reader is disposed before the write runs, and sqlCmd is assigned in each of
				// the four branches below.
				using (MySqlDataReader rdr = await MySqlHelper.ExecuteReaderAsync(db.ConnectionString, sql, sqlParams))
				{
					if (rdr.HasRows)
					{
						await rdr.ReadAsync();
						int id = rdr.GetInt32(0);

						if (setNextRunTime == true)
						{
							sqlCmd = string.Format("UPDATE utility_status SET `StatusDetail`=@statusDetail, Status=@status, Version=@ver, SystemIP=@sysIP, SystemName=@sysName, NextRunTime=CURRENT_TIMESTAMP + INTERVAL {1} SECOND WHERE id={0}", id, GetCurrentInterval());
						}
						else
						{
							sqlCmd = string.Format("UPDATE utility_status SET `StatusDetail`=@statusDetail, Status=@status, Version=@ver, SystemIP=@sysIP, SystemName=@sysName WHERE id={0}", id);
						}
					}
					else
					{
						if (setNextRunTime == true)
						{
							sqlCmd = string.Format("INSERT INTO utility_status (`Module`, `UtilityName`, `Status`, `StatusDetail`, `Version`, `SystemIP`, `SystemName`, `NextRunTime`) VALUES (@module, @utilityName, @status, @statusDetail, @ver, @sysIP, @sysName, CURRENT_TIMESTAMP+INTERVAL {0} SECOND);", GetCurrentInterval());
						}
						else
						{
							sqlCmd = "INSERT INTO utility_status (`Module`, `UtilityName`, `Status`, `StatusDetail`, `Version`, `SystemIP`, `SystemName`)                VALUES (@module, @utilityName, @status, @statusDetail, @ver, @sysIP, @sysName);";
						}
					}
				}

				// now insert DB
				await MySqlHelper.ExecuteNonQueryAsync(db.ConnectionString, sqlCmd, sqlParams);
				// Cleared only after the write completes; LastException still holds any earlier
				// failure.
				HasError = false;
			}
			catch (Exception ex)
			{
				LastException = ex;
				HasError = true;
			}
		}
	}
}
