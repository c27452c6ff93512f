/*
 * Runs the started program end to end through a shared ProgramFixture, in the "program"
 * collection. The first test checks that each of its three SQLite databases has every EF Core
 * migration applied, that Swagger and the configured networks are served, and that the blockchain
 * sync reaches the chain head without a logged exception. It then checks that the notifications
 * hub passes on sync progress. The second test starts a separate process with --help and reads its
 * usage text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>The program started as the README starts it (ProgramFixture), on the stand-ins.</summary>
    [Collection("program")]
    public class StartTests
    {
        readonly ProgramFixture fixture;

        public StartTests(ProgramFixture fixture) { this.fixture = fixture; }

        [Fact]
        public async Task Starts_migrates_serves_and_syncs_to_the_chain_head()
        {
            // the three databases in the data folder, each with every migration of its context applied
            foreach (var (file, context) in new (string, DbContext)[] { ("storage.db", new StorageContext()), ("wallet.db", new WalletContext()), ("state.db", new StateContext()) })
                using (var connection = new SqliteConnection("Data Source=" + Path.Combine(fixture.DataPath, file) + ";Mode=ReadOnly"))
                {
                    // Mode=ReadOnly opens the existing file without creating or changing it, so a
                    // missing database fails here.
                    connection.Open();
                    var command = connection.CreateCommand();
                    command.CommandText = "SELECT MigrationId FROM __EFMigrationsHistory";
                    var applied = new System.Collections.Generic.List<string>();
                    using (var reader = command.ExecuteReader()) while (reader.Read()) applied.Add(reader.GetString(0));
                    // Both lists are sorted, so the row order of the history table does not
                    // matter, but a missing or extra migration does.
                    Assert.Equal(context.Database.GetMigrations().OrderBy(m => m), applied.OrderBy(m => m));
                }

            Assert.NotNull((await fixture.Get("/swagger/v1/swagger.json"))["paths"]["/api/Network/getNetworks"]);
            Assert.Contains("/swagger", await fixture.Http.GetStringAsync("/"));

            var configured = JObject.Parse(File.ReadAllText(Path.Combine(ProgramFixture.Root, "Galdevex", "config.json")))["Networks"]["supportedNetworks"];
            var networks = await fixture.Get("/api/Network/getNetworks");
            Assert.Equal(configured.Select(n => (string)n["network"] + " " + n["networkOpenNodeURL"] + " " + n["chainId"]),
                networks.Select(n => (string)n["network"] + " " + n["networkOpenNodeURL"] + " " + n["chainId"]));

            // the sync reaches the head the chain had now (getLastBlock keeps 3 blocks back)
            long head = Convert.ToInt64((string)await ProgramFixture.Rpc("eth_blockNumber"), 16);
            // Polls until the selected network's lastSyncedBlock is at least head − 3 and
            // syncPercent is exactly 100. For example, eth_blockNumber "0x1f" gives head 31, so 28
            // is enough.
            await ProgramFixture.Eventually(async () =>
            {
                var net = await fixture.Get("/api/Network/getSelectedNetwork");
                return (long)net["lastSyncedBlock"] >= head - 3 && (decimal)net["syncPercent"] == 100;
            });
            // no exception logged by the sync (its form "Exception ...") before its first pass ended at the head
            string log = Log(fixture);
            // Takes the log text before the first "100%". If "100%" is absent, IndexOf gives −1
            // and Substring throws, which fails the test.
            var firstPass = log.Substring(0, log.IndexOf("100%"));
            Assert.Contains("blockchain sync ended", firstPass);
            Assert.DoesNotContain("[ERR] Exception", firstPass);

            // the hub answers and passes on the sync's progress
            var negotiate = await fixture.Post("/notifications/negotiate?negotiateVersion=1");
            // The negotiated connectionToken becomes the id for both the handshake POST and the
            // polling GETs.
            string hub = "/notifications?id=" + negotiate["connectionToken"];
            // This is the SignalR JSON handshake, ended by the 0x1E record separator.
            await fixture.Http.PostAsync(hub, new StringContent("{\"protocol\":\"json\",\"version\":1}\u001e"));
            string messages = "";
            // Each GET returns what the hub queued since the last one, so the text is accumulated
            // until a handleConnectionState message has arrived.
            await ProgramFixture.Eventually(async () => (messages += await fixture.Http.GetStringAsync(hub)).Contains("handleConnectionState"));
        }

        /// <summary>The program's log file (one a day) as written so far.</summary>
        public static string Log(ProgramFixture fixture)
        {
            // The logs folder is a sibling of the data folder.
            var logs = Path.Combine(fixture.DataPath, "..", "logs");
            // Min() takes the name that sorts first, and FileShare.ReadWrite allows reading while
            // the running program still holds the file open for writing.
            using (var reader = new StreamReader(new FileStream(Directory.GetFiles(logs).Min(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void Help_prints_the_options()
        {
            // Port 0 lets the OS choose a free port, and --no-build uses the existing build
            // output.
            var info = new ProcessStartInfo("dotnet", "run --no-build --project Galdevex -- --urls http://127.0.0.1:0 --help")
            { WorkingDirectory = ProgramFixture.Root, RedirectStandardOutput = true, UseShellExecute = false };
            info.Environment["XDG_CONFIG_HOME"] = fixture.Home;
            // the host starts after the help as it always did: read the help, then stop it
            using (var process = Process.Start(info))
                try
                {
                    var help = new StringBuilder();
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("--setAppDataPath")) help.AppendLine(line);
                    Assert.Contains("Usage: Brivaro [options]", help.ToString());
                    Assert.Contains("--footballdataorg", help.ToString());
                    Assert.Contains("--hideBrowsers", help.ToString());
                }
                finally { process.Kill(true); }
        }
    }
}
