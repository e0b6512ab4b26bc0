using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace ReaderUtils
{
	public static class ReaderHelper
	{
		private static AssemblyName App
		{
			get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName(); }
		}

		/// <summary> name of the running program </summary>
		public static string AppName
		{
			get { return App.Name; }
		}

		/// <summary> version of the running program </summary>
		public static string AppVersion
		{
			get { return App.Version.ToString(); }
		}

		/// <summary> this machine's own IPv4 address from its local host entry, empty if it has none </summary>
		public static string GetMyIPaddress()
		{
			IPAddress address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
			return (address != null) ? address.ToString() : string.Empty;
		}
	}
}
