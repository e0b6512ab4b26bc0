/*
 * Gives the tests one shared MySQL database. Reset truncates the tables and rewrites Globals so
 * the importer connects to that database, with no hub, bin or event selected. Exec and Column run
 * parameterized SQL, each on a new connection. The Event, Contest, Party and Candidate helpers
 * insert rows and return their IDs. Because tests share both the database and the static Globals,
 * the assembly attribute turns off parallel test runs.
 */
using System.Collections.Generic;
using HeadshotsImporter;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary> The test database that tests/run.sh makes, and the rows the tests put in it. </summary>
    public static class TestDb
    {
        public const string Server = "127.0.0.1", Name = "election_test", User = "election", Password = "election";
        public const int Port = 3306;
        public static readonly string ConnectionString = $"server={Server};port={Port};database={Name};user id={User};password={Password}";

        /// <summary>
        /// Reset truncates only the tables listed here, so a table left out keeps its rows from one
        /// test to the next.
        /// </summary>
        private static readonly string[] Tables = { "sr_users_hub", "sr_users", "sr_users_hub_access", "elc_event", "elc_office", "elc_area", "elc_contest", "elc_party", "elc_candidate", "elc_choice", "media_bin", "media", "utility_status" };

        /// <summary> Empties every table and points the importer's Globals at the test database, with nothing selected. </summary>
        public static void Reset()
        {
            foreach (string table in Tables)
            {
                // TRUNCATE also resets AUTO_INCREMENT, so the first row of each table gets ID 1,
                // which tests such as SelectEvent(1) and the check general.ID == 1 depend on.
                Exec("TRUNCATE TABLE " + table);
            }

            Globals.MySQLServer = Server;
            Globals.MySQLPort = Port;
            Globals.MySQLSchema = Name;
            Globals.MySQLUserid = User;
            Globals.MySQLPassword = Password;
            Globals.MySQLTimeout = 5;
            Globals.ThumbnailSize = 40;
            Globals.AllowGeneralBin = false;
            Globals.GenHSFile = "";
            Globals.IsClosing = false;
            Globals.LstHubs.Clear();
            Globals.HubSelected = null;
            Globals.HubSelectedName = "";
            Globals.LstBins.Clear();
            Globals.BinSelected = null;
            Globals.LstEvents.Clear();
            Globals.EventSelected = null;
            Globals.EventsSelected.Clear();
        }

        /// <summary> Runs one statement with its values as @p0, @p1, ... and returns the inserted ID. </summary>
        public static int Exec(string sql, params object[] values)
        {
            // Command returns the command with its own connection already open, which is closed
            // here before the inserted ID is read; callers that run no INSERT ignore the returned
            // value.
            using (MySqlCommand cmd = Command(sql, values))
            {
                cmd.ExecuteNonQuery();
                cmd.Connection.Close();
                return (int)cmd.LastInsertedId;
            }
        }

        /// <summary> The first column of every row of a query. </summary>
        public static List<object> Column(string sql, params object[] values)
        {
            List<object> result = new List<object>();
            using (MySqlCommand cmd = Command(sql, values))
            using (MySqlDataReader rdr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
            {
                while (rdr.Read())
                {
                    // DBNull becomes null, so tests can use Assert.Null and compare arrays that
                    // hold null.
                    result.Add(rdr.IsDBNull(0) ? null : rdr.GetValue(0));
                }
            }
            return result;
        }

        private static MySqlCommand Command(string sql, object[] values)
        {
            // Values become @p0, @p1, ... in the order given, and the connection is opened before
            // returning, so the caller must close it.
            MySqlCommand cmd = new MySqlCommand(sql, new MySqlConnection(ConnectionString));
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            }
            cmd.Connection.Open();
            return cmd;
        }

        public static int Event(string date, string name, object hubID = null) => Exec("INSERT INTO elc_event (date, name, hubID) VALUES (@p0, @p1, @p2)", date, name, hubID);
        /// <summary>
        /// Office and area default to 0, and no rows are made for them.
        /// </summary>
        public static int Contest(int eventID, int officeID = 0, int areaID = 0) => Exec("INSERT INTO elc_contest (eventID, officeID, areaID) VALUES (@p0, @p1, @p2)", eventID, officeID, areaID);
        public static int Party(string nameShort, string datafeedChar, bool main = false, int order = 1) => Exec("INSERT INTO elc_party (nameShort, name, datafeedChar, main, `order`) VALUES (@p0, @p0, @p1, @p2, @p3)", nameShort, datafeedChar, main, order);
        /// <summary>
        /// Adds one elc_choice row per contest ID; with none, the candidate belongs to no contest,
        /// so event-filtered queries cannot find it.
        /// </summary>
        public static int Candidate(string first, string last, object partyID = null, object mediaID = null, params int[] contestIDs)
        {
            int id = Exec("INSERT INTO elc_candidate (firstName, lastName, partyID, headshotMediaID) VALUES (@p0, @p1, @p2, @p3)", first, last, partyID, mediaID);
            foreach (int contestID in contestIDs)
            {
                Exec("INSERT INTO elc_choice (candidateID, contestID) VALUES (@p0, @p1)", id, contestID);
            }
            return id;
        }

        /// <summary> Loads the events and selects the one with this ID, as Program.Main does. </summary>
        public static void SelectEvent(int eventID)
        {
            string error = "";
            DBSupport db = new DBSupport();
            db.Init(ref error);
            // GetEvents fills Globals.LstEvents, which Utils.GetEvent searches, so it must run
            // first; the found event becomes both EventSelected and an entry of EventsSelected.
            db.GetEvents(null);
            Globals.EventSelected = Utils.GetEvent(eventID);
            Globals.EventsSelected.Add(Globals.EventSelected);
        }
    }
}
