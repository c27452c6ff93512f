/*
 * Exercises the outside-API clients and IpfsLib in-process against the local HTTP server at
 * ApisUrl, which answers from JSON files under ApisData. Each test appends its own entries, using
 * random ids and dates relative to Now, to those shared files. It then asserts only on its own
 * ids, so entries left by other tests or runs do not disturb it. The constructor points the static
 * Constants URLs at that server before every test. The IPFS test then fetches the published page
 * back through the gateway URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Framework;
using Framework.CMC;
using Ipfs;
using Models;
using Models.Enums;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>
    /// The outside-API clients and IpfsLib on the apis stand-in, each test adding its own fixtures
    /// (unique ids, dates relative to now) to the shared fixture files.
    /// </summary>
    public class OutsideApisTests
    {
        /// <summary>
        /// Static, so it is taken once for the class and shared by every test. All fixture dates
        /// are offsets from this value.
        /// </summary>
        static readonly DateTime Now = DateTime.UtcNow;

        public OutsideApisTests()
        {
            // Constants fields are static, so these assignments redirect every client in the test
            // process. The chained assignment sets all three URLs to ApisUrl.
            Constants.cmcApiUrl = Constants.footballDataApiUrl = Constants.sofascoreApiUrl = ProgramFixture.ApisUrl;
            Constants.ipfsApiUrl = ProgramFixture.ApisUrl + "/api/v0";
            Constants.ipfsGatewayUrl = ProgramFixture.ApisUrl + "/ipfs/";
        }

        /// <summary>
        /// Ids range from 100,000,000 to just under 2,000,000,000. This keeps id + 3 inside int
        /// range and positive for the uint casts, and makes clashes with earlier entries unlikely.
        /// </summary>
        static int NewId() => Random.Shared.Next(100_000_000, 2_000_000_000);

        /// <summary>Changes a fixture file, keeping the other entries; written whole by a rename.</summary>
        static void Update(string file, Action<JObject> change)
        {
            var path = Path.Combine(ProgramFixture.ApisData, file);
            var json = JObject.Parse(File.ReadAllText(path));
            change(json);
            // The Guid suffix gives each update its own temporary file. File.Move with overwrite
            // then swaps the full new content in at the original path.
            var temp = path + "." + Guid.NewGuid().ToString("N");
            File.WriteAllText(temp, json.ToString());
            File.Move(temp, path, true);
        }

        /// <summary>
        /// The named property must already be a JSON array, or the cast throws.
        /// </summary>
        static void Append(string file, string list, params JObject[] entries) => Update(file, j => { foreach (var e in entries) ((JArray)j[list]).Add(e); });

        /// <summary>
        /// utcDate is written with a literal "Z", so the date passed in is expected to be UTC, as
        /// Now is.
        /// </summary>
        static JObject FootballMatch(int id, int competition, DateTime date, string status, string winner = null, int? home = null, int? away = null) =>
            JObject.FromObject(new
            {
                id, competition = new { id = competition, name = "League" }, utcDate = date.ToString("yyyy-MM-ddTHH:mm:ssZ"), status,
                score = new { winner, fullTime = new { homeTeam = home, awayTeam = away } },
                homeTeam = new { id = 1, name = "Home FC" }, awayTeam = new { id = 2, name = "Away FC" }
            });

        /// <summary>
        /// Status code 100 is used for "finished" and 0 for any other type. Both current and
        /// normaltime carry the same score.
        /// </summary>
        static JObject SofaEvent(int id, int tournament, int season, string status, DateTime start, int home = 0, int away = 0) =>
            JObject.FromObject(new
            {
                id, slug = "home-away", tournament = new { name = "League", uniqueTournament = new { id = tournament, name = "League" } }, season = new { id = season },
                status = new { code = status == "finished" ? 100 : 0, type = status }, homeTeam = new { id = 1, name = "Home" }, awayTeam = new { id = 2, name = "Away" },
                homeScore = new { current = home, normaltime = home }, awayScore = new { current = away, normaltime = away }, startTimestamp = Utils.convertToEpoch(start)
            });

        [Fact]
        public async Task FootballDataMatchesByCompetitionDateAndStatus()
        {
            var id = NewId();
            // Two days ahead at 20:00, which falls inside the ten-day window queried below.
            var date = Now.AddDays(2).Date.AddHours(20);
            // Four matches, each ruling out one filter. id fits every filter, id + 1 is in another
            // competition, id + 2 is twenty days out, and id + 3 is finished.
            Append("footballdata.json", "matches", FootballMatch(id, 2021, date, "SCHEDULED"), FootballMatch(id + 1, 2014, date, "SCHEDULED"),
                FootballMatch(id + 2, 2021, Now.AddDays(20), "SCHEDULED"), FootballMatch(id + 3, 2021, date, "FINISHED", "AWAY_TEAM", 0, 2));
            var tools = new Framework.football_data.org.Tools();

            var matches = await tools.matches(new List<uint> { 2021 }, Now, Now.AddDays(10), "SCHEDULED");
            var finished = await tools.match((uint)id + 3);

            // Restricted to this test's id range, because the shared file also holds other tests'
            // matches.
            Assert.Equal(new[] { id }, matches.Select(m => m.id).Where(m => m >= id && m <= id + 3));
            var match = matches.Single(m => m.id == id);
            // Both dates go through Utils.convertToEpoch, so the parsed utcDate only has to denote
            // the same instant.
            Assert.Equal(("Home FC", "Away FC", Utils.convertToEpoch(date)), (match.homeTeam.name, match.awayTeam.name, Utils.convertToEpoch(match.utcDate)));
            Assert.Equal(("FINISHED", "AWAY_TEAM", 0, 2), (finished.status, finished.score.winner, finished.score.fullTime.homeTeam, finished.score.fullTime.awayTeam));
            // A fresh random id is absent from the file, and the client gives null rather than
            // throwing.
            Assert.Null(await tools.match((uint)NewId()));
        }

        [Fact]
        public async Task SofascoreFinishedEventAndUnknownOne()
        {
            var id = NewId();
            Append("sofascore.json", "events", SofaEvent(id, 17, 52186, "finished", Now.AddHours(-3), 3, 1));
            var tools = new Framework.Sofascore.Tools();

            var match = await tools.match((uint)id);

            Assert.Equal(("finished", "Home", "Away", 3L, 1L), (match.status.type, match.homeTeam.name, match.awayTeam.name, match.homeScore.normaltime, match.awayScore.current));
            Assert.Null(await tools.match((uint)NewId()));
        }

        [Fact]
        public async Task SofascoreUpcomingEventsWithinDaysAheadCarryTheirTournament()
        {
            int id = NewId(), tournament = NewId(), season = NewId();
            // One event is within the seven days asked for below, one is twenty days ahead, and
            // one finished yesterday. Only the first should come back.
            Append("sofascore.json", "events", SofaEvent(id, tournament, season, "notstarted", Now.AddDays(2)),
                SofaEvent(id + 1, tournament, season, "notstarted", Now.AddDays(20)), SofaEvent(id + 2, tournament, season, "finished", Now.AddDays(-1)));

            var matches = await new Framework.Sofascore.Tools().matches(new List<SofaSubcategoryDetail> { new SofaSubcategoryDetail { tournament = tournament, season = season } }, 7);

            // The tournament given in the SofaSubcategoryDetail comes back as uniqueTournamentId
            // on the match.
            Assert.Equal(new[] { (id, tournament) }, matches.Select(m => (m.id, m.uniqueTournamentId)));
        }

        [Fact]
        public void ExchangeRateForASymbolAndZeroForAnUnknownOne()
        {
            // "T" plus seven upper-case hex characters gives a symbol unique to this run, so its
            // entry in rates.json cannot clash with another.
            var symbol = "T" + Guid.NewGuid().ToString("N").Substring(0, 7).ToUpperInvariant();
            Update("rates.json", j => j[symbol] = 12.5m);

            Assert.Equal(12.5m, symbol.getCryptoExchangeRate());
            // The "N" prefix makes a symbol that is absent from the file, and the lookup is
            // expected to give 0 rather than throw.
            Assert.Equal(0m, ("N" + symbol).getCryptoExchangeRate());
        }

        [Fact]
        public async Task PublishedBetPageIsServedByTheGateway()
        {
            var title = "Shared bet " + Guid.NewGuid().ToString("N");
            var bet = new Bet
            {
                betType = BetType.poolbet, minimumWager = 0.1m, house = new HouseData { version = 105 }, output = new OracleEventOutput { title = "Winner" },
                transactions = new List<BetTransaction> { new BetTransaction { betEvent = BetEvent.placeBet, CreatedByNickname = "nick", forecastValue = "Home" } }
            };

            // The page is published through the IPFS API on ApisUrl and returned as a gateway URL
            // under /ipfs/.
            var url = await new IpfsLib().publishBet(title, "0xhouse", 1, "nick", "House", bet, new BlockchainNetwork { network = "test", Alias = "Test", crypto = "ETH" }, false, "", "");

            Assert.StartsWith(ProgramFixture.ApisUrl + "/ipfs/Qm", url);
            var page = await new HttpClient().GetStringAsync(url);
            Assert.Contains(title, page);
            // The minimum wager of 0.1 is rendered with the network's crypto symbol, joined by a
            // non-breaking space entity.
            Assert.Contains("0.1&nbsp;ETH", page);
        }
    }
}
