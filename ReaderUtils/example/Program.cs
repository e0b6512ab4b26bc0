// Example for the ReaderUtils library.
// Usage: ReaderUtilsExample.exe FLOW_SERVER_URL USER PASSWORD
// Prints whether the Flow server's database accepts the user and password and the user's content
// groups, then records a status row for this program in utility_status.
using System;
using System.Collections.Generic;
using ReaderUtils;

namespace ReaderUtilsExample
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string url = args[0], user = args[1], password = args[2];

			bool isValid = ContentGroups.ValidateFlowCredentials(url, user, password, out string errorMsg);
			Console.WriteLine("Credentials accepted: " + isValid + (string.IsNullOrEmpty(errorMsg) ? "" : " (" + errorMsg + ")"));

			ContentGroups.GetContentGroups(url, user, password, out Dictionary<string, int> contentGroups);
			foreach (KeyValuePair<string, int> group in contentGroups)
			{
				Console.WriteLine("Content group: " + group.Key + " (ID " + group.Value + ")");
			}

			try
			{
				ICollection<FlowPreferenceItem> prefs = new FlowConnect(url).GetPreferences();
				string dbPort = prefs.GetValue("DBPort");
				MySqlDbHelper db = new MySqlDbHelper(prefs.GetValue("DBLocation"), string.IsNullOrEmpty(dbPort) ? 0 : int.Parse(dbPort), prefs.GetValue("DBName"), prefs.GetValue("DBLogin"), prefs.GetValue("DBPassword"));

				AgentStatus2 status = new AgentStatus2(db, () => 60, "ReaderUtils Example");
				status.UpdateStatus(isValid, isValid ? "Credentials accepted" : "Credentials refused");
				Console.WriteLine(status.HasError ? "Status not recorded: " + status.LastException.Message : "Status recorded");
			}
			catch (Exception ex)
			{
				Console.WriteLine("Status not recorded: " + ex.Message);
			}
		}
	}
}
