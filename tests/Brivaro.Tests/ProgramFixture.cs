/*
 * Starts the built program as a child process with dotnet run --no-build, points its config home
 * at a fresh temporary folder, and blocks until its HTTP API answers. xUnit then shares this one
 * instance with every test in the "program" collection. Tests call the program through Send, Call,
 * Get and Post, and reach the local chain directly through Rpc and MoveTime. Eventually is the
 * polling loop behind all the waits. The program's stdout and stderr are gathered into Output, and
 * Dispose kills the whole process tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>
    /// Starts the program as the README starts it (on the running stand-ins), with its data in a fresh folder.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        // BRIVARO_TEST_PORT and BRIVARO_TEST_ACCOUNT let several runs share the stand-ins
        public static readonly string Url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("BRIVARO_TEST_PORT") ?? "5055");
        /// <summary>
        /// The local chain's JSON-RPC endpoint, used by Rpc and MoveTime.
        /// </summary>
        public const string ChainUrl = "http://127.0.0.1:8545";
        /// <summary>
        /// The local HTTP server that answers the outside-API and IPFS calls.
        /// </summary>
        public const string ApisUrl = "http://127.0.0.1:8546";
        // the stand-in chain's deterministic funded accounts
        static readonly string[] Keys = {
            "0x4f3edf983ac636a65a842ce7c78d9aa706d3b113bce9c46f30d7d21715b23b1d", "0x6cbed15c793ce57650b9877cf6fa156fbef513c4e6134f022a85b1ffdd59b2a1",
            "0x6370fd033278c143179d81c5526140625662b8daa446c22ee2d73db3707e620c", "0x646f1ce2fdad0e6deeeb5c7e8e5543bdde65e86029e2fd9fc169899c440a7913",
            "0xadd53f9a7e588d003326d1cbf9e4a43c061aadd9bc938c843a79e7b4fd2ad743", "0x395df67f0c2d2d9fe1ad08d1bc8b6627011959b79c53d7dd6a3536a33ab8a4fd",
            "0xe485d098507f54e7733a205420dfddbe58db035fa577fc294ebd14db90767a52", "0xa453611d9419d0e56f499079478fd72c37b251a94bfde4d19872c44cf65386e3",
            "0x829e924fdf021ba3dbbc4225edfece9aca04b929d6e75613329ca6f1d31c0bb4", "0xb0057716d5917badaf911b193b12b910811c1497b5bada8d7711f758981c3773" };
        /// <summary>
        /// Account is an offset into Keys. Key0 and Key1 take two consecutive keys, so with ten
        /// keys the value must lie between 0 and 8, or type initialisation fails.
        /// </summary>
        static readonly int Account = int.Parse(Environment.GetEnvironmentVariable("BRIVARO_TEST_ACCOUNT") ?? "0");
        public static readonly string Key0 = Keys[Account], Key1 = Keys[Account + 1];
        /// <summary>
        /// The folder holding the JSON files that OutsideApisTests edits.
        /// </summary>
        public static readonly string ApisData = Environment.GetEnvironmentVariable("BRIVARO_APIS_DATA") ?? "/tmp/brivaro-apis";

        public static readonly string Root = FindRoot();
        /// <summary>
        /// A new Guid per fixture, so each program run starts with empty data.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "brivaro-tests-" + Guid.NewGuid().ToString("N"));
        public string DataPath => Path.Combine(Home, "Brivaro", "data");
        /// <summary>
        /// Tests pass relative paths, which resolve against Url through BaseAddress. A single call
        /// may take up to three minutes.
        /// </summary>
        public readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(3) };
        readonly Process process;
        public readonly StringBuilder Output = new StringBuilder();

        public ProgramFixture()
        {
            Directory.CreateDirectory(Home);
            // --no-build runs the existing build of the Galdevex project, so the solution must be
            // built before the tests run.
            var info = new ProcessStartInfo("dotnet", "run --no-build --project Galdevex -- --urls " + Url + " --hideBrowsers")
            {
                WorkingDirectory = Root,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            // Redirects the program's per-user config folder into Home, so its data lands under
            // DataPath.
            info.Environment["XDG_CONFIG_HOME"] = Home;
            process = Process.Start(info);
            // The handlers fire on other threads, so each append locks Output. Readers of Output
            // need to take the same lock.
            process.OutputDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
            // Reading starts only after both handlers are attached, so no early line is lost.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The constructor blocks here for up to 180 seconds until getNetworks succeeds. A
            // timeout surfaces wrapped in an AggregateException.
            Eventually(async () => (await Http.GetAsync("/api/Network/getNetworks")).IsSuccessStatusCode, 180).Wait();
        }

        static string FindRoot()
        {
            // Walks up from the test binaries to the folder holding Brivaro.sln. If no ancestor
            // has it, dir becomes null and the loop throws a NullReferenceException.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Brivaro.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        public async Task<HttpResponseMessage> Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            // With a null body the request carries no content.
            if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return await Http.SendAsync(request);
        }

        /// <summary>Sends a request that must succeed and returns its JSON answer.</summary>
        public async Task<JToken> Call(HttpMethod method, string path, object body = null)
        {
            var response = await Send(method, path, body);
            string text = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, method + " " + path + " -> " + (int)response.StatusCode + " " + text);
            // An empty body, as in a 204 answer, gives null instead of a parse error.
            return text.Length == 0 ? null : JToken.Parse(text);
        }

        public Task<JToken> Get(string path) => Call(HttpMethod.Get, path);
        public Task<JToken> Post(string path, object body = null) => Call(HttpMethod.Post, path, body);

        /// <summary>
        /// Imports the key as the wallet (again while the sync's first wallet on a fresh data folder can replace it)
        /// and waits until the resync the import starts has passed the chain head, so the program signs with it.
        /// </summary>
        public async Task UseWallet(string key)
        {
            // Lower-cased so it can be compared with the address string getWallet returns.
            string address = Nethereum.Signer.EthECKey.GetPublicAddress(key).ToLower();
            if ((string)(await Get("/api/Wallets/getWallet"))["address"] == address) return;
            // The import is retried for up to 30 seconds until getWallet would report the new
            // address.
            await Eventually(async () => (string)(await Post("/api/Wallets/importWallet?PK=" + key))["address"] == address, 30);
            await Synced();
        }

        /// <summary>Waits until the sync has passed the chain head as it is now (after an import or a house selection restarts it).</summary>
        public async Task Synced()
        {
            long head = Convert.ToInt64((string)await Rpc("eth_blockNumber"), 16);
            // Unlike NetworkTests.Synced, no lag behind the head is allowed here, and the default
            // 90-second limit applies.
            await Eventually(async () => (long)(await Get("/api/Network/getSelectedNetwork"))["lastSyncedBlock"] >= head);
        }

        /// <summary>A JSON-RPC call to the stand-in chain.</summary>
        public static async Task<JToken> Rpc(string method, params object[] args)
        {
            using (var client = new HttpClient())
            {
                // @params is needed because params is a C# keyword. The args array is sent as
                // positional parameters.
                var body = JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = 1, method, @params = args });
                var response = await client.PostAsync(ChainUrl, new StringContent(body, Encoding.UTF8, "application/json"));
                // Only "result" is returned. An error answer has no such property, so the indexer
                // gives null.
                return JToken.Parse(await response.Content.ReadAsStringAsync())["result"];
            }
        }

        /// <summary>Moves the stand-in chain's clock on and mines a block.</summary>
        public static async Task MoveTime(long seconds)
        {
            // The block mined next carries the advanced timestamp, so time-based logic on the
            // chain sees the move.
            await Rpc("evm_increaseTime", seconds);
            await Rpc("evm_mine");
        }

        public static async Task Eventually(Func<Task<bool>> condition, int seconds = 90)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                // Exceptions are swallowed only while time remains. After the deadline the filter
                // is false, so the condition's own exception escapes instead of the
                // TimeoutException.
                try { if (await condition()) return; }
                catch (Exception) when (DateTime.UtcNow < end) { }
                if (DateTime.UtcNow >= end) throw new TimeoutException("condition not met in " + seconds + " s");
                // With the default 90 seconds this makes at most about 180 polls, fewer when the
                // condition itself is slow.
                await Task.Delay(500);
            }
        }

        public void Dispose()
        {
            // Kill(true) also ends the program that dotnet run started as its child. Errors such
            // as an already exited process are ignored.
            try { process.Kill(true); process.WaitForExit(10000); } catch (Exception) { }
        }
    }

    /// <summary>
    /// xUnit creates one ProgramFixture for all classes in this collection, disposes it after them,
    /// and runs them one after another.
    /// </summary>
    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
