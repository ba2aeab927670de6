/*
 * Decides whether a connecting IP address should be rejected. It checks a locally downloaded
 * blacklist table first, and otherwise uses a score from a 24-hour cache table or a live AbuseIPDB
 * check. When the blacklist is older than the configured interval, it refreshes it in the
 * background by emptying and refilling the table from the API. Lookups and the updater coordinate
 * through the AbuseIPDBSettings table: BLLocked marks the blacklist as being rewritten,
 * LastBLDownloaded spaces out downloads, and SuspendedUntil pauses them after a rate-limit reply.
 * Log, progress and end notifications go to optional caller-supplied delegates.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Threading;
using Galranex.MailServer.Db;
using Galranex.Internet;
using System.Data.SqlClient;

namespace Galranex.MailServer.AbuseIPDB
{
    public class AbuseIPDBDatabases
    {
        /// <summary>
        /// Static, so every instance shares it; InAbuseIPDB holds it for the whole lookup, which
        /// serializes checks and cache writes across threads.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Collects log messages only while a blacklist update runs; it is cleared at the start of
        /// each update and exposed through BLUpdateLog.
        /// </summary>
        private StringBuilder blUpdateLog = new StringBuilder();
        private bool blLoading = false;

        /// <summary>
        /// Static progress counters for the running blacklist insert, shared by all instances:
        /// total rows and rows inserted so far.
        /// </summary>
        public static int BLTotal { get; set; } = 0;
        public static int BLCurrent { get; set; } = 0;
        /// <summary>
        /// Set when a BackgroundWorker cancellation stops the insert loop early; reset at the start
        /// of each update.
        /// </summary>
        public bool Canceled { get; set; } = false;

        public delegate void AddToLogDelegate(string msg);
        public delegate void ReportProgressDelegate(int perc);
        public delegate void UpdateEndedDelegate();

        private readonly string connString;
        private readonly AbuseIPDBSettings settings;

        #region Public Methods

        public AbuseIPDBDatabases.AddToLogDelegate OnAddToLog { get; set; }
        public AbuseIPDBDatabases.ReportProgressDelegate OnReportProgress { get; set; }
        public AbuseIPDBDatabases.UpdateEndedDelegate OnUpdateEnded { get; set; }
        public string BLUpdateLog { get { return blUpdateLog.ToString(); } }

        /// <summary>
        /// Sends every message to the OnAddToLog callback when one is set, and also keeps it in the
        /// update log while a blacklist update is running.
        /// </summary>
        private void AddToLog(string msg)
		{
			OnAddToLog?.Invoke(msg);

			if (blLoading)
			{
			    blUpdateLog.Append(msg + "\r\n");   
			}
		}

		private void ReportProgress(int perc)
		{
		    OnReportProgress?.Invoke(perc);
		}

        private void UpdateEnded()
		{
		    OnUpdateEnded?.Invoke();
		}

        /// <summary>
        /// The UPDATE has no WHERE clause, so it sets the flag on every settings row; while the
        /// flag is set, lookups skip the blacklist table and further updates refuse to start.
        /// </summary>
        private void LockBL(DbConnection conn)
		{
			AddToLog("Locking Blacklist Database.");
			string sql = "UPDATE AbuseIPDBSettings SET BLLocked=1";
			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;
				cmd.ExecuteNonQuery();
			}
		}				

        private void UnlockBL(DbConnection conn)
		{
			AddToLog("Unlocking Blacklist Database.");
			string sql = "UPDATE AbuseIPDBSettings SET BLLocked=0";
			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;
				cmd.ExecuteNonQuery();
			}
		}				

        /// <summary>
        /// Returns true only when the address is listed with a score strictly above
        /// confidenceMinimum. Example: a minimum of 50 and a stored score of 50 give false with
        /// confidenceScore 50, so the caller goes on to the cache and API lookup. A locked table or
        /// an unlisted address also gives false.
        /// </summary>
        private bool InBlackList(DbConnection conn, string ipAddress, int confidenceMinimum, out int confidenceScore)
		{
			confidenceScore = 0;

			if (IsBlacklistDbLocked(conn))
			{
				AddToLog("The blacklist database is currently locked. Will be skipped.");
				return false;
			}
			
			string sql = "SELECT AbuseConfidenceScore FROM AbuseBlackList WHERE IPAddress=@IPAddress";

			object val;

			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;

				DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);

				val = cmd.ExecuteScalar();
			}

			if(val == null || val == DBNull.Value)
				return false;

			confidenceScore = Convert.ToInt32(val);

			return confidenceScore > confidenceMinimum;
		}

		public bool IsBlacklistDbLocked()
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();

			try
			{
				return IsBlacklistDbLocked(conn);
			}
			finally
			{
				conn.Close();
			}
		}

        /// <summary>
        /// ExecuteScalar reads only the first row; no row or a NULL value counts as unlocked, and
        /// anything else is converted to a boolean.
        /// </summary>
        public static bool IsBlacklistDbLocked(DbConnection conn)
        {
            string sql = "SELECT BLLocked FROM AbuseIPDBSettings";
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;

                object val = cmd.ExecuteScalar();

                if (val == null || val == DBNull.Value)
                    return false;

                return Convert.ToBoolean(val);
            }
        }

        /// <summary>
        /// Opens its own connection so callers without an instance can check the flag; the instance
        /// overload above does the same with the stored connection string.
        /// </summary>
        public static bool IsBlacklistDbLocked(string connString)
        {
            DbConnection conn = DbUtils.CreateConnection(connString);
            conn.Open();

            try
            {
                return IsBlacklistDbLocked(conn);
            }
            finally
            {
                conn.Close();
            }
        }

        #region Cached records

        /// <summary>
        /// Counts matching rows; any count above zero means the address is already cached.
        /// </summary>
        private bool CacheRecordExists(DbConnection conn, string ipAddress)
		{
			string sql = "SELECT Count(IPAddress) FROM AbuseCheckResultsCache WHERE IPAddress=@IPAddress";

			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;

				DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);

				object val = cmd.ExecuteScalar();

				if(val == null || val == DBNull.Value)
					return false;

				return Convert.ToInt32(val)>0;
			}
		}

        /// <summary>
        /// CachedAt is stamped in UTC, which matches the UTC comparison in
        /// GetConfidenceScoreFromCache.
        /// </summary>
        private void UpdateCacheRecord(DbConnection conn, CheckResponse resp)
		{
			string sql = "UPDATE AbuseCheckResultsCache SET AbuseConfidenceScore=@AbuseConfidenceScore,TotalReports=@TotalReports,NumDistinctUsers=@NumDistinctUsers,LastReportedAt=@LastReportedAt,CachedAt=@CachedAt WHERE IPAddress=@IPAddress";

			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;

				DbUtils.AddParameter(cmd, "@AbuseConfidenceScore", resp.Data.AbuseConfidenceScore);
				DbUtils.AddParameter(cmd, "@TotalReports", resp.Data.TotalReports);
				DbUtils.AddParameter(cmd, "@NumDistinctUsers", resp.Data.NumDistinctUsers);

				DbUtils.AddParameter(cmd, "@LastReportedAt", resp.Data.LastReportedAt);
				DbUtils.AddParameter(cmd, "@CachedAt", DateTime.UtcNow);
				DbUtils.AddParameter(cmd, "@IPAddress", resp.Data.IPAddress);

				cmd.ExecuteNonQuery();
			}
		}

        private void InsertCacheRecord(DbConnection conn, CheckResponse resp)
		{
			string sql = "INSERT INTO AbuseCheckResultsCache (IPAddress,AbuseConfidenceScore,TotalReports,NumDistinctUsers,LastReportedAt,CachedAt) VALUES (@IPAddress,@AbuseConfidenceScore,@TotalReports,@NumDistinctUsers,@LastReportedAt,@CachedAt)";

			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;

				DbUtils.AddParameter(cmd, "@IPAddress", resp.Data.IPAddress);
				DbUtils.AddParameter(cmd, "@AbuseConfidenceScore", resp.Data.AbuseConfidenceScore);
				DbUtils.AddParameter(cmd, "@TotalReports", resp.Data.TotalReports);
				DbUtils.AddParameter(cmd, "@NumDistinctUsers", resp.Data.NumDistinctUsers);

				DbUtils.AddParameter(cmd, "@LastReportedAt", resp.Data.LastReportedAt);
				DbUtils.AddParameter(cmd, "@CachedAt", DateTime.UtcNow);

				cmd.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// Check-then-write upsert keyed on the IP address. It is reached only from InAbuseIPDB
        /// under its lock, so two threads do not insert the same address at once.
        /// </summary>
        private void AddToCache(DbConnection conn, CheckResponse resp)
		{
			if(CacheRecordExists(conn, resp.Data.IPAddress))
				UpdateCacheRecord(conn, resp);
			else
				InsertCacheRecord(conn, resp);
		}

		/// <summary>
		/// Clears the blacklist lock flag before deleting. It then removes cache rows older than
		/// the given number of days and returns how many were deleted; with the default 7, anything
		/// cached before UTC now minus 7 days is removed.
		/// </summary>
		public int CleanUpAbuseCheckResultsCache(int days = 7)
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();

			try
			{
				UnlockBL(conn);

				string sql = "DELETE FROM AbuseCheckResultsCache WHERE CachedAt<@CachedAtThreshold";
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = sql;
					DbUtils.AddParameter(cmd, "@CachedAtThreshold", DateTime.UtcNow.AddDays(-1 * days));

					return cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				conn.Close();
			}
		}

		#endregion Cached records

		#region Blacklist

		/// <summary>
		/// On SQL Server the table is truncated and its identity reseeded to 1; other providers
		/// fall back to deleting every row.
		/// </summary>
		private void CleanBlacklistDatabase(DbConnection conn)
		{
			//delete all rows
			string sql;

			if(conn is SqlConnection)
				sql = "TRUNCATE TABLE AbuseBlacklist; DBCC CHECKIDENT (AbuseBlacklist, RESEED, 1)";
			else
				sql = "DELETE FROM AbuseBlacklist";

			using(DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;
				cmd.ExecuteNonQuery();
			}			
		}

        /// <summary>
        /// Resetting the download date afterwards makes BlacklistIsUpToDate false, so the next
        /// lookup starts a fresh download.
        /// </summary>
        public void CleanBlacklistDatabase()
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();

			try
			{
				UnlockBL(conn);
				CleanBlacklistDatabase(conn);
				ResetBLUpdateDate(conn);
			}
			finally
			{
				conn.Close();
			}
		}

		#endregion Blacklist

		#region Main functions

		/// <summary>
		/// Returns the cached score if it was cached less than 24 hours ago, else -1. Example: a
		/// CachedAt of 10:00 UTC stays valid until 10:00 UTC the next day. A stored score of 0 is
		/// returned as 0, which is why the miss marker is negative.
		/// </summary>
		private int GetConfidenceScoreFromCache(DbConnection conn, string ipAddress)
		{
			string sql = "SELECT AbuseConfidenceScore,CachedAt FROM AbuseCheckResultsCache WHERE IPAddress=@IPAddress";

			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;

				DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);

				DbDataReader rdr = cmd.ExecuteReader();

				try
				{

					if (rdr.Read())
					{
						int retVal = Convert.ToInt32(rdr["AbuseConfidenceScore"]);    //confidence score of abuse for this IP

						DateTime cacheExpirationDate = Convert.ToDateTime(rdr["CachedAt"]).AddHours(24);   //cache is 24 hours

						if (cacheExpirationDate > DateTime.UtcNow)
						{
						    //not expired
						    return retVal;
						}
					}

					//it wasn't in the cache or it was expired
					//will need to fetch it from the API
					return -1;
				}
				finally
				{
					rdr.Close();
				}
			}	
		}

        /// <summary>
        /// Returns the score, or -2 when the API reply had errors or no data, or the call threw. A
        /// -1 from the cache lookup only signals a miss and leads to an API call.
        /// </summary>
        private int GetAbuseConfidenceScore(DbConnection conn, string ipAddress)
		{	
			int confidenceScore = GetConfidenceScoreFromCache(conn, ipAddress);

			if (confidenceScore > -1)
			{
				//value was cached and it was not expired
				return confidenceScore;
			}

			//it wasn't cached or it was expired
			//query the database for the ipAddress info
			try
			{
				CheckResponse resp = AbuseIPDBAPI.GetCheckResponse(settings.APIKey, ipAddress, 90);  //only get the check response records added in the last 90 days

				//resp could have returned with errors
				if (resp.Errors != null && resp.Errors.Count > 0)
				{
					// Only the first error becomes the exception message; the catch below logs it
					// and maps it to -2.
					throw new Exception(resp.Errors[0].ErrorString);
				}

				//no errors:
				if (resp.Data != null)
				{
					//add this info to the database for the next time it's requested
					//within the next 24 h.
					AddToCache(conn, resp);

					return resp.Data.AbuseConfidenceScore;
				}

				//else, ignore this one
				return -2;
			}
			catch (Exception ex)
			{
				AddToLog("Error retrieving CheckResponse object from AbuseIPDb: " + ex.Message);
				return -2;
			}
		}

		/// <summary>
		/// Compares local time with LastBLDownloaded plus DownloadInterval hours. Example: a
		/// download at 08:00 with an interval of 24 stays current until 08:00 the next day, while
		/// the 1900 reset date makes it stale.
		/// </summary>
		private bool BlacklistIsUpToDate()
		{
			return DateTime.Now < settings.LastBLDownloaded.AddHours(settings.DownloadInterval);
		}

		/// <summary>
		/// Returns true when the address should be rejected and false to accept it. confidenceScore
		/// carries the deciding score: 0 for local addresses and -2 when the API lookup failed.
		/// </summary>
		public bool InAbuseIPDB(string ipAddress, out int confidenceScore)
		{
			//lock locks double usage in a multithreaded application
			//only one thread will be able to enter
			//the others will wait while this one is in the code
			//(not process...only the code).
			lock(locker)
			{
				//init
				confidenceScore = 0;

				if (CIDRProcessor.IsLocalAddress(ipAddress))
				{
				    AddToLog("IP address " + ipAddress + " is local.  Accepting.");
				    return false;
				}
								
				// The refresh runs on its own thread while this lookup continues against the table
				// as it is; while the refresh holds BLLocked, InBlackList skips the table and the
				// lookup falls through to the cache or API.
				if (settings.UseBlacklist && settings.SuspendedUntil < DateTime.Now && !BlacklistIsUpToDate())
				{
					//update silently in the background
					//no need to wait for it to end
					UpdateBlackListDbAsync();
				}

				DbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();

				try
				{
					if (settings.UseBlacklist && InBlackList(conn, ipAddress, settings.ConfidenceMinimum, out confidenceScore))
					{
						if (confidenceScore > settings.ConfidenceMinimum)
						{
							AddToLog(ipAddress + " is in Abuse blacklist database. Rejecting.");
							return true;
						}
						else
						{
							AddToLog(string.Format("{0} is in Abuse blacklist database. {1}<{2}. Accepting.", ipAddress, confidenceScore, settings.ConfidenceMinimum));
							return false;
						}
					}

					//not in the blacklist or the blacklist is not implemented

					//get the confidence score from the API
					confidenceScore = GetAbuseConfidenceScore(conn, ipAddress);    //will add to cache if necessary

					// A failed API lookup accepts the address rather than rejecting it.
					if (confidenceScore == -2)
					{
						AddToLog("abuseIPDB result: Error retrieving confidence score for " + ipAddress + ".  Ignoring.");
						return false;
					}

					//compare the confidenceScore to the settings passed:
					if (confidenceScore > settings.ConfidenceMinimum)
					{
						AddToLog(string.Format("{0} abuseIPDB result: Confidence score {1}.  Rejecting.", ipAddress, confidenceScore));
						return true;
					}

					AddToLog(string.Format("{0} abuseIPDB result: Confidence score {1}<{2}.  Accepting.", ipAddress, confidenceScore, settings.ConfidenceMinimum));
					return false;
				}
				finally
				{
					conn.Close();
				}
			}
		}

        // Reporting is an action performed on the API. There is no need to lock


		public void ReportAddress(string ipAddress, string categories, string comment)
		{
			// Local addresses are never sent to the API. Any API error or exception below is
			// logged, not thrown, so the caller gets no failure signal.
			if(CIDRProcessor.IsLocalAddress(ipAddress))
			{
				AddToLog("IP address " + ipAddress + " is local. Cannot be reported.");
				return;
			}
			
            try
            {
                ReportResponse resp = AbuseIPDBAPI.ReportAddress(settings.APIKey, ipAddress, categories, comment);

                //resp could have returned with errors
                if (resp.Errors != null && resp.Errors.Count > 0)
                {
                    throw new Exception(resp.Errors[0].ErrorString);
                }

                //no errors:
                AddToLog("Address " + ipAddress + " has been reported to AbuseIPDB");
                return;
            }
            catch (Exception ex)
            {
                AddToLog("Error reporting " + ipAddress + " to AbuseIPDB: " + ex.Message);
                return;
            }
        }

		#endregion Main functions


		#region Updating methods

		/// <summary>
		/// Starts UpdateBlackListDb on a new lowest-priority thread and returns at once; that
		/// method logs update errors instead of throwing them.
		/// </summary>
		public void UpdateBlackListDbAsync()
		{
			Thread BLUpdateThread = new Thread(UpdateBlackListDb) {Priority = ThreadPriority.Lowest};
			BLUpdateThread.Start();
		}

		/// <summary>
		/// Stamped in local time, matching the DateTime.Now comparison in BlacklistIsUpToDate.
		/// </summary>
		private void UpdateBLUpdateDate(DbConnection conn)
		{
			string sql = "UPDATE AbuseIPDBSettings SET LastBLDownloaded=@LastBLDownloaded";

			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;
				cmd.Parameters.Clear();
				DbUtils.AddParameter(cmd, "@LastBLDownloaded", DateTime.Now);
				cmd.ExecuteNonQuery();
			}
		}			

        /// <summary>
        /// A 1900 date puts the last download far in the past, so BlacklistIsUpToDate reports the
        /// blacklist as stale.
        /// </summary>
        public void ResetBLUpdateDate(DbConnection conn)
		{
			string sql = "UPDATE AbuseIPDBSettings SET LastBLDownloaded=@LastBLDownloaded";

			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;

				DbUtils.AddParameter(cmd, "@LastBLDownloaded", new DateTime(1900, 1, 1));

				cmd.ExecuteNonQuery();
			}
		}			

        public void ResetBLUpdateDate()
        {
            DbConnection conn = DbUtils.CreateConnection(connString);
            conn.Open();

            try
            {
                ResetBLUpdateDate(conn);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Postpones downloads for 12 hours from now in local time; UpdateBlackListDb,
        /// UpdateBlackListDbFromWorker and InAbuseIPDB compare SuspendedUntil against DateTime.Now.
        /// </summary>
        void SuspendUpdate(DbConnection conn)
		{
			string sql = "UPDATE AbuseIPDBSettings SET SuspendedUntil=@SuspendedUntil";

			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;

				DbUtils.AddParameter(cmd, "@SuspendedUntil", DateTime.Now.AddHours(12)); 
				cmd.ExecuteNonQuery();
			}
		}

		#region Main methods

		/// <summary>
		/// Runs one full blacklist refresh on the calling thread. It refuses if the table is
		/// locked, then stamps the download date, fetches, handles errors, sets BLLocked, empties
		/// the table, inserts each row, stamps again and unlocks. Because the first stamp comes
		/// before the fetch, a failed download still postpones the next attempt by DownloadInterval
		/// hours. BLLocked is cleared in the finally block even when inserting fails.
		/// </summary>
		private void DoBlacklistUpdate(BackgroundWorker worker)
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();

			blLoading = true;

			blUpdateLog.Length = 0;

			try
			{
				Canceled = false;

				if (IsBlacklistDbLocked(conn))
				{
				    AddToLog("The database is currently locked and cannot be updated.");
				    UpdateEnded();
				    return;
				}

				AddToLog("Updating blacklist database");

				//To avoid other thread entering the update database method at the same time
				//and also not be skipped as with the locking,
				//store the last downloaded time right away.
				UpdateBLUpdateDate(conn);

				BlackListResponse resp = AbuseIPDBAPI.GetBlackListResponse(settings.APIKey, settings.ConfidenceMinimum);
				if (resp == null)
				{
				    throw new Exception("Error retrieving blacklist database");
				}

				if (resp.Errors != null && resp.Errors.Count > 0)
				{
				    // Status 429 means the request limit was hit: updates are suspended for 12
				    // hours and lookups keep using the current table.
				    if (resp.Errors[0].Status == 429)
				    {
				        SuspendUpdate(conn); // Limit exceeded
				        throw new Exception("Limit exceeded.  Suspending updates for 12 hours. Checking will be performed against existing database.");
				    }
				    else
				    {
				        throw new Exception(resp.Errors[0].ErrorString);
				    }
				}

				if (resp.AbuseData == null)
				{
				    throw new Exception("There was a problem retrieving the data.  Will try later.");
				}
				
				LockBL(conn);					

				try
				{
					// An empty list returns before the table is cleared, so the previous blacklist
					// stays in place; the finally block still unlocks.
					if (resp.AbuseData.Count == 0)
					{
					    AddToLog("There are no entries to insert to the database");
					    UpdateEnded();
					    return;
					}
					AddToLog(string.Format("Adding {0} IP addresses to the blacklist database", resp.AbuseData.Count));

					BLTotal = resp.AbuseData.Count;
					BLCurrent = 0;
					int perc = 0;
					int newPerc;

					CleanBlacklistDatabase(conn); 
					
					//clean the existing data, so that
					//we don't have more than a days' worth
					//of IP addresses in the database.
					//Remove all auto-increments from the database table.

					string sql = "INSERT INTO AbuseBlacklist (IPAddress,AbuseConfidenceScore,LastReportedAt) VALUES (@IPAddress,@AbuseConfidenceScore,@LastReportedAt)";

					using (DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = sql;

						ReportProgress(perc);

						foreach(DataItem da in resp.AbuseData)
						{
							cmd.Parameters.Clear();

							DbUtils.AddParameter(cmd, "@IPAddress", da.IPAddress);
							DbUtils.AddParameter(cmd, "@AbuseConfidenceScore", da.AbuseConfidenceScore);
							DbUtils.AddParameter(cmd, "@LastReportedAt", da.LastReportedAt);

							cmd.ExecuteNonQuery();

							// BLCurrent is read before it is incremented, so the first row reports
							// 0. Example: with 200 rows, 100*2/200 = 1, so the percentage rises by
							// one every two rows. Each change goes to the delegate, the worker and
							// the update log.
							newPerc = 100 * BLCurrent / BLTotal;

							if (newPerc != perc)
							{
								perc = newPerc;
								ReportProgress(perc);

								if (worker != null && worker.WorkerReportsProgress)
								{
								    worker.ReportProgress(perc);
								}

								blUpdateLog.Append(perc + "%");
							}


							BLCurrent++;

							if (worker != null && worker.WorkerSupportsCancellation)
							{
								// On cancellation the rows already inserted stay and the rest are
								// skipped; the download date is still stamped below.
								if (worker.CancellationPending)
								{
									Canceled = true;
									break;
								}
							}
						}
					}

					UpdateBLUpdateDate(conn);
					
				}
				finally
				{
					UnlockBL(conn);
				}				

				UpdateEnded();
			}
			finally
			{
				blLoading = false;
				conn.Close();
			}
		}

		/// <summary>
		/// For a BackgroundWorker: a suspension throws instead of being logged, and errors from
		/// DoBlacklistUpdate propagate to the worker. The worker's own progress and cancellation
		/// flags decide whether those features are used.
		/// </summary>
		public void UpdateBlackListDbFromWorker(BackgroundWorker worker)
		{
			if (settings.SuspendedUntil > DateTime.Now)
			    throw new Exception("Updates are suspended until " + settings.SuspendedUntil.ToString());
			
			DoBlacklistUpdate(worker);
		}


        /// <summary>
        /// Appends a timestamped line to a fixed log file only when that file already exists; the
        /// file is never created here.
        /// </summary>
        private void AddToUpdateLog(string str)
        {
            string fname = "c:/temp/BLUpdate.log";

            if (File.Exists(fname))
            {
                using (StreamWriter wr = new StreamWriter(fname, true))
                {
                    wr.WriteLine(string.Format("{0} - {1}", DateTime.Now, str));
                }
            }
        }

		/// <summary>
		/// Entry point for the background thread. Disabled or suspended updates return early but
		/// still signal UpdateEnded, and exceptions from the update are logged rather than thrown.
		/// </summary>
		public void UpdateBlackListDb()
		{
			if (!settings.Enabled || !settings.UseBlacklist)
			{
			    UpdateEnded();
			    return;
			}

			if (settings.SuspendedUntil > DateTime.Now)
			{ 
				AddToLog("Updates are suspended until " + settings.SuspendedUntil.ToString());
				UpdateEnded();
				return;
			}

			try
			{
                AddToUpdateLog("Update started");

                DoBlacklistUpdate(null);

                AddToUpdateLog("Update ended");
            }
			catch(Exception ex)
			{
				AddToLog("Error updating the blacklist database: " + ex.Message);
			}			
		}	
		
		#endregion Main methods

		#endregion Updating methods

		#endregion Public Methods

		#region constructor

		/// <summary>
		/// The settings are loaded from the same connection string that the lookups use.
		/// </summary>
		public AbuseIPDBDatabases(string connString)
		{
			this.connString = connString;
			settings = new AbuseIPDBSettings(connString);
		}

		#endregion constructor
	}
}
