/*
 * Runs the house admin jobs through the running program and checks what the sync then stores and
 * reports for houses, bets and votes. Each test deploys its own oracle and houses through the
 * helpers. Because deploys and jobs only show after the sync catches up, every check either waits
 * through Shows or Eventually or follows a wait that already proved the sync has stored the
 * change. Bets need an event on the house's oracle and a selected house, so AddEvent and PlaceBet
 * are called only after Select.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Nethereum.Signer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>The house jobs (AdminController House, HousesController) through the running program.</summary>
    [Collection("program")]
    public class HousesTests
    {
        readonly ProgramFixture p;
        public HousesTests(ProgramFixture fixture) { p = fixture; }

        /// <summary>
        /// Deploy calls return the new contract's address, read here as a string.
        /// </summary>
        async Task<string> Put(string path, object body) => (string)await p.Call(HttpMethod.Put, path, body);
        /// <summary>
        /// Reads the stored house row; a house the sync has not stored yet does not come back as an
        /// object.
        /// </summary>
        Task<JToken> House(string address) => p.Get("/api/Houses/getHouse?address=" + address);

        async Task<string> NewOracle() => await Put("/api/AdminOracle/deployOracle", new { oracleName = "Oracle", oracleCreatorName = "Tests" });

        /// <summary>Deploys a house and waits until the sync has stored it.</summary>
        async Task<string> NewHouse(string oracle, string name = "House")
        {
            // These percentages and time constants are the values the first test checks against
            // the stored row.
            string house = await Put("/api/AdminHouse/deployHouse", new { houseName = name, houseCreatorName = "Tests", oracleAddress = oracle, housePercentage = 20, oraclePercentage = 5, closeBeforeStartTime = 10, closeEventOutcomeTime = 60 });
            // Polls until the stored row reads back as a JSON object, which shows the sync has
            // stored the house.
            await ProgramFixture.Eventually(async () => (await House(house)).Type == JTokenType.Object);
            return house;
        }

        Task Admin(string job, object body) => p.Post("/api/AdminHouse/" + job, body);

        /// <summary>Waits until the house's stored row satisfies the condition.</summary>
        Task Shows(string house, Func<JToken, bool> condition) => ProgramFixture.Eventually(async () => condition(await House(house)));

        async Task Select(string house)
        {
            await p.Post("/api/Houses/selectHouse?address=" + house);
            // Waits for the sync so that later reads and bets act on the newly selected house.
            await p.Synced();
        }

        /// <summary>Adds an upcoming event to the selected house's oracle; returns the id of its output.</summary>
        async Task<long> AddEvent(string oracle)
        {
            // The latest block's timestamp is hex and is parsed in base 16; for example, "0x65"
            // gives 101.
            long chainNow = Convert.ToInt64((string)(await ProgramFixture.Rpc("eth_getBlockByNumber", "latest", false))["timestamp"], 16);
            // Takes the later of chain time and machine time and adds 30 days, so the event starts
            // in the future even if the chain clock runs ahead.
            var start = DateTimeOffset.FromUnixTimeSeconds(Math.Max(chainNow, DateTimeOffset.UtcNow.ToUnixTimeSeconds())).UtcDateTime.AddDays(30);
            // A random title, so this test's event can be told apart from any other in
            // filterEvents.
            string title = "Event " + Guid.NewGuid().ToString("N").Substring(0, 8);
            await Put("/api/AdminOracle/addUpcomingEvent", new { address = oracle, title, startDateTime = start, endDateTime = start.AddHours(2), subcategoryId = 0, categoryId = 1, outputCaption = "Winner", eventOutputType = 0, _possibleResults = new[] { "Home", "Draw", "Away" }, decimals = 0 });
            JToken output = null;
            // Polls until the event with this title appears, then takes its first output; the
            // output's id, not the event's, is what bets are placed on.
            await ProgramFixture.Eventually(async () => (output = (await p.Get("/api/Oracles/filterEvents")).FirstOrDefault(e => (string)e["title"] == title)?["eventOutputs"][0]) != null);
            return (long)output["id"];
        }

        /// <summary>Places a pool bet on the selected house and waits until the sync has stored it; returns its id.</summary>
        async Task<long> PlaceBet(string house, long output)
        {
            // The remote ids of the bets that exist now, so the new bet can be told apart from
            // them.
            var before = (await p.Get("/api/Bets/filterBets")).Select(b => (long)b["remoteId"]).ToList();
            await p.Post("/api/Bets/placeBet?eventOutputId=" + output + "&betType=2&forcast=0&wager=0.01&minimumWager=0.001&maximumWager=1&calcNetFeeOnly=false");
            JToken bet = null;
            // The new bet must belong to this house, have a positive remoteId and not be one of
            // the earlier bets.
            await ProgramFixture.Eventually(async () => (bet = (await p.Get("/api/Bets/filterBets")).FirstOrDefault(b => (string)b["houseAddress"] == house && (long)b["remoteId"] > 0 && !before.Contains((long)b["remoteId"]))) != null);
            return (long)bet["remoteId"];
        }

        [Fact]
        public async Task DeployedHouseShowsWithItsNameOracleEdgeAndTimeConstants()
        {
            await p.UseWallet(ProgramFixture.Key0);
            string oracle = await NewOracle();
            string house = await NewHouse(oracle, "Deployed house");

            // The row is read once because NewHouse has already waited for it to be stored.
            var stored = await House(house);
            Assert.Equal("Deployed house", (string)stored["name"]);
            Assert.Equal("Tests", (string)stored["creatorName"]);
            Assert.Equal(oracle, (string)stored["oracle"]["address"]);
            Assert.Equal(20, (int)stored["housePercentage"]);
            Assert.Equal(5, (int)stored["oraclePercentage"]);
            Assert.Equal(10, (int)stored["closeBeforeStartTime"]);
            Assert.Equal(60, (int)stored["closeEventOutcomeTime"]);
            // The new house appears both in the full list and among the last versions, since no
            // newer house is linked to it.
            Assert.Contains((await p.Get("/api/Houses")), h => (string)h["address"] == house);
            Assert.Contains((await p.Get("/api/Houses/getHousesLastVersion")), h => (string)h["address"] == house);
        }

        [Fact]
        public async Task PropertiesTimeConstantsEdgeAndOracleChangesShowInTheReads()
        {
            await p.UseWallet(ProgramFixture.Key0);
            string house = await NewHouse(await NewOracle());
            string newOracle = await NewOracle();

            await Admin("updateHouseProperties", new { houseAddress = house, houseName = "Renamed", houseCreatorName = "New creator" });
            await Admin("setHouseTimeConstants", new { address = house, closeBeforeStartTime = 15, closeEventOutcomeTime = 90 });
            await Admin("changeHouseEdge", new { houseAddress = house, housePercentage = 30 });
            await Admin("changeHouseOracle", new { houseAddress = house, oracleAddress = newOracle, oraclePercentage = 7 });

            // Waits on the oracle change, the last job posted, and then reads the other values
            // from a single row.
            await Shows(house, h => (string)h["oracle"]["address"] == newOracle);
            var stored = await House(house);
            Assert.Equal("Renamed", (string)stored["name"]);
            Assert.Equal("New creator", (string)stored["creatorName"]);
            Assert.Equal(15, (int)stored["closeBeforeStartTime"]);
            Assert.Equal(90, (int)stored["closeEventOutcomeTime"]);
            Assert.Equal(30, (int)stored["housePercentage"]);
            Assert.Equal(7, (int)stored["oraclePercentage"]);
        }

        [Fact]
        public async Task StopStartNewBetsAndShortMessageShowInTheReads()
        {
            await p.UseWallet(ProgramFixture.Key0);
            string house = await NewHouse(await NewOracle());

            await Admin("stopNewBets", new { houseAddress = house, shortMessage = "Closed for now" });
            // Pausing and the message are set together by one job, so both are awaited in a single
            // condition.
            await Shows(house, h => (bool)h["newBetsPaused"] && (string)h["shortMessage"] == "Closed for now");
            await Admin("startNewBets", new { houseAddress = house, shortMessage = "Open again" });
            await Shows(house, h => !(bool)h["newBetsPaused"] && (string)h["shortMessage"] == "Open again");
            await Admin("updateShortMessage", new { houseAddress = house, shortMessage = "Hello" });
            await Shows(house, h => (string)h["shortMessage"] == "Hello");
            // a blank message is sent as an empty one
            await Admin("updateShortMessage", new { houseAddress = house, shortMessage = "  " });
            await Shows(house, h => (string)h["shortMessage"] == "");
        }

        [Fact]
        public async Task LinkedNewHouseShowsInTheVersionsUntilUnlinked()
        {
            await p.UseWallet(ProgramFixture.Key0);
            string oracle = await NewOracle();
            string old = await NewHouse(oracle, "Old version");
            string newer = await NewHouse(oracle, "New version");

            // Links the old house to the newer one.
            await Admin("linkToNewHouse", new { smartContractAddress = old, address = newer });
            await Shows(old, h => (string)h["newHouseAddress"] == newer);
            // Versions asked for from the old house list the old one first and then the newer one.
            Assert.Equal(new[] { old, newer }, (await p.Get("/api/Houses/getHouseVersions?houseAddress=" + old)).Select(h => (string)h["address"]));
            // Once linked, the old house is no longer a last version.
            Assert.DoesNotContain(await p.Get("/api/Houses/getHousesLastVersion"), h => (string)h["address"] == old);
            await Select(newer);
            // The selected house's versions list the newest first.
            Assert.Equal(new[] { newer, old }, (await p.Get("/api/Houses/getSelectedHouseVersions")).Select(h => (string)h["address"]));

            await Admin("unLinkNewHouse", new { address = old });
            // Unlinking sets the link back to the zero address.
            await Shows(old, h => (string)h["newHouseAddress"] == "0x0000000000000000000000000000000000000000");
            Assert.Single(await p.Get("/api/Houses/getHouseVersions?houseAddress=" + old));
            Assert.Contains(await p.Get("/api/Houses/getHousesLastVersion"), h => (string)h["address"] == old);
        }

        [Fact]
        public async Task SelectedHouseIsReportedAsSelectedUntilUnselected()
        {
            await p.UseWallet(ProgramFixture.Key0);
            string oracle = await NewOracle();
            string house = await NewHouse(oracle, "Paused house");
            string other = await NewHouse(oracle, "Open house");
            // Paused so that it is not a house that takes new bets; the unselect step at the end
            // relies on this.
            await Admin("stopNewBets", new { houseAddress = house, shortMessage = "" });
            await Shows(house, h => (bool)h["newBetsPaused"]);

            // selectHouse returns the selected house's row, already flagged.
            var selected = await p.Post("/api/Houses/selectHouse?address=" + house);
            Assert.Equal(house, (string)selected["address"]);
            Assert.True((bool)selected["isSelected"]);
            Assert.Equal(house, (string)(await p.Get("/api/Houses/getSelectedHouse"))["address"]);
            Assert.True((bool)(await House(house))["isSelected"]);

            // selecting another house moves the flag
            Assert.Equal(other, (string)(await p.Post("/api/Houses/selectHouse?address=" + other))["address"]);
            Assert.False((bool)(await House(house))["isSelected"]);
            Assert.True((bool)(await House(other))["isSelected"]);
            // Selects the paused house again, so unselecting has to pick some other house.
            await p.Post("/api/Houses/selectHouse?address=" + house);

            // with no selection left the program picks a house that takes new bets
            var picked = await p.Post("/api/Houses/unselectHouse");
            Assert.NotEqual(house, (string)picked["address"]);
            Assert.False((bool)(await House(house))["isSelected"]);
        }

        [Fact]
        public async Task VoteShowsInTheTrackersCountsAndASecondVoteIsRefused()
        {
            await p.UseWallet(ProgramFixture.Key0);
            string oracle = await NewOracle();
            string house = await NewHouse(oracle);
            string tracker = await Put("/api/AdminTracker/deployTracker", new { trackerName = "Tracker", trackerCreatorName = "Tests", trackerIsManaged = false });
            // Adds the house to the tracker; the house row then counts one tracker.
            await p.Post("/api/AdminTracker/addEditTrackerHouse", new { address = tracker, houseAddress = house, updateHouseOnTrackerAction = 1 });
            await Shows(house, h => (int)h["trackersNumber"] == 1);
            await Select(house);

            // only a wallet that has bet on the house may vote
            Assert.False((bool)await p.Post("/api/Houses/upVoteOpen"));
            // Voting without a bet fails with status 500.
            Assert.Equal(HttpStatusCode.InternalServerError, (await p.Send(HttpMethod.Post, "/api/Houses/upVote?calcNetFeeOnly=false")).StatusCode);
            long output = await AddEvent(oracle);
            await PlaceBet(house, output);
            // upVoteOpen turns true only once the sync has stored the bet.
            await ProgramFixture.Eventually(async () => (bool)await p.Post("/api/Houses/upVoteOpen"));
            await p.Post("/api/Houses/upVote?calcNetFeeOnly=false");
            await Shows(house, h => (int)h["upVotes"] == 1);

            // one vote per wallet: the same wallet is refused a second one
            await ProgramFixture.Eventually(async () => !(bool)await p.Post("/api/Houses/upVoteOpen"));
            Assert.Equal(HttpStatusCode.InternalServerError, (await p.Send(HttpMethod.Post, "/api/Houses/upVote?calcNetFeeOnly=false")).StatusCode);
            // After the up vote, a down vote from the same wallet is refused as well.
            Assert.Equal(HttpStatusCode.InternalServerError, (await p.Send(HttpMethod.Post, "/api/Houses/downVote?calcNetFeeOnly=false")).StatusCode);

            // another wallet with a bet votes down
            await p.UseWallet(ProgramFixture.Key1);
            // Key1 bets on the same output so that it may also vote.
            await PlaceBet(house, output);
            await ProgramFixture.Eventually(async () => (bool)await p.Post("/api/Houses/downVoteOpen"));
            await p.Post("/api/Houses/downVote?calcNetFeeOnly=false");
            // Both counts are checked together: Key1's down vote leaves Key0's up vote in place.
            await Shows(house, h => (int)h["downVotes"] == 1 && (int)h["upVotes"] == 1);
        }

        [Fact]
        public async Task BetCancelledByTheHouseShowsAsCancelled()
        {
            await p.UseWallet(ProgramFixture.Key0);
            string oracle = await NewOracle();
            string house = await NewHouse(oracle);
            await Select(house);
            long betId = await PlaceBet(house, await AddEvent(oracle));

            // The house cancels the bet by its remote id.
            await Admin("cancelBet", new { smartContractAddress = house, betId });
            // Polls until the stored bet with that remote id shows as cancelled.
            await ProgramFixture.Eventually(async () => (await p.Get("/api/Bets/filterBets")).Any(b => (string)b["houseAddress"] == house && (long)b["remoteId"] == betId && (bool)b["isCancelled"]));
        }

        [Fact]
        public async Task PercentagesAboveAThousandAreRefused()
        {
            // 1001 is refused with status 400 before any wallet or chain call, which is why this
            // test sets no wallet and can use any oracle address.
            var deploy = await p.Send(HttpMethod.Put, "/api/AdminHouse/deployHouse", new { houseName = "House", houseCreatorName = "Tests", oracleAddress = "0x0000000000000000000000000000000000000001", housePercentage = 1001 });
            Assert.Equal(HttpStatusCode.BadRequest, deploy.StatusCode);
            // Changing the edge to a value above a thousand is refused the same way.
            var edge = await p.Send(HttpMethod.Post, "/api/AdminHouse/changeHouseEdge", new { houseAddress = "0x0000000000000000000000000000000000000001", housePercentage = 1001 });
            Assert.Equal(HttpStatusCode.BadRequest, edge.StatusCode);
        }
    }
}
