/*
 * Drives the program's bet endpoints end to end through ProgramFixture. The four paths covered are
 * a pool bet placed, called, raised and settled; a head-to-head bet called and refuted; an open
 * bet shared and then removed; and the checks that refuse bad requests. All instances await one
 * static deployment task, so the tests share a single house and oracle. Each test first calls
 * Ready, then adds its own event under a fresh Guid title, so no test reads another's bets. Writes
 * are only observed by polling read endpoints with Eventually until the indexed state matches.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Models.Enums;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>
    /// The bet jobs through the program, on a house and oracle the class deploys once (house edge
    /// 2%, oracle 1%). Key0 owns them and opens the bets; Key1 is the second player.
    /// </summary>
    [Collection("program")]
    public class BetsTests
    {
        readonly ProgramFixture fx;
        /// <summary>
        /// Static because xUnit builds a new instance per test: the first constructor starts
        /// Deploy, and later ones reuse the same task instead of deploying again.
        /// </summary>
        static Task<(string oracle, string house)> contracts;

        public BetsTests(ProgramFixture fx)
        {
            this.fx = fx;
            contracts ??= Deploy();
        }

        async Task<(string, string)> Deploy()
        {
            // Key0's wallet sends both deployments, so it owns the oracle and the house.
            await Use(ProgramFixture.Key0);
            string oracle = (string)await fx.Call(HttpMethod.Put, "/api/AdminOracle/deployOracle", new { oracleName = "Bets oracle", oracleCreatorName = "tests" });
            // The class summary gives 20 and 10 as 2% and 1%, and the settlement check below (2.5
            // less 3% is 2.425) agrees, so these figures are in tenths of a percent.
            string house = (string)await fx.Call(HttpMethod.Put, "/api/AdminHouse/deployHouse", new
            { houseName = "Bets house", houseCreatorName = "tests", oracleAddress = oracle, housePercentage = 20, oraclePercentage = 10, closeBeforeStartTime = 0, closeEventOutcomeTime = 0 });
            // Waits until the program has indexed the house with this oracle. The ?. operators
            // keep a house that is not yet indexed from throwing, so it only counts as not ready.
            await ProgramFixture.Eventually(async () => (await fx.Get("/api/Houses/getHouse?address=" + house))["oracle"]?["address"]?.ToString() == oracle);
            return (oracle, house);
        }

        /// <summary>Selects the class's house again if another test selected its own, and uses Key0.</summary>
        async Task Ready()
        {
            var (_, house) = await contracts;
            // A null answer, meaning no house is selected, also differs from house and so triggers
            // a reselect.
            var resync = (string)(await fx.Get("/api/Houses/getSelectedHouse"))?["address"] != house;
            if (resync)
                await fx.Post("/api/Houses/selectHouse?address=" + house);
            // The test waits for the sync only when the house was reselected.
            await Use(ProgramFixture.Key0, resync);
        }

        /// <summary>Imports a wallet unless it is in use, and waits until the sync this restarts has caught up.</summary>
        async Task Use(string key, bool resync = false)
        {
            await fx.UseWallet(key);
            if (resync)
                await fx.Synced();
        }

        /// <summary>Adds an event starting in an hour (on the chain's clock and the program's) and returns its local id and output id.</summary>
        async Task<(long eventId, long outputId)> AddEvent(string title)
        {
            var (oracle, _) = await contracts;
            // The block timestamp comes as hex, so "0x65" is 101 seconds. Starting an hour after
            // the later of the chain clock and the local clock keeps the event in the future on
            // both.
            var chainNow = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64((string)(await ProgramFixture.Rpc("eth_getBlockByNumber", "latest", false))["timestamp"], 16)).UtcDateTime;
            var start = (chainNow > DateTime.UtcNow ? chainNow : DateTime.UtcNow).AddHours(1);
            // The possible results are indexed 0 Home, 1 Draw and 2 Away. Forecasts, outcomes and
            // masks below refer to them by these indexes or as bits.
            await fx.Call(HttpMethod.Put, "/api/AdminOracle/addUpcomingEvent", new
            {
                address = oracle, title, startDateTime = start, endDateTime = start.AddHours(1), subcategoryId = 0, categoryId = OracleCategory.FootballSoccer,
                outputCaption = "Result", eventOutputType = EventOutputType.stringarray, _possibleResults = new[] { "Home", "Draw", "Away" }
            });
            JToken ev = null;
            // The lambda assigns ev on each poll, so after the wait it holds the event found by
            // the unique title.
            await ProgramFixture.Eventually(async () => (ev = (await fx.Get("/api/Oracles/filterEvents")).FirstOrDefault(e => (string)e["title"] == title)) != null);
            // The event has exactly one output, and bets are placed on its id.
            return ((long)ev["id"], (long)ev["eventOutputs"][0]["id"]);
        }

        async Task SetOutcome(long eventId, int outcome)
        {
            var (oracle, _) = await contracts;
            var ev = await fx.Get("/api/Oracles/Event/" + eventId);
            // The contract call takes the event's remoteId, not the local id, and output index 0
            // for the single output.
            await fx.Post("/api/AdminOracle/setEventOutcome", new { address = oracle, eventId = (long)ev["remoteId"], outputId = 0, announcement = "", eventOutcome = outcome });
        }

        async Task SetFreezeMinutes(int minutes)
        {
            var (_, house) = await contracts;
            // closeBeforeStartTime stays 0. Polling until the selected house reports the new value
            // makes later writes see it.
            await fx.Post("/api/AdminHouse/setHouseTimeConstants", new { address = house, closeBeforeStartTime = 0, closeEventOutcomeTime = minutes });
            await ProgramFixture.Eventually(async () => (int)(await fx.Get("/api/Houses/getSelectedHouse"))["closeEventOutcomeTime"] == minutes);
        }

        /// <summary>Waits until the event's bet of that type is indexed with no pending transaction and matches the condition.</summary>
        async Task<JToken> Bet(long eventId, BetType type, Func<JToken, bool> condition = null)
        {
            JToken bet = null;
            await ProgramFixture.Eventually(async () =>
            {
                // A bet still pending, or whose remoteId is not above zero, is skipped until both
                // checks pass.
                bet = (await fx.Get("/api/Bets/filterBets?eventIds=" + eventId)).FirstOrDefault(b => (int)b["betType"] == (int)type && !(bool)b["pending"] && (long)b["remoteId"] > 0);
                return bet != null && (condition == null || condition(bet));
            });
            return bet;
        }

        /// <summary>A bet write job, sent for real.</summary>
        Task<JToken> Write(string job, string query) => fx.Post($"/api/Bets/{job}?{query}&calcNetFeeOnly=false");

        /// <summary>
        /// Mask(true, false, false) sends headToHeadForcast once per result, true for Home and
        /// false for Draw and Away.
        /// </summary>
        static string Mask(params bool[] results) => string.Concat(results.Select(r => "&headToHeadForcast=" + r));

        static bool State(JToken bet, UIBetState state) => (int)bet["uiBetState"] == (int)state;

        /// <summary>Sends a request the program must refuse with the given reason (logged, as the answer is a bare 500).</summary>
        async Task Refused(HttpMethod method, string path, string reason)
        {
            int logged;
            // Only log text written after this point is searched, so a reason logged by an earlier
            // request cannot satisfy the check.
            lock (fx.Output) logged = fx.Output.Length;
            var response = await fx.Send(method, path);
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            await ProgramFixture.Eventually(() => { lock (fx.Output) return Task.FromResult(fx.Output.ToString(logged, fx.Output.Length - logged).Contains(reason)); }, 10);
        }

        [Fact]
        public async Task PoolBet_IsPlacedCalledRaisedAndSettledIntoTheWinnersHouseBalance()
        {
            await Ready();
            var (eventId, outputId) = await AddEvent("Pool " + Guid.NewGuid().ToString("N"));
            await SetFreezeMinutes(0);
            // forcast 0 backs Home, and minimumWager 0.5 is later read back from the bet.
            await Write("placeBet", $"eventOutputId={outputId}&betType=poolbet&forcast=0&wager=1&minimumWager=0.5");

            var bet = await Bet(eventId, BetType.poolbet, b => State(b, UIBetState.opencancelallowed));
            Assert.Equal(1m, (decimal)bet["betTotalAmount"]);
            Assert.Equal(0.5m, (decimal)bet["minimumWager"]);
            Assert.Equal(1m, (decimal)bet["forecasts"][0]["playerWager"]);
            Assert.Equal("Home", (string)bet["forecasts"][0]["forecastValues"][0]);
            long id = (long)bet["id"], remoteId = (long)bet["remoteId"];
            Assert.Equal(remoteId, (long)(await fx.Get("/api/Bets/Bet/" + id))["remoteId"]);
            var stat = await fx.Get("/api/Bets/getPlayerBet?betId=" + id);
            Assert.True((bool)stat["createdByPlayer"]);
            Assert.Equal(1m, (decimal)stat["playerBetTotalAmount"]);
            Assert.Contains(await fx.Get("/api/Bets/getPlayerBetStats"), s => (long)s["bet"]["remoteId"] == remoteId && (decimal)s["playerBetTotalAmount"] == 1m);
            var placed = (await fx.Get($"/api/Bets/betTransactions?betId={id}&limit=10")).Single();
            Assert.Equal((int)BetEvent.placeBet, (int)placed["betEvent"]);
            Assert.Equal("Home", (string)placed["forecastValue"]);

            await Use(ProgramFixture.Key1);
            bet = await Bet(eventId, BetType.poolbet);
            await Write("callBet", $"betId={bet["id"]}&forcast=2&wager=1");
            // After Key1's call on Away, the bet shows open rather than opencancelallowed.
            bet = await Bet(eventId, BetType.poolbet, b => State(b, UIBetState.open));
            await Write("increaseWager", $"betId={bet["id"]}&forcast=2&wager=0.5");
            // Key0's 1, Key1's 1 and the extra 0.5 give 2.5, with Key1's 1 + 0.5 = 1.5 on index 2,
            // Away.
            bet = await Bet(eventId, BetType.poolbet, b => (decimal)b["betTotalAmount"] == 2.5m);
            Assert.Equal(1.5m, (decimal)bet["forecasts"][2]["playerWager"]);

            await Use(ProgramFixture.Key0);
            // Outcome 2 is Away, so Key0's Home loses and Key1 wins.
            await SetOutcome(eventId, 2);
            await Use(ProgramFixture.Key1);
            bet = await Bet(eventId, BetType.poolbet, b => State(b, UIBetState.payableplayedwon));
            // Reading the balance just before settling keeps the check independent of what earlier
            // tests paid into it.
            var before = (decimal)(await fx.Get("/api/Wallets/getHouseBalance"))["houseBalance"];
            await Write("settleBet", $"betId={bet["id"]}");
            bet = await Bet(eventId, BetType.poolbet, b => State(b, UIBetState.settledwon));
            // the pot less the house's 2% and the oracle's 1%, as the contract paid it
            var paid = (await fx.Get($"/api/Bets/betTransactions?betId={bet["id"]}&limit=10&playerOnly=true")).Single(t => (int)t["betEvent"] == (int)BetEvent.settleWinnedBet);
            // 2.5 × (1 − 0.02 − 0.01) = 2.425.
            Assert.Equal(2.425m, (decimal)paid["amount"]);
            Assert.Equal(before + 2.425m, (decimal)(await fx.Get("/api/Wallets/getHouseBalance"))["houseBalance"]);
            // The settled bet is listed when pending bets are filtered out.
            Assert.Contains(await fx.Get("/api/Bets/filterBets?isPending=false"), b => (long)b["remoteId"] == remoteId);
        }

        [Fact]
        public async Task HeadToHeadBet_IsPlacedCalledAndRefuted()
        {
            await Ready();
            var (eventId, outputId) = await AddEvent("Refuted " + Guid.NewGuid().ToString("N"));
            await SetFreezeMinutes(60);
            // Key0 backs only Home with 1 at a payout rate of 2.5, with 60 freeze minutes instead
            // of 0.
            await Write("placeBet", $"eventOutputId={outputId}&betType=headtohead{Mask(true, false, false)}&wager=1&payoutRate=2.5");
            var bet = await Bet(eventId, BetType.headtohead);
            // The rate is reported times 100, so 2.5 reads as 250.
            Assert.Equal(250m, (decimal)bet["payoutRate"]);
            // A caller must stake 1 × (2.5 − 1) = 1.5 to match the bet.
            Assert.Equal(1.5m, (decimal)bet["forecasts"][1]["h2hRequiredAmount"]);

            await Use(ProgramFixture.Key1);
            bet = await Bet(eventId, BetType.headtohead);
            // the caller backs the other two results: bit mask 110
            await Write("callBet", $"betId={bet["id"]}&forcast=6&wager=1.5");
            // With 1 + 1.5 = 2.5 staked, the bet is fully matched and waits for the result.
            await Bet(eventId, BetType.headtohead, b => State(b, UIBetState.closedawaitingresult) && (decimal)b["betTotalAmount"] == 2.5m);

            // the opener loses and disputes the outcome
            await Use(ProgramFixture.Key0);
            await SetOutcome(eventId, 2);
            // Outcome 2, Away, means Key0's Home forecast lost.
            bet = await Bet(eventId, BetType.headtohead, b => State(b, UIBetState.playedlost));
            await Write("refuteBet", $"betId={bet["id"]}");
            bet = await Bet(eventId, BetType.headtohead, b => State(b, UIBetState.playedoutcomerefuted));
            Assert.True((bool)bet["isRefutedByUser"]);
            Assert.Contains(await fx.Get("/api/Bets/filterBets?isRefuted=true"), b => (long)b["remoteId"] == (long)bet["remoteId"]);
        }

        [Fact]
        public async Task OpenBet_IsPublishedWithItsTitleAndOdds_ThenRemovedAndNoLongerShared()
        {
            await Ready();
            var title = "Shared " + Guid.NewGuid().ToString("N");
            var (eventId, outputId) = await AddEvent(title);
            // Backs only Away, bit mask 100, with 0.2 at rate 3. The test leaves freeze minutes as
            // whatever the house last had.
            await Write("placeBet", $"eventOutputId={outputId}&betType=headtohead{Mask(false, false, true)}&wager=0.2&payoutRate=3");
            var bet = await Bet(eventId, BetType.headtohead, b => State(b, UIBetState.opencancelallowed));

            var properties = await fx.Get($"/api/Bets/getBetPropertiesForSharing?betId={bet["id"]}");
            Assert.Equal((long)bet["remoteId"], (long)properties["bet"]["remoteId"]);
            string url = (string)await fx.Call(HttpMethod.Put, $"/api/Bets/publishBet?betId={bet["id"]}");
            // The published page is served from the fixture's API address under /ipfs/.
            Assert.StartsWith(ProgramFixture.ApisUrl + "/ipfs/", url);
            using (var client = new HttpClient())
            {
                var page = await client.GetStringAsync(url);
                Assert.Contains("<title>" + title + "</title>", page);
                // odds for laying 3x: 1 + 1/(3-1); required stake 0.2 * (3-1)
                Assert.Contains("<span class=\"odds\">1.50</span>", page);
                Assert.Contains("<span class=\"odds\">0.40&nbsp;ETH</span>", page);
            }

            await Write("removeBet", $"betId={bet["id"]}");
            // Removing the open bet cancels it, and it is then listed among removed bets.
            bet = await Bet(eventId, BetType.headtohead, b => State(b, UIBetState.settledcancelbetcancelledfromplayer));
            Assert.True((bool)bet["isCancelled"]);
            Assert.Contains(await fx.Get("/api/Bets/filterBets?isRemoved=true"), b => (long)b["remoteId"] == (long)bet["remoteId"]);
            // Once removed, the bet is no longer open, so publishing is refused.
            await Refused(HttpMethod.Put, $"/api/Bets/publishBet?betId={bet["id"]}", "Sharing allowed on open bets");
        }

        [Fact]
        public async Task BetChecks_RefuseCallingOwnBetSettlingBeforeTheOutcomeAndAWagerBelowTheMinimum()
        {
            await Ready();
            var (eventId, outputId) = await AddEvent("Checks " + Guid.NewGuid().ToString("N"));
            // Key0 opens a head-to-head bet on Home and a pool bet on Draw on the same event.
            await Write("placeBet", $"eventOutputId={outputId}&betType=headtohead{Mask(true, false, false)}&wager=0.1&payoutRate=2");
            await Write("placeBet", $"eventOutputId={outputId}&betType=poolbet&forcast=1&wager=0.5");
            var own = await Bet(eventId, BetType.headtohead);
            var pool = await Bet(eventId, BetType.poolbet);

            // Key0 is still the active wallet, so this call targets its own bet.
            await Refused(HttpMethod.Post, $"/api/Bets/callBet?betId={own["id"]}&forcast=6&wager=0.1", "Cannot match a bet that created by the same Player");
            // Settling fails because no outcome has been set and nothing is cancelled.
            await Refused(HttpMethod.Post, $"/api/Bets/settleBet?betId={pool["id"]}", "Bet/Event should be cancelled or have outcome");

            await Use(ProgramFixture.Key1);
            pool = await Bet(eventId, BetType.poolbet);
            // the pool bet's minimum is its opening wager, 0.5
            await Refused(HttpMethod.Post, $"/api/Bets/callBet?betId={pool["id"]}&forcast=0&wager=0.2", "Wager lower than minumum allowed");
        }
    }
}
