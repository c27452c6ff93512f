/*
 * Runs the program's feed admin jobs against fixture files that the tests edit in place, then
 * checks what the sync stored through the HTTP API and what the oracle holds on the test chain.
 * One oracle and house are deployed once by Key0 and kept in a static task, so every test here
 * reuses them after selecting and syncing. Each test adds fixtures under random ids and runs the
 * subcategory, event and result jobs in that order. It then polls with Eventually until the stored
 * event matches, and removes its fixture entries in a finally block so the shared files keep only
 * other tests' entries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Ethereum.ContractParameters;
using Framework;
using Nethereum.Hex.HexTypes;
using Nethereum.Signer;
using Nethereum.Util;
using Nethereum.Web3;
using Nethereum.Web3.Accounts;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>
    /// Event feeds from football-data.org and Sofascore (the apis stand-in serving fixtures written here) into
    /// the selected house's oracle, and the contract checks, through the program on the stand-ins.
    /// </summary>
    [Collection("program")]
    public class EventFeedsTests
    {
        /// <summary>
        /// Route prefix of the oracle admin jobs; each job name is appended to it.
        /// </summary>
        const string A = "/api/AdminOracle/";
        readonly ProgramFixture p;
        /// <summary>
        /// Key0's address, lower-cased; it sends the direct chain calls and serves as an address
        /// that holds no contract code.
        /// </summary>
        static readonly string Address0 = EthECKey.GetPublicAddress(ProgramFixture.Key0).ToLower();
        /// <summary>
        /// Signs with Key0 for chain id 1337 and talks to the node directly, not through the
        /// program, to place bets and read oracle events.
        /// </summary>
        static readonly Web3 Chain = new Web3(new Account(ProgramFixture.Key0, 1337), ProgramFixture.ChainUrl);
        /// <summary>
        /// Static so that every test instance awaits the same deployment; xUnit builds a new class
        /// instance per test, so an instance field would deploy again each time.
        /// </summary>
        static Task<(string oracle, string house)> deployed;

        public EventFeedsTests(ProgramFixture fixture) { p = fixture; }

        /// <summary>
        /// Ids are drawn from [100 000 000, 2 000 000 000), below int.MaxValue, so that tests
        /// sharing the fixture files are unlikely to pick the same id.
        /// </summary>
        static int NewId() => Random.Shared.Next(100_000_000, 2_000_000_000);

        /// <summary>Changes a fixture file of the apis stand-in (shared: other entries are kept), written whole by a rename.</summary>
        static void Fixtures(string file, Action<JArray> change)
        {
            // The file is read, changed and written back whole, so entries added by other tests
            // are kept.
            var path = Path.Combine(ProgramFixture.ApisData, file);
            var json = JObject.Parse(File.ReadAllText(path));
            // The list of entries is the value of the file's first property, whatever it is named;
            // the callback changes that array in place, which changes json.
            change((JArray)json.Properties().First().Value);
            // The content goes to a uniquely named file first and is then moved over the target,
            // so the file is replaced in one step instead of being rewritten in place.
            var temp = path + "." + Guid.NewGuid().ToString("N");
            File.WriteAllText(temp, json.ToString());
            File.Move(temp, path, true);
        }

        /// <summary>
        /// ToList collects the matches before any are removed, because removing from the JArray
        /// while Where is still enumerating it would change the collection during enumeration.
        /// </summary>
        static void Remove(string file, params long[] ids) => Fixtures(file, list => { foreach (var e in list.Where(e => ids.Contains((long)e["id"])).ToList()) e.Remove(); });

        /// <summary>
        /// The title becomes "Home{id} - Away{id}", which lets Event find the match by "Home" plus
        /// the id. The date is written in whole seconds with a Z, so a test that compares start
        /// times must truncate its own value to seconds.
        /// </summary>
        static JObject FootballMatch(int id, DateTime date) => JObject.FromObject(new
        {
            id, competition = new { id = 2021 }, utcDate = date.ToString("yyyy-MM-ddTHH:mm:ssZ"), status = "SCHEDULED",
            homeTeam = new { id = 1, name = "Home" + id }, awayTeam = new { id = 2, name = "Away" + id }
        });

        /// <summary>
        /// A not-started event in the given tournament and season that starts one day from now. Its
        /// start is given as an epoch value, and its team names follow the same "Home{id}" pattern
        /// that Event searches on.
        /// </summary>
        static JObject SofaEvent(int id, int tournament, int season) => JObject.FromObject(new
        {
            id, tournament = new { uniqueTournament = new { id = tournament } }, season = new { id = season }, status = new { code = 0, type = "notstarted" },
            homeTeam = new { name = "Home" + id }, awayTeam = new { name = "Away" + id }, startTimestamp = Utils.convertToEpoch(DateTime.UtcNow.AddDays(1))
        });

        async Task UseWallet(string key)
        {
            await p.UseWallet(key);
        }

        /// <summary>An oracle and a house on it deployed by the wallet through the admin API (once), the house selected and synced.</summary>
        async Task<(string oracle, string house)> OracleAndHouse()
        {
            // Key0 deploys the contracts and owns the oracle, so it has to be the active wallet
            // before Deploy and before the selection is read.
            await UseWallet(ProgramFixture.Key0);
            // ??= starts Deploy only when no task is stored yet; every later caller awaits the
            // same task.
            var (oracle, house) = await (deployed ??= Deploy());
            // With no selected house the null-conditional reads the address as null, so the house
            // is selected.
            if ((string)(await p.Get("/api/Houses/getSelectedHouse"))?["address"] != house)
            {
                // selectHouse needs the house to be stored by the sync first; the limit of 120 is
                // passed to Eventually.
                await ProgramFixture.Eventually(async () => await p.Get("/api/Houses/getHouse?address=" + house) != null, 120);
                await p.Post("/api/Houses/selectHouse?address=" + house);
            }
            // Selecting is not enough on its own: this waits until the selected house row names
            // this oracle and then until the network is synced, so the jobs that follow act on
            // this oracle.
            await ProgramFixture.Eventually(async () => (string)(await p.Get("/api/Houses/getSelectedHouse"))["oracle"]["address"] == oracle, 180);
            await NetworkTests.Synced(p);
            return (oracle, house);
        }

        async Task<(string, string)> Deploy()
        {
            // The oracle is deployed first because the house is deployed on its address.
            var oracle = (string)await p.Call(HttpMethod.Put, A + "deployOracle", new { oracleName = "Feeds oracle", oracleCreatorName = "feeds tests" });
            var house = (string)await p.Call(HttpMethod.Put, "/api/AdminHouse/deployHouse", new
            {
                managed = false, houseName = "Feeds house", houseCreatorName = "feeds tests", oracleAddress = oracle,
                housePercentage = 10, oraclePercentage = 10, closeBeforeStartTime = 1, closeEventOutcomeTime = 60
            });
            return (oracle, house);
        }

        /// <summary>
        /// Posts the job with no body.
        /// </summary>
        Task Admin(string job) => p.Post(A + job);

        /// <summary>Runs a subcategories job; the selected oracle's subcategories, once they hold every competition of the list.</summary>
        async Task<JToken> Subcategories(string job, System.Collections.Generic.List<Models.SofaSubcategoryDetail> list)
        {
            // The job runs once, and the poll below waits for the sync to store its results.
            await Admin(job);
            JToken all = null;
            await ProgramFixture.Eventually(async () =>
            {
                all = await p.Get("/api/Oracles/subCategories");
                // Each expected competition must match a stored subcategory on remoteId, name and
                // country at once. Extra stored subcategories are allowed, so only containment is
                // checked.
                return list.All(c => all.Any(s => (int)s["remoteId"] == c.tournament && (string)s["name"] == c.name && (string)s["country"] == c.country));
            });
            // The value from the last poll, which passed the check.
            return all;
        }

        /// <summary>
        /// Only the first output is read; for a football match it gives Home{id}, Draw, Away{id}.
        /// </summary>
        static string[] Results(JToken e) => e["eventOutputs"][0]["possibleResults"].Select(r => (string)r).ToArray();

        /// <summary>The event the sync stored for a fixture (its title holds the fixture id), once it satisfies the condition.</summary>
        async Task<JToken> Event(int id, Func<JToken, bool> condition = null)
        {
            JToken found = null;
            // found keeps the value from the last poll. SingleOrDefault throws if more than one
            // stored event matches, so each fixture needs an id of its own.
            await ProgramFixture.Eventually(async () => (found = (await p.Get("/api/Oracles/filterEvents?matchText=Home" + id)).SingleOrDefault()) != null && (condition == null || condition(found)));
            return found;
        }

        /// <summary>The oracle's packed data of an event on the chain (0 for none); it holds the time the event was last given.</summary>
        static async Task<BigInteger> OnChain(string oracle, int id) =>
            (await Chain.Eth.GetContract(SmartContracts.oracleABI, oracle).GetFunction("events").CallDeserializingToObjectAsync<UpcomingEventOutput>(id)).dataCombined;

        /// <summary>
        /// A bet on the event (results are looked up only for events with bets), then the event moved into the past:
        /// ended, its outcome not yet frozen.
        /// </summary>
        async Task EndedWithABet(string oracle, string house, int id)
        {
            // Bet sent straight to the house contract from Key0 with a gas limit of 1 000 000, a 2
            // gwei gas price and 0.01 ether attached, on the event id, with zeros for the
            // remaining arguments.
            await Chain.Eth.GetContract(SmartContracts.houseABI, house).GetFunction("placePoolBet").SendTransactionAndWaitForReceiptAsync(Address0, new HexBigInteger(1_000_000),
                new HexBigInteger(Web3.Convert.ToWei(2, UnitConversion.EthUnit.Gwei)), new HexBigInteger(Web3.Convert.ToWei(0.01m)), CancellationToken.None, id, 0, 0, 0, 0, 0, "feeds tests");
            // Ten minutes in the past, with the start two hours before that, so the event has both
            // started and ended.
            var end = DateTime.UtcNow.AddMinutes(-10);
            // updateUpcomingEvent moves the event's times on the oracle.
            await p.Post(A + "updateUpcomingEvent", new { address = oracle, eventId = id, startDateTime = end.AddHours(-2), endDateTime = end });
            // Waits until the program's stored copy shows the moved end before any results are
            // posted.
            await Event(id, e => (DateTime)e["endDateTime"] < DateTime.UtcNow);
        }

        [Fact]
        public async Task FootballData_competitions_matches_and_results_reach_the_oracle()
        {
            var (oracle, house) = await OracleAndHouse();
            int won = NewId(), cancelled = NewId();
            var now = DateTime.UtcNow;
            // Truncates to whole seconds because the fixture date is written without fractions.
            // For example, 12:00:00.734 becomes 12:00:00, and one day later is written and
            // compared exactly.
            var start = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc).AddDays(1);
            // Two matches an hour apart: one will finish with a winner and the other will be
            // cancelled.
            Fixtures("footballdata.json", m => { m.Add(FootballMatch(won, start)); m.Add(FootballMatch(cancelled, start.AddHours(1))); });
            try
            {
                // Subcategories are synced first; the event's subcategoryId is looked up in this
                // list further down.
                var subcategories = await Subcategories("syncSubcategoriesFromfootball_datadotorg", Constants.footballDataSubcategoryDetails);

                await Admin("syncEventsFromfootball_datadotorg");
                var e = await Event(won);
                Assert.Equal("Home" + won + " - Away" + won, (string)e["title"]);
                Assert.Equal(start, (DateTime)e["startDateTime"]);
                Assert.Equal(new[] { "Home" + won, "Draw", "Away" + won }, Results(e));
                // The event's subcategoryId must refer to the stored subcategory whose remoteId is
                // 2021, the competition the fixture gave.
                Assert.Equal(2021, (int)subcategories.Single(s => (long)s["id"] == (long)e["subcategoryId"])["remoteId"]);

                // a match already imported is not given to the oracle again
                var given = await OnChain(oracle, won);
                // A second import must leave the on-chain packed data unchanged; that data holds
                // the time the event was last given.
                await Admin("syncEventsFromfootball_datadotorg");
                Assert.Equal(given, await OnChain(oracle, won));

                // the away side won one; the other was cancelled
                await EndedWithABet(oracle, house, won);
                await EndedWithABet(oracle, house, cancelled);
                // Both events now have a bet and lie in the past, so the result job can act on
                // them.
                Fixtures("footballdata.json", m =>
                {
                    var w = m.Single(x => (long)x["id"] == won);
                    w["status"] = "FINISHED";
                    // Winner AWAY_TEAM with full time 1-2 must come out as outcome 2, the third
                    // possible result, with the announcement "1 - 2".
                    w["score"] = JObject.FromObject(new { winner = "AWAY_TEAM", fullTime = new { homeTeam = 1, awayTeam = 2 } });
                    m.Single(x => (long)x["id"] == cancelled)["status"] = "CANCELED";
                });
                await Admin("syncEventResultsFromfootball_datadotorg");
                // Polls until the outcome is set, then reads the first output.
                var output = (await Event(won, x => (bool)x["eventOutputs"][0]["isEventOutcomeSet"]))["eventOutputs"][0];
                Assert.Equal(2, (int)output["eventOutcome"]);
                Assert.Equal("1 - 2", (string)output["announcement"]);
                // The cancelled match is expected to show as a cancelled event.
                await Event(cancelled, x => (bool)x["isCancelled"]);
            }
            finally { Remove("footballdata.json", won, cancelled); }
        }

        [Fact]
        public async Task Sofascore_tournaments_events_and_results_reach_the_oracle()
        {
            var (oracle, house) = await OracleAndHouse();
            int soccer = NewId(), basketball = NewId();
            // Two events, one for each tournament and season pair; the assertions below expect the
            // first to be soccer and the second basketball.
            Fixtures("sofascore.json", m => { m.Add(SofaEvent(soccer, 17, 52186)); m.Add(SofaEvent(basketball, 132, 54105)); });
            try
            {
                // The stored list is not needed here, only the wait until it holds every expected
                // tournament.
                await Subcategories("syncSubcategoriesFromsofascore", Constants.sofaSubcategoryDetails);

                await Admin("syncEventsFromsofascore");
                Assert.Equal(new[] { "Home" + soccer, "Draw", "Away" + soccer }, Results(await Event(soccer)));
                var nba = await Event(basketball);
                Assert.Equal((int)Models.Enums.OracleCategory.Basketball, (int)nba["oracleCategory"]);
                // Basketball gets two possible results with no Draw, unlike the three of soccer.
                Assert.Equal(new[] { "Home" + basketball, "Away" + basketball }, Results(nba));

                // a soccer result counts at normal time
                await EndedWithABet(oracle, house, soccer);
                Fixtures("sofascore.json", m =>
                {
                    var s = m.Single(x => (long)x["id"] == soccer);
                    // Status code 100 with type "finished" marks the event as over.
                    s["status"] = JObject.FromObject(new { code = 100, type = "finished" });
                    // Current scores are 3-3 but normal time is 2-0. Outcome 0 (home) and the
                    // announcement "2 - 0" below show that normal time decides, not the current
                    // score.
                    s["homeScore"] = JObject.FromObject(new { current = 3, normaltime = 2 });
                    s["awayScore"] = JObject.FromObject(new { current = 3, normaltime = 0 });
                });
                await Admin("syncEventResultsFromsofascore");
                var output = (await Event(soccer, x => (bool)x["eventOutputs"][0]["isEventOutcomeSet"]))["eventOutputs"][0];
                Assert.Equal(0, (int)output["eventOutcome"]);
                Assert.Equal("2 - 0", (string)output["announcement"]);
            }
            finally { Remove("sofascore.json", soccer, basketball); }
        }

        [Fact]
        public async Task A_wallet_that_does_not_own_the_oracle_cannot_give_it_events()
        {
            var (oracle, _) = await OracleAndHouse();
            int id = NewId();
            Fixtures("footballdata.json", m => m.Add(FootballMatch(id, DateTime.UtcNow.AddDays(1))));
            try
            {
                // The getWallet poll below reads this new wallet's balance, so from here it is the
                // program's active wallet.
                string other = (string)(await p.Get("/api/Wallets/createWallet"))["address"];
                // Funds the new wallet from Key0, so the refusal below comes from not owning the
                // oracle rather than from having no funds.
                await ProgramFixture.Rpc("eth_sendTransaction", new { from = Address0, to = other, value = "0xde0b6b3a7640000" });
                await ProgramFixture.Eventually(async () => (decimal)(await p.Get("/api/Wallets/getWallet"))["balance"] > 0);

                // The job fails with status 500, and the oracle's packed data for the id stays
                // zero, so nothing reached the chain.
                Assert.Equal(HttpStatusCode.InternalServerError, (await p.Send(HttpMethod.Post, A + "syncEventsFromfootball_datadotorg")).StatusCode);
                Assert.Equal(BigInteger.Zero, await OnChain(oracle, id));
            }
            finally
            {
                Remove("footballdata.json", id);
                // Puts Key0 back as the active wallet for the other tests that share the program.
                await UseWallet(ProgramFixture.Key0);
            }
        }

        [Fact]
        public async Task The_service_under_a_flag_imports_events_once_its_wallet_owns_the_oracle()
        {
            var (oracle, house) = await OracleAndHouse();
            int id = NewId();
            Fixtures("sofascore.json", m => m.Add(SofaEvent(id, 17, 52186)));
            // a second program on its own data folder and a free port, with the Sofascore feed on
            var info = new ProcessStartInfo("dotnet", "run --no-build --project Galdevex -- --urls http://127.0.0.1:0 --hideBrowsers --sofascore")
            { WorkingDirectory = ProgramFixture.Root, RedirectStandardOutput = true, UseShellExecute = false };
            // XDG_CONFIG_HOME gives the second program its own folder under the fixture's home,
            // named by the id, so its data and wallet are kept apart from the first program's.
            info.Environment["XDG_CONFIG_HOME"] = Directory.CreateDirectory(Path.Combine(p.Home, "feeds-" + id)).FullName;
            var output = new StringBuilder();
            // Completed with the URL from the log, because port 0 lets the system choose the port.
            var listening = new TaskCompletionSource<string>();
            using (var process = Process.Start(info))
            try
            {
                // The handler runs for each output line; the lock guards output against the reads
                // further down.
                process.OutputDataReceived += (s, e) =>
                {
                    lock (output) output.AppendLine(e.Data);
                    // e.Data is null when the stream ends, hence the empty string.
                    var m = Regex.Match(e.Data ?? "", "Now listening on: (http://\\S+)");
                    // TrySetResult, because a matching line may appear more than once.
                    if (m.Success) listening.TrySetResult(m.Groups[1].Value);
                };
                process.BeginOutputReadLine();
                // Waits at most two minutes for the listening URL.
                var second = new HttpClient { BaseAddress = new Uri(await listening.Task.WaitAsync(TimeSpan.FromMinutes(2))) };
                Func<string, Task<JToken>> get = async path => JToken.Parse(await second.GetStringAsync(path));

                // its own first wallet does not own the oracle: the service holds back
                await ProgramFixture.Eventually(async () => (await get("/api/Houses")).Any(h => (string)h["address"] == house && (string)h["oracle"]?["address"] == oracle), 120);
                // selected again while its first sync pass can still put its own choice over the selection
                await ProgramFixture.Eventually(async () => (await second.PostAsync("/api/Houses/selectHouse?address=" + house, null)).IsSuccessStatusCode
                    && (string)(await get("/api/Houses/getSelectedHouse"))["address"] == house, 60);
                // Notes the current log length so the search below only looks at text written
                // after the house was selected again.
                int from;
                lock (output) from = output.Length;
                // This message in the new log shows the service reached the oracle and held back;
                // the oracle must still have no data for the id.
                await ProgramFixture.Eventually(() => { lock (output) return Task.FromResult(output.ToString(from, output.Length - from).Contains("Wallet address isn't the owner of Oracle smart contract")); }, 150);
                Assert.Equal(BigInteger.Zero, await OnChain(oracle, id));

                (await second.PostAsync("/api/Wallets/importWallet?PK=" + ProgramFixture.Key0, null)).EnsureSuccessStatusCode();
                // After Key0, which owns the oracle, is imported, the service gives the event to
                // the chain without any job being posted.
                await ProgramFixture.Eventually(async () => await OnChain(oracle, id) != 0, 150);
                // Event reads from the first program, which stores the event from the same chain.
                Assert.Equal("Home" + id + " - Away" + id, (string)(await Event(id))["title"]);
            }
            finally
            {
                // Kill(true) ends the whole process tree, including the program that dotnet run
                // started.
                process.Kill(true);
                Remove("sofascore.json", id);
            }
        }

        [Fact]
        public async Task Shipped_contracts_are_accepted_and_another_address_is_not()
        {
            await UseWallet(ProgramFixture.Key0);
            // Reuses the shared deployment; no selection is needed to check contract code.
            var (oracle, house) = await (deployed ??= Deploy());
            foreach (var address in new[] { oracle, house })
            {
                var hash = (string)await p.Post("/api/AdminUtils/smartContractHash", new { smartContractAddress = address });
                // The program's hash must equal the Keccak hash of the code the node returns for
                // the address.
                Assert.Equal(Sha3Keccack.Current.CalculateHash((string)await ProgramFixture.Rpc("eth_getCode", address, "latest")), hash);
                Assert.True((bool)await p.Post("/api/AdminUtils/isAcceptedSmartContract", new { smartContractAddress = address }));
            }
            // Key0's address holds no contract code, so it must not be accepted.
            Assert.False((bool)await p.Post("/api/AdminUtils/isAcceptedSmartContract", new { smartContractAddress = Address0 }));
        }
    }
}
