/*
 * Tests the SQLite-backed contexts and repositories in-process, using databases set up through
 * TempDatabases. Migrate creates the state, wallet and storage databases as separate stores.
 * Repository queries obtained from TempDatabases.Services() are then run on rows built by the
 * small factory methods below. One test also sends a transaction to the local chain, so the
 * cancellation of stuck transactions finds it mined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Framework;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Models.Enums;
using Repositories;
using SQLite;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>
    /// The three databases as the contexts' own Migrate() creates them, and the repository queries
    /// the jobs reach, run on them through the repositories as Startup registers them.
    /// </summary>
    [Collection("constants")]
    public class StorageTests
    {
        const string Net = TempDatabases.Network;
        /// <summary>
        /// Taken once for the class. Event times are offsets from it, such as Now - 600 or Now +
        /// 3600.
        /// </summary>
        static readonly long Now = Utils.convertToEpoch(DateTime.UtcNow);

        /// <summary>
        /// Every fixture uses network Net, so repository queries filtered by network see them.
        /// </summary>
        static OracleData Oracle(string address) => new OracleData { address = address, network = Net, version = 105, name = "Oracle" };

        static OracleSubcategory Subcategory(OracleData oracle, string country, bool hidden = false) =>
            new OracleSubcategory { remoteId = 17, name = "League", country = country, hidden = hidden, oracleCategory = OracleCategory.FootballSoccer, network = Net, oracle = oracle };

        /// <summary>
        /// closeTimestamp is set equal to start and freezeTimestamp to end.
        /// </summary>
        static OracleEvent Event(OracleData oracle, OracleSubcategory subcategory, uint remoteId, string title, long start, long end, bool cancelled = false) =>
            new OracleEvent { remoteId = remoteId, title = title, network = Net, oracle = oracle, oracleAddress = oracle.address, oracleSubcategory = subcategory, oracleCategory = OracleCategory.FootballSoccer,
                startTimestamp = start, endTimestamp = end, closeTimestamp = start, freezeTimestamp = end, isCancelled = cancelled, eventOutputs = new List<OracleEventOutput>() };

        /// <summary>
        /// Owner arrays are empty rather than null.
        /// </summary>
        static HouseData House(string address, OracleData oracle, string newHouseAddress = null) =>
            new HouseData { address = address, network = Net, version = 105, name = address, oracle = oracle, newHouseAddress = newHouseAddress, ownersAddresses = new string[0], ownersPercentage = new uint[0] };

        [Fact]
        public void MigrateCreatesTheThreeDatabases()
        {
            TempDatabases.Migrate();
            using (var db = new StateContext()) { db.StateStorage.Add(new StateStorage { key = "k", value = "v" }); db.SaveChanges(); }
            using (var db = new WalletContext()) { db.BlockchainTransactions.Add(new BlockchainTransaction { txId = "0x1", amount = 1.5m, network = Net }); db.SaveChanges(); }
            TempDatabases.Add(Oracle("0xo"));

            using (var db = new StateContext()) Assert.Equal("v", db.StateStorage.Single().value);
            using (var db = new WalletContext()) Assert.Equal(1.5m, db.BlockchainTransactions.Single().amount);
            using (var db = new StorageContext()) Assert.Equal("Oracle", db.Oracles.Single().name);

            // wallet transactions are unique by hash, in the wallet file alone
            using (var db = new WalletContext())
            {
                db.BlockchainTransactions.Add(new BlockchainTransaction { txId = "0x1", network = Net });
                // A second row with the same txId breaks the unique hash index when saved.
                Assert.Throws<DbUpdateException>(() => db.SaveChanges());
            }
            // The storage context's model has no BlockchainTransaction entity, so those rows live
            // only in the wallet database.
            using (var db = new StorageContext()) Assert.Null(db.Model.FindEntityType(typeof(BlockchainTransaction)));
        }

        [Fact]
        public void FilterEventsStartedNotEndedReturnsOnlyRunningEvents()
        {
            var services = TempDatabases.Services();
            var oracle = Oracle("0xo");
            var subcategory = Subcategory(oracle, "GB");
            // Five events around Now. Only "running" and "no subcategory" have started, have not
            // ended, and are not cancelled.
            TempDatabases.Add(Event(oracle, subcategory, 1, "running", Now - 600, Now + 3600),
                Event(oracle, subcategory, 2, "upcoming", Now + 3600, Now + 7200),
                Event(oracle, subcategory, 3, "ended", Now - 7200, Now - 600),
                Event(oracle, subcategory, 4, "cancelled", Now - 600, Now + 3600, cancelled: true),
                Event(oracle, null, 5, "no subcategory", Now - 600, Now + 3600));

            var events = services.GetService<IOraclesRepository>().filterEvents(new List<ulong>(), null, null, null, new List<ulong>(),
                new List<OracleCategory>(), new List<string>(), oracle, EventsFilter.StartedNotEnded);

            // Sorted by title, because the query's order is not part of the test.
            Assert.Equal(new[] { "no subcategory", "running" }, events.Select(e => e.title).OrderBy(t => t));

            // a country filter leaves out the event without a subcategory
            events = services.GetService<IOraclesRepository>().filterEvents(new List<ulong>(), null, null, null, new List<ulong>(),
                new List<OracleCategory>(), new List<string> { "GB" }, oracle, EventsFilter.StartedNotEnded);
            // The country comes from the subcategory, so the event without one drops out once a
            // country is given.
            Assert.Equal(new[] { "running" }, events.Select(e => e.title));
        }

        [Fact]
        public void StateOfAMissingKeyIsEmpty()
        {
            var state = TempDatabases.Services().GetService<IStateRepository>();
            state.setState(new StateStorage { key = "set", value = "1" });

            Assert.Equal("1", state.getStateForKey("set"));
            // A missing key gives an empty string rather than null.
            Assert.Equal("", state.getStateForKey("missing"));
        }

        [Fact]
        public void HousesLastVersionLeavesOutReplacedHouses()
        {
            var services = TempDatabases.Services();
            var oracle = Oracle("0xo");
            // 0xold names 0xnew as its newHouseAddress, so only 0xnew and 0xother are expected to
            // remain.
            TempDatabases.Add(House("0xold", oracle, "0xnew"), House("0xnew", oracle), House("0xother", oracle));

            var houses = services.GetService<IHousesRepository>().getHousesLastVersion();

            Assert.Equal(new[] { "0xnew", "0xother" }, houses.Select(h => h.address).OrderBy(a => a));
        }

        [Fact]
        public void BetTransactionsFilteredByCountry()
        {
            var services = TempDatabases.Services();
            var oracle = Oracle("0xo");
            var house = House("0xh", oracle);
            var rows = new List<object>();
            // One bet per country, with remoteIds 1 and 2 taken from rows.Count before each row is
            // added.
            foreach (var country in new[] { "GB", "ES" })
            {
                var output = new OracleEventOutput { title = "Winner", possibleResults = new List<string> { "A", "B" },
                    oracleEvent = Event(oracle, Subcategory(oracle, country), (uint)rows.Count + 1, country, Now + 3600, Now + 7200) };
                var bet = new Bet { remoteId = (uint)rows.Count + 1, network = Net, oracleAddress = oracle.address, houseAddress = house.address, house = house, output = output, betType = BetType.poolbet };
                // The txid carries the country, so the result shows which bet matched.
                rows.Add(new BetTransaction { txid = "0x" + country, network = Net, houseAddress = house.address, address = "0xw", betEvent = BetEvent.placeBet, amount = 1, transactionState = TransactionState.succeeded, createdTimestamp = Now, bet = bet });
            }
            TempDatabases.Add(rows.ToArray());

            // The query is filtered by house address and by country "GB", with a page size of 50.
            var transactions = services.GetService<IHousesRepository>().getBetTransactions(null, 50, house.address, null, null, null,
                new List<ulong>(), new List<OracleCategory>(), new List<string> { "GB" });

            Assert.Equal(new[] { "0xGB" }, transactions.Select(t => t.txid));
        }

        [Fact]
        public async Task StuckTransactionSearchTakesOnlyOldUnconfirmedOnes()
        {
            var wallets = TempDatabases.Services().GetService<IWalletsRepository>();
            // a transaction the stand-in chain has mined, so the chain side of the cancel has nothing to replace
            var account = "0x1df62f291b2e969fb0849d99d9ce41e2f137006e";
            // Sent from this account with eth_sendTransaction, which needs the node to sign for
            // it.
            var mined = (string)await ProgramFixture.Rpc("eth_sendTransaction", new { from = account, to = account, value = "0x0" });
            // Waits for a receipt, so the transaction is mined before the cancel runs.
            await ProgramFixture.Eventually(async () => (await ProgramFixture.Rpc("eth_getTransactionReceipt", mined)).HasValues);
            using (var db = new WalletContext())
            {
                // Two hours old, so it counts as stuck. The row below uses Now and is too recent.
                db.BlockchainTransactions.Add(new BlockchainTransaction { txId = mined, network = Net, requestTimeStamp = Now - 7200, timeStamp = Now - 7200 });
                db.BlockchainTransactions.Add(new BlockchainTransaction { txId = "0xrecent", network = Net, requestTimeStamp = Now, timeStamp = Now });
                db.SaveChanges();
            }

            wallets.cancelStuckPendingTransaction("");

            // Only the old row is removed; the recent one stays.
            using (var db = new WalletContext()) Assert.Equal(new[] { "0xrecent" }, db.BlockchainTransactions.Select(t => t.txId));
            // With no old unconfirmed row left, a second call throws instead of doing nothing.
            Assert.Equal("Not stuck transaction found", Assert.Throws<Exception>(() => wallets.cancelStuckPendingTransaction("")).Message);
        }

        [Fact]
        public void OracleCountriesGroupSubcategories()
        {
            var services = TempDatabases.Services();
            var oracle = Oracle("0xo");
            // GB has one hidden and one visible subcategory, while ES has only a hidden one.
            TempDatabases.Add(Subcategory(oracle, "GB", hidden: true), Subcategory(oracle, "GB"), Subcategory(oracle, "ES", hidden: true));

            var countries = services.GetService<IOraclesRepository>().getOracleCountries(oracle);

            // A country is expected to be hidden only when all of its subcategories are hidden,
            // and codes are shown with their names.
            Assert.Equal(new[] { "ES Spain True", "GB United Kingdom False" }, countries.Select(c => c.code + " " + c.name + " " + c.hidden).OrderBy(s => s));
        }
    }
}
