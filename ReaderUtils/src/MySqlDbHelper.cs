using MySql.Data.MySqlClient;

namespace ReaderUtils
{
	/// <summary> connection details of a MySQL database </summary>
	public class MySqlDbHelper
	{
		/// <summary> the connection string stays empty unless server, database and user are all given </summary>
		public MySqlDbHelper(string server, int port, string database, string user, string password)
		{
			MySQLDbName = database;
			ConnectionString = string.Empty;

			if (!string.IsNullOrWhiteSpace(server) && !string.IsNullOrWhiteSpace(database) && !string.IsNullOrWhiteSpace(user))
			{
				ConnectionString = new MySqlConnectionStringBuilder { Server = server, Port = (uint)port, Database = database, UserID = user, Password = password }.ConnectionString;
			}
		}

		public string ConnectionString { get; private set; }
		public string MySQLDbName { get; private set; }
	}
}
