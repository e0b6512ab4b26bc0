/*
 * Wraps a MySQL database for a headshot importer. It fills shared Globals lists with hubs, bins
 * and events, reads contests, offices, areas and parties, and searches candidates with a series of
 * ever looser name patterns. It also stores image files as media rows linked to a candidate. One
 * connection and one command are shared by the instance methods: most open with Connect and close
 * with Disconnect, while those called with bDoConnect false expect the caller to hold the
 * connection open and leave it open. Candidate searches join a fixed SELECT text, the event filter
 * from Globals.EventsSelected, a party filter and LIKE patterns bound through addParam, then read
 * rows through loadMatchingDBCandidates and getCandMatchFromReader. Init must run first, because
 * it creates the connection and command that the other instance methods use.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;


namespace HeadshotsImporter
{
	/// <summary>
	/// Inited reports the outcome of the last Init; the instance methods rely on the connection and
	/// command that Init creates.
	/// </summary>
	public class DBSupport
	{
		/// <summary>
		/// Format for EventInfo.Date; a NULL event date comes out as "0001-01-01".
		/// </summary>
		private const String DATEFMT = "yyyy-MM-dd";

		/// <summary>
		/// Created by Init and shared by every instance method. Connect opens it only when it is
		/// not already open, so calls made with bDoConnect false run inside the caller's session.
		/// </summary>
		private MySqlConnection m_dbConn;
		/// <summary>
		/// Shared command: each method overwrites CommandText, and the candidate searches rebuild
		/// its Parameters through addParam, so values bound for one query hold only until the next
		/// call. InsertCandidateMedia and InsertGenericHeadshot use commands of their own instead.
		/// </summary>
		private MySqlCommand m_dbCommand;
		/// <summary>
		/// Set to true only after Init has opened and closed a test connection.
		/// </summary>
		private bool m_bInited;

		/// <summary>
		/// getCandMatchFromReader reads this column order by position: ID, names, party short name,
		/// party feed char, media ID, media name, choice ID, contest ID. The LEFT JOINs keep
		/// candidates that have no choice, party or media, with those columns NULL. The trailing
		/// space lets a join or WHERE follow directly.
		/// </summary>
		private const String CND_SELECT = "SELECT c.ID, c.firstName, c.lastName, p.nameShort, p.datafeedChar, c.headshotMediaID, m.name as mediaName, ch.ID as choiceID, ch.contestID FROM elc_candidate c LEFT JOIN elc_choice ch ON ch.candidateID = c.ID LEFT JOIN elc_party p ON c.partyID = p.ID LEFT JOIN media m ON c.headshotMediaID = m.ID ";
		/// <summary>
		/// Adds the computed fullName as a tenth column. The name searches test it in HAVING,
		/// because MySQL does not let a WHERE clause refer to a select alias.
		/// </summary>
		private const String CND_SELECT_FULLNAME = "SELECT c.ID, c.firstName, c.lastName, p.nameShort, p.datafeedChar, c.headshotMediaID, m.name as mediaName, ch.ID as choiceID, ch.contestID, CONCAT(c.firstName, ' ', c.lastName) fullName FROM elc_candidate c LEFT JOIN elc_choice ch ON ch.candidateID = c.ID LEFT JOIN elc_party p ON c.partyID = p.ID LEFT JOIN media m ON c.headshotMediaID = m.ID ";
		private const String CND_SELECT_SIMPLE = "SELECT c.ID, c.firstName, c.lastName, p.nameShort, p.datafeedChar, c.headshotMediaID, m.name as mediaName, ch.ID as choiceID, ch.contestID, CONCAT(c.firstName, ' ', c.lastName) fullName FROM elc_candidate c LEFT JOIN elc_choice ch ON ch.candidateID = c.ID LEFT JOIN elc_party p ON c.partyID = p.ID LEFT JOIN media m ON c.headshotMediaID = m.ID ";
		/// <summary>
		/// Supplies the alias t that getEventsQuery filters on. Callers add it exactly when
		/// Globals.EventsSelected is non-empty, which is the same condition under which
		/// getEventsQuery returns text.
		/// </summary>
		private const String CND_JOIN_CONTESTS = "LEFT JOIN elc_contest t ON ch.contestID = t.ID ";
		/// <summary>
		/// Split characters for GetMatchCandsMultiNames: hyphen, space, apostrophe, period, comma
		/// and question mark.
		/// </summary>
		private char[] m_acSeps = {'-',' ','\'','.',',','?'};

		// ==============================================================================
		public bool Init(ref String strErrMsg)
		{
			String strConnection;

			m_bInited = false;

			// Every setting comes from Globals, so Init has to run again after any of them
			// changes.
			strConnection = "data source=" + Globals.MySQLServer + ";user id=" + Globals.MySQLUserid + ";password=" + Globals.MySQLPassword
							+ ";database=" + Globals.MySQLSchema + ";port=" + Globals.MySQLPort + ";Connect Timeout=" + Globals.MySQLTimeout + ";";

			try
			{
				m_dbConn = new MySqlConnection(strConnection);
				m_dbCommand = new MySqlCommand();
				m_dbCommand.CommandType = CommandType.Text;
				m_dbCommand.Connection = m_dbConn;
			}
			catch (Exception exp)
			{
				strErrMsg = "DbSupport::Init failed. Reason: " + exp.Message;
			}

			try
			{
				// Opening and then closing right away only tests that the server can be reached;
				// the other methods reopen through Connect when they need it.
				m_dbConn.Open();
				m_dbConn.Close();
				m_bInited = true;
			}
			catch (Exception exp)
			{
				strErrMsg = "DbSupport::Init - Connection failed. Reason: " + exp.Message;
			}

			// False with strErrMsg set when either step failed; on success strErrMsg is left as
			// the caller passed it.
			return m_bInited;
		}

		// ==============================================================================
		public bool Inited
		{
			get { return m_bInited; }
		}

		// ==============================================================================
		public bool Connect()
		{
			// An already open connection is reused as is, which lets methods called with
			// bDoConnect false run inside a caller's session.
			if( m_dbConn.State != System.Data.ConnectionState.Open )
			{
				try
				{
					m_dbConn.Open();
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogError( "DbSupport::Connect(): Error connecting to the server: "+ exp.Message );
					return false;
				}
			}

			try
			{
				// For Character Sets: https://dev.mysql.com/doc/refman/5.7/en/charset-unicode-sets.html
				m_dbCommand.CommandText = "SET NAMES 'utf8mb4';";
				// Runs on the shared command without touching its Parameters. Parameters that a
				// search bound before calling Connect are still there when its own query replaces
				// this CommandText.
				m_dbCommand.ExecuteNonQuery();
			}
			catch( Exception exp )
			{
				// A charset failure is only a warning, and Connect still returns true.
				BLSoft.ErrorLog.LogWarning( "DbSupport::Connect(): Unable to set default character set to UTF8. Reason: " + exp.Message );
			}

			return true;
		}

		// ==============================================================================
		public bool Disconnect()
		{
			try
			{
				// Close is attempted whether or not the connection is open; a failure is logged
				// and reported as false.
				m_dbConn.Close();
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogError( "DbSupport::Disconnect(): Error disconnecting to the server: " + exp.Message );
				return false;
			}

			return true;
		}

		// ==============================================================================
		public static bool Connect( MySqlConnection dbConn, ref MySqlCommand dbCmd )
		{
			// Unlike the instance Connect, this calls Open without checking State, so an already
			// open connection ends in a logged error and false.
			try
			{
				dbConn.Open();
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogError( "DbSupport::Connect(): Error connecting to the server: " + exp.Message );
				return false;
			}

			// A null command is created here and handed back through ref; an existing command is
			// only attached to dbConn.
			if (dbCmd == null)
			{
				dbCmd = new MySqlCommand();
			}
			dbCmd.Connection = dbConn;

			try
			{
				// Sets the session to 'utf8', while the instance Connect asks for 'utf8mb4'.
				dbCmd.CommandText = "SET NAMES 'utf8';";
				dbCmd.ExecuteNonQuery();
			}
			catch (Exception exp)
			{
				BLSoft.ErrorLog.LogWarning("DbSupport::Connect(): Unable to set default character set to UTF8. Reason: " + exp.Message);
			}


			return true;
		}

		// ==============================================================================
		public static bool Disconnect( MySqlConnection dbConn )
		{
			try
			{
				dbConn.Close();
			}
			catch ( Exception exp )
			{
				BLSoft.ErrorLog.LogError( "DbSupport::Disconnect(): Error disconnecting to the server: " + exp.Message );
				return false;
			}

			return true;
		}

		// ==============================================================================
		public void GetContentGroups( )
		{
			HubInfo objHub;

			// The list is rebuilt from scratch: "<Global>" with ID 0 always comes first, then the
			// hubs in name order.
			Globals.LstHubs.Clear( );
			objHub = new HubInfo();
			objHub.ID = 0;
			objHub.Name = "<Global>";
			Globals.LstHubs.Add( objHub );
			// When nothing is selected, "<Global>" becomes the selection, until the loop below
			// finds the hub of a saved name.
			if( Globals.HubSelected == null )
			{
				Globals.HubSelected = objHub;
				if( String.IsNullOrEmpty( Globals.HubSelectedName ) ) { Globals.HubSelectedName = objHub.Name; }
			}

			// When the connection can't be opened, the list holds only "<Global>".
			if( Connect( ) )
			{
				try
				{
					m_dbCommand.CommandText = "SELECT ID, hub_name FROM sr_users_hub ORDER BY hub_name ASC";
					using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
					{
						if( myData.HasRows )
						{
							while( myData.Read( ) )
							{
								objHub = new HubInfo( );
								objHub.ID = myData.GetInt32( 0 );
								// A NULL hub name becomes an empty string, which can only match an
								// empty saved name.
								objHub.Name = myData.IsDBNull( 1 ) ? "" : myData.GetString( 1 );
								Globals.LstHubs.Add( objHub );

								// Only a selection still at ID 0 is replaced, so when two hubs
								// share the saved name, the one read first is selected.
								if( Globals.HubSelected.ID == 0 && Globals.HubSelectedName.Equals( objHub.Name ) )
								{
									Globals.HubSelected = objHub;
								}
							}
						}
						myData.Close( );
					}
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogError( "DbSupport::GetContentGroups() failed. Reason: " + exp.Message );
				}
				Disconnect( );
			}
		}

		// ==============================================================================
		public void GetBins( HubInfo objHub, bool bAddBinNone=false )
		{
			String strWhereHubSql;
			BinInfo objBin;

			// Cleared even when the connection later fails, so a failed read leaves at most the
			// "<None>" entry.
			Globals.LstBins.Clear( );
			if( bAddBinNone )
			{
				objBin = new BinInfo();
				objBin.ID = 0;
				objBin.Name = "<None>";
				Globals.LstBins.Add( objBin );
			}

			if( Connect( ) )
			{
				try
				{
					// A null hub or hub ID 0 adds no WHERE, so the bins of every hub are listed.
					strWhereHubSql = getWhereHubSql( objHub );
					m_dbCommand.CommandText = "SELECT ID, name, broadcastName FROM media_bin " + strWhereHubSql + " ORDER BY name ASC";
					using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
					{
						if( myData.HasRows )
						{
							while( myData.Read( ) )
							{
								objBin = new BinInfo( );
                                
								// The running index walks the SELECT list in order: ID, name,
								// broadcastName.
								int i = 0;
								objBin.ID = myData.GetInt32( i++ );
								// Bin ID 1 is listed only when Globals.AllowGeneralBin is set;
								// otherwise the row is read and dropped.
								if (objBin.ID != 1 || Globals.AllowGeneralBin)
								{
									objBin.Name = myData.IsDBNull(i) ? "" : myData.GetString(i);
									i++;
									objBin.BroadcastName = myData.IsDBNull(i) ? "" : myData.GetString(i);
									Globals.LstBins.Add(objBin);
								}
							}
						}
						myData.Close( );
					}
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogError( "DbSupport::GetBins() failed. Reason: " + exp.Message );
				}
				Disconnect( );
			}
		}

		// ==============================================================================
		public bool CreateBin( HubInfo objHub, BinInfo objNewBin, ref String strErrMsg )
		{
			bool bSuccess = false;
			if( Connect( ) )
			{
				try
				{
					m_dbCommand.CommandText = "INSERT INTO media_bin (name, broadcastName, hubID) VALUES (@name, @broadcastName, @hubID)";
					// Clears parameters left on the shared command by earlier calls, so only these
					// three are sent.
					m_dbCommand.Parameters.Clear( );
					m_dbCommand.Parameters.AddWithValue( "name", objNewBin.Name );
					m_dbCommand.Parameters.AddWithValue("broadcastName", objNewBin.BroadcastName);
					// A hub ID of 0, the "<Global>" entry, stores NULL for hubID rather than 0.
					if( objHub.ID > 0 )
					{
						m_dbCommand.Parameters.AddWithValue( "hubID", objHub.ID );
					}
					else
					{
						m_dbCommand.Parameters.AddWithValue( "hubID", null);
					}

					m_dbCommand.ExecuteNonQuery( );
					// The new row's auto-increment key is written back into objNewBin, so the
					// caller can use the bin at once.
					objNewBin.ID = (int)m_dbCommand.LastInsertedId;
					bSuccess = true;
				}
				catch (Exception exp)
				{
					// The caller gets the raw exception message, while the log gets the prefixed
					// one.
					strErrMsg = exp.Message;
					BLSoft.ErrorLog.LogError("CreateBin::CreateBin() failed. Reason: " + exp.Message);
				}
				Disconnect( );
			}
			else
			{
				strErrMsg = "Unable to connect to database.";
			}

			return bSuccess;
		}

		// ==============================================================================
		public void GetEvents( HubInfo objHub, bool bAddAllEvents=false )
		{
			String strWhereHubSql;
			EventInfo objEvent;

			Globals.LstEvents.Clear( );

			if( Connect( ) )
			{
				try
				{
					strWhereHubSql = getWhereHubSql( objHub );
					// Newest events come first.
					m_dbCommand.CommandText = "SELECT ID, date, name FROM elc_event " + strWhereHubSql + " ORDER BY date DESC";
					using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
					{
						if( myData.HasRows )
						{
							while( myData.Read( ) )
							{
								objEvent = new EventInfo();
								objEvent.ID = myData.GetInt32( 0 );
								// A NULL date becomes DateTime.MinValue, so Date reads
								// "0001-01-01".
								DateTime dtEvt = myData.IsDBNull( 1 ) ? DateTime.MinValue : myData.GetDateTime( 1 );
								objEvent.Date = dtEvt.ToString( DATEFMT );
								objEvent.Description = myData.IsDBNull( 2 ) ? "" : myData.GetString( 2 );
								Globals.LstEvents.Add( objEvent );
							}
						}
						myData.Close( );
					}
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogError( "DbSupport::GetEvents() failed. Reason: " + exp.Message );
				}
				Disconnect( );
			}

			// The "<All Events>" entry has ID 0 and no Date. It goes on top only when at least one
			// event loaded, so a failed or empty read leaves the list empty.
			if( bAddAllEvents && Globals.LstEvents.Count > 0 )
			{
				objEvent = new EventInfo();
				objEvent.ID = 0;
				objEvent.Description = "<All Events>";
				Globals.LstEvents.Insert( 0, objEvent );
			}
		}

		// ==============================================================================
		public List<ContestInfo> GetContests( EventInfo objEvent )
		{
			List<ContestInfo> lstContests = new List<ContestInfo>( );
			// Tracks whether this call opened the connection. Only a connection opened here is
			// closed at the end, so the method can run inside another method's session.
			bool bDisconnect = false;

			if( m_dbConn.State != System.Data.ConnectionState.Open )
			{
				// If Connect fails, the query still runs; its exception is logged and an empty
				// list is returned.
				if( Connect( ) )
				{
					bDisconnect = true;
				}
			}

			try
			{
				String strQuery = "SELECT c.ID, c.officeID, c.areaID, c.datafeedID, c.datafeedChar, c.pollsTotal, c.pollsReported FROM elc_contest c";
				// A null event or event ID 0 ("<All Events>") drops the filter, so every contest
				// loads, in ID order.
				if( objEvent != null && objEvent.ID > 0 )
				{
					strQuery += String.Format( " WHERE (c.eventID = {0})", objEvent.ID );
				}

				m_dbCommand.CommandText = strQuery + " ORDER BY c.ID ASC";
				using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
				{
					if( myData.HasRows )
					{
						while( myData.Read( ) )
						{
							ContestInfo objContest = new ContestInfo();

							objContest.ID = myData.GetInt32( 0 );
							objContest.officeID = myData.IsDBNull( 1 ) ? 0 : myData.GetInt32( 1 );
							objContest.areaID = myData.IsDBNull( 2 ) ? 0 : myData.GetInt32( 2 );
							objContest.datafeedID = myData.IsDBNull( 3 ) ? 0 : myData.GetInt32( 3 );
							objContest.datafeedStringID = myData.IsDBNull( 4 ) ? "" : myData.GetString( 4 );
							// Poll counts are read as unsigned 32-bit values; NULL becomes 0.
							objContest.pollsTotal = myData.IsDBNull( 5 ) ? 0 : myData.GetUInt32( 5 );
							objContest.pollsReported = myData.IsDBNull( 6 ) ? 0 : myData.GetUInt32( 6 );

							lstContests.Add( objContest );
						}
					}

					myData.Close( );
				}
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogError( "DbSupport::GetContests(Event) failed. Reason: " + exp.Message );
			}

			if( bDisconnect )
			{
				Disconnect( );
			}

			return lstContests;
		}

		// ==============================================================================
		public List<ContestInfo> GetContests( List<int> lstContestIDs )
		{
			// Null or empty input returns null, not an empty list. A connection failure, by
			// contrast, returns an empty list.
			if( lstContestIDs == null || lstContestIDs.Count < 1 )
			{
				return null;
			}

			List<ContestInfo> lstContests = new List<ContestInfo>();
			if( Connect( ) )
			{
				// For example, IDs 3, 7 and 9 become "(3,7,9)" for the IN clause.
				String strIDCmds = makeIDListCmdSet( lstContestIDs );

				// The read runs inside a transaction. It is committed after the reader closes, or
				// rolled back if anything throws.
				using( MySqlTransaction myTrans = m_dbConn.BeginTransaction( ) )
				{
					try
					{
						String strQuery = 
@"SELECT
										c.ID, c.eventID, c.officeID, c.areaID, c.datafeedID, c.datafeedChar,
										a.name, a.nameShort, o.name
									FROM elc_contest c
									LEFT JOIN elc_area a ON (c.areaID = a.ID)
									LEFT JOIN elc_office o ON (c.officeID = o.ID)";

						strQuery += "  WHERE (c.ID IN " + strIDCmds + ")";
						m_dbCommand.CommandText = strQuery;
						using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
						{
							if( myData.HasRows )
							{
								while( myData.Read( ) )
								{
									ContestInfo objContest = new ContestInfo( );
									// Columns are read with a running index. Each branch must
									// advance it by the same count so that o.name is read at index
									// 8.
									int i = 0;

									objContest.ID = myData.GetInt32( i++ );
									objContest.eventID = myData.IsDBNull( i ) ? 0 : myData.GetInt32( i );
									i++;
									objContest.officeID = myData.IsDBNull( i ) ? 0 : myData.GetInt32( i );
									i++;
									objContest.areaID = myData.IsDBNull( i ) ? 0 : myData.GetInt32( i );
									i++;
									objContest.datafeedID = myData.IsDBNull( i ) ? 0 : myData.GetInt32( i );
									i++;
									objContest.datafeedStringID = myData.IsDBNull( i ) ? "" : myData.GetString( i );
									i++;
									if( objContest.areaID > 0 )
									{
										// AreaNum prefers the contest's datafeedChar, then a
										// positive datafeedID, then the area ID. For example, an
										// empty datafeedChar with datafeedID 0 and areaID 12 gives
										// "12".
										objContest.Area = new Area( ) { ID = objContest.areaID, AreaNum = objContest.datafeedStringID };
										if( String.IsNullOrEmpty( objContest.Area.AreaNum ) )
										{
											objContest.Area.AreaNum = objContest.datafeedID > 0 ? objContest.datafeedID.ToString() : objContest.areaID.ToString();
										}
										objContest.Area.name = myData.IsDBNull( i ) ? "" : myData.GetString( i );
										i++;
										objContest.Area.nameShort = myData.IsDBNull( i ) ? "" : myData.GetString( i );
										i++;
									}
									else
									{
										// Skips the area name and short name columns when there is
										// no area, keeping i on the office name.
										i += 2;
									}

									// Office stays null when officeID is 0 or NULL.
									if( objContest.officeID > 0 )
									{
										objContest.Office = new Office( ) { ID = objContest.officeID };
										objContest.Office.name = myData.IsDBNull( i ) ? "" : myData.GetString( i );
									}

									lstContests.Add( objContest );
								}
							}

							myData.Close( );
						}

						myTrans.Commit();
					}
					catch( Exception exp )
					{
						myTrans.Rollback( );
						BLSoft.ErrorLog.LogError( "DbSupport::GetContests(List<ContestIDs>) failed. Reason: " + exp.Message );
					}
				}
				Disconnect( );
			}

			return lstContests;
		}

		// ==============================================================================
		public ContestInfo GetContest( EventInfo objEvent, Office objOffice, Area objArea )
		{
			// Office and area are required with positive IDs; the event filter is optional.
			if( objOffice == null || objOffice.ID < 1 || objArea == null || objArea.ID < 1 )
			{
				return null;
			}

			ContestInfo objContest = null;
			if( Connect( ) )
			{
				try
				{
					String strQuery = "SELECT c.ID, c.datafeedID, c.datafeedChar, c.pollsTotal, c.pollsReported FROM elc_contest c WHERE ";
					strQuery += String.Format( "(c.officeID = {0}) AND (c.areaID = {1})", objOffice.ID, objArea.ID );
					if( objEvent != null && objEvent.ID > 0 )
					{
						strQuery += String.Format( " AND (c.eventID = {0})", objEvent.ID );
					}
					
					m_dbCommand.CommandText = strQuery;
					using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
					{
						if( myData.HasRows )
						{
							// When more than one contest matches, each row replaces the last, so
							// the final row read is returned.
							while( myData.Read( ) )
							{
								objContest = new ContestInfo();

								objContest.ID = myData.GetInt32( 0 );
								objContest.datafeedID = myData.IsDBNull( 1 ) ? 0 : myData.GetInt32( 1 );
								objContest.datafeedStringID = myData.IsDBNull( 2 ) ? "" : myData.GetString( 2 );
								objContest.pollsTotal = myData.IsDBNull( 3 ) ? 0 : myData.GetUInt32( 3 );
								objContest.pollsReported = myData.IsDBNull( 4 ) ? 0 : myData.GetUInt32( 4 );
								// The event, office and area IDs come from the arguments rather
								// than the row; a null event gives eventID 0.
								objContest.eventID = (objEvent != null) ? objEvent.ID : 0;
								objContest.officeID = objOffice.ID;
								objContest.areaID = objArea.ID;
							}
						}

						myData.Close( );
					}
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogError( "DbSupport::GetContest(EventID, OfficeID, AreaID) failed. Reason: " + exp.Message );
				}
				Disconnect( );
			}

			// Null when nothing matched, the connection failed or the query threw.
			return objContest;
		}

		// ==============================================================================
		public ContestInfo GetContest( int nContestID )
		{
			// IDs below 1 return null without touching the database.
			if( nContestID < 1 )
			{
				return null;
			}

			ContestInfo objContest = null;
			if( Connect( ) )
			{
				try
				{
					String strQuery = "SELECT c.ID, c.eventID, c.officeID, c.areaID, c.datafeedID, c.datafeedChar, c.pollsTotal, c.pollsReported FROM elc_contest c WHERE ";
					strQuery += String.Format( "(c.ID = {0})", nContestID );

					m_dbCommand.CommandText = strQuery;
					using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
					{
						if( myData.HasRows )
						{
							while( myData.Read( ) )
							{
								objContest = new ContestInfo();

								objContest.ID = myData.GetInt32( 0 );
								objContest.eventID = myData.IsDBNull( 1 ) ? 0 : myData.GetInt32( 1 );
								objContest.officeID = myData.IsDBNull( 2 ) ? 0 : myData.GetInt32( 2 );
								objContest.areaID = myData.IsDBNull( 3 ) ? 0 : myData.GetInt32( 3 );
								objContest.datafeedID = myData.IsDBNull( 4 ) ? 0 : myData.GetInt32( 4 );
								objContest.datafeedStringID = myData.IsDBNull( 5 ) ? "" : myData.GetString( 5 );
								objContest.pollsTotal = myData.IsDBNull( 6 ) ? 0 : myData.GetUInt32( 6 );
								objContest.pollsReported = myData.IsDBNull( 7 ) ? 0 : myData.GetUInt32( 7 );
							}
						}

						myData.Close( );
					}
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogError( "DbSupport::GetContest(ContestID) failed. Reason: " + exp.Message );
				}
				Disconnect( );
			}

			return objContest;
		}

		// ==============================================================================
		public Office GetOffice( int nOfficeID )
		{
			Office objOffice = null;

			if( Connect( ) )
			{
				try
				{
					// The ID is an int formatted into the text, so no parameter is bound.
					m_dbCommand.CommandText = "SELECT o.name FROM elc_office o WHERE o.ID = " + nOfficeID.ToString();
					using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
					{
						if( myData.HasRows && myData.Read( ) )
						{
							// A NULL office name makes GetString throw; the catch logs it and the
							// method returns null.
							objOffice = new Office( myData.GetString( 0 ), nOfficeID );
						}

						myData.Close( );
					}
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogError( "DbSupport::GetOffice(ID) failed. Reason: " + exp.Message );
				}
				Disconnect( );
			}

			return objOffice;
		}

		// ==============================================================================
		public List<Office> GetOffices( EventInfo objEvent )
		{
			List<Office> lstOffices = new List<Office>( );
			bool bDisconnect = false;

			// A null event returns an empty list without connecting. An event with ID 0 lists the
			// offices of all contests.
			if( objEvent == null )
			{
				return lstOffices;
			}

			// Same pattern as GetContests(EventInfo): it connects only if needed and disconnects
			// only what it opened.
			if( m_dbConn.State != System.Data.ConnectionState.Open )
			{
				if( Connect( ) )
				{
					bDisconnect = true;
				}
			}

			try
			{
				// DISTINCT keeps one row per office even when the office has several contests in
				// the event.
				String strQuery = "SELECT DISTINCT o.ID, o.name FROM elc_office o, elc_contest c WHERE (c.officeID = o.ID)";
				if( objEvent.ID > 0 )
				{
					strQuery += String.Format( " AND (c.eventID = {0})", objEvent.ID );
				}
				m_dbCommand.CommandText = strQuery + " ORDER BY o.name ASC";
				using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
				{
					if( myData.HasRows )
					{
						while( myData.Read( ) )
						{
							Office objOffice = new Office( myData.GetString( 1 ), myData.GetInt32( 0 ) );
							lstOffices.Add( objOffice );
						}
					}

					myData.Close( );
				}
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogError( "DbSupport::GetOffices(Event) failed. Reason: " + exp.Message );
			}

			if( bDisconnect )
			{
				Disconnect( );
			}

			return lstOffices;
		}

		// ==============================================================================
		public Area GetArea( int nAreaID )
		{
			Area objArea = null;

			if( Connect( ) )
			{
				try
				{
					m_dbCommand.CommandText = "SELECT a.name, a.nameShort, a.notes FROM elc_area a WHERE a.ID = " + nAreaID.ToString();
					using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
					{
						if( myData.HasRows && myData.Read( ) )
						{
							objArea = new Area( );
							objArea.ID = nAreaID;
							int i = 0;
							// The name is read without a NULL check, so a NULL name throws; the
							// method then logs the error and returns null.
							objArea.name = myData.GetString( i++ );
							objArea.nameShort = myData.IsDBNull( i ) ? "" : myData.GetString( i );
							i++;
							objArea.notes = myData.IsDBNull( i ) ? "" : myData.GetString( i );
						}

						myData.Close( );
					}
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogError( "DbSupport::GetArea(ID) failed. Reason: " + exp.Message );
				}
				Disconnect( );
			}

			return objArea;
		}

		// ==============================================================================
		public List<Area> GetAreas( Office objOffice, EventInfo objEvent )
		{
			List<Area> lstAreas = new List<Area>();

			if( Connect( ) )
			{
				try
				{
					// Filters are built only from what is given. With no event and no office,
					// every area that has a contest is listed.
					String strWhere = "";
					if( objEvent != null && objEvent.ID > 0 )
					{
						strWhere = String.Format( "(c.eventID = {0})", objEvent.ID );
					}
					if( objOffice != null && objOffice.ID > 0 )
					{
						if( strWhere.Length > 0 )
						{
							strWhere += " AND ";
						}
						strWhere += String.Format( "(c.officeID = {0})", objOffice.ID );
					}
					// The join yields one row per area and contest, so an area with several
					// contests appears once for each, each entry with its own AreaNum.
					String strQuery = "SELECT a.ID, a.name, a.nameShort, a.notes, c.datafeedID, c.datafeedChar FROM elc_area a, elc_contest c WHERE (c.areaID = a.ID)";
					if( strWhere.Length > 0 )
					{
						strQuery += " AND " + strWhere;
					}
					strQuery += " ORDER BY a.name ASC, c.datafeedID ASC, c.datafeedChar ASC";

					m_dbCommand.CommandText = strQuery;
					using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
					{
						if( myData.HasRows )
						{
							while( myData.Read( ) )
							{
								Area objArea = new Area();

								int i = 0;
								objArea.ID = myData.GetInt32( i++ );
								objArea.name = myData.GetString( i++ );
								objArea.nameShort = myData.IsDBNull(i) ? "" : myData.GetString(i);
								i++;
								objArea.notes = myData.IsDBNull(i) ? "" : myData.GetString(i);
								i++;
								// AreaNum is the contest's datafeedID as text when it isn't NULL
								// (a stored 0 gives "0"), otherwise datafeedChar, otherwise the
								// area ID. For example, datafeedID NULL with datafeedChar "3B"
								// gives "3B".
								objArea.AreaNum = myData.IsDBNull(i) ? "" : myData.GetInt32(i).ToString();
								i++;
								if (String.IsNullOrEmpty(objArea.AreaNum) && !myData.IsDBNull( i ))
								{
									objArea.AreaNum = myData.GetString( i );
								}
								if( String.IsNullOrEmpty( objArea.AreaNum ) )
								{
									objArea.AreaNum = objArea.ID.ToString( );
								}

								lstAreas.Add( objArea );
							}
						}

						myData.Close( );
					}
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogError( "DbSupport::GetAreas(Region, Event, Order) failed. Reason: " + exp.Message );
				}
				Disconnect( );
			}

			return lstAreas;
		}

		// ==============================================================================
		public Party GetParty( int nPartyID, bool bDoConnect=true )
		{
			// Party IDs below 1 return null without a query.
			if( nPartyID < 1 )
			{
				return null;
			}

			Party objParty = null;
			// With bDoConnect false, the caller must already hold an open connection, and it is
			// left open afterwards.
			if( !bDoConnect || Connect( ) )
			{
				try
				{
					String strQuery = "SELECT p.ID, p.nameShort, p.name, p.main, p.`order` FROM elc_party p WHERE p.ID = " + nPartyID.ToString();

					m_dbCommand.CommandText = strQuery;
					using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
					{
						if( myData.HasRows && myData.Read( ) )
						{
							objParty = new Party();

							objParty.ID = myData.GetInt32( 0 );
							objParty.party = myData.IsDBNull( 1 ) ? "" : myData.GetString( 1 );
							objParty.partyLong = myData.GetString(2 );
							// The main flag maps to 1 or 0. A NULL order becomes 9 and a NULL
							// short name an empty string, but the long name must not be NULL.
							objParty.partyMain = ( myData.GetBoolean( 3 ) == true ) ? 1 : 0;
							objParty.partyOrder = myData.IsDBNull( 4 ) ? 9 : myData.GetInt32( 4 );
						}

						myData.Close( );
					}
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogError( "DbSupport::GetParty(PartyID) failed. Reason: " + exp.Message );
				}
				if( bDoConnect )
				{
					Disconnect( );
				}
			}

			return objParty;
		}

		// ==============================================================================
		public List<Party> GetParties( EventInfo objEvent )
		{
			List<Party> lstParties = new List<Party>( );

			if( Connect( ) )
			{
				try
				{
					// Parties are reached through candidates that hold a choice in a contest, so a
					// party with no such candidate is not listed.
					String strWhere = "(ch.contestID = c.ID) AND (ch.candidateID = cnd.ID) AND (cnd.partyID = p.ID)";
					if( objEvent != null && objEvent.ID > 0 )
					{
						strWhere += String.Format( " AND (c.eventID = {0})", objEvent.ID );
					}
					// The query has no DISTINCT or grouping, so each matching choice row yields
					// its own Party entry.
					String strQuery = "SELECT p.ID, p.nameShort, p.name, p.main, p.`order` FROM elc_party p, elc_contest c, elc_candidate cnd, elc_choice ch WHERE ";

					// Main parties come first, then by their order value.
					strQuery += strWhere + " ORDER BY p.main DESC, p.`order` ASC";
					m_dbCommand.CommandText = strQuery;
					using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
					{
						if( myData.HasRows )
						{
							while( myData.Read( ) )
							{
								Party objParty = new Party();

								objParty.ID = myData.GetInt32( 0 );
								objParty.party = myData.IsDBNull( 1 ) ? "" : myData.GetString( 1 );
								objParty.partyLong = myData.GetString( 2 );
								objParty.partyMain = ( myData.GetBoolean( 3 ) == true ) ? 1 : 0;
								objParty.partyOrder = myData.IsDBNull( 4 ) ? 9 : myData.GetInt32( 4 );

								lstParties.Add( objParty );
							}
						}

						myData.Close( );
					}
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogError( "DbSupport::GetParties(Event) failed. Reason: " + exp.Message );
				}
				Disconnect( );
			}

			return lstParties;
		}

		// ==============================================================================
		private CandidateHS getCandMatchFromReader( MySqlDataReader myData )
		{
			// Reads the columns of CND_SELECT by position, so that SELECT list and this order must
			// change together. First and last name must not be NULL; the other columns fall back
			// to "", 0 or, for MediaName, null.
			CandidateHS objCandMatch = new CandidateHS( false, true );
			int i = 0;

			objCandMatch.ID = myData.GetInt32( i++ );
			objCandMatch.FirstName = myData.GetString( i++ );
			objCandMatch.LastName = myData.GetString( i++ );
			objCandMatch.Party = myData.IsDBNull( i ) ? "" : myData.GetString( i );
			i++;
			objCandMatch.PartyDF = myData.IsDBNull( i ) ? "" : myData.GetString( i );
			i++;
			objCandMatch.MediaID = myData.IsDBNull( i ) ? 0 : myData.GetInt32( i );
			i++;
			objCandMatch.MediaName = myData.IsDBNull( i ) ? null : myData.GetString( i );
			i++;
			objCandMatch.ChoiceID = myData.IsDBNull( i ) ? 0 : myData.GetInt32( i );
			i++;
			objCandMatch.ContestID = myData.IsDBNull( i ) ? 0 : myData.GetInt32( i );

			return objCandMatch;
		}

		// ==============================================================================
		private String getEventsQuery()
		{
			// Empty when no events are selected. Otherwise it is a condition on alias t that ends
			// in a space so callers can append "AND ": events 5 and 8 give "t.EventID IN (5,8) ",
			// and event 5 alone gives "t.EventID = 5 ".
			String strEventsQuery = "";

			if( Globals.EventsSelected.Count > 0 )
			{
				StringBuilder sbWhere = new StringBuilder( );
				strEventsQuery = "t.EventID ";
				if( Globals.EventsSelected.Count > 1 )
				{
					foreach( EventInfo objEvent in Globals.EventsSelected )
					{
						if( sbWhere.Length > 0 )
						{
							sbWhere.Append( "," );
						}
						sbWhere.Append( objEvent.ID );
					}
					strEventsQuery += "IN (" + sbWhere.ToString() + ") ";
				}
				else
				{
					strEventsQuery += String.Format( "= {0} ", Globals.EventsSelected[0].ID );
				}
			}

			return strEventsQuery;
		}

		// ==============================================================================
		private String getPartyQuery( CandidateHS objCand )
		{
			String strPartyQuery = "";
			// The party text is bound once and compared with both the party short name and its
			// feed character, so either one matching is enough.
			if( !String.IsNullOrEmpty( objCand.Party ) )
			{
				String strPartyParam = addParam( objCand.Party );
				strPartyQuery = "NOT (p.ID IS NULL) AND ((p.nameShort = " + strPartyParam + ") OR (p.datafeedChar = " + strPartyParam + "))";
			}
			else
			{
				// A file candidate with no party limits the search to candidates with no party
				// row. This method therefore always returns a condition.
				strPartyQuery = "(p.ID IS NULL)";
			}

			return strPartyQuery;
		}

		// ==============================================================================
		private List<CandidateHS> loadMatchingDBCandidates( String strQuery, bool bDoConnect, string strMatchFunc )
		{
			// Returns null both when the query finds no rows and when Connect fails. Reader
			// exceptions are not caught here; they reach the calling search's catch.
			List<CandidateHS> lstMatchCands = null;

			// It never disconnects; each caller does that according to its own bDoConnect.
			if( !bDoConnect || Connect( ) )
			{
				m_dbCommand.CommandText = strQuery;
				using( MySqlDataReader myData = m_dbCommand.ExecuteReader( ) )
				{
					if( myData.HasRows )
					{
						lstMatchCands = new List<CandidateHS>( );

						while( myData.Read( ) )
						{
							CandidateHS objCandMatch = getCandMatchFromReader( myData );
							// Tags each match with the name of the search that found it.
							objCandMatch.MatchFunction = strMatchFunc;
							lstMatchCands.Add( objCandMatch );
						}
					}

					myData.Close( );
				}
			}

			return lstMatchCands;
		}

		// ==============================================================================
		public List<CandidateHS> GetMatchCandsFirstLast( CandidateHS objCand, bool bDoConnect=true )
		{
			List<CandidateHS> lstMatchCands = null;

			try
			{
				// addParam numbering restarts at @p0 only because the list is cleared first.
				m_dbCommand.Parameters.Clear( );
				String strWhereFirstName = "";
				String strEscFName = escSpcChars( objCand.FirstName );
				// An empty separator array splits on white space. A null first name throws in this
				// step, and the catch logs it.
				String[] acFirstName = strEscFName.Split( new char[] { } );
				// Several words allow a second pattern with % between them. For example, "Mary
				// Ann" gives "%Mary Ann%" or "%Mary%Ann%", and the second also matches "Mary-Ann"
				// or "Mary Jo Ann".
				if( acFirstName.Length > 1 )
				{
					String strFNamePattern = "%";
					for( int i = 0; i < acFirstName.Length; i++ )
					{
						strFNamePattern += acFirstName[i] + "%";
					}
					strWhereFirstName = "((c.firstName LIKE " + addParam( "%" + strEscFName + "%" ) + ") OR (c.firstName LIKE " + addParam( strFNamePattern ) + "))";
				}
				else
				{
					strWhereFirstName = "(c.firstName LIKE " + addParam( "%" + strEscFName + "%" ) + ")";
				}

				String strWhereLastName = "";
				String strEscLName = escSpcChars( objCand.LastName );
				String[] acLastName = strEscLName.Split( new char[] { } );
				if( acLastName.Length > 1 )
				{
					String strLNamePattern = "%";
					for( int i = 0; i < acLastName.Length; i++ )
					{
						strLNamePattern += acLastName[i] + "%";
					}
					strWhereLastName = "((c.lastName LIKE " + addParam( "%" + strEscLName + "%" ) + ") OR (c.lastName LIKE " + addParam( strLNamePattern ) + "))";
				}
				else
				{
					strWhereLastName = "(c.lastName LIKE " + addParam( "%" + strEscLName + "%" ) + ")";
				}

				// The contest join is added under the same condition that makes getEventsQuery
				// non-empty, so alias t is defined whenever it is used.
				String strEventsJoin = ( Globals.EventsSelected.Count > 0 ) ? CND_JOIN_CONTESTS : "";
				String strEventsQuery = getEventsQuery( );
				String strPartyQuery = getPartyQuery( objCand );
				// getPartyQuery always returns a condition, so the WHERE is never left bare. For
				// example, no events and no party give "WHERE (p.ID IS NULL) AND ..." followed by
				// the name clauses.
				String strWhere = "WHERE " + strEventsQuery;
				if( !String.IsNullOrEmpty( strPartyQuery ) )
				{
					if( !String.IsNullOrEmpty( strEventsQuery ) )
						strWhere += "AND ";
					strWhere += strPartyQuery;
				}
				String strQuery = CND_SELECT + strEventsJoin + strWhere + " AND " + strWhereFirstName + " AND " + strWhereLastName;

				lstMatchCands = loadMatchingDBCandidates( strQuery, bDoConnect, "MatchCandsFirstLast" );
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogWarning( "MatchCandsFirstLast: Searching Candidate Firstname & Lastname for " + objCand.DisplayName + " failed. Reason: " + exp.Message );
			}

			// Disconnect runs after a failure as well, but only when this call was the one to
			// connect.
			if( bDoConnect )
			{
				Disconnect( );
			}

			return lstMatchCands;
		}

		// ==============================================================================
		public List<CandidateHS> GetMatchCandsFirstLastNoSpecialChars( CandidateHS objCand, bool bDoConnect=true )
		{
			List<CandidateHS> lstMatchCands = null;

			try
			{
				m_dbCommand.Parameters.Clear( );
				// Characters with code 127 and up become '_', the one-character LIKE wildcard; for
				// example "José" becomes "Jos_".
				String strMatchFName = repSpcCharsWithSQLWildcard( objCand.FirstName );
				String strMatchLName = repSpcCharsWithSQLWildcard( objCand.LastName );
				// A name with no such character would repeat an earlier search, so null is
				// returned before any query or connection.
				if( strMatchFName.Equals( objCand.FirstName ) && strMatchLName.Equals( objCand.LastName ) )
				{
					return null;
				}

				String strEventsJoin = ( Globals.EventsSelected.Count > 0 ) ? CND_JOIN_CONTESTS : "";
				String strEventsQuery = getEventsQuery( );
				String strPartyQuery = getPartyQuery( objCand );
				String strWhere = "WHERE " + strEventsQuery;
				if( !String.IsNullOrEmpty( strPartyQuery ) )
				{
					if( !String.IsNullOrEmpty( strEventsQuery ) )
						strWhere += "AND ";
					strWhere += strPartyQuery;
				}
				// Both patterns end in % but do not start with one, so the stored name must begin
				// with the given text.
				String strQuery = CND_SELECT + strEventsJoin + strWhere + " AND (c.firstName LIKE " + addParam( escSpcChars( strMatchFName ) + "%" ) + ") AND (c.lastName LIKE " + addParam( escSpcChars( strMatchLName ) + "%" ) + ")";

				lstMatchCands = loadMatchingDBCandidates( strQuery, bDoConnect, "MatchCandFirstLastNoSpecialChars" );
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogWarning( "MatchCandFirstLastNoSpecialChars: Searching Candidate Firstname & Lastname for " + objCand.DisplayName + " failed. Reason: " + exp.Message );
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return lstMatchCands;
		}

		// ==============================================================================
		public List<CandidateHS> GetMatchCandsMultiNames( CandidateHS objCand, bool bDoConnect=true )
		{
			List<CandidateHS> lstMatchCands = null;

			try
			{
				m_dbCommand.Parameters.Clear( );
				String strWhereFirstName = "";
				// Splits on m_acSeps; for example "Jean-Pierre" gives "Jean" and "Pierre".
				String[] acFirstName = objCand.FirstName.Split( m_acSeps );
				if( acFirstName.Length > 1 )
				{
					String strFName1 = "";
					String strFName2 = "";
					for( int i = 0; i < acFirstName.Length; i++ )
					{
						// Only parts longer than three characters count, and only the first two.
						// For example, "Ann-Marie Louise Claire" keeps "Marie" and "Louise".
						if( acFirstName[i].Length > 3 )
						{
							if( String.IsNullOrEmpty( strFName1 ) )
							{
								strFName1 = acFirstName[i];
							}
							else if( String.IsNullOrEmpty( strFName2 ) )
							{
								strFName2 = acFirstName[i];
							}
							else
							{
								break;
							}
						}
					}

					// Two parts let either one match anywhere in the stored first name, and one
					// part must match on its own. With no part, the first-name clause stays empty.
					if( !String.IsNullOrEmpty( strFName1 ) && !String.IsNullOrEmpty( strFName2 ) )
					{
						strWhereFirstName = "((c.firstName LIKE " + addParam( "%" + escSpcChars( strFName1 ) + "%" ) + ") OR (c.firstName LIKE " + addParam( "%" + escSpcChars( strFName2 ) + "%" ) + "))";
					}
					else if( !String.IsNullOrEmpty( strFName1 ) )
					{
						strWhereFirstName = "(c.firstName LIKE " + addParam( "%" + escSpcChars( strFName1 ) + "%" ) + ")";
					}
				}

				String strWhereLastName = "";
				String[] acLastName = objCand.LastName.Split( m_acSeps );
				if( acLastName.Length > 1 )
				{
					String strLName1 = "";
					String strLName2 = "";
					for( int i = 0; i < acLastName.Length; i++ )
					{
						if( acLastName[i].Length > 3 )
						{
							if( String.IsNullOrEmpty( strLName1 ) )
							{
								strLName1 = acLastName[i];
							}
							else if( String.IsNullOrEmpty( strLName2 ) )
							{
								strLName2 = acLastName[i];
							}
							else
							{
								break;
							}
						}
					}

					if( !String.IsNullOrEmpty( strLName1 ) && !String.IsNullOrEmpty( strLName2 ) )
					{
						strWhereLastName = "((c.lastName LIKE " + addParam( "%" + escSpcChars( strLName1 ) + "%" ) + ") OR (c.lastName LIKE " + addParam( "%" + escSpcChars( strLName2 ) + "%" ) + "))";
					}
					else if( !String.IsNullOrEmpty( strLName1 ) )
					{
						strWhereLastName = "(c.lastName LIKE " + addParam( "%" + escSpcChars( strLName1 ) + "%" ) + ")";
					}
				}

				// With no usable part on either side, no query runs and the result is null.
				if( strWhereFirstName.Length > 0 || strWhereLastName.Length > 0 )
				{
					// The side without parts falls back to a contains-match on the whole name, so
					// both clauses are present.
					if( String.IsNullOrEmpty( strWhereFirstName ) )
					{
						strWhereFirstName = "(c.firstName LIKE " + addParam( "%" + escSpcChars( objCand.FirstName ) + "%" ) + ")";
					}
					else if( String.IsNullOrEmpty( strWhereLastName ) )
					{
						strWhereLastName = "(c.lastName LIKE " + addParam( "%" + escSpcChars( objCand.LastName ) + "%" ) + ")";
					}

					String strEventsJoin = (Globals.EventsSelected.Count > 0) ? CND_JOIN_CONTESTS : "";
					String strEventsQuery = getEventsQuery( );
					String strPartyQuery = getPartyQuery( objCand );
					String strWhere = "WHERE " + strEventsQuery;
					if( !String.IsNullOrEmpty( strPartyQuery ) )
					{
						if( !String.IsNullOrEmpty( strEventsQuery ) )
							strWhere += "AND ";
						strWhere += strPartyQuery;
					}
					String strQuery = CND_SELECT + strEventsJoin + strWhere + " AND " + strWhereFirstName + " AND " + strWhereLastName;

					lstMatchCands = loadMatchingDBCandidates( strQuery, bDoConnect, "MatchCandMultiNames" );
				}
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogWarning( "MatchCandMultiNames: Searching Candidate Multi-Names for " + objCand.DisplayName + " failed. Reason: " + exp.Message );
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return lstMatchCands;
		}

		// ==============================================================================
		public List<CandidateHS> GetMatchCandsLastNameAndFirstNameChar( CandidateHS objCand, bool bDoConnect=true )
		{
			List<CandidateHS> lstMatchCands = null;

			try
			{
				m_dbCommand.Parameters.Clear( );
				String strFirstChar = "";
				// Takes the first letter, skipping leading non-letters: "J.R." gives "J" and
				// "(Bob)" gives "B". With no letter it stays empty, and the first-name pattern "%"
				// then matches any first name.
				for( int i = 0; i < objCand.FirstName.Length; i++ )
				{
					char ch = objCand.FirstName[i];
					if( Char.IsLetter( ch ) )
					{
						strFirstChar = ch.ToString( );
						break;
					}
				}

				String strEventsJoin = (Globals.EventsSelected.Count > 0) ? CND_JOIN_CONTESTS : "";
				String strEventsQuery = getEventsQuery( );
				String strPartyQuery = getPartyQuery( objCand );
				String strWhere = "WHERE " + strEventsQuery;
				if( !String.IsNullOrEmpty( strPartyQuery ) )
				{
					if( !String.IsNullOrEmpty( strEventsQuery ) )
						strWhere += "AND ";
					strWhere += strPartyQuery;
				}
				// The first name must start with that letter, while the last name only has to
				// contain the given text.
				String strQuery = CND_SELECT + strEventsJoin + strWhere + " AND (c.firstName LIKE " + addParam( strFirstChar + "%" ) + ") AND (c.lastName LIKE " + addParam( "%" + escSpcChars( objCand.LastName ) + "%" ) + ")";

				lstMatchCands = loadMatchingDBCandidates( strQuery, bDoConnect, "MatchCandLastNameAndFirstNameChar" );
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogWarning( "MatchCandLastNameAndFirstNameChar: Searching Candidate Firstname Char & Lastname for " + objCand.DisplayName + " failed. Reason: " + exp.Message );
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return lstMatchCands;
		}

		// ==============================================================================
		private List<String> getNamesList( String strName )
		{
			List<String> acNames = new List<String>();
			// Splits on spaces and underscores and drops blank pieces; each piece is escaped and
			// lower-cased. For example, "Mary_Ann  Lee" gives "mary", "ann" and "lee".
			String[] acStrNames = strName.Split(new char[] { ' ', '_' });
			if( acStrNames != null && acStrNames.Length > 0 )
			{
				foreach( String strN in acStrNames )
				{
					if( !String.IsNullOrWhiteSpace( strN ) )
					{
						acNames.Add( escSpcChars( strN ).ToLower( ) );
					}
				}
			}

			return acNames;
		}

		// ==============================================================================
		public List<CandidateHS> GetMatchCandsNames( CandidateHS objCand, bool bDoConnect=true )
		{
			List<CandidateHS> lstMatchCands = null;

			try
			{
				m_dbCommand.Parameters.Clear( );
				// The base pattern puts % between the full first and last names; for example "Mary
				// Ann" and "Lee" become "%Mary Ann%Lee%" once wrapped below.
				String strMatchName = escSpcChars( objCand.FirstName ) + "%" + escSpcChars( objCand.LastName );

				List<String> lstOrderNames = null;
				List<String> lstFirstNames = getNamesList( objCand.FirstName );
				List<String> lstLastNames = getNamesList( objCand.LastName );
				// With more than one part on either side, every first-name part is paired with
				// every last-name part. For example, "mary" and "ann" with "lee" add "mary%lee"
				// and "ann%lee".
				if( (lstFirstNames.Count > 1) || (lstLastNames.Count > 1) )
				{
					lstOrderNames = new List<String>();
					foreach( String strLN in lstLastNames )
					{
						foreach( String strFN in lstFirstNames )
						{
							lstOrderNames.Add( strFN + "%" + strLN );
						}
					}
				}

				String strEventsJoin = (Globals.EventsSelected.Count > 0) ? CND_JOIN_CONTESTS : "";
				String strEventsQuery = getEventsQuery();
				String strPartyQuery = getPartyQuery( objCand );
				String strWhere = "";
				bool bEvents = !String.IsNullOrEmpty( strEventsQuery );
				bool bParty = !String.IsNullOrEmpty( strPartyQuery );
				if( bEvents || bParty )
				{
					strWhere = "WHERE ";
					if( bEvents )
					{
						strWhere += strEventsQuery;
					}
					if( bParty )
					{
						if( bEvents )
							strWhere += "AND ";
						strWhere += strPartyQuery;
					}
				}

				// The patterns go in HAVING because they test the fullName alias, while WHERE
				// carries only events and party. Any one pattern matching is enough.
				String strQuery = CND_SELECT_FULLNAME + strEventsJoin + strWhere + " HAVING ((fullName LIKE " + addParam( "%" + strMatchName + "%" ) + ")";
				if( lstOrderNames != null && lstOrderNames.Count > 0 )
				{
					foreach( String strName in lstOrderNames )
					{
						strQuery += " OR (fullName LIKE " + addParam( "%" + strName + "%" ) + ")";
					}
				}
				strQuery += ")";

				lstMatchCands = loadMatchingDBCandidates( strQuery, bDoConnect, "MatchCandsName" );
			}
			catch (Exception exp)
			{
				BLSoft.ErrorLog.LogWarning("MatchCandName: Searching Candidate Name for " + objCand.DisplayName + " failed. Reason: " + exp.Message);
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return lstMatchCands;
		}

		// ==============================================================================
		public List<CandidateHS> GetMatchCandsNamesNoParty( CandidateHS objCand, bool bDoConnect=true )
		{
			List<CandidateHS> lstMatchCands = null;

			try
			{
				m_dbCommand.Parameters.Clear( );
				String strMatchName = escSpcChars( objCand.FirstName ) + "%" + escSpcChars( objCand.LastName );

				List<String> lstOrderNames = null;
				List<String> lstFirstNames = getNamesList( objCand.FirstName );
				List<String> lstLastNames = getNamesList( objCand.LastName );
				if( (lstFirstNames.Count > 1) || (lstLastNames.Count > 1) )
				{
					lstOrderNames = new List<String>();
					foreach( String strLN in lstLastNames )
					{
						foreach( String strFN in lstFirstNames )
						{
							lstOrderNames.Add( strFN + "%" + strLN );
						}
					}
				}

				String strEventsJoin = (Globals.EventsSelected.Count > 0) ? CND_JOIN_CONTESTS : "";
				String strEventsQuery = getEventsQuery();
				// Same patterns as GetMatchCandsNames, but only the selected events restrict the
				// rows, so a candidate of any party can match. With no events selected there is no
				// WHERE at all.
				String strWhere = "";
				if( !String.IsNullOrEmpty( strEventsQuery ) )
				{
					strWhere = "WHERE " + strEventsQuery;
				}

				String strQuery = CND_SELECT_FULLNAME + strEventsJoin + strWhere + " HAVING ((fullName LIKE " + addParam( "%" + strMatchName + "%" ) + ")";
				if( lstOrderNames != null && lstOrderNames.Count > 0 )
				{
					foreach( String strName in lstOrderNames )
					{
						strQuery += " OR (fullName LIKE " + addParam( "%" + strName + "%" ) + ")";
					}
				}
				strQuery += ")";

				lstMatchCands = loadMatchingDBCandidates( strQuery, bDoConnect, "MatchCandsNamesNoParty" );
			}
			catch (Exception exp)
			{
				BLSoft.ErrorLog.LogWarning("MatchCandsNamesNoParty: Searching Candidate Name for " + objCand.DisplayName + " failed. Reason: " + exp.Message);
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return lstMatchCands;
		}

		// ==============================================================================
		public List<CandidateHS> GetMatchCandsAsLastNames( CandidateHS objCand, bool bExact=false, bool bDoConnect=true )
		{
			List<CandidateHS> lstMatchCands = null;

			try
			{
				m_dbCommand.Parameters.Clear( );
				List<String> lstWhereNames = new List<String>();

				// Every part longer than three characters, from first and last name alike, is
				// tried against the stored last name without duplicates. For example, "John" and
				// "Smith Jones" give "john", "smith" and "jones".
				List<String> lstFirstNames = getNamesList( objCand.FirstName );
				if( lstFirstNames.Count > 0 )
				{
					foreach( String strN in lstFirstNames )
					{
						if( strN.Length > 3 && !lstWhereNames.Contains( strN ) )
						{
							lstWhereNames.Add( strN );
						}
					}
				}

				List<String> lstLastNames = getNamesList( objCand.LastName );
				if( lstLastNames.Count > 0 )
				{
					foreach( String strN in lstLastNames )
					{
						if( strN.Length > 3 && !lstWhereNames.Contains( strN ) )
						{
							lstWhereNames.Add( strN );
						}
					}
				}

				String strEventsJoin = (Globals.EventsSelected.Count > 0) ? CND_JOIN_CONTESTS : "";
				String strEventsQuery = getEventsQuery();
				String strWhere = "";
				if( !String.IsNullOrEmpty( strEventsQuery ) )
				{
					strWhere = strEventsQuery;
				}
				if( lstWhereNames.Count > 0 )
				{
					// With bExact the part is bound without wildcards, so the stored last name
					// must match it whole; otherwise the part may appear anywhere in it.
					String strName = addParam( bExact ? lstWhereNames[0] : "%" + lstWhereNames[0] + "%" );
					String strNames = "(c.LastName LIKE " + strName + ")";
					for( int i = 1; i < lstWhereNames.Count; i++ )
					{
						strName = addParam( bExact ? lstWhereNames[i] : "%" + lstWhereNames[i] + "%" );
						strNames += " OR (c.LastName LIKE " + strName + ")";
					}

					if( strWhere.Length > 0 )
					{
						strWhere += " AND (" + strNames + ")";
					}
					else
					{
						strWhere = "(" + strNames + ")";
					}
				}
				else
				{
					// With no part to try there is no match, rather than every candidate.
					return null;
				}
				// There is no party filter here; only events and name parts limit the rows.
				if( strWhere.Length > 0 )
				{
					strWhere = "WHERE " + strWhere;
				}

				String strQuery = CND_SELECT_FULLNAME + strEventsJoin + strWhere;

				lstMatchCands = loadMatchingDBCandidates( strQuery, bDoConnect, "GetMatchCandsAsLastNames" );
			}
			catch (Exception exp)
			{
				BLSoft.ErrorLog.LogWarning("GetMatchCandsAsLastNames: Searching Candidate Name for " + objCand.DisplayName + " failed. Reason: " + exp.Message);
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return lstMatchCands;
		}

		// ==============================================================================
		public List<CandidateHS> GetMatchCandsFirstLastNoVowels( CandidateHS objCand, bool bCheckParty=true, bool bDoConnect=true )
		{
			List<CandidateHS> lstMatchCands = null;

			try
			{
				m_dbCommand.Parameters.Clear( );
				bool bFName = !String.IsNullOrWhiteSpace( objCand.FirstName );
				bool bLName = !String.IsNullOrWhiteSpace( objCand.LastName );
				// When both names are blank, null is returned without a query.
				if( !bFName && !bLName )
				{
					return null;
				}

				// Accented letters are converted by Utils.ConvertAccentedChars before the vowels
				// collapse. For example, "Katherine" becomes "K%th%r%n%", which must start with K.
				String strMatchFName = bFName ? repVowelsWithSQLWildcard( Utils.ConvertAccentedChars( objCand.FirstName ) ) : "";
				String strMatchLName = bLName ? repVowelsWithSQLWildcard( Utils.ConvertAccentedChars( objCand.LastName ) ) : "";
				String strWhereFirstName = bFName ? "(c.firstName LIKE " + addParam( escSpcChars( strMatchFName ) ) + ")" : "";
				String strWhereLastName = bLName ? "(c.lastName LIKE " + addParam( escSpcChars( strMatchLName ) ) + ")" : "";


				String strEventsJoin = ( Globals.EventsSelected.Count > 0 ) ? CND_JOIN_CONTESTS : "";
				String strEventsQuery = getEventsQuery( );
				// With bCheckParty false, the party filter is left out and any party matches.
				String strPartyQuery = bCheckParty ? getPartyQuery( objCand ) : null;
				String strWhere = strEventsQuery;
				if( !String.IsNullOrEmpty( strPartyQuery ) )
				{
					if( !String.IsNullOrEmpty( strEventsQuery ) )
						strWhere += "AND ";
					strWhere += strPartyQuery;
				}
				// The pieces are joined with AND according to which of events, party and names are
				// present, so WHERE never gets a dangling AND.
				if( !String.IsNullOrWhiteSpace( strWhere ) )
				{
					if( bFName )
					{
						strWhere += " AND " + strWhereFirstName;
					}
					if( bLName )
					{
						strWhere += " AND " + strWhereLastName;
					}
				}
				else
				{
					if( bFName )
					{
						strWhere = strWhereFirstName;
					}
					if( bLName )
					{
						if( String.IsNullOrWhiteSpace( strWhere ) )
						{
							strWhere = strWhereLastName;
						}
						else
						{
							strWhere += " AND " + strWhereLastName;
						}
					}
				}
				if( !String.IsNullOrEmpty( strWhere ) )
				{
					strWhere = "WHERE " + strWhere;
				}
				String strQuery = CND_SELECT + strEventsJoin + strWhere;

				lstMatchCands = loadMatchingDBCandidates( strQuery, bDoConnect, "MatchCandFirstLastNoVowels" );
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogWarning( "MatchCandFirstLastNoVowels: Searching Candidate Firstname & Lastname for " + objCand.DisplayName + " failed. Reason: " + exp.Message );
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return lstMatchCands;
		}

		// ==============================================================================
		public List<CandidateHS> GetMatchCandsFirstNameNoParty( CandidateHS objCand, bool bDoConnect=true )
		{
			List<CandidateHS> lstMatchCands = null;

			try
			{
				// A blank first name returns null before any query.
				if( String.IsNullOrWhiteSpace( objCand.FirstName ) )
				{
					return null;
				}

				m_dbCommand.Parameters.Clear( );
				// Uses the same vowel-collapsed pattern as GetMatchCandsFirstLastNoVowels, tested
				// only on the first name and with no party filter.
				String strMatchFName = repVowelsWithSQLWildcard( Utils.ConvertAccentedChars( objCand.FirstName ) );
				String strWhereFirstName = "(c.firstName LIKE " + addParam( escSpcChars( strMatchFName ) ) + ")";


				String strEventsJoin = ( Globals.EventsSelected.Count > 0 ) ? CND_JOIN_CONTESTS : "";
				String strEventsQuery = getEventsQuery( );
				if( !String.IsNullOrWhiteSpace( strEventsQuery ) )
				{
					strEventsQuery += " AND " + strWhereFirstName;
				}
				else
				{
					strEventsQuery = strWhereFirstName;
				}

				if( !String.IsNullOrEmpty( strEventsQuery ) )
				{
					strEventsQuery = "WHERE " + strEventsQuery;
				}
				String strQuery = CND_SELECT + strEventsJoin + strEventsQuery;

				lstMatchCands = loadMatchingDBCandidates( strQuery, bDoConnect, "MatchCandsFirstNameNoParty" );
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogWarning( "MatchCandsFirstNameNoParty: Searching Candidate Name for " + objCand.DisplayName + " failed. Reason: " + exp.Message );
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return lstMatchCands;
		}

		// ==============================================================================
		public List<CandidateHS> GetMatchCandsLastNameNoParty( CandidateHS objCand, bool bDoConnect = true )
		{
			List<CandidateHS> lstMatchCands = null;

			try
			{
				if( String.IsNullOrWhiteSpace( objCand.LastName ) )
				{
					return null;
				}

				m_dbCommand.Parameters.Clear( );
				// Mirrors GetMatchCandsFirstNameNoParty for the last name.
				String strMatchLName = repVowelsWithSQLWildcard( Utils.ConvertAccentedChars( objCand.LastName ) );
				String strWhereLastName = "(c.lastName LIKE " + addParam( escSpcChars( strMatchLName ) ) + ")";


				String strEventsJoin = ( Globals.EventsSelected.Count > 0 ) ? CND_JOIN_CONTESTS : "";
				String strEventsQuery = getEventsQuery( );
				if( !String.IsNullOrWhiteSpace( strEventsQuery ) )
				{
					strEventsQuery += " AND " + strWhereLastName;
				}
				else
				{
					strEventsQuery = strWhereLastName;
				}

				if( !String.IsNullOrEmpty( strEventsQuery ) )
				{
					strEventsQuery = "WHERE " + strEventsQuery;
				}
				String strQuery = CND_SELECT + strEventsJoin + strEventsQuery;

				lstMatchCands = loadMatchingDBCandidates( strQuery, bDoConnect, "MatchCandsLastNameNoParty" );
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogWarning( "MatchCandsLastNameNoParty: Searching Candidate Name for " + objCand.DisplayName + " failed. Reason: " + exp.Message );
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return lstMatchCands;
		}

		// ==============================================================================
		public List<CandidateHS> GetCandidatesWithoutHeadshots( bool bDoConnect=true )
		{
			// Each candidate comes once, with its first choice, even when it stands in several
			// contests of the selected events. An empty list when there is none, null when the
			// search failed.
			List<CandidateHS> lstCands = new List<CandidateHS>( );

			try
			{
				m_dbCommand.Parameters.Clear( );
				String strEventsJoin = ( Globals.EventsSelected.Count > 0 ) ? CND_JOIN_CONTESTS : "";
				String strEventsQuery = getEventsQuery( );
				String strWhere = "WHERE " + strEventsQuery;
				if( !String.IsNullOrEmpty( strEventsQuery ) )
					strWhere += "AND ";
				// Keeps rows that have a choice and no joined media row, which covers both a NULL
				// headshotMediaID and an ID with no media row behind it.
				strWhere += "NOT (ch.ID IS NULL) AND (m.ID IS NULL)";
				// Ordering by candidate, then choice, puts each candidate's rows next to each
				// other with the lowest choice ID first.
				String strQuery = CND_SELECT + strEventsJoin + strWhere + " ORDER BY c.ID ASC, ch.ID ASC";

				// A connection that can't be opened is a failed search, not an empty one. Once open,
				// the search below uses it as it is instead of connecting again.
				if( bDoConnect && !Connect( ) )
				{
					return null;
				}

				// Passes false because the connection is handled above, so this call neither opens
				// nor closes it.
				List<CandidateHS> lstRows = loadMatchingDBCandidates( strQuery, false, "CandidatesWithoutHeadshots" );
				if( lstRows != null )
				{
					foreach( CandidateHS objCand in lstRows )
					{
						// A row is added only when the candidate ID changes; for example, rows for
						// candidates 5, 5 and 8 give 5 and 8.
						if( lstCands.Count == 0 || lstCands[lstCands.Count - 1].ID != objCand.ID )
						{
							lstCands.Add( objCand );
						}
					}
				}
			}
			catch( Exception exp )
			{
				BLSoft.ErrorLog.LogWarning( "CandidatesWithoutHeadshots: Searching candidates without headshots failed. Reason: " + exp.Message );
				lstCands = null;
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return lstCands;
		}

		// ==============================================================================
		public byte[] convertImageToByteArray( System.Drawing.Image image, System.Drawing.Imaging.ImageFormat imgFormat=null )
		{
			using( System.IO.MemoryStream ms = new System.IO.MemoryStream( ) )
			{
				// Encodes in the given format, or JPEG when none is given, and returns the whole
				// stream as bytes.
				image.Save( ms, imgFormat ?? System.Drawing.Imaging.ImageFormat.Jpeg );
				return ms.ToArray( );
			}

		}

		// ==============================================================================
		public bool InsertCandidateMedia( CandidateHS objCandFile, CandidateHS objCandDBMatch, bool bDoConnect=true )
		{
			bool bSuccess = false;

			if( !bDoConnect || Connect( ) )
			{
				// A separate command keeps these parameters apart from the shared m_dbCommand, but
				// it runs on the same connection.
				MySqlCommand dbCmd = new MySqlCommand();
				dbCmd.Connection = m_dbConn;

				String strErrMsg = "";

				// The row name is the file name without folder or extension, and the extension is
				// stored lower-case without its dot; for example "photo.JPG" gives "photo" and
				// "jpg".
				String strName = System.IO.Path.GetFileNameWithoutExtension( objCandFile.ImageFile );
				String strExt = System.IO.Path.GetExtension( objCandFile.ImageFile ).ToLower();
				if( strExt.StartsWith( "." ) )
				{
					if( strExt.Length > 1 )
					{
						strExt = strExt.Substring( 1 );
					}
					else
					{
						strExt = "";
					}
				}

				int nHeight = 0;
				int nWidth = 0;
				System.Drawing.Image objMediaImg = null;
				System.Drawing.Image objThumbnailImg = null;
				// PNG is the default encoding; only the jpg and jpeg extensions switch to JPEG.
				System.Drawing.Imaging.ImageFormat imgFmt = System.Drawing.Imaging.ImageFormat.Png;
				if( !String.IsNullOrWhiteSpace( strExt ) )
				{
					if( strExt.Equals( "jpg" ) || strExt.Equals( "jpeg" ) )
					{
						imgFmt = ImageFormat.Jpeg;
					}
				}

				try
				{
					// A file that can't be loaded is logged but still stored, with height and
					// width 0 and NULL media and thumbnail.
					objMediaImg = System.Drawing.Image.FromFile( objCandFile.ImageFile );
					nHeight = objMediaImg.Height;
					nWidth = objMediaImg.Width;
				}
				catch (Exception exp)
				{
					BLSoft.ErrorLog.LogWarning( "Unable to get the image from file '" + System.IO.Path.GetFileName( objCandFile.ImageFile ) + "' for " + objCandFile.DisplayName + " using DB Candidate " + objCandDBMatch.DisplayNameWithID + ". Reason: " + exp.Message );
				}

				if( objMediaImg != null )
				{
					try
					{
						// The thumbnail side is ThumbnailSize, never less than 30 pixels.
						int nThumbSize = Math.Max( Globals.ThumbnailSize, 30 );
						objThumbnailImg = Utils.ResizeImage( objMediaImg, nThumbSize, nThumbSize, true );
					}
					catch( Exception exp )
					{
						BLSoft.ErrorLog.LogWarning( "Unable to get the image thumbnail from file '" + System.IO.Path.GetFileName( objCandFile.ImageFile ) + "' for " + objCandFile.DisplayName + " using DB Candidate " + objCandDBMatch.DisplayNameWithID + ". Reason: " + exp.Message );
					}
				}

				dbCmd.Parameters.AddWithValue( "@name", strName );
				dbCmd.Parameters.AddWithValue( "@ext", strExt );
				dbCmd.Parameters.AddWithValue( "@height", nHeight );
				dbCmd.Parameters.AddWithValue( "@width", nWidth );

				int nMediaLen = 0;
				int nThumbLen = 0;
				if( objMediaImg != null )
				{
					byte[] byMediaData = convertImageToByteArray( objMediaImg, imgFmt );
					nMediaLen = byMediaData.Length;
					dbCmd.Parameters.AddWithValue( "@media", byMediaData );
				}
				else
				{
					dbCmd.Parameters.AddWithValue( "@media", null );
				}
				if( objThumbnailImg != null )
				{
					byte[] byThumbnailData = convertImageToByteArray( objThumbnailImg, imgFmt );
					nThumbLen = byThumbnailData.Length;
					dbCmd.Parameters.AddWithValue( "@thumbnail", byThumbnailData );
				}
				else
				{
					dbCmd.Parameters.AddWithValue( "@thumbnail", null );
				}

				if( Globals.BinSelected == null || Globals.BinSelected.ID <= 0 )
				{
					dbCmd.Parameters.AddWithValue( "@binID", null );
				}
				else
				{
					dbCmd.Parameters.AddWithValue( "@binID", Globals.BinSelected.ID );
				}

				// A match that already has media gets that row overwritten in place, with
				// savedPath cleared.
				if( objCandDBMatch.MediaID > 0 )
				{
					try
					{
						String strCmdText = "UPDATE media SET name=@name, ext=@ext, height=@height, width=@width, media=@media, thumbnail=@thumbnail, binID=@binID, savedPath=null WHERE ID=@mediaID";

						dbCmd.CommandText = strCmdText;
						dbCmd.Parameters.AddWithValue( "@mediaID", objCandDBMatch.MediaID );

						int nRows = dbCmd.ExecuteNonQuery( );

						// Zero rows means the media row no longer exists. MediaID is reset to 0 so
						// the insert branch below creates a new one.
						if( nRows == 0 )
						{
							objCandDBMatch.MediaID = 0;
						}
						else
						{
							objCandFile.ID = objCandDBMatch.ID;
							objCandFile.MediaID = objCandDBMatch.MediaID;
							bSuccess = true;
						}
					}
					catch( Exception exp )
					{
						// If the update throws, MediaID stays positive, so no insert is tried and
						// false is returned with this message logged.
						strErrMsg = "Unable to set image file '" + System.IO.Path.GetFileName( objCandFile.ImageFile ) + "' for " + objCandFile.DisplayName + " using DB Candidate " + objCandDBMatch.DisplayNameWithID + ". Reason: ";
						strErrMsg += exp.Message.Contains( "max_allowed_packet" ) ? "Image in file is too big!" : exp.Message;
					}
				}

				if( !bSuccess && objCandDBMatch.MediaID <= 0 )
				{
					// Update failed because media doesn't exist so create a new one
					using( MySqlTransaction myTrans = m_dbConn.BeginTransaction( ) )
					{
						try
						{
							// The media insert and the candidate update run inside one transaction
							// that is committed only after both succeed.
							String strCmdText = "INSERT INTO media (name, ext, height, width, media, thumbnail, binID) VALUES (@name, @ext, @height, @width, @media, @thumbnail, @binID)";

							dbCmd.CommandText = strCmdText;
							dbCmd.ExecuteNonQuery( );
							// Clearing here leaves the candidate update with only its own two
							// parameters, dropping the media values and any @mediaID bound by the
							// update branch.
							dbCmd.Parameters.Clear( );
							int nMediaID = (int) dbCmd.LastInsertedId;

							strCmdText = "UPDATE elc_candidate SET headShotMediaID=@mediaID WHERE ID=@candID";
							dbCmd.CommandText = strCmdText;
							dbCmd.Parameters.AddWithValue( "@mediaID", nMediaID );
							dbCmd.Parameters.AddWithValue( "@candID", objCandDBMatch.ID );

							dbCmd.ExecuteNonQuery( );
							objCandFile.ID = objCandDBMatch.ID;
							objCandFile.MediaID = nMediaID;
							bSuccess = true;

							myTrans.Commit( );
						}
						catch( Exception exp )
						{
							strErrMsg = "Unable to insert image file '" + System.IO.Path.GetFileName( objCandFile.ImageFile ) + "' for " + objCandFile.DisplayName + " using DB Candidate " + objCandDBMatch.DisplayNameWithID + ". Reason: ";
							// A max_allowed_packet error is reported with both encoded sizes in
							// bytes.
							strErrMsg += exp.Message.Contains( "max_allowed_packet" ) ? String.Format( "Image in file is too big! Media={0} bytes Thumnail={1} bytes.", nMediaLen, nThumbLen ) : exp.Message;

							myTrans.Rollback( );
						}
					}
				}

				// Only one warning is logged, from whichever step set the message last.
				if( !String.IsNullOrEmpty( strErrMsg ) )
				{
					BLSoft.ErrorLog.LogWarning( strErrMsg );
				}

				// Both images are disposed on every path that reached this block, whether the
				// store worked or not.
				if( objMediaImg != null )
				{
					objMediaImg.Dispose( );
				}
				if( objThumbnailImg != null )
				{
					objThumbnailImg.Dispose( );
				}
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return bSuccess;
		}

		// ==============================================================================
		public bool InsertGenericHeadshot( CandidateHS objCand, String strFileExt, byte[] arrBytes, ref String strReason, bool bDoConnect=true )
		{
			bool bSuccess = false;

			if( !bDoConnect || Connect( ) )
			{
				// Named after the generic headshot file, the way InsertCandidateMedia names a row
				// after its file. The bytes are stored as given; only the thumbnail is encoded
				// here, as JPEG for jpg or jpeg and as PNG otherwise.
				String strName = System.IO.Path.GetFileNameWithoutExtension( Globals.GenHSFile );
				// For example, ".PNG" becomes "png", which is the value stored as ext.
				String strExt = strFileExt.ToLower( ).TrimStart( '.' );
				ImageFormat imgFmt = ( strExt.Equals( "jpg" ) || strExt.Equals( "jpeg" ) ) ? ImageFormat.Jpeg : ImageFormat.Png;

				int nHeight = 0;
				int nWidth = 0;
				byte[] byThumbnailData = null;
				try
				{
					// The bytes are decoded only to read the size and build the thumbnail. If that
					// fails, height and width stay 0 and the thumbnail stays null, but the media
					// is still inserted.
					using( System.IO.MemoryStream ms = new System.IO.MemoryStream( arrBytes ) )
					using( System.Drawing.Image objMediaImg = System.Drawing.Image.FromStream( ms ) )
					{
						nHeight = objMediaImg.Height;
						nWidth = objMediaImg.Width;
						int nThumbSize = Math.Max( Globals.ThumbnailSize, 30 );
						using( System.Drawing.Image objThumbnailImg = Utils.ResizeImage( objMediaImg, nThumbSize, nThumbSize, true ) )
						{
							byThumbnailData = convertImageToByteArray( objThumbnailImg, imgFmt );
						}
					}
				}
				catch( Exception exp )
				{
					BLSoft.ErrorLog.LogWarning( "Unable to get the generic headshot image or its thumbnail for " + objCand.DisplayNameWithID + ". Reason: " + exp.Message );
				}

				MySqlCommand dbCmd = new MySqlCommand( );
				dbCmd.Connection = m_dbConn;
				// Always inserts a new media row, even when the candidate already has one, and
				// points the candidate at it.
				using( MySqlTransaction myTrans = m_dbConn.BeginTransaction( ) )
				{
					try
					{
						dbCmd.CommandText = "INSERT INTO media (name, ext, height, width, media, thumbnail, binID) VALUES (@name, @ext, @height, @width, @media, @thumbnail, @binID)";
						dbCmd.Parameters.AddWithValue( "@name", strName );
						dbCmd.Parameters.AddWithValue( "@ext", strExt );
						dbCmd.Parameters.AddWithValue( "@height", nHeight );
						dbCmd.Parameters.AddWithValue( "@width", nWidth );
						dbCmd.Parameters.AddWithValue( "@media", arrBytes );
						dbCmd.Parameters.AddWithValue( "@thumbnail", byThumbnailData );
						// No selected bin, or a bin ID of 0 or less, stores NULL.
						dbCmd.Parameters.AddWithValue( "@binID", ( Globals.BinSelected == null || Globals.BinSelected.ID <= 0 ) ? (object) null : Globals.BinSelected.ID );
						dbCmd.ExecuteNonQuery( );
						int nMediaID = (int) dbCmd.LastInsertedId;

						dbCmd.Parameters.Clear( );
						dbCmd.CommandText = "UPDATE elc_candidate SET headShotMediaID=@mediaID WHERE ID=@candID";
						dbCmd.Parameters.AddWithValue( "@mediaID", nMediaID );
						dbCmd.Parameters.AddWithValue( "@candID", objCand.ID );
						dbCmd.ExecuteNonQuery( );

						myTrans.Commit( );
						// objCand.MediaID changes only after the commit succeeds.
						objCand.MediaID = nMediaID;
						bSuccess = true;
					}
					catch( Exception exp )
					{
						// strReason is set only on failure; a max_allowed_packet error reports the
						// length of the given bytes.
						strReason = exp.Message.Contains( "max_allowed_packet" ) ? String.Format( "Image is too big! Media={0} bytes.", arrBytes.Length ) : exp.Message;
						myTrans.Rollback( );
					}
				}
			}
			else
			{
				strReason = "Unable to connect to database.";
			}

			if( bDoConnect )
			{
				Disconnect( );
			}

			return bSuccess;
		}

		// ==============================================================================
		private String getWhereHubSql( HubInfo objHub )
		{
			// A null hub or ID 0 gives no filter; otherwise hub 5, for example, gives "WHERE
			// (`hubID`= 5)", to which callers append ORDER BY.
			if( objHub == null || (objHub.ID == 0) )
			{
				return "";
			}
			return String.Format( "WHERE (`hubID`= {0})", objHub.ID );
		}

		// ==============================================================================
		private String escSpcChars( String strText )
		{
			if( !String.IsNullOrEmpty( strText ) )        // Ignore null & empty string
			{
				// Backslashes are doubled first so the ones added for quotes below aren't doubled
				// again; for example O'Neil becomes O\'Neil.
				strText = strText.Replace( "\\", "\\\\" );
				strText = strText.Replace( "\"", "\\\"" );
				strText = strText.Replace( "'", "\\'" );
			}
			
			return strText;
		}

		// ==============================================================================
		private String addParam( Object objValue )
		{
			// Names follow the current count (@p0, @p1 and so on), so they are unique only when
			// the list was cleared before the first call. The returned name is placed into the SQL
			// text.
			String strParamName = "@p" + m_dbCommand.Parameters.Count.ToString( );
			m_dbCommand.Parameters.AddWithValue( strParamName, objValue );
			return strParamName;
		}

		// ==============================================================================
		private String repSpcCharsWithSQLWildcard( String strText )
		{
			// An empty string is returned as is. Codes 0 to 126 are kept and every other character
			// becomes '_'; a null string throws at the length check.
			if( strText.Length > 0 )
			{
				StringBuilder sb = new System.Text.StringBuilder( );
				for( int i = 0; i < strText.Length; i++ )
				{
					if( strText[i] < 127 )
					{
						sb.Append( strText[i] );
					}
					else
					{
						sb.Append( '_' );
					}
				}
				return sb.ToString( );
			}

			return strText;
		}

		// ==============================================================================
		private const String s_strVowels = "aeiouAEIOU";
		private String repVowelsWithSQLWildcard( String strText )
		{
			if( strText.Length > 0 )
			{
				StringBuilder sb = new StringBuilder( );
				// The first character is kept even when it is a vowel, which anchors the pattern;
				// for example "Anna" becomes "Ann%".
				sb.Append( strText[0] );
				bool bVowel = false;
				for( int i = 1; i < strText.Length; i++ )
				{
					// Only the ten plain ASCII vowels count; y and accented letters are copied as
					// they are.
					if( s_strVowels.Contains( strText[i] ) )
					{
						// A run of vowels collapses into one %, so "Louise" becomes "L%s%".
						if( !bVowel )
						{
							bVowel = true;
							sb.Append( '%' );
						}
					}
					else
					{
						bVowel = false;
						sb.Append( strText[i] );
					}
				}
				return sb.ToString( );
			}

			return strText;
		}

		// ==============================================================================
		private String makeIDListCmdSet( List<int> lstIDs )
		{
			String strCmdIDs = "";
			// A null or empty list gives an empty string.
			if( lstIDs != null && lstIDs.Count > 0 )
			{
				strCmdIDs = "(" + lstIDs[0].ToString();
				for( int i = 1; i < lstIDs.Count; i++ )
				{
					strCmdIDs += "," + lstIDs[i].ToString();
				}

				strCmdIDs += ")";
			}

			return strCmdIDs;
		}

	}
}
