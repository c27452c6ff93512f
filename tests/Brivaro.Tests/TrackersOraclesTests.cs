/*
 * Exercises the program's tracker and oracle admin endpoints over HTTP through the shared
 * ProgramFixture, then checks the results by polling the read endpoints until the background sync
 * has stored what the chain holds. Writes go through Write, which asks again after a 500 that took
 * over 19 seconds, at most twice; reads that must wait for the sync go through Until, a wrapper
 * over ProgramFixture.Eventually. Expected refusals are checked through Status, which sends once,
 * and, where the reason shows only in the program's console output, by counting matches in
 * p.Output before and after. The oracle tests start from SelectedOracle, which imports the funded
 * key, deploys an oracle and a house on it, and selects that house so the oracle reads and event
 * jobs act on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>
    /// Trackers and oracles deployed and managed through the admin jobs, read back from what the sync stored.
    /// </summary>
    [Collection("program")]
    public class TrackersOraclesTests
    {
        /// <summary>
        /// Every test in the "program" collection gets this same fixture, so state one test leaves
        /// behind, such as the imported wallet or the selected house, is what the next test starts
        /// from.
        /// </summary>
        readonly ProgramFixture p;
        public TrackersOraclesTests(ProgramFixture fixture) { p = fixture; }

        /// <summary>
        /// An admin job that writes to the chain. The stand-in chain (ganache) now and then never answers an
        /// eth_estimateGas made while it mines a block; the program's call then times out after 20 s with
        /// nothing sent, and the job is asked again.
        /// </summary>
        async Task<string> Write(HttpMethod method, string path, object body = null)
        {
            // The loop header has no exit test; it ends only by returning or by the assertion
            // throwing. Attempts 1 and 2 may go round again, and attempt 3 always reaches the
            // assertion. For example, a 500 after 20 s on attempt 1 leads to attempt 2, while a
            // 500 after 2 s on attempt 1 fails the assertion at once.
            for (var attempt = 1; ; attempt++)
            {
                // Taken just before each send, so the elapsed time covers only this request and
                // not earlier attempts.
                var start = DateTime.UtcNow;
                var response = await p.Send(method, path, body);
                // A 500 counts as the unanswered estimate only when it took more than 19 s, just
                // under the 20 s timeout; a quick 500 is a real refusal and falls through to the
                // assertion.
                if (attempt < 3 && (int)response.StatusCode == 500 && DateTime.UtcNow - start > TimeSpan.FromSeconds(19)) continue;
                Assert.True(response.IsSuccessStatusCode, method + " " + path + " -> " + (int)response.StatusCode);
                // A string result arrives as a JSON string, so the surrounding quotes are trimmed
                // to leave the bare value, such as a deployed contract's address.
                return (await response.Content.ReadAsStringAsync()).Trim('"');
            }
        }

        Task<string> Put(string path, object body) => Write(HttpMethod.Put, path, body);
        Task<string> Admin(string path, object body = null) => Write(HttpMethod.Post, path, body);

        /// <summary>
        /// Re-reads path and applies condition to the parsed body until it holds, within
        /// Eventually's default limit.
        /// </summary>
        Task Until(string path, Func<JToken, bool> condition) => ProgramFixture.Eventually(async () => condition(await p.Get(path)));

        /// <summary>
        /// Sends once without Write's retry or assertion, so an expected 500 comes back as a number
        /// for the test to compare.
        /// </summary>
        async Task<int> Status(HttpMethod method, string path, object body) => (int)(await p.Send(method, path, body)).StatusCode;

        /// <summary>
        /// text is a regular expression, and the count covers all output written so far. The lock
        /// is taken because output keeps arriving while the test reads it. LoggedAgain waits, with
        /// a limit of 10, until the count has grown by at least 2, one match for each of the two
        /// refused requests the tests send.
        /// </summary>
        int Logged(string text) { lock (p.Output) return Regex.Matches(p.Output.ToString(), text).Count; }

        // the program's console output arrives a little after the answer
        Task LoggedAgain(string text, int before) => ProgramFixture.Eventually(() => Task.FromResult(Logged(text) >= before + 2), 10);

        /// <summary>
        /// Makes Key0, the funded key, the program's wallet; the deploying tests call it first
        /// because another test in the collection creates a new, empty wallet.
        /// </summary>
        Task ImportWallet() => p.UseWallet(ProgramFixture.Key0);

        /// <summary>
        /// The house takes a 10% share and the oracle 5%; the result is the new house's address as
        /// returned by Put.
        /// </summary>
        async Task<string> DeployHouse(string oracle, string name)
        {
            return await Put("/api/AdminHouse/deployHouse", new { houseName = name, houseCreatorName = "p10", oracleAddress = oracle, housePercentage = 10, oraclePercentage = 5 });
        }

        /// <summary>A new oracle with a house on it, the house selected: the oracle reads and the event jobs work on it.</summary>
        async Task<string> SelectedOracle(string name)
        {
            // The oracle and house are deployed from the wallet set here.
            await ImportWallet();
            var oracle = await Put("/api/AdminOracle/deployOracle", new { oracleName = name, oracleCreatorName = "p10" });
            var house = await DeployHouse(oracle, name + " house");
            // selectHouse needs the house already stored by the sync, so this waits for getHouse
            // to return it.
            await Until("/api/Houses/getHouse?address=" + house, h => h != null);
            await p.Post("/api/Houses/selectHouse?address=" + house);
            // Waits until the selection is read back with this oracle, so later oracle jobs act on
            // it and not on a house left selected by another test.
            await Until("/api/Houses/getSelectedHouse", h => (string)h.SelectToken("oracle.address") == oracle);
            return oracle;
        }

        [Fact]
        public async Task TrackerIsDeployedRenamedAndListsHouses()
        {
            await ImportWallet();
            // Put returns the new tracker's address.
            var tracker = await Put("/api/AdminTracker/deployTracker", new { trackerName = "Tracker10", trackerCreatorName = "p10" });
            // Waits until the synced list shows the tracker with both names set by the deploy.
            await Until("/api/Trackers", l => l.Any(t => (string)t["address"] == tracker && (string)t["name"] == "Tracker10" && (string)t["creatorName"] == "p10"));
            await Admin("/api/AdminTracker/updateTrackerNames", new { address = tracker, name = "Tracker10b", creatorName = "p10b" });
            await Until("/api/Trackers/getTracker?address=" + tracker, t => (string)t["name"] == "Tracker10b" && (string)t["creatorName"] == "p10b");

            // An oracle and two houses on it, so the tracker has houses to add, vote on, link and
            // remove.
            var oracle = await Put("/api/AdminOracle/deployOracle", new { oracleName = "Tracked10", oracleCreatorName = "p10" });
            var oldHouse = await DeployHouse(oracle, "Old10");
            var newHouse = await DeployHouse(oracle, "New10");
            // Sends one tracker action, then waits on the house named by shown, which for
            // linkToNewHouse is the old house and not the one sent. oldAddress stays null except
            // for the link.
            async Task Change(string action, string house, string shown, Func<JToken, bool> condition, string oldAddress = null)
            {
                await Admin("/api/AdminTracker/addEditTrackerHouse", new { address = tracker, houseAddress = house, oldAddress, updateHouseOnTrackerAction = action });
                await Until("/api/Houses/getHouse?address=" + shown, condition);
            }
            // The steps run in order and each expects the counters the previous step left. Here
            // the old house goes from 0 trackers to 1.
            await Change("addHouse", oldHouse, oldHouse, h => (int)h["trackersNumber"] == 1);
            await Change("upVoteHouse", oldHouse, oldHouse, h => (int)h["upVotes"] == 1);
            // the new house takes the old one's place on the tracker
            await Change("linkToNewHouse", newHouse, oldHouse, h => (int)h["trackersNumber"] == 0, oldHouse);
            // The new house reads 1 tracker after the link, and the down vote adds 1 to downVotes.
            await Change("downVoteHouse", newHouse, newHouse, h => (int)h["trackersNumber"] == 1 && (int)h["downVotes"] == 1);
            // Removing takes the new house's tracker count back to 0, and updateHouse then brings
            // it to 1 again.
            await Change("removeHouse", newHouse, newHouse, h => (int)h["trackersNumber"] == 0);
            await Change("updateHouse", newHouse, newHouse, h => (int)h["trackersNumber"] == 1);
        }

        [Fact]
        public async Task OracleIsDeployedRenamedAndHoldsSubcategories()
        {
            var oracle = await SelectedOracle("Oracle10");
            var shown = await p.Get("/api/Oracles/getOracle?address=" + oracle);
            // Comparing a tuple reports both names in one failure message.
            Assert.Equal(("Oracle10", "p10"), ((string)shown["name"], (string)shown["creatorName"]));
            Assert.Contains(await p.Get("/api/Oracles"), o => (string)o["address"] == oracle);

            await Put("/api/AdminOracle/setOracleSubcategory", new { address = oracle, oracleCategory = "FootballSoccer", subcategoryName = "League10", country = "GB" });
            // A second subcategory with these values is refused with a 500 and is checked below
            // never to be stored.
            Assert.Equal(500, await Status(HttpMethod.Put, "/api/AdminOracle/setOracleSubcategory", new { address = oracle, oracleCategory = "Basketball", subcategoryName = "Nowhere", country = "XX" }));
            // FootballSoccer is stored as category number 1, and a new subcategory is not hidden.
            await Until("/api/Oracles/subCategories", l => l.Any(s => (string)s["name"] == "League10" && (string)s["country"] == "GB" && (int)s["oracleCategory"] == 1 && !(bool)s["hidden"]));
            // Single holds because at this point League10 is the only stored subcategory; its
            // remoteId is the on-chain id that hideOracleSubcategory takes.
            var league = (uint)(await p.Get("/api/Oracles/subCategories")).Single()["remoteId"];

            await Admin("/api/AdminOracle/hideOracleSubcategory", new { address = oracle, subcategoryId = league });
            // Brings in subcategories beyond those set on the oracle, after which the list holds 4
            // in all.
            await Admin("/api/AdminOracle/syncInternalSubcategories");
            await Admin("/api/AdminOracle/updateOracleNames", new { address = oracle, name = "Oracle10b", creatorName = "p10b" });
            await Until("/api/Oracles/getOracle?address=" + oracle, o => (string)o["name"] == "Oracle10b" && (string)o["creatorName"] == "p10b");
            // Waits on the count because the hide, the sync and the rename are stored by the sync
            // at different times.
            await Until("/api/Oracles/subCategories", l => l.Count() == 4);
            var subcategories = await p.Get("/api/Oracles/subCategories");
            Assert.True((bool)subcategories.Single(s => (string)s["name"] == "League10")["hidden"]);
            Assert.DoesNotContain(subcategories, s => (string)s["name"] == "Nowhere");
            // Filtering by country US leaves only the Stock Markets subcategory.
            Assert.Equal(new[] { "Stock Markets" }, (await p.Get("/api/Oracles/subCategories?countries=US")).Select(s => (string)s["name"]));
            var countries = await p.Get("/api/Oracles/countries");
            // With League10 hidden, the country GB reads as hidden too.
            Assert.True((bool)countries.Single(c => (string)c["code"] == "GB")["hidden"]);
            Assert.Contains(countries, c => (string)c["code"] == "US" && (string)c["name"] == "United States");
            var categories = await p.Get("/api/Oracles/categories");
            // Sorted so the check does not depend on the order the endpoint returns.
            Assert.Equal(new[] { "Cryptocurrencies", "FootballSoccer", "Miscellaneous", "StockMarkets" }, categories.Select(c => (string)c["category"]).OrderBy(c => c));
            // FootballSoccer, the category of the hidden League10, also reads as hidden.
            Assert.True((bool)categories.Single(c => (string)c["category"] == "FootballSoccer")["hidden"]);
        }

        [Fact]
        public async Task EventsAreAddedChangedCancelledSettledAndFiltered()
        {
            var oracle = await SelectedOracle("Events10");
            // Explicit ids 1 and 2 let Add refer to these subcategories by number.
            await Put("/api/AdminOracle/setOracleSubcategory", new { address = oracle, id = 1, oracleCategory = "FootballSoccer", subcategoryName = "League10", country = "GB" });
            await Put("/api/AdminOracle/setOracleSubcategory", new { address = oracle, id = 2, oracleCategory = "Basketball", subcategoryName = "Hoops10", country = "US" });
            await Until("/api/Oracles/subCategories", l => l.Count() == 2);

            // soon is 45 s away, leaving time for the adds and the outcome jobs before events 3 to
            // 5 start.
            var now = DateTime.UtcNow;
            var soon = now.AddSeconds(45);
            // Defaults put an event on subcategory 1 under FootballSoccer. Times: events 1 and 2
            // start in two days; 3 and 4 start at soon and end 5 s later; 5 starts at soon and
            // ends three hours after now.
            async Task Add(uint id, string title, DateTime start, DateTime end, uint subcategoryId = 1, string categoryId = "FootballSoccer") =>
                await Put("/api/AdminOracle/addUpcomingEvent", new { address = oracle, id, title, startDateTime = start, endDateTime = end, subcategoryId, categoryId,
                    outputCaption = "Winner", eventOutputType = "stringarray", _possibleResults = new[] { "Home", "Draw", "Away" } });
            await Add(1, "Later game", now.AddDays(2), now.AddDays(2).AddHours(2));
            await Add(2, "Called off", now.AddDays(2), now.AddDays(2).AddHours(2));
            await Add(3, "Short game", soon, soon.AddSeconds(5));
            await Add(4, "Settled game", soon, soon.AddSeconds(5));
            await Add(5, "Long game", soon, now.AddHours(3), 2, "Basketball");
            // Returns the remoteIds of the filtered events in ascending order, so they compare
            // with SequenceEqual and Assert.Equal on arrays.
            async Task<uint[]> Events(string query = "") => (await p.Get("/api/Oracles/filterEvents?" + query)).Select(e => (uint)e["remoteId"]).OrderBy(i => i).ToArray();
            await ProgramFixture.Eventually(async () => (await Events()).Length == 5);
            // Adds a second output to event 1: numeric with 2 decimals, which gets output id 1.
            await Put("/api/AdminOracle/addUpcomingEventOutput", new { address = oracle, eventId = 1, outputCaption = "Goals", eventOutputType = "numeric", decimals = 2 });
            // Event 1 now has two outputs, Winner and Goals.
            await Until("/api/Oracles/filterEvents", l => l.Single(e => (uint)e["remoteId"] == 1)["eventOutputs"].Count() == 2);

            await Admin("/api/AdminOracle/updateUpcomingEvent", new { address = oracle, eventId = 1, title = "Later game moved" });
            await Admin("/api/AdminOracle/cancelUpcomingEvent", new { address = oracle, eventId = 2 });
            // Outcome 2 indexes the possible results Home, Draw, Away and selects Away; the
            // announcement is stored on the event.
            await Admin("/api/AdminOracle/setEventOutcome", new { address = oracle, eventId = 1, outputId = 0, eventOutcome = 2, announcement = "1 - 2", setEventAnnouncement = true });
            // Event 4 gets outcome 0, Home, which is then frozen.
            await Admin("/api/AdminOracle/setEventOutcome", new { address = oracle, eventId = 4, outputId = 0, eventOutcome = 0 });
            await Admin("/api/AdminOracle/freezeEventOutcome", new { address = oracle, eventId = 4 });
            // refused by the back end: an outcome outside the possible results, a numeric output
            var invalid = Logged("Invalid arguments");
            // Outcome 3 is past the last index, 2.
            Assert.Equal(500, await Status(HttpMethod.Post, "/api/AdminOracle/setEventOutcome", new { address = oracle, eventId = 1, outputId = 0, eventOutcome = 3, announcement = "" }));
            // Output 1 is the numeric Goals output.
            Assert.Equal(500, await Status(HttpMethod.Post, "/api/AdminOracle/setEventOutcome", new { address = oracle, eventId = 1, outputId = 1, eventOutcome = 1, announcement = "" }));
            // The two refusals above each log one more "Invalid arguments".
            await LoggedAgain("Invalid arguments", invalid);

            // Events 1 and 4 have an outcome set and event 2 is cancelled.
            await ProgramFixture.Eventually(async () => (await Events("eventsFilter=EventOutcomeSet")).SequenceEqual(new uint[] { 1, 4 }) && (await Events("eventsFilter=Cancelled")).SequenceEqual(new uint[] { 2 }));
            // id is the program's own id for the event, not remoteId, and is what the Event route
            // takes.
            var id = (await p.Get("/api/Oracles/filterEvents")).Single(e => (uint)e["remoteId"] == 1)["id"];
            var shown = await p.Get("/api/Oracles/Event/" + id);
            Assert.Equal(("Later game moved", "1 - 2", false), ((string)shown["title"], (string)shown["announcement"], (bool)shown["isCancelled"]));
            var outputs = shown["eventOutputs"].OrderBy(o => (int)o["remoteId"]).ToArray();
            // The stringarray output reads as type 0, with outcome 2 set.
            Assert.Equal(("Winner", 0, true, 2), ((string)outputs[0]["title"], (int)outputs[0]["eventOutputType"], (bool)outputs[0]["isEventOutcomeSet"], (int)outputs[0]["eventOutcome"]));
            Assert.Equal(new[] { "Home", "Draw", "Away" }, outputs[0]["possibleResults"].Select(r => (string)r));
            // The numeric output reads as type 1, keeps its 2 decimals and has no outcome set.
            Assert.Equal(("Goals", 1, 2, false), ((string)outputs[1]["title"], (int)outputs[1]["eventOutputType"], (int)outputs[1]["decimals"], (bool)outputs[1]["isEventOutcomeSet"]));
            // the frozen outcome is refused by the oracle
            Assert.Equal(500, await Status(HttpMethod.Post, "/api/AdminOracle/setEventOutcome", new { address = oracle, eventId = 4, outputId = 0, eventOutcome = 1, announcement = "" }));

            while (DateTime.UtcNow < soon.AddSeconds(7)) await Task.Delay(1000);
            // Past soon + 7 s, events 3 to 5 have started and 3 and 4 have ended. All still lists
            // all five.
            Assert.Equal(new uint[] { 1, 2, 3, 4, 5 }, await Events("eventsFilter=All"));
            // Only event 1 is still to come; event 2 also starts in two days but is cancelled.
            Assert.Equal(new uint[] { 1 }, await Events("eventsFilter=Upcoming"));
            Assert.Empty(await Events("eventsFilter=LiveNow"));
            // Event 5 started at soon and runs until three hours after now.
            Assert.Equal(new uint[] { 5 }, await Events("eventsFilter=StartedNotEnded"));
            // Event 3 has ended with no outcome, while event 4 has ended with its outcome set and
            // frozen and reads as payable.
            Assert.Equal(new uint[] { 3 }, await Events("eventsFilter=EndedNotEventOutcomeSet"));
            Assert.Equal(new uint[] { 4 }, await Events("eventsFilter=Payable"));
            // Round-trip format; tomorrow falls between the events at soon and those two days out.
            var tomorrow = now.AddDays(1).ToString("o");
            // From tomorrow: events 1 and 2, starting in two days.
            Assert.Equal(new uint[] { 1, 2 }, await Events("fromDate=" + tomorrow));
            // Up to tomorrow: events 3, 4 and 5, starting at soon.
            Assert.Equal(new uint[] { 3, 4, 5 }, await Events("toDate=" + tomorrow));
            Assert.Equal(new uint[] { 5 }, await Events("categories=Basketball"));
            // Events 1 to 4 are on League10, the GB subcategory; event 5 is on the US one.
            Assert.Equal(new uint[] { 1, 2, 3, 4 }, await Events("countries=GB"));
        }

        [Fact]
        public async Task AdminJobsRefuseAZeroBalanceWallet()
        {
            // A newly created wallet has a balance of 0, so both deploys below fail the balance
            // check.
            await p.Get("/api/Wallets/createWallet");
            var refused = Logged("Insufficient balance");
            Assert.Equal(500, await Status(HttpMethod.Put, "/api/AdminTracker/deployTracker", new { trackerName = "Broke10", trackerCreatorName = "p10" }));
            Assert.Equal(500, await Status(HttpMethod.Put, "/api/AdminOracle/deployOracle", new { oracleName = "Broke10", oracleCreatorName = "p10" }));
            // Each refused deploy logs one more "Insufficient balance".
            await LoggedAgain("Insufficient balance", refused);
            // Puts the funded Key0 back, since the collection shares one program and later tests
            // expect it.
            await ImportWallet();
        }
    }
}
