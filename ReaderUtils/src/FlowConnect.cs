/*
 * Fetches the Flow server's preference keys through a SOAP client over a BasicHttpBinding and
 * turns each one into a FlowPreferenceItem. Before binding, GetPreferences normalizes the server
 * address and probes it with a HEAD request to choose between plain HTTP and HTTPS. It then writes
 * the resolved address back to FlowServer, so later calls start from it. Errors are not thrown:
 * the probe's error lands in GetIsHttpsException, the fetch's in GetPreferencesException, and the
 * caller gets an empty list.
 */
using ReaderUtils.FlowRemotePreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;

namespace ReaderUtils
{
	public class FlowConnect
	{
		public string FlowServer { get; set; }
		public string FlowEndpoint = "/FlowCode/Preferences/RemotePreferences.svc";

		public Exception GetPreferencesException { get; private set; }
		public Exception GetIsHttpsException { get; private set; }

		public FlowConnect(string flowServer)
		{
			this.FlowServer = flowServer;
		}

		public ICollection<FlowPreferenceItem> GetPreferences()
		{
			ICollection<FlowPreferenceItem> retval = new List<FlowPreferenceItem>();

			try
			{
				// Both exceptions are cleared at the start, so they describe only the latest call.
				GetPreferencesException = null;
				GetIsHttpsException = null;

				string flowServer = FlowServer.TrimEnd('/');
				// first part of web service initialization
				if (!FlowServer.StartsWith("http://") && !FlowServer.StartsWith("https://"))
				{
				  flowServer = $"http://{flowServer}";
				}
                // check if the server supports https, if so, use that instead
                bool https = IsHttps(flowServer);
                if (https)
                {
                    flowServer = flowServer.Replace("http://", "https://");
                }
					// make sure it's stored to the flow server
					FlowServer = flowServer;

				EndpointAddress endpointAddress = new EndpointAddress($"{flowServer}{FlowEndpoint}");

				if (endpointAddress != null)
				{
					BasicHttpBinding binding = new BasicHttpBinding();

					if (binding != null)
					{
						binding.CloseTimeout = new TimeSpan(0, 0, 30);
						binding.OpenTimeout = new TimeSpan(0, 0, 30);
						binding.ReceiveTimeout = new TimeSpan(0, 0, 30);
						binding.SendTimeout = new TimeSpan(0, 0, 30);
						binding.Security.Mode = BasicHttpSecurityMode.None;

						// Transport security matches the https address chosen above.
						if (https)
						{
							binding.Security.Mode = BasicHttpSecurityMode.Transport;
						}

						using (RemotePreferencesClient client = new RemotePreferencesClient(binding, endpointAddress))
						{
							if (client != null)
							{
								retval = client.GetPreferenceKeys().Select(x => new FlowPreferenceItem(x.KeyGroupName, x.KeyName, x.KeyValue)).ToList();
								client.Close();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				GetPreferencesException = ex;
			}
       
			return retval;
		}

		/// <summary>
		/// Sends a HEAD request with a 3-second timeout and redirects turned off. It reports HTTPS
		/// when the response URI is https or a Location header starts with https; any failure
		/// counts as not HTTPS.
		/// </summary>
		private bool IsHttps(string url)
		{
			bool retval = false;

			try
			{
				HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
				req.Timeout = 3000;
				req.AllowAutoRedirect = false;
				req.Method = "HEAD";

				using (WebResponse resp = req.GetResponse())
				{
					retval = resp.ResponseUri.Scheme == Uri.UriSchemeHttps;

					if (!retval && resp.Headers["Location"] != null)
					{
					  retval = resp.Headers["Location"].StartsWith(Uri.UriSchemeHttps);
					}
				}

				return retval;
			}
			catch ( Exception ex )
			{
				GetIsHttpsException = ex;
				return false;
			}
		}
	}
}
