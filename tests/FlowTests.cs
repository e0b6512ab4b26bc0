using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Diagnostics;
using MySql.Data.MySqlClient;
using ReaderUtils;
using Xunit;

namespace Tests
{
    /// <summary> The Flow server stand-in, run as its own program on a free loopback port, serving the test database's preferences. </summary>
    public sealed class FlowServerFixture : IDisposable
    {
        public readonly string Url;
        public readonly string DownUrl;
        private readonly Process server;

        public FlowServerFixture()
        {
            // Six keys in total. DBName also appears under Display, so GetValue must still give
            // the Database value.
            string file = Path.Combine(Path.GetTempPath(), "flow_preferences.txt");
            File.WriteAllLines(file, new[] { "Database,DBLocation," + TestDb.Server, "Database,DBPort," + TestDb.Port, "Database,DBName," + TestDb.Name, "Database,DBLogin," + TestDb.User, "Database,DBPassword," + TestDb.Password, "Display,DBName,Headlines" });
            int port = FreePort();
            // FlowServer.exe is expected beside the test assembly and is run through mono.
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FlowServer.exe")}\" {port} \"{file}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // The server prints its address only after the host is open, so reading that first
            // line waits until it accepts calls.
            server.StandardOutput.ReadLine();
            Url = "127.0.0.1:" + port;
            // A port found free and left unused, so calls to it fail.
            DownUrl = "http://127.0.0.1:" + FreePort();
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port, which Stop releases again.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The server otherwise sleeps forever, so the fixture kills it when the class is done.
        /// </summary>
        public void Dispose() => server.Kill();
    }

    public class FlowTests : IClassFixture<FlowServerFixture>
    {
        private readonly FlowServerFixture server;
        private readonly int globalUser, hubUser, west, east;

        public FlowTests(FlowServerFixture server)
        {
            this.server = server;
            TestDb.Reset();
            west = TestDb.Exec("INSERT INTO sr_users_hub (hub_name) VALUES ('West')");
            east = TestDb.Exec("INSERT INTO sr_users_hub (hub_name) VALUES ('East')");
            TestDb.Exec("INSERT INTO sr_users_hub (hub_name) VALUES ('North')");
            // usr_hub NULL makes admin a user of no hub.
            globalUser = TestDb.Exec("INSERT INTO sr_users (usr_username, usr_password, usr_hub) VALUES ('admin', @p0, NULL)", Hash("admin pass"));
            hubUser = TestDb.Exec("INSERT INTO sr_users (usr_username, usr_password, usr_hub) VALUES ('reporter', @p0, @p1)", Hash("reporter pass"), west);
            TestDb.Exec("INSERT INTO sr_users_hub_access (userID, hubID) VALUES (@p0, @p1), (@p0, @p2)", hubUser, west, east);
        }

        /// <summary> A V01 hash: version, PBKDF2-SHA1 iterations, salt and hash, separated by semicolons. </summary>
        private static string Hash(string password)
        {
            // Seeding Random with the password length gives the same salt, and so the same stored
            // hash, for a given password.
            byte[] salt = new byte[16];
            new Random(password.Length).NextBytes(salt);
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 1000))
            {
                // Example layout: "V01;1000;" then the Base64 of the 16-byte salt, ";" and the
                // Base64 of the 20-byte PBKDF2 output.
                return "V01;1000;" + Convert.ToBase64String(salt) + ";" + Convert.ToBase64String(pbkdf2.GetBytes(20));
            }
        }

        [Fact]
        public void PreferencesComeFromTheServerWithOrWithoutScheme()
        {
            foreach (string url in new[] { server.Url, "http://" + server.Url, server.Url + "/" })
            {
                FlowConnect flow = new FlowConnect(url);
                ICollection<FlowPreferenceItem> prefs = flow.GetPreferences();
                Assert.Null(flow.GetPreferencesException);
                Assert.Equal(6, prefs.Count);
                Assert.Equal(TestDb.Name, prefs.GetValue("DBName"));
                // A missing key gives "" rather than null.
                Assert.Equal("", prefs.GetValue("Missing"));
                Assert.StartsWith("http://127.0.0.1:", flow.FlowServer);
            }

            // A key whose value is null also gives "".
            Assert.Equal("", new List<FlowPreferenceItem> { new FlowPreferenceItem("Database", "DBPort", null) }.GetValue("DBPort"));

            FlowConnect down = new FlowConnect(server.DownUrl);
            // A server that does not answer gives an empty collection, and the exception is kept
            // instead of thrown.
            Assert.Empty(down.GetPreferences());
            Assert.NotNull(down.GetPreferencesException);
        }

        [Fact]
        public void CredentialsAreCheckedThroughEveryOverload()
        {
            string error;
            Assert.True(ContentGroups.ValidateFlowCredentials(server.Url, "admin", "admin pass"));
            // A wrong password is a plain refusal with an empty error; only a failed connection
            // fills the error.
            Assert.False(ContentGroups.ValidateFlowCredentials(server.Url, "admin", "reporter pass", out error));
            Assert.Equal("", error);
            Assert.False(ContentGroups.ValidateFlowCredentials(server.Url, "nobody", "admin pass"));
            Assert.False(ContentGroups.ValidateFlowCredentials(server.DownUrl, "admin", "admin pass", out error));
            Assert.NotEqual("", error);

            // This overload skips the Flow server and is given the database settings directly.
            Assert.True(ContentGroups.ValidateFlowCredentials(TestDb.Server, TestDb.Name, TestDb.Port, TestDb.User, TestDb.Password, "reporter", "reporter pass"));
            Assert.False(ContentGroups.ValidateFlowCredentials(TestDb.Server, TestDb.Name, TestDb.Port, TestDb.User, "wrong", "reporter", "reporter pass", out error));
            // The error names the connection string used but leaves out the password, including
            // one that contains a semicolon.
            Assert.Contains("ConnectionString used", error);
            Assert.DoesNotContain("wrong", error);
            Assert.False(ContentGroups.ValidateFlowCredentials(TestDb.Server, TestDb.Name, TestDb.Port, TestDb.User, "pa;ss", "reporter", "reporter pass", out error));
            Assert.DoesNotContain("pa;ss", error);
            Assert.True(ContentGroups.ValidateFlowCredentialsWithString(TestDb.ConnectionString, "admin", "admin pass", out error));
            using (MySqlConnection conn = new MySqlConnection(TestDb.ConnectionString))
            {
                Assert.False(ContentGroups.ValidateFlowCredentials(conn, "reporter", "admin pass", out error));
            }
        }

        [Fact]
        public void ContentGroupsOfGlobalAndHubUsers()
        {
            Dictionary<string, int> groups;
            Assert.True(ContentGroups.GetContentGroups(server.Url, "admin", "admin pass", out groups));
            // The global user gets "Global" with ID 0 first, then every hub in name order.
            Assert.Equal(new[] { "Global", "East", "North", "West" }, groups.Keys);
            Assert.Equal(0, groups["Global"]);

            Assert.True(ContentGroups.GetContentGroups(TestDb.Server, TestDb.Name, TestDb.Port, TestDb.User, TestDb.Password, "reporter", "reporter pass", out groups));
            // A hub user gets only the hubs listed in sr_users_hub_access for that user.
            Assert.Equal(new Dictionary<string, int> { { "East", east }, { "West", west } }, groups);
            // This overload takes extra connection options and must still return both hubs.
            Assert.True(ContentGroups.GetContentGroups(TestDb.Server, TestDb.Name, TestDb.Port, TestDb.User, TestDb.Password, "SslMode=None", "reporter", "reporter pass", out groups));
            Assert.Equal(2, groups.Count);

            using (MySqlConnection conn = new MySqlConnection(TestDb.ConnectionString))
            {
                Assert.False(ContentGroups.GetContentGroups(conn, "reporter", "wrong", out groups));
            }
            Assert.False(ContentGroups.GetContentGroups(server.Url, "nobody", "admin pass", out groups));
            // On failure the out dictionary is empty, not null.
            Assert.Empty(groups);
        }
    }
}
