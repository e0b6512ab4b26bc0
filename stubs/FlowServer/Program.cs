// Stand-in for the Flow server, which cannot be had: it hosts only the RemotePreferences service,
// with the contract of ReaderUtils.FlowRemotePreferences and a BasicHttpBinding over plain http on
// 127.0.0.1, and serves the preference keys read from a text file with one
// "group,name,value" line a key.
// Usage: FlowServer.exe PORT PREFERENCES_FILE
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ReaderUtils.FlowRemotePreferences;

namespace FlowServer
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	public class RemotePreferencesService : IRemotePreferences
	{
		private readonly PreferenceKey[] keys;

		public RemotePreferencesService(string preferencesFile)
		{
			keys = File.ReadAllLines(preferencesFile)
				.Select(line => line.Split(new[] { ',' }, 3))
				.Where(parts => parts.Length == 3)
				.Select(parts => new PreferenceKey { KeyGroupName = parts[0].Trim(), KeyName = parts[1].Trim(), KeyValue = parts[2].Trim() })
				.ToArray();
		}

		public PreferenceKey[] GetPreferenceKeys()
		{
			return keys;
		}

		/// <summary> opens the service on http://127.0.0.1:PORT/FlowCode/Preferences/RemotePreferences.svc </summary>
		public static ServiceHost Start(int port, string preferencesFile)
		{
			ServiceHost host = new ServiceHost(new RemotePreferencesService(preferencesFile), new Uri($"http://127.0.0.1:{port}/FlowCode/Preferences/RemotePreferences.svc"));
			host.AddServiceEndpoint(typeof(IRemotePreferences), new BasicHttpBinding(), "");
			host.Open();
			return host;
		}
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			using (ServiceHost host = RemotePreferencesService.Start(int.Parse(args[0]), args[1]))
			{
				Console.WriteLine("Flow server stand-in serving " + host.BaseAddresses[0]);
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
