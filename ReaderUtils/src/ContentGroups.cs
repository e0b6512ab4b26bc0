using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Linq;
using static ReaderUtils.FlowPreferenceItemExtensions;
using System.Text;

namespace ReaderUtils
{
	public class ContentGroups
    {
        // These constants may be changed without breaking existing hashes.
        public const int SaltByteSize = 16;
        public const int HashByteSize = 20;
        public const int Pbkdf2Iterations = 10000;

        // These constants define the encoding and may not be changed.
        public const int VersionIndex = 0;
        public const int IterationIndex = 1;
        public const int SaltIndex = 2;
        public const int Pbkdf2Index = 3;
        private const char delimiter = ';';
        public static string VersionPattern = @"^V\d\d;";

        public static bool ValidateFlowCredentials(string url, string userid, string password)
        {
            string errorMsg = "";
            return ValidateFlowCredentials(url, userid, password, out errorMsg);
        }

        /// <summary> do everything needed to login a user </summary>
        /// <param name="url"> Flow server URL </param>
        /// <param name="userid"> source for user id </param>
        /// <param name="password"> source for password </param>
        /// <param name="errorMsg"> returns error message - in case of failure </param>
        /// <returns> true is login is valid, else false </returns>
        public static bool ValidateFlowCredentials(string url, string userid, string password, out string errorMsg)
        {
            bool retval = false;
            errorMsg = "";

            string dbServer = string.Empty;
            string dbUser = string.Empty;
            string dbPwd = string.Empty;
            string dbName = string.Empty;
            string dbPort = string.Empty;
            try
            {
                FlowConnect flowConnect = new FlowConnect(url);
                if (flowConnect != null)
                {
                    ICollection<FlowPreferenceItem> prefs = flowConnect.GetPreferences();
                    if (flowConnect.GetPreferencesException != null)
                    {
                        // get the exception error message, we'll exit and wait for next time
                        errorMsg = flowConnect.GetPreferencesException.Message;
                    }

                    dbServer = prefs.GetValue("DBLocation");
                    dbUser = prefs.GetValue("DBLogin");
                    dbPwd = prefs.GetValue("DBPassword");
                    dbName = prefs.GetValue("DBName");
                    dbPort = prefs.GetValue("DBPort");

                    return ValidateFlowCredentials(dbServer, dbName, String.IsNullOrEmpty(dbPort) ? 0 : Convert.ToInt32(dbPort), dbUser, dbPwd, userid, password, out errorMsg);
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message + " : [data source='" + dbServer + "', database='" + dbName + "', user id='" + dbUser + "']";
                return (false);
            }

            return retval;
        }

        /// <summary> do everything needed to login a user </summary>
        /// <param name="dbServer">source for database server</param>
        /// <param name="dbName">source for database name</param>
        /// <param name="dbPort">source for database port</param>
        /// <param name="dbUser">source for database user name</param>
        /// <param name="dbPassword">source for database password</param>
        /// <param name="flowUserId"> source for flow user id </param>
        /// <param name="flowPassword"> source for flow password </param>
        /// <returns> true is login is valid, else false </returns>
        public static bool ValidateFlowCredentials(string dbServer, string dbName, int dbPort, string dbUser, string dbPassword, string flowUserId, string flowPassword)
        {
            string errorMsg;
            return ValidateFlowCredentials(dbServer, dbName, dbPort, dbUser, dbPassword, flowUserId, flowPassword, out errorMsg);
        }

        /// <summary> do everything needed to login a user </summary>
        /// <param name="dbServer">source for database server</param>
        /// <param name="dbName">source for database name</param>
        /// <param name="dbPort">source for database port</param>
        /// <param name="dbUser">source for database user name</param>
        /// <param name="dbPassword">source for database password</param>
        /// <param name="flowUserId"> source for flow user id </param>
        /// <param name="flowPassword"> source for flow password </param>
        /// <param name="errorMsg"> returns error message - in case of failure </param>
        /// <returns> true is login is valid, else false </returns>
        public static bool ValidateFlowCredentials(string dbServer, string dbName, int dbPort, string dbUser, string dbPassword, string flowUserId, string flowPassword, out string errorMsg)
        {
            string connectionString = string.Format("data source={0};user id={1};password={2};database={3};port={4};Connect Timeout=30;Default Command Timeout=60", dbServer, dbUser, dbPassword, dbName, dbPort);
            return ValidateFlowCredentialsWithString(connectionString, flowUserId, flowPassword, out errorMsg);
        }

        public static bool ValidateFlowCredentialsWithString(string connectionString, string flowUserId, string flowPassword, out string errorMsg)
        {
            bool retval = false;
            errorMsg = "";

             try
             {
                 using (MySqlConnection dbFlowConn = new MySqlConnection(connectionString))
                 {
                   retval = ValidateFlowCredentials(dbFlowConn, flowUserId, flowPassword, out errorMsg);
                 }
              }
              catch (Exception ex)
              {
                  errorMsg = ex.Message + " : [" + WithoutPassword(connectionString) + "]";
                  return (false);
              }

             return retval;
        }

        public static bool ValidateFlowCredentials(MySqlConnection conn, string flowUserId, string flowPassword, out string errorMsg)
        {
            bool retval = false;
            errorMsg = "";

            try
            {
                using (MySqlCommand cmd = new MySqlCommand("SELECT ID, usr_password FROM sr_users WHERE usr_username=@user", conn))
                {
                    cmd.Parameters.AddWithValue("@user", flowUserId);

                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }

                    using (MySqlDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows && rdr.Read())
                        {
                            string rawPwd = rdr.GetString(1);

                            return ValidatePassword(flowPassword, rawPwd);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message + " : ConnectionString used: " + WithoutPassword(conn.ConnectionString);
                return (false);
            }

            return retval;
        }

        /// <summary> return a collection of content groups as name value pairs </summary>
        /// <param name="url"> Flow server URL </param>
        /// <param name="userid"> source for user id </param>
        /// <param name="password"> source for password </param>
        /// <param name="contentGroups"> content groups, name / ivalue pairs </param>
        /// <returns> true if successful, else false </returns>
        public static bool GetContentGroups(string url, string userid, string password, out Dictionary<string, int> contentGroups)
        {
            contentGroups = new Dictionary<string, int>();

            try
            {
                FlowConnect flowConnect = new FlowConnect(url);
                if (flowConnect != null)
                {
                    ICollection<FlowPreferenceItem> prefs = flowConnect.GetPreferences();

                    string dbPort = prefs.GetValue("DBPort");
                    int port = String.IsNullOrEmpty(dbPort) ? 0 : Convert.ToInt32(dbPort);
                    return GetContentGroups(prefs.GetValue("DBLocation"), prefs.GetValue("DBName"), port, prefs.GetValue("DBLogin"), prefs.GetValue("DBPassword"), userid, password, out contentGroups);
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary> get a distinct list of content groups that Flow highlights </summary>
        /// <param name="dbServer">source for database server</param>
        /// <param name="dbName">source for database name</param>
        /// <param name="dbPort">source for database port</param>
        /// <param name="dbUser">source for database user name</param>
        /// <param name="dbPassword">source for database password</param>
        /// <param name="userid">source for Flow user id</param>
        /// <param name="password">source for Flow password</param>
        /// <param name="contentGroups"> content groups, name / ivalue pairs </param>
        /// <returns> true if successful, else false </returns>
        public static bool GetContentGroups(string dbServer, string dbName, int dbPort, string dbUser, string dbPassword, string userid, string password, out Dictionary<string, int> contentGroups)
        {
            contentGroups = new Dictionary<string, int>();

            try
            {
                string connectionString = string.Format("data source={0};user id={1};password={2};database={3};port={4};Connect Timeout=30;Default Command Timeout=60", dbServer, dbUser, dbPassword, dbName, dbPort);
                using (MySqlConnection dbFlowConn = new MySqlConnection(connectionString))
                {
                    return GetContentGroups(dbFlowConn, userid, password, out contentGroups);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary> get a distinct list of content groups that Flow highlights </summary>
        /// <param name="dbServer">source for database server</param>
        /// <param name="dbName">source for database name</param>
        /// <param name="dbPort">source for database port</param>
        /// <param name="dbUser">source for database user name</param>
        /// <param name="dbPassword">source for database password</param>
        /// <param name="dbParams">source for database parameters</param>
        /// <param name="userid">source for Flow user id</param>
        /// <param name="password">source for Flow password</param>
        /// <param name="contentGroups"> content groups, name / ivalue pairs </param>
        /// <returns> true if successful, else false </returns>
        public static bool GetContentGroups(string dbServer, string dbName, int dbPort, string dbUser, string dbPassword, string dbParams, string userid, string password, out Dictionary<string, int> contentGroups)
        {
            contentGroups = new Dictionary<string, int>();

            try
            {
                MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder()
                {
                    Server = dbServer,
                    UserID = dbUser,
                    Password = dbPassword,
                    Port = (uint)dbPort,
                    Database = dbName
                };
                string connectionString = builder.ConnectionString;

                if (!string.IsNullOrWhiteSpace(dbParams))
                {
                    bool addTimeouts = false;
                    string params_ = dbParams.ToLower();
                    if (!params_.Contains("connectiontimeout"))
                    {
                        builder.ConnectionTimeout = 30;
                        addTimeouts = true;
                    }
                    if (!params_.Contains("defaultcommandtimeout"))
                    {
                        builder.DefaultCommandTimeout = 60;
                        addTimeouts = true;
                    }

                    if (addTimeouts == true)
                    {
                        connectionString = builder.ConnectionString;
                    }

                    connectionString = connectionString + ";" + dbParams;
                }

                using (MySqlConnection dbFlowConn = new MySqlConnection(connectionString))
                {
                    return GetContentGroups(dbFlowConn, userid, password, out contentGroups);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary> get a distinct list of content groups that Flow highlights </summary>
        /// <param name="dbConn"> database connection source </param>
        /// <param name="userid"> source for user id </param>
        /// <param name="password"> source for password </param>
        /// <param name="contentGroups"> content groups, name / ivalue pairs </param>
        /// <returns> true if successful, else false </returns>
        public static bool GetContentGroups(MySqlConnection dbConn, string userid, string password, out Dictionary<string, int> contentGroups)
        {
            contentGroups = new Dictionary<string, int>();

            try
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = dbConn;
                    dbConn.Open();

                    int id = 0;
                    string passWord = string.Empty;
                    bool isGlobal = false;

                    cmd.CommandText = "SELECT ID, usr_password, usr_hub FROM sr_users WHERE usr_username=@user";
                    cmd.Parameters.AddWithValue("@user", userid);

                    using (MySqlDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            id = rdr.GetInt32(0);
                            passWord = rdr.GetString(1);
                            isGlobal = rdr.IsDBNull(2);
                        }
                    }

                    if (id == 0)
                    {
                        return false;
                    }
                    else if (ValidatePassword(password, passWord))
                    {
                        if (isGlobal == true)
                        {
                            contentGroups.Add("Global", 0);
                            cmd.CommandText = "SELECT ID, hub_name FROM sr_users_hub ORDER BY hub_name";
                            cmd.Parameters.Clear();
                        }
                        else
                        {
                            cmd.CommandText = "SELECT H.ID, H.hub_name FROM sr_users_hub H, sr_users_hub_access A WHERE A.hubID=H.ID AND A.userID=@userid ORDER BY H.hub_name";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@userid", id);
                        }

                        using (MySqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // each name once, the first kept, so a repeated hub name or a hub named "Global" doesn't fail the list
                                if (!contentGroups.ContainsKey(rdr.GetString(1)))
                                {
                                    contentGroups.Add(rdr.GetString(1), rdr.GetInt32(0));
                                }
                            }
                        }

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary> the connection string for an error message, without its password; empty when it can't be read </summary>
        private static string WithoutPassword(string connectionString)
        {
            try
            {
                return new MySqlConnectionStringBuilder(connectionString) { Password = null }.ConnectionString;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }

        #region " encryption "

        /// Hashes a password with PBKDF2.
        private static string HashPassword(string password)
        {
            // Generate a salt
            byte[] salt = new byte[SaltByteSize];
            using (RNGCryptoServiceProvider csprng = new RNGCryptoServiceProvider())
            {
                csprng.GetBytes(salt);
            }

            // Hash the password and encode the parameters
            byte[] hash = PBKDF2(password, salt, Pbkdf2Iterations, HashByteSize);
            return
                "V01" + delimiter +  // the hash method has changed, making it easier to change again if necessary
                Pbkdf2Iterations + delimiter +
                Convert.ToBase64String(salt) + delimiter +
                Convert.ToBase64String(hash);
        }

        /// Validates a password given a hash of the correct one.
        private static bool ValidatePassword(string password, string correctHash)
        {
            bool retval = false;
            // Extract the parameters from the hash

            string[] split = correctHash.Split(delimiter);
            int Iterations = int.Parse(split[IterationIndex]);
            byte[] Salt = Convert.FromBase64String(split[SaltIndex]);
            byte[] Hash = Convert.FromBase64String(split[Pbkdf2Index]);

            int version = int.Parse(split[VersionIndex].Substring(1));

            if (version == 1)
            {
                byte[] testHash = PBKDF2(password, Salt, Iterations, Hash.Length);
                retval = SlowEquals(Hash, testHash);
            }
            return retval;
        }

        /// Compares two byte arrays in length-constant time. This comparison
        /// method is used so that password hashes cannot be extracted from
        /// on-line systems using a timing attack and then attacked off-line.
        private static bool SlowEquals(IList<byte> a, IList<byte> b)
        {
            uint diff = (uint)a.Count ^ (uint)b.Count;
            for (int i = 0; i < a.Count && i < b.Count; i++)
                diff |= (uint)a[i] ^ b[i];
            return diff == 0;
        }

        /// Computes the PBKDF2-SHA1 hash of a password.
        private static byte[] PBKDF2(string password, byte[] salt, int iterations, int outputBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt))
            {
                pbkdf2.IterationCount = iterations;
                return pbkdf2.GetBytes(outputBytes);
            }
        }

        #endregion

    }
}
