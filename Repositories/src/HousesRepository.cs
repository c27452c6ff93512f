/*
 * Reads and writes betting Houses, Bets and oracle events for the current blockchain network,
 * combining database rows with contract calls made through EthLib and publishing through IpfsLib.
 * Player actions such as placeBet, callBet, increaseWager, removeBet, refuteBet, settleBet and the
 * two votes first check stored state. They then send a contract call through executeHouseMethod or
 * executeTrackerMethod and store a pending BetTransaction keyed by its txid. The sync methods
 * (updateHouses, updateBets, updateOutputs, getEventsForBet, fixBrokenBets) write chain data into
 * the same tables, and updateBets turns a matching pending row into a succeeded one. An
 * IMemoryCache shared by all methods holds the bet list, the selected House and the vote-open
 * flags; writers remove those keys so the next read reloads from the database.
 */
using Ethereum;
using Ethereum.ContractParameters;
using Framework;
using Ipfs;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Models;
using Models.Enums;
using Models.ViewModels;
using Nethereum.Util;
using Nethereum.Web3;
using SQLite;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Repositories
{
    /// <summary>
    /// Each method opens its own short-lived StorageContext or WalletContext, so entities returned
    /// to callers are detached; the only state kept between calls is the injected services and the
    /// memory cache.
    /// </summary>
    public class HousesRepository : IHousesRepository
    {
        /// <summary>
        /// Used for the save retry warnings and for the sync progress messages written with event
        /// id 5000.
        /// </summary>
        ILogger<HousesRepository> _logger;
        /// <summary>
        /// Source of the active network settings (network name, crypto, parallelism cap, sync
        /// counters), the session wallet and all contract calls; most queries here filter on its
        /// network name.
        /// </summary>
        EthLib _ethLib { get; set; }
        IpfsLib _ipfsLib { get; set; }
        /// <summary>
        /// Shared cache whose keys embed the network name: bets_, SelectedHouse_, upVoteOpen_,
        /// downVoteOpen_ and the Events key that updateOutputs evicts.
        /// </summary>
        IMemoryCache _cache;

        public HousesRepository(EthLib ethLib, IpfsLib ipfsLib, ILogger<HousesRepository> logger, IMemoryCache memoryCache)
        {
            _ethLib = ethLib;
            _ipfsLib = ipfsLib;
            _logger = logger;
            _cache = memoryCache;
        }

        /// <summary>
        /// Brings House data on previous address/version
        /// </summary>
        /// <param name="houseAddress">House address</param>
        /// <returns><see cref="HouseData"/></returns>
        HouseData getOlderVersion(string houseAddress)
        {
            // Finds the House whose newHouseAddress is this address, that is, the version this one
            // replaced; only versions from 102 on this network are considered, and the result is
            // null when there is none.
            using (var c = new StorageContext())
                return c.Houses.Include(or => or.oracle).Where(u => u.version >= 102 && u.network == _ethLib.blockchainNetwork.network 
                                                                    && u.newHouseAddress == houseAddress)
                .FirstOrDefault();
        }

        /// <summary>
        /// Brings House data on next address/version
        /// </summary>
        /// <param name="houseAddress">House address</param>
        /// <returns><see cref="HouseData"/></returns>
        HouseData getNewerVersion(string houseAddress)
        {
            // Matches on the row's own address, so a caller passes the newHouseAddress of the
            // version it holds to step forward one version; null when no row has that address.
            using (var c = new StorageContext())
                return c.Houses.Include(or => or.oracle).Where(u => u.version >= 102 && u.network == _ethLib.blockchainNetwork.network 
                                                                    && u.address == houseAddress)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns the given House, then all its predecessors ending with the oldest, then all its
        /// successors in order. Example: with A replaced by B and B by C, calling it with B yields
        /// [B, A, C]. The first loop finds A because A.newHouseAddress is B, then finds nothing for
        /// A. The second loop looks up B.newHouseAddress, finds C, and stops at C.newHouseAddress.
        /// Each step runs its own query in a new context.
        /// </summary>
        public List<HouseData> getHouseVersions(HouseData houseData)
        {
            var versions = new List<HouseData>();
            versions.Add(houseData);
            string currentHouseAddress = houseData.address;
            do
            {
                var oldVersion = getOlderVersion(currentHouseAddress);
                if (oldVersion == null)
                    break;
                versions.Add(oldVersion);
                currentHouseAddress = oldVersion.address;
            } while (true);
            // Newer versions are followed from houseData.newHouseAddress; when that is null or
            // empty, getNewerVersion finds no row and this loop ends at once.
            currentHouseAddress = houseData.newHouseAddress;
            do
            {
                var newVersion = getNewerVersion(currentHouseAddress);
                if (newVersion == null)
                    break;
                versions.Add(newVersion);
                currentHouseAddress = newVersion.newHouseAddress;
            } while (true);
            // Every version, the input included, gets the input's current vote totals;
            // updateHouseData adds the per-version votes to the input only after this copy, so the
            // other versions keep the earlier totals.
            versions.ForEach(u =>
                {
                    u.totalDownVotes = houseData.totalDownVotes;
                    u.totalUpVotes = houseData.totalUpVotes;
                }
            );
            return versions;
        }

        /// <summary>
        /// Returns the player's balance for one House. Only bets this wallet touched count, and a
        /// bet is excluded once the wallet has a settleWinnedBet, removeBet or settleCancelledBet on it.
        /// </summary>
        public UserHouseBalance getHouseBalance(HouseData houseData, Wallet wallet)
        {
            // Bets are selected by the session wallet held in _ethLib, not by wallet.address; the
            // wallet argument only supplies the balance for Houses of version 104 and later.
            using (var c = new StorageContext())
            {
                var bets = c.Bets.Include(h => h.house).Include(tr => tr.transactions).Include(ev => ev.output).Include(b => b.output.oracleEvent)
                    .Where(u => !u.isDeleted
                                && u.network == _ethLib.blockchainNetwork.network
                                && u.houseAddress == houseData.address
                                && u.transactions.Any(i => i.address == _ethLib.wallet.address)
                                && !u.transactions.Any(i => i.address == _ethLib.wallet.address && (i.betEvent == BetEvent.settleWinnedBet || i.betEvent == BetEvent.removeBet || i.betEvent == BetEvent.settleCancelledBet))
                                )
                                .ToList();
                // updateCalculatedValues fills uiBetState and the other derived fields for the
                // session wallet, and it must run before the state filter below, which reads
                // uiBetState; at most maxDegreeOfParallelism bets are processed at once.
                Parallel.ForEach(bets, new ParallelOptions() { MaxDegreeOfParallelism = _ethLib.blockchainNetwork.maxDegreeOfParallelism }, u =>
                {
                    u.updateCalculatedValues(_ethLib.wallet.address, _ethLib.blockchainNetwork.crypto);
                });
                // Bets in the listed states are left out of both sums, and the transactions of the
                // remaining bets are flattened into one sequence that each sum enumerates again.
                var transactions = bets.Where(u => u.uiBetState != UIBetState.nonpoolbetclosed && u.uiBetState != UIBetState.openpendingraisebet && u.uiBetState != UIBetState.payableplayedwon
                                                    && u.uiBetState != UIBetState.pendingplayedoutcomerefuted && u.uiBetState != UIBetState.pendingsettledcancelbetcancelledfromplayer
                                                    && u.uiBetState != UIBetState.playedwon && u.uiBetState != UIBetState.pendingsettledwon && u.uiBetState != UIBetState.closedeventcancelled).SelectMany(tr => tr.transactions);
                // Pending amounts are stakes this wallet sent (placeBet, callBet, increaseWager) that
                // are not yet mined, so they are subtracted from the spendable balance.
                var pendingBalance = transactions.Where(u => u.transactionState == TransactionState.pending && u.address == _ethLib.wallet.address 
                                                        && (u.betEvent == BetEvent.callBet || u.betEvent == BetEvent.placeBet || u.betEvent == BetEvent.increaseWager)).Select(u => u.amount)
                .Sum();
                // Stakes from this wallet that are already mined; together with the pending ones
                // they form pendingBetsBalance.
                var mined = transactions.Where(u => u.transactionState == TransactionState.succeeded && u.address == _ethLib.wallet.address 
                                                && (u.betEvent == BetEvent.callBet || u.betEvent == BetEvent.placeBet || u.betEvent == BetEvent.increaseWager)).Select(u => u.amount)
                .Sum();
                var houseBalance = _ethLib.getUserHouseBalance(houseData.address, _ethLib.wallet.address);
                // Before version 104 the spendable amount is the on-chain House balance less
                // pending stakes, e.g. 10 - 2 = 8. From 104 on it is the wallet's own balance less
                // pending stakes, e.g. 5 - 2 = 3, since callBet and placeBet then send the wager
                // as the call's value. With 4 mined and 2 pending, pendingBetsBalance is 6.
                return new UserHouseBalance
                {
                    crypto = _ethLib.blockchainNetwork.crypto,
                    houseBalance = houseBalance,
                    houseBalanceInternal = houseData.version < 104 ? houseBalance - pendingBalance : wallet.balance - pendingBalance,
                    pendingBetsBalance = mined + pendingBalance,
                };
            }
        }

        /// <summary>
        /// Gets the bets of a player in a House
        /// </summary>
        /// <param name="houseAddress">House Address</param>
        /// <param name="walletAddress">Player's wallet address</param>
        /// <returns>A list with a Tuple of <see cref="Bet"/> object which represents info regarding the Bet,
        /// <see cref="bool"/> called flag, <see cref="bool"/> if created by the player, <see cref="bool"/> if removed,
        /// <see cref="bool"/> if called by the player</returns>
        public List<PlayerBetStat> getPlayerBets(string houseAddress, string walletAddress)
        {
            // Unlike getHouseBalance, the wallet is the walletAddress argument and bets stay in
            // the list after settlement or removal; EthLib then turns each bet into a
            // PlayerBetStat.
            using (var c = new StorageContext())
            {
                var bets = c.Bets.Include(h => h.house).Include(tr => tr.transactions).Include(ev => ev.output).Include(b => b.output.oracleEvent)
                    .Where(u => !u.isDeleted 
                                && u.network == _ethLib.blockchainNetwork.network
                                && u.houseAddress == houseAddress 
                                && u.transactions.Any(i => i.address == walletAddress)).ToList();
                Parallel.ForEach(bets, u =>
                {
                    u.updateCalculatedValues(walletAddress, _ethLib.blockchainNetwork.crypto);
                });
                return _ethLib.getPlayerBetsInfo(bets, walletAddress);
            }
        }

        /// <summary>
        /// Gets the latest transactions per bet
        /// </summary>
        /// <param name="limit">How many records to be returned</param>
        /// <param name="houseAddress">The House that the transactions are placed</param>
        /// <param name="walletAddress">The Player that is associated with the transactions</param>
        /// <returns>A list of <see cref="BetTransaction"/></returns>
        public List<BetTransaction> getBetTransactions(uint? betId, int limit, string houseAddress, string walletAddress, DateTime? fromDateTime, DateTime? toDateTime, List<ulong> subCategories, List<OracleCategory> categories, List<string> countries)
        {

            // A null entry in countries is turned into one empty-string entry, which changes the
            // caller's list; e.g. ["X", null, null] becomes ["X", ""]. countries, categories and
            // subCategories must not be null, because Count is read on each.
            if (countries.Where(u => u == null).Count() > 0)
            {
                countries.RemoveAll(u => u == null);
                countries.Add("");
            }
            // The date bounds are converted to epoch values because createdTimestamp is compared
            // in that form; both bounds are inclusive.
            long? fromDateTimeStamp = null;
            long? toDateTimeStamp = null;
            if (fromDateTime.HasValue)
                fromDateTimeStamp = Utils.convertToEpoch(fromDateTime.Value);
            if (toDateTime.HasValue)
                toDateTimeStamp = Utils.convertToEpoch(toDateTime.Value);

            using (var c = new StorageContext())
            {
                // Pending rows are never returned; every other filter is skipped when its argument
                // is null, empty or without a value.
                var betTransactions = c.BetTransactions.Include(b => b.bet).Include(b => b.bet.output).Include(b => b.bet.output.oracleEvent).Where(u =>
                u.network == _ethLib.blockchainNetwork.network
                && u.transactionState != TransactionState.pending
                && (string.IsNullOrEmpty(houseAddress) || u.houseAddress == houseAddress)
                && (string.IsNullOrEmpty(walletAddress) || u.address == walletAddress)
                && (!betId.HasValue || u.bet.id == betId)
                && (subCategories.Count == 0 || subCategories.Contains(u.bet.output.oracleEvent.subcategoryId))
                && (categories.Count == 0 || categories.Contains(u.bet.output.oracleEvent.oracleCategory))
                && (countries.Count == 0 || countries.Contains(u.bet.output.oracleEvent.oracleSubcategory.country))
                && (!fromDateTime.HasValue || u.createdTimestamp >= fromDateTimeStamp.Value)
                && (!toDateTime.HasValue || u.createdTimestamp <= toDateTimeStamp.Value)
                ).ToList();

                // Copies the event and bet type from the loaded bet onto each transaction so the
                // caller gets them without going through the bet.
                Parallel.ForEach(betTransactions, u =>
                {
                    u.oracleEvent = u.bet.output.oracleEvent;
                    u.betType = u.bet.betType;
                });

                // All matches are loaded before sorting: newest createdTimestamp first, equal
                // timestamps ordered by event title, then the first limit rows are kept; a limit
                // of 0 returns an empty list.
                return betTransactions.OrderByDescending(u => u.createdTimestamp).ThenBy(u => u.oracleEvent.title).Take(limit).ToList();
            }
        }

        /// <summary>
        /// Returns the filtered Bets
        /// </summary>
        /// <param name="betIds">The unique Id/Ids of the Bet</param>
        /// <param name="eventIds">The unique Id/Ids of the OracleEvent associated with the Bet</param>
        /// <param name="remoteIds">The unique Remote Id/Ids of the Bet</param>
        /// <param name="isCreatedByUser">True: session user is same as creator, False: session user is not same as creator</param>
        /// <param name="isRemoved">True: Bet is removed, False: Bet isn't removed</param>
        /// <param name="isRefuted">True: Bet is Refuted, False: Bet isn't Refuted</param>
        /// <param name="playerHasBet">True: session user has at least one Bet, False: session user hasn't placed any bet</param>
        /// <param name="isOpenForBet">Whether it's Open for Bets, null: Don't take into account</param>
        /// <param name="isSettled">Whether the Bet is settled</param>
        /// <param name="hasOutput">Whether it has selected output</param>
        /// <param name="isPayable">Whether it passed freeze time</param>
        /// <param name="isPending">Whether there are pending blockhain transactions</param>
        /// <param name="houseAddress">The House that the Bet belongs</param>
        /// <param name="walletAddress">Session user's address</param>
        /// <returns></returns>
        public List<Bet> filterBets(List<ulong> betIds, List<ulong> eventIds, List<uint> remoteIds, bool? isCreatedByUser, bool? isRemoved, bool? isRefuted, bool? playerHasBet, bool? isOpenForBet, bool? isSettled, bool? hasOutput, bool? isPayable, bool? isPending, UIBetState? uiBetState, string houseAddress, string walletAddress)
        {
            // All non-deleted bets of the network are loaded once with house, transactions, output
            // and event, cached for 60 minutes and then filtered in memory; updatePendingBets,
            // placeBet and updateBets remove this key so new transactions show up.
            List<Bet> bets = _cache.Get<List<Bet>>(key: $"bets_{_ethLib.blockchainNetwork.network}");
            if (bets == null)
            {
                using (var c = new StorageContext())
                    bets = c.Bets.Include(h => h.house).Include(tr => tr.transactions).Include(ev => ev.output).Include(b => b.output.oracleEvent).Where(u => u.network == _ethLib.blockchainNetwork.network && !u.isDeleted).ToList();
                _cache.Set($"bets_{_ethLib.blockchainNetwork.network}", bets, DateTime.Now.AddMinutes(60));
            }

            // betIds and remoteIds must not be null and match everything when empty, while
            // eventIds matches everything only when null, so an empty eventIds list matches no
            // bet. For hasOutput, take a bet that is not cancelled, whose event is not cancelled,
            // that is before freeze or has an outcome, and whose outcome, if set, some player
            // forecast. Such a bet yields whether this wallet forecast that outcome, and every
            // other bet yields true. Example: outcome 2 forecast by another wallet while this
            // wallet chose 1 yields false. isPending counts pending transactions from any address.
            bets = bets.Where(u => (string.IsNullOrEmpty(houseAddress) || u.houseAddress == houseAddress)
                                && (betIds.Count == 0 || betIds.IndexOf(u.id) > -1)
                                && (remoteIds.Count == 0 || remoteIds.IndexOf(u.remoteId) > -1)
                                && (eventIds == null || eventIds.IndexOf(u.eventId) > -1)
                                && (!isRemoved.HasValue || (u.transactions.Any(k => k.betEvent == BetEvent.removeBet) == isRemoved.Value))
                                && (!isCreatedByUser.HasValue || (u.transactions.Any(k => k.betEvent == BetEvent.placeBet && k.address == walletAddress) == isCreatedByUser.Value))
                                && (!isRefuted.HasValue || (u.transactions.Any(k => k.betEvent == BetEvent.refuteBet) == isRefuted.Value))
                                && (!playerHasBet.HasValue || (u.transactions.Any(k => k.address == walletAddress && (k.betEvent == BetEvent.placeBet || k.betEvent == BetEvent.callBet)) == playerHasBet.Value))
                                && (!isSettled.HasValue || (u.transactions.Any(k => k.address == walletAddress && (k.betEvent == BetEvent.settleWinnedBet || k.betEvent == BetEvent.settleCancelledBet)) == isSettled.Value))
                                && (!hasOutput.HasValue || (((!u.isCancelled && !u.output.oracleEvent.isCancelled && (u.output.oracleEvent.freezeDateTime >= DateTime.UtcNow || u.output.eventOutcome.HasValue)) && (!u.output.eventOutcome.HasValue || u.transactions.Any(k => (k.betEvent == BetEvent.callBet || k.betEvent == BetEvent.placeBet) && k.forecast == u.output.eventOutcome.Value)))
                                    ? (u.output.eventOutcome.HasValue && u.transactions.Any(k => (k.betEvent == BetEvent.callBet || k.betEvent == BetEvent.placeBet) && k.address == walletAddress && k.forecast == u.output.eventOutcome.Value))
                                    : true) == hasOutput.Value)
                                && (!isPayable.HasValue || (((u.output.oracleEvent.freezeDateTime <= DateTime.UtcNow && u.freezeDateTime <= DateTime.UtcNow)) == isPayable.Value))
                                && (!isPending.HasValue || u.transactions.Any(k => k.transactionState == TransactionState.pending) == isPending.Value)
                                ).ToList();

            // With playerHasBet true the latest event start comes first; otherwise the event
            // closing soonest comes first; equal times are ordered by event title.
            if (playerHasBet.HasValue && playerHasBet.Value)
                bets = bets.OrderByDescending(u => u.output.oracleEvent.startTimestamp).ThenBy(u => u.output.oracleEvent.title).ToList();
            else
                bets = bets.OrderBy(u => u.output.oracleEvent.closeTimestamp).ThenBy(u => u.output.oracleEvent.title).ToList();

            // The Bet objects here are the cached instances, so the derived values for
            // walletAddress are written onto the cached bets; isOpenForBet and uiBetState are
            // filtered only afterwards because they depend on these values.
            Parallel.ForEach(bets, u =>
            {
                u.updateCalculatedValues(walletAddress, _ethLib.blockchainNetwork.crypto);
            });

            if (isOpenForBet.HasValue)
                bets = bets.Where(u => u.isOpenForBet == isOpenForBet.Value).ToList();
            if (uiBetState.HasValue)
                bets = bets.Where(u => u.uiBetState == uiBetState.Value).ToList();
            return bets;

        }


        /// <summary>
        /// Returns the oracle of the selected House, or null when no House can be selected.
        /// </summary>
        public OracleData getSelectedOracleByHouse()
        {
            var house = getSelectedHouse();
            if (house == null)
                return null;
            return house.oracle;
        }

        /// <summary>
        /// Get the House which should be the active one
        /// After selection of new House it will be updated the latest OTs (House address, Oracle address) from the blockchain
        /// After that a new synchronization is trigerred
        /// </summary>
        /// <param name="address">House address</param>
        /// <returns><see cref="HouseData"/></returns>
        public HouseData selectHouse(string address)
        {
            // Selecting a House removes every stored BlockchainTransaction in the wallet database,
            // since RemoveRange is given the whole set with no network filter.
            using (var c = new WalletContext())
            {

                c.BlockchainTransactions.RemoveRange(c.BlockchainTransactions);
                c.SaveChanges();
            }
            using (var c = new StorageContext())
            {
                // Each ForEachAsync is waited for, so both flag changes are applied before
                // SaveChanges below runs; the order of the two statements matters because the
                // second one must win for the chosen address.
                c.Houses.Where(u => u.version >= 102 && u.network == _ethLib.blockchainNetwork.network).ForEachAsync(s => s.isSelected = false).Wait();
                c.Houses.Where(u => u.version >= 102 && u.network == _ethLib.blockchainNetwork.network && u.address == address).ForEachAsync(s => s.isSelected = true).Wait();

                // When a sync block row exists, sync restarts from startSyncBlock both in memory
                // and in that row, marked as resync at 0 percent; without such a row only the
                // isSelected flags are saved.
                var lastBlock = c.Blocks.Where(u => u.network == _ethLib.blockchainNetwork.network).FirstOrDefault();
                if (lastBlock != null)
                {
                    _ethLib.blockchainNetwork.lastSyncedBlock = _ethLib.blockchainNetwork.startSyncBlock;
                    _ethLib.blockchainNetwork.outOfSync = true;
                    _ethLib.blockchainNetwork.syncPercent = 0;
                    _ethLib.blockchainNetwork.syncType = SyncType.resync;
                    lastBlock.block = _ethLib.blockchainNetwork.startSyncBlock;
                    lastBlock.syncType = SyncType.resync;
                    c.Blocks.Update(lastBlock);
                }
                c.SaveChanges();

                // After a 3 second wait the cached selection is dropped so getSelectedHouse reads
                // the new flag. If the address matches no row, or matches a House above version
                // 105, getSelectedHouse finds no flagged House it accepts, so it picks and flags
                // one by ranking instead.
                Task.Delay(TimeSpan.FromSeconds(3)).Wait();
                _cache.Remove($"SelectedHouse_{_ethLib.blockchainNetwork.network}");
                return getSelectedHouse();
            }
        }

        /// <summary>
        /// Unselects the current House and subsequently removes ot transactions
        /// </summary>
        /// <returns><see cref="HouseData"/></returns>
        public HouseData unselectHouse()
        {
            // Clears all stored BlockchainTransactions, as selectHouse does.
            using (var c = new WalletContext())
            {
                c.BlockchainTransactions.RemoveRange(c.BlockchainTransactions);
                c.SaveChanges();
            }
            using (var c = new StorageContext())
            {
                // ForEachAsync is waited for, so the cleared flags are saved by the SaveChanges
                // call that follows.
                c.Houses.Where(u => u.version >= 102 && u.network == _ethLib.blockchainNetwork.network).ForEachAsync(s => s.isSelected = false).Wait();
                // Sync is reset to startSyncBlock in the same way as in selectHouse.
                var lastBlock = c.Blocks.Where(u => u.network == _ethLib.blockchainNetwork.network).FirstOrDefault();
                if (lastBlock != null)
                {
                    _ethLib.blockchainNetwork.lastSyncedBlock = _ethLib.blockchainNetwork.startSyncBlock;
                    _ethLib.blockchainNetwork.outOfSync = true;
                    _ethLib.blockchainNetwork.syncPercent = 0;
                    _ethLib.blockchainNetwork.syncType = SyncType.resync;
                    lastBlock.block = _ethLib.blockchainNetwork.startSyncBlock;
                    lastBlock.syncType = SyncType.resync;
                    c.Blocks.Update(lastBlock);
                }
                c.SaveChanges();
                Task.Delay(TimeSpan.FromSeconds(3)).Wait();
                _cache.Remove($"SelectedHouse_{_ethLib.blockchainNetwork.network}");

                // With every flag cleared and the cache entry gone, getSelectedHouse ranks the
                // latest House versions and flags the best one. This therefore returns a newly
                // chosen House, or null when no House qualifies.
                return getSelectedHouse();
            }
        }

        /// <summary>
        /// Will pull a random tracker address which should be used in order to upvote or downvote a selected house
        /// </summary>
        /// <param name="houseData"></param>
        /// <param name="walletAddress"></param>
        /// <param name="isUpVote"></param>
        /// <returns></returns>
        TrackerData getOptimalForVoteTracker(HouseData houseData, string walletAddress, bool isUpVote)
        {
            // Returns null when houseData is null or when walletAddress has no placeBet or callBet
            // transaction in this House; that check has no network filter.
            if (houseData == null)
                return null;
            var trackers = new List<TrackerHouse>();
            using (var c = new StorageContext())
            {

                var playerHasBetInHouse = c.BetTransactions.Where(u => u.houseAddress == houseData.address && u.address == walletAddress && (u.betEvent == BetEvent.placeBet || u.betEvent == BetEvent.callBet)).Count() > 0;
                if (!playerHasBetInHouse)
                    return null;

                // Only active trackers of this House are loaded, each with its tracker row.
                trackers = c.TrackerHouses.Where(u => u.houseAddress == houseData.address && u.isActive).Include(i => i.tracker).ToList();

            }
            // playerHasVoted is called for each tracker, at most maxDegreeOfParallelism at a time,
            // before hasAlreadyVoted is read below.
            Parallel.ForEach(trackers, new ParallelOptions() { MaxDegreeOfParallelism = _ethLib.blockchainNetwork.maxDegreeOfParallelism }, u =>
            {
                _ethLib.playerHasVoted(u, walletAddress, isUpVote);
            });
            // Among trackers this wallet has not voted on, the one with the fewest up plus down
            // votes wins; e.g. trackers with 5 and 2 votes give the one with 2. null when every
            // tracker has been voted on or none is active.
            return trackers.Where(u => !u.hasAlreadyVoted).OrderBy(v => v.upVotes + v.downVotes).Select(t => t.tracker).FirstOrDefault();
        }

        /// <summary>
        /// Caches for one day whether a tracker is still open for an up vote by this wallet on the
        /// selected House; updateBets removes the key for the session wallet when new transactions
        /// arrive.
        /// </summary>
        public bool upVoteOpen(string walletAddress)
        {
            var house = getSelectedHouse();
            bool? res = _cache.Get<bool?>(key: $"upVoteOpen_{walletAddress}_{house.address}_{_ethLib.blockchainNetwork.network}");
            if (!res.HasValue)
            {
                res = getOptimalForVoteTracker(house, walletAddress, true) != null;
                _cache.Set($"upVoteOpen_{walletAddress}_{house.address}_{_ethLib.blockchainNetwork.network}", res, DateTime.Now.AddDays(1));
            }
            return res.Value;
        }


        /// <summary>
        /// Same as upVoteOpen, with a separate cache key for down votes.
        /// </summary>
        public bool downVoteOpen(string walletAddress)
        {
            var house = getSelectedHouse();
            bool? res = _cache.Get<bool?>(key: $"downVoteOpen_{walletAddress}_{house.address}_{_ethLib.blockchainNetwork.network}");
            if (!res.HasValue)
            {
                res = getOptimalForVoteTracker(house, walletAddress, false) != null;
                _cache.Set($"downVoteOpen_{walletAddress}_{house.address}_{_ethLib.blockchainNetwork.network}", res, DateTime.Now.AddDays(1));
            }
            return res.Value;
        }

        /// <summary>
        /// With calcNetFeeOnly the fee from EthLib is checked against the wallet balance and
        /// nothing is stored; otherwise the record built from EthLib's result is saved to the
        /// wallet database. Callers block on Result.
        /// </summary>
        private async Task<BlockchainTransaction> executeHouseMethod(HouseData houseData, string houseMethod, Wallet wallet, object[] input, bool calcNetFeeOnly, TransactionType transactionType, decimal? value)
        {
            using (var db = new WalletContext())
            {
                var result = _ethLib.executeHouseMethod(wallet, houseMethod, houseData, input, calcNetFeeOnly, value);
                if (calcNetFeeOnly)
                {
                    // The balance test compares the fee alone and runs only when estimating.
                    if (wallet.balance < result.networkFee)
                        throw new Exception("Insufficient balance. Please make a deposit to your wallet address.");
                }
                // amount is the value sent with the call, or 0 when value is null; for Houses
                // below 104 the wager travels inside input in wei, so the record shows 0.
                var transaction = new BlockchainTransaction
                {
                    amount = value ?? 0,
                    from = wallet.address,
                    networkFee = result.networkFee,
                    to = houseData.address,
                    transactionType = transactionType,
                    txId = result.txId,
                    network = _ethLib.blockchainNetwork.network,
                    crypto = _ethLib.blockchainNetwork.crypto,
                    networkFeeInUSD = result.networkFeeInUSD,
                    requestTimeStamp = Utils.convertToEpoch(DateTime.UtcNow),
                };


                if (!calcNetFeeOnly)
                {
                    db.BlockchainTransactions.Add(transaction);
                    // Up to four save attempts are made on the same context, 5 seconds apart, each
                    // failure logged; the fourth failure propagates to the caller.
                    try
                    {
                        db.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning(e.ToString());
                        // Awaiting the empty continuation only waits out the 5 second delay.
                        await Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(tsk =>
                        {
                        });
                        try
                        {
                            db.SaveChanges();
                        }
                        catch (Exception e2)
                        {
                            _logger.LogWarning(e2.ToString());
                            await Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(tsk =>
                            {
                            });
                            try
                            {
                                db.SaveChanges();
                            }
                            catch (Exception e3)
                            {
                                _logger.LogWarning(e3.ToString());
                                await Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(tsk =>
                                {
                                });
                                db.SaveChanges();
                            }
                        }
                    }
                }
                return transaction;
            }
        }

        /// <summary>
        /// The wallet address is lowercased for the tracker lookup, and the method name picks the
        /// transaction type: upVoteHouse, downVoteHouse, otherwise other. When no tracker is found,
        /// including when the wallet never bet in this House, it throws "Not Tracker available".
        /// </summary>
        private BlockchainTransaction executeTrackerMethod(HouseData houseData, string trackerMethod, Wallet wallet, object[] input, bool calcNetFeeOnly)
        {

            var tracker = getOptimalForVoteTracker(houseData, wallet.address.ToLower(), trackerMethod == "upVoteHouse");
            var transactionType = TransactionType.other;
            if (trackerMethod == "upVoteHouse")
                transactionType = TransactionType.upvote;
            else if (trackerMethod == "downVoteHouse")
                transactionType = TransactionType.downvote;

            if (tracker != null)
                using (var db = new WalletContext())
                {
                    // The call goes to the chosen tracker's address, while the stored record names
                    // the House as its target with an amount of 0.
                    var result = _ethLib.executeTrackerMethod(wallet, trackerMethod, tracker.address, input, calcNetFeeOnly);
                    if (calcNetFeeOnly)
                    {
                        if (wallet.balance < result.networkFee)
                            throw new Exception("Insufficient balance. Please make a deposit to your wallet address.");
                    }
                    var transaction = new BlockchainTransaction
                    {
                        amount = 0,
                        from = wallet.address,
                        networkFee = result.networkFee,
                        to = houseData.address,
                        transactionType = transactionType,
                        txId = result.txId,
                        network = _ethLib.blockchainNetwork.network,
                        crypto = _ethLib.blockchainNetwork.crypto,
                        requestTimeStamp = Utils.convertToEpoch(DateTime.UtcNow),
                        networkFeeInUSD = result.networkFeeInUSD,
                    };


                    // Unlike executeHouseMethod, the record is saved once with no retry.
                    if (!calcNetFeeOnly)
                    {
                        db.BlockchainTransactions.Add(transaction);
                        db.SaveChanges();
                    }

                    return transaction;
                }
            else
                throw new Exception("Not Tracker available");
        }

        /// <summary>
        /// Looks the output up by local id only, with no network filter, and includes its event;
        /// null when absent.
        /// </summary>
        OracleEventOutput getEventOutput(uint eventOutputId)
        {
            using (var c = new StorageContext())
            {
                return c.OracleEventsOutputs.Include(ev => ev.oracleEvent).Where(u => u.id == eventOutputId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Loads by local id with no network or isDeleted filter and computes the derived values
        /// for walletAddress; an unknown id returns null.
        /// </summary>
        public Bet getBet(uint betId, string walletAddress)
        {
            Bet bet;
            using (var c = new StorageContext())
                bet = c.Bets.Include(h => h.house).Include(tr => tr.transactions).Include(ev => ev.output).Include(b => b.output.oracleEvent).Include(h => h.house).Where(u => u.id == betId).FirstOrDefault();
            if (bet != null)
                bet.updateCalculatedValues(walletAddress, _ethLib.blockchainNetwork.crypto);
            return bet;
        }

        /// <summary>
        /// The StorageContext opened here is not used; the data comes from getBet. It returns null
        /// when no bet has that id.
        /// </summary>
        public PlayerBetStat getPlayerBet(uint betId, string walletAddress)
        {
            using (var c = new StorageContext())
            {

                var bet = getBet(betId, walletAddress);
                return bet == null ? null : _ethLib.getPlayerBetStat(bet, walletAddress);
            }
        }

        /// <summary>
        /// Works on the selected House, not the bet's own House; only the creator may remove a bet
        /// that is not cancelled and holds no stake from anyone else.
        /// </summary>
        public BlockchainTransaction removeBet(Wallet wallet, BetIdInput betIdInput, string placedByNickname)
        {
            var houseData = getSelectedHouse();
            if (houseData == null)
                throw new Exception("No House available");
            var bet = getPlayerBet(betIdInput.betId, wallet.address.ToLower());
            if (bet == null)
                throw new Exception("No Bet found");

            if (!bet.createdByPlayer)
                throw new Exception("You don't have the permission to remove this Bet");

            if (bet.bet.isCancelled)
                throw new Exception("Already cancelled");

            // Other players have bet when the bet's total count exceeds this player's count; e.g.
            // 3 against 3 allows removal, 3 against 2 refuses it.
            if (bet.bet.betTotalBets > bet.playerBetTotalBets)
                throw new Exception("Cannot remove, bet has been called by other player");

            // The contract arguments are the bet's remote id and the nickname; no value is sent.
            var blockchainTransaction = executeHouseMethod(houseData, "removeBet", wallet, new object[] { bet.bet.remoteId, placedByNickname }, betIdInput.calcNetFeeOnly, TransactionType.removeBet, null).Result;
            // A pending removeBet transaction is recorded locally; updateBets later marks it succeeded
            // when the chain event with the same txid arrives.
            if (!betIdInput.calcNetFeeOnly)
                updatePendingBets(betIdInput.betId, blockchainTransaction, BetEvent.removeBet, 0, wallet.address.ToLower(), 0, placedByNickname).Wait();

            return blockchainTransaction;
        }


        /// <summary>
        /// Refuting needs a stake from this player, no settlement, a set outcome, no earlier refute
        /// by the player, and a freeze time still ahead.
        /// </summary>
        public BlockchainTransaction refuteBet(Wallet wallet, BetIdInput betIdInput, string placedByNickname)
        {
            var houseData = getSelectedHouse();
            if (houseData == null)
                throw new Exception("No House available");
            var bet = getPlayerBet(betIdInput.betId, wallet.address.ToLower());
            if (bet == null)
                throw new Exception("No Bet found");

            if (bet.playerBetTotalAmount <= 0)
                throw new Exception("Player hasn't placed any bet");

            if (bet.playerBetSettled)
                throw new Exception("Already settled");

            if (!bet.bet.output.eventOutcome.HasValue)
                throw new Exception("Refute isn't allowed when no outcome has been set");

            // Below version 105 the event's freeze time applies; from 105 the bet's own
            // freezeDateTime is used, recomputed by updateCalculatedValues with wallet.address as
            // given.
            if (houseData.version < 105)
            {

                if (bet.bet.output.oracleEvent.freezeDateTime < DateTime.UtcNow)
                    throw new Exception("Refute isn't allowed when Event freeze has passed");
            }
            else
            {

                bet.bet.updateCalculatedValues(wallet.address, _ethLib.blockchainNetwork.crypto);
                if (bet.bet.freezeDateTime < DateTime.UtcNow)
                    throw new Exception("Refute isn't allowed when Event freeze has passed");
            }
            if (bet.playerBetRefuted)
                throw new Exception("Player has already refuted Bet");


            // The stored pending row has amount 0 and forecast 0, so only its event type tells it
            // apart.
            var blockchainTransaction = executeHouseMethod(houseData, "refuteBet", wallet, new object[] { bet.bet.remoteId, placedByNickname }, betIdInput.calcNetFeeOnly, TransactionType.refuteBet, null).Result;
            if (!betIdInput.calcNetFeeOnly)
                updatePendingBets(betIdInput.betId, blockchainTransaction, BetEvent.refuteBet, 0, wallet.address.ToLower(), 0, placedByNickname).Wait();

            return blockchainTransaction;
        }

        /// <summary>
        /// Settling needs a stake from this player that is not yet settled and a freeze time that
        /// has passed; the pending row is always stored as settleWinnedBet, also when the bet or
        /// event was cancelled.
        /// </summary>
        public BlockchainTransaction settleBet(Wallet wallet, BetIdInput betIdInput, string placedByNickname)
        {
            var houseData = getSelectedHouse();
            if (houseData == null)
                throw new Exception("No House available");
            var bet = getPlayerBet(betIdInput.betId, wallet.address.ToLower());
            if (bet == null)
                throw new Exception("No Bet found");

            if (bet.playerBetTotalAmount <= 0)
                throw new Exception("Player hasn't placed any bet");

            if (bet.playerBetSettled)
                throw new Exception("Already settled");

            if (houseData.version < 105)
            {

                // Once the freeze time has passed this test never throws: with an outcome set its
                // last term is false, and without one its negated first term is false. Before
                // freeze it throws this message for a bet with no outcome and no cancellation, and
                // the next test rejects every other case.
                if (!(bet.bet.output.oracleEvent.freezeDateTime <= DateTime.UtcNow && !bet.bet.output.isEventOutcomeSet) &&
                    !bet.bet.output.oracleEvent.isCancelled && !bet.bet.isCancelled && !bet.bet.output.isEventOutcomeSet)
                    throw new Exception("Bet/Event should be cancelled or have outcome");
                if (bet.bet.output.oracleEvent.freezeDateTime > DateTime.UtcNow)
                    throw new Exception("Bet payments are freezed");
            }
            else
            {
                // From version 105 the same two tests use the bet's own freeze time instead of the
                // event's.
                bet.bet.updateCalculatedValues(wallet.address, _ethLib.blockchainNetwork.crypto);
                if (!(bet.bet.freezeDateTime <= DateTime.UtcNow && !bet.bet.output.isEventOutcomeSet) &&
                    !bet.bet.output.oracleEvent.isCancelled && !bet.bet.isCancelled && !bet.bet.output.isEventOutcomeSet)
                    throw new Exception("Bet/Event should be cancelled or have outcome");
                if (bet.bet.freezeDateTime > DateTime.UtcNow)
                    throw new Exception("Bet payments are freezed");
            }

            var blockchainTransaction = executeHouseMethod(houseData, "settleBet", wallet, new object[] { bet.bet.remoteId, placedByNickname }, betIdInput.calcNetFeeOnly, TransactionType.settleBet, null).Result;
            if (!betIdInput.calcNetFeeOnly)
                updatePendingBets(betIdInput.betId, blockchainTransaction, BetEvent.settleWinnedBet, 0, wallet.address.ToLower(), 0, placedByNickname).Wait();

            return blockchainTransaction;
        }



        /// <summary>
        /// Joins an existing bet. An unknown betId fails with "No Bet found".
        /// </summary>
        public BlockchainTransaction callBet(Wallet wallet, CallBetIncreaseWagerInput callBetInput, string placedByNickname)
        {

            // The House is taken from the bet, so the bet's own House is used here rather than the
            // selected one.
            var bet = getPlayerBet(callBetInput.betId, wallet.address.ToLower());
            if (bet == null)
                throw new Exception("No Bet found");
            var houseData = bet.bet.house;
            if (houseData == null)
                throw new Exception("Not House available");
            // The wager is checked against houseBalanceInternal, which already subtracts this
            // wallet's pending stakes.
            var userHouseBalance = getHouseBalance(houseData, wallet);
            if (userHouseBalance.houseBalanceInternal < callBetInput.wager)
                throw new Exception("Insufficient Balance on House");

            // A pool bet needs a forecast the player does not already hold, a wager within the
            // non-zero limits (0 means no limit), and a forecast index below the number of
            // possible results.
            if (bet.bet.betType == BetType.poolbet)
            {
                if (bet.playerForecasts.Where(u => u.forecast == callBetInput.forcast).FirstOrDefault() != null)
                    throw new Exception("You have already Placed a Bet for this forecast. Use increaseWager instead");
                if (bet.bet.minimumWager != 0 && callBetInput.wager < bet.bet.minimumWager)
                    throw new Exception($"Wager lower than minumum allowed");
                if (bet.bet.maximumWager != 0 && callBetInput.wager > bet.bet.maximumWager)
                    throw new Exception($"Wager higher than maximum allowed");
                if ((ulong)callBetInput.forcast >= (ulong)bet.bet.output.possibleResults.Count)
                    throw new Exception($"Forcast should be up to {bet.bet.output.possibleResults.Count}");
            }
            else if (bet.bet.betType == BetType.headtohead)
            {
                // A head-to-head bet takes one caller: more than one bet on it means it is already
                // matched, and its creator cannot match it.
                if (bet.bet.betTotalBets > 1)
                    throw new Exception("Already Called by another Player");
                if (bet.bet.createdBy == wallet.address)
                    throw new Exception("Cannot match a bet that created by the same Player");
                // The wager must equal the bet's total, which here is the creator's stake, times
                // the payout rate above 100, divided by 100. payoutRate is stored times 100, so a
                // 2.5 rate is 250 and a stake of 1 requires a wager of 1.5.
                if (callBetInput.wager != (bet.bet.betTotalAmount * (bet.bet.payoutRate - 100)) / 100)
                    throw new Exception("Wager should be equal to [Opened bet Wager  * PayoutRate - 100]");

                // The expected forecast is derived from the creator's placeBet forecast through
                // Utils.ToNegativeBinary and Utils.toUint, then masked to one bit per possible
                // result; with 3 results the mask is 7.
                var acceptedForecast = Utils.toUint(Utils.ToNegativeBinary(bet.bet.transactions.Where(u => u.betEvent == BetEvent.placeBet).Select(i => i.forecast).FirstOrDefault())) & ((uint)Math.Pow(2, bet.bet.output.possibleResults.Count) - 1);
                if (acceptedForecast != callBetInput.forcast)
                    throw new Exception($"Accepted forecast should be {acceptedForecast}");


            }
            else
                throw new Exception("Only poolbets and Head to head bets are supported");
            // These checks apply to both bet types: no cancellation, event not yet closed, no
            // outcome, and string-array outputs only.
            if ((bet.bet.output.oracleEvent.isCancelled == true || bet.bet.isCancelled))
                throw new Exception("Event is cancelled");
            if (bet.bet.output.oracleEvent.closeDateTime < DateTime.UtcNow)
                throw new Exception("Event is closed");
            if (bet.bet.output.isEventOutcomeSet)
                throw new Exception("Event output has already outcome");
            if (bet.bet.output.eventOutputType != EventOutputType.stringarray)
                throw new Exception("Numeric outputs aren't supported yet");

            // Below version 104 the wager is passed as a contract argument in wei and no value is
            // sent; a wager of 1.5 becomes 1500000000000000000 wei. From 104 it is handed to
            // executeHouseMethod as the call value in whole units.
            BlockchainTransaction blockchainTransaction;
            //Migration Version
            if (houseData.version < 104)
            {
                blockchainTransaction = executeHouseMethod(houseData, "callBet", wallet, new object[] { bet.bet.remoteId, callBetInput.forcast, Web3.Convert.ToWei(callBetInput.wager, UnitConversion.EthUnit.Ether), placedByNickname }, callBetInput.calcNetFeeOnly, TransactionType.callBet, null).Result;
            }
            else
            {
                blockchainTransaction = executeHouseMethod(houseData, "callBet", wallet, new object[] { bet.bet.remoteId, callBetInput.forcast, placedByNickname }, callBetInput.calcNetFeeOnly, TransactionType.callBet, callBetInput.wager).Result;
            }
            if (!callBetInput.calcNetFeeOnly)
                updatePendingBets(callBetInput.betId, blockchainTransaction, BetEvent.callBet, callBetInput.wager, wallet.address.ToLower(), callBetInput.forcast, placedByNickname).Wait();


            return blockchainTransaction;
        }

        /// <summary>
        /// Adds to an existing pool-bet stake on the same forecast. As in callBet, an unknown
        /// betId fails with "No Bet found".
        /// </summary>
        public BlockchainTransaction increaseWager(Wallet wallet, CallBetIncreaseWagerInput increaseWagerInput, string placedByNickname)
        {
            // Unlike callBet this refuses when the House has paused new bets, and it accepts only
            // pool bets on a forecast the player already holds.
            var bet = getPlayerBet(increaseWagerInput.betId, wallet.address.ToLower());
            if (bet == null)
                throw new Exception("No Bet found");
            var houseData = bet.bet.house;
            if (houseData == null)
                throw new Exception("Not House available");
            if (houseData.newBetsPaused)
                throw new Exception("Betting on House is closed");
            var userHouseBalance = getHouseBalance(houseData, wallet);
            if (userHouseBalance.houseBalanceInternal < increaseWagerInput.wager)
                throw new Exception("Insufficient Balance on House");
            if (bet.bet.betType != BetType.poolbet)
                throw new Exception("Only pool bet is supported");
            if (bet.playerForecasts.Where(u => u.forecast == increaseWagerInput.forcast).FirstOrDefault() == null)
                throw new Exception("Haven't placed any bet for this forecast. Use callBet instead");
            var currentForecastWager = bet.playerForecasts.Where(u => u.forecast == increaseWagerInput.forcast).FirstOrDefault().forecastWager;
            // The limit applies to the total on that forecast: with 3 already staked, a raise of 2
            // fails against a maximum of 4; a maximum of 0 means no limit, and the minimum wager
            // is not checked.
            if (bet.bet.maximumWager != 0 && bet.bet.maximumWager < (currentForecastWager + increaseWagerInput.wager))
                throw new Exception($"Current forecast amount + raise bet amount exceeds the maximum allowed");
            if ((bet.bet.output.oracleEvent.isCancelled == true || bet.bet.isCancelled))
                throw new Exception("Event is cancelled");
            if (bet.bet.output.oracleEvent.closeDateTime < DateTime.UtcNow)
                throw new Exception("Event is closed");
            if (bet.bet.output.isEventOutcomeSet)
                throw new Exception("Event output has already outcome");
            if (bet.bet.output.eventOutputType != EventOutputType.stringarray)
                throw new Exception("Numeric outputs aren't supported yet");
            if ((ulong)increaseWagerInput.forcast >= (ulong)bet.bet.output.possibleResults.Count)
                throw new Exception($"Forcast should be up to {bet.bet.output.possibleResults.Count}");


            // The contract call takes the same two forms by version as in callBet.
            BlockchainTransaction blockchainTransaction;
            //Migration Version
            if (houseData.version < 104)
            {
                blockchainTransaction = executeHouseMethod(houseData, "increaseWager", wallet, new object[] { bet.bet.remoteId, increaseWagerInput.forcast, Web3.Convert.ToWei(increaseWagerInput.wager, UnitConversion.EthUnit.Ether), placedByNickname }, increaseWagerInput.calcNetFeeOnly, TransactionType.increaseWager, null).Result;
            }
            else
            {
                blockchainTransaction = executeHouseMethod(houseData, "increaseWager", wallet, new object[] { bet.bet.remoteId, increaseWagerInput.forcast, placedByNickname }, increaseWagerInput.calcNetFeeOnly, TransactionType.increaseWager, increaseWagerInput.wager).Result;
            }
            if (!increaseWagerInput.calcNetFeeOnly)
                updatePendingBets(increaseWagerInput.betId, blockchainTransaction, BetEvent.increaseWager, increaseWagerInput.wager, wallet.address.ToLower(), increaseWagerInput.forcast, placedByNickname).Wait();


            return blockchainTransaction;
        }

        /// <summary>
        /// Callers wait for it, so a failure reaches them. It adds a Pending transaction, retrying
        /// the save three times 5 s apart, and clears the bets cache.
        /// </summary>
        async Task updatePendingBets(ulong betId, BlockchainTransaction blockchainTransaction, BetEvent betEvent, decimal amount, string address, uint forecast, string createdByNickname)
        {
            // The bet is loaded by local id because its houseAddress and output fill the new row;
            // the row gets block 0 until updateBets sees the chain event.
            using (var db = new StorageContext())
            {
                var bet = db.Bets.Include(tr => tr.transactions).Include(op => op.output).Where(u => u.id == betId).FirstOrDefault();
                var transaction = new BetTransaction
                {
                    address = address,
                    amount = amount,
                    betEvent = betEvent,
                    betIdNotMapped = 0,
                    block = 0,
                    forecast = forecast,
                    obsoleteVersion = false,
                    network = _ethLib.blockchainNetwork.network,
                    transactionState = TransactionState.pending,
                    houseAddress = bet.houseAddress.ToLower(),
                    txid = blockchainTransaction.txId,
                    createdTimestamp = Utils.convertToEpoch(DateTime.UtcNow),
                    CreatedByNickname = createdByNickname
                };

                // Only stake events get a readable forecastValue: a pool-bet forecast is an index
                // into possibleResults, e.g. 1 picks the second result, while a head-to-head
                // forecast is turned into text by Utils.ToString.
                if (betEvent == BetEvent.callBet || betEvent == BetEvent.increaseWager)
                    transaction.forecastValue = bet.betType == BetType.poolbet ? bet.output.possibleResults[(int)transaction.forecast] : Utils.ToString(transaction.forecast, bet.output.possibleResults);

                bet.transactions.Add(transaction);
                // The save is tried up to four times on the same context, as in
                // executeHouseMethod.
                try
                {
                    db.SaveChanges();
                }
                catch (Exception e)
                {
                    _logger.LogWarning(e.ToString());
                    await Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(tsk =>
                    {
                    });
                    try
                    {
                        db.SaveChanges();
                    }
                    catch (Exception e2)
                    {
                        _logger.LogWarning(e2.ToString());
                        await Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(tsk =>
                        {
                        });
                        try
                        {
                            db.SaveChanges();
                        }
                        catch (Exception e3)
                        {
                            _logger.LogWarning(e3.ToString());
                            await Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(tsk =>
                            {
                            });
                            db.SaveChanges();
                        }
                    }
                }
                // Removing the bets cache makes the next filterBets reload and include the new
                // pending row.
                _cache.Remove($"bets_{_ethLib.blockchainNetwork.network}");
            }
        }



        /// <summary>
        /// Loads the bet by id with house, transactions and event, computes its derived values for
        /// walletAddress, and returns it with the oracle and House contract ABIs in one anonymous
        /// object.
        /// </summary>
        public async Task<object> getBetPropertiesForSharing(ulong betId, string nickName, string walletAddress, bool showogurl)
        {
            using (var db = new StorageContext())
            {
                var bet = await db.Bets.Include(o => o.house).Include(o => o.transactions).Include(o => o.house).Include(o => o.output.oracleEvent).Where(i => i.id == betId).FirstOrDefaultAsync();
                bet.updateCalculatedValues(walletAddress, _ethLib.blockchainNetwork.crypto);
                return new { SmartContracts.oracleABI, SmartContracts.houseABI, bet };
            }
        }


        /// <summary>
        /// Only bets in one of the three open states may be shared; the event title, House name,
        /// remote id, network and both ABIs go to IpfsLib, whose string result is returned.
        /// </summary>
        public async Task<String> publishBet(ulong betId, string nickName, string walletAddress, bool showogurl)
        {
            using (var db = new StorageContext())
            {
                var bet = db.Bets.Include(o => o.house).Include(o => o.transactions).Include(o => o.house).Include(o => o.output.oracleEvent).Include(o => o.output.oracleEvent.oracleSubcategory).Where(i => i.id == betId).FirstOrDefault();
                bet.updateCalculatedValues(walletAddress, _ethLib.blockchainNetwork.crypto);
                if (bet.uiBetState != UIBetState.open && bet.uiBetState != UIBetState.opencancelallowed && bet.uiBetState != UIBetState.openpendingraisebet)
                    throw new Exception("Sharing allowed on open bets");
                return await _ipfsLib.publishBet(bet.output.oracleEvent.title, bet.houseAddress, bet.remoteId, nickName, bet.house.name, bet, _ethLib.blockchainNetwork, showogurl, SmartContracts.houseABI, SmartContracts.oracleABI);
            }
        }


        /// <summary>
        /// Validates and sends a new bet, then stores it locally as a pending placeBet transaction.
        /// Pool bets with minimumWager 0 take the wager as their minimum.
        /// </summary>
        public async Task<BlockchainTransaction> placeBet(Wallet wallet, PlaceBetInput placeBetInput, string placedByNickname)
        {
            // The selected House must exist and accept new bets, and the wager must fit
            // houseBalanceInternal.
            var houseData = getSelectedHouse();
            if (houseData == null)
                throw new Exception("No House available");
            if (houseData.newBetsPaused)
                throw new Exception("Betting on House is closed");
            var userHouseBalance = getHouseBalance(houseData, wallet);
            if (userHouseBalance.houseBalanceInternal < placeBetInput.wager)
                throw new Exception("Insufficient Balance on House");
             // The output is loaded by local id with its event; multiuser bets, cancelled or
             // closed events, a closing time in the past, a set outcome and numeric outputs are
             // then refused.
             var eventOutput = getEventOutput(placeBetInput.eventOutputId);
            if (eventOutput == null)
                throw new Exception("No event output");
            if (placeBetInput.betType == BetType.multiuser)
                throw new Exception("Multiuser bets aren't supported");
            if (eventOutput.oracleEvent.isCancelled == true)
                throw new Exception("Event is cancelled");
            if (eventOutput.oracleEvent.closeDateTime < DateTime.UtcNow)
                throw new Exception("Event is closed");
            if (placeBetInput.closingDateTime.HasValue)
                if (placeBetInput.closingDateTime.Value < DateTime.UtcNow)
                    throw new Exception($"closingDateTime should be greater than now");
            if (eventOutput.isEventOutcomeSet)
                throw new Exception("Event output has already outcome");
            if (eventOutput.eventOutputType != EventOutputType.stringarray)
                throw new Exception("Numeric outputs aren't supported yet");
            // A pool-bet forecast must be an index below the number of possible results.
            if (placeBetInput.betType == BetType.poolbet)
            {

                if ((ulong)placeBetInput.forcast >= (ulong)eventOutput.possibleResults.Count)
                    throw new Exception($"Forcast should be up to {eventOutput.possibleResults.Count}");
                // Later callBet calls are then held to at least the creator's stake.
                if (placeBetInput.minimumWager == 0)
                    placeBetInput.minimumWager = placeBetInput.wager;
            }
            else if (placeBetInput.betType == BetType.headtohead)
            {
                // The payout rate is stored times 100 and truncated, so 2.567 becomes 256.
                placeBetInput.payoutRate = Math.Floor(placeBetInput.payoutRate * 100);
                // The rate must exceed break-even after fees: with totalFeesPercentage 4 the bound
                // is 10000 / 96, so 104 (1.04) is refused and 105 accepted.
                if (placeBetInput.payoutRate <= (100 * 100 / (100 - houseData.totalFeesPercentage)))
                    throw new Exception($"Payout rate should be greater than {100 / (100 - houseData.totalFeesPercentage)}");
                // With fees above 0 the rate must also stay under 100 / fees: with 4 percent the
                // bound is 2500, so 24.99 (2499) passes and 25 (2500) fails.
                if (houseData.totalFeesPercentage > 0 && placeBetInput.payoutRate >= (100 * 10000 / (houseData.totalFeesPercentage * 100)))
                    throw new Exception($"Payout rate should be lower than {100 / houseData.totalFeesPercentage}");
                // headToHeadForcast holds one flag per possible result and is packed into a uint
                // by Utils.BitArrayToUint; at least one result must be left unflagged.
                BitArray forecastBits = new BitArray(placeBetInput.headToHeadForcast);
                placeBetInput.forcast = Utils.BitArrayToUint(forecastBits);
                if (placeBetInput.headToHeadForcast.Count(u => u) >= eventOutput.possibleResults.Count())
                    throw new Exception($"Invalid headToHeadForcast parameter");
                // The packed value must lie strictly between 0 and 2^n - 1 for n results; with 3
                // results only 1 to 6 are accepted.
                if (placeBetInput.forcast >= Math.Pow(2, eventOutput.possibleResults.Count) - 1 || placeBetInput.forcast <= 0)
                    throw new Exception($"Forecast out of range");
            }


            // Below version 104 one placeBet method takes the bet type and all amounts in wei;
            // from 104 pool and head-to-head bets use placePoolBet and placeH2HBet and send the
            // wager as the call value.
            BlockchainTransaction result = null;
            //Migration Version
            if (houseData.version < 104)
                result = executeHouseMethod(houseData, "placeBet", wallet, new object[] { eventOutput.oracleEvent.remoteId, (int)placeBetInput.betType, eventOutput.remoteId, placeBetInput.forcast, Web3.Convert.ToWei(placeBetInput.wager, UnitConversion.EthUnit.Ether), (placeBetInput.closingDateTime.HasValue ? Utils.convertToEpoch(placeBetInput.closingDateTime.Value) : 0), Web3.Convert.ToWei(placeBetInput.minimumWager, UnitConversion.EthUnit.Ether), Web3.Convert.ToWei(placeBetInput.maximumWager, UnitConversion.EthUnit.Ether), (uint)placeBetInput.payoutRate, placedByNickname }, placeBetInput.calcNetFeeOnly, TransactionType.placeBet, null).Result;
            else if (placeBetInput.betType == BetType.poolbet)
                result = executeHouseMethod(houseData, "placePoolBet", wallet, new object[] { eventOutput.oracleEvent.remoteId, eventOutput.remoteId, placeBetInput.forcast, (placeBetInput.closingDateTime.HasValue ? Utils.convertToEpoch(placeBetInput.closingDateTime.Value) : 0), Web3.Convert.ToWei(placeBetInput.minimumWager, UnitConversion.EthUnit.Ether), Web3.Convert.ToWei(placeBetInput.maximumWager, UnitConversion.EthUnit.Ether), placedByNickname }, placeBetInput.calcNetFeeOnly, TransactionType.placeBet, placeBetInput.wager).Result;
            else if (placeBetInput.betType == BetType.headtohead)
                result = executeHouseMethod(houseData, "placeH2HBet", wallet, new object[] { eventOutput.oracleEvent.remoteId, eventOutput.remoteId, placeBetInput.forcast, (placeBetInput.closingDateTime.HasValue ? Utils.convertToEpoch(placeBetInput.closingDateTime.Value) : 0), (uint)placeBetInput.payoutRate, placedByNickname }, placeBetInput.calcNetFeeOnly, TransactionType.placeBet, placeBetInput.wager).Result;

            if (!placeBetInput.calcNetFeeOnly)
            {

                // After a real send the bet and its first pending transaction are stored locally,
                // so filterBets and getHouseBalance see them before the chain event arrives; the
                // bet has no remoteId yet.
                using (var db = new StorageContext())
                {
                    // The output is reloaded through this context by oracle, network, remote event
                    // id and remote output id, so the new bet links to a tracked entity rather
                    // than the detached one used above.
                    var storedEventOutput = db.OracleEventsOutputs.Include(or => or.oracleEvent).Where(u => u.oracleEvent.oracleAddress == eventOutput.oracleEvent.oracleAddress && u.oracleEvent.network == _ethLib.blockchainNetwork.network && u.oracleEvent.remoteId == eventOutput.oracleEvent.remoteId
                    && u.remoteId == eventOutput.remoteId).FirstOrDefault();
                    // closeTime falls back to the event's close time when no closing time was
                    // given; the house is fetched through this context for the same reason as the
                    // output.
                    var bet = new Bet
                    {
                        betType = placeBetInput.betType,
                        closeTime = placeBetInput.closingDateTime.HasValue ? Utils.convertToEpoch(placeBetInput.closingDateTime.Value) : storedEventOutput.oracleEvent.closeTimestamp,
                        createdBy = wallet.address.ToLower(),
                        eventId = storedEventOutput.oracleEvent.id,
                        minimumWager = placeBetInput.minimumWager,
                        maximumWager = placeBetInput.maximumWager,
                        payoutRate = placeBetInput.payoutRate,
                        oracleAddress = eventOutput.oracleEvent.oracleAddress,
                        freezeTime = storedEventOutput.oracleEvent.freezeTimestamp,
                        house = db.Houses.Where(u => u.address == houseData.address && u.network == _ethLib.blockchainNetwork.network).FirstOrDefault(),
                        houseAddress = houseData.address,
                        isCancelled = false,
                        network = _ethLib.blockchainNetwork.network,
                        output = storedEventOutput,
                        remoteEventId = (ulong)storedEventOutput.oracleEvent.remoteId,
                        transactions = new List<BetTransaction>(),
                    };
                    var transaction = new BetTransaction
                    {
                        address = wallet.address,
                        amount = placeBetInput.wager,
                        betEvent = BetEvent.placeBet,
                        betIdNotMapped = 0,
                        block = 0,
                        forecast = placeBetInput.forcast,
                        obsoleteVersion = false,
                        network = _ethLib.blockchainNetwork.network,
                        bet = bet,
                        transactionState = TransactionState.pending,
                        houseAddress = bet.houseAddress.ToLower(),
                        txid = result.txId,
                        createdTimestamp = Utils.convertToEpoch(DateTime.UtcNow),
                        CreatedByNickname = placedByNickname
                    };
                    // forecastValue uses the same rule as in updatePendingBets: an index for pool
                    // bets, Utils.ToString for head-to-head.
                    transaction.forecastValue = bet.betType == BetType.poolbet ? bet.output.possibleResults[(int)transaction.forecast] : Utils.ToString(transaction.forecast, bet.output.possibleResults);
                    bet.transactions.Add(transaction);
                    db.Bets.Add(bet);
                    // Saves with the same four-attempt retry as executeHouseMethod.
                    try
                    {
                        db.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning(e.ToString());
                        await Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(tsk =>
                        {
                        });
                        try
                        {
                            db.SaveChanges();
                        }
                        catch (Exception e2)
                        {
                            _logger.LogWarning(e2.ToString());
                            await Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(tsk =>
                            {
                            });
                            try
                            {
                                db.SaveChanges();
                            }
                            catch (Exception e3)
                            {
                                _logger.LogWarning(e3.ToString());
                                await Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(tsk =>
                                {
                                });
                                db.SaveChanges();
                            }
                        }

                    }
                }
                // The cache is cleared only when something was stored; a fee estimate just returns
                // the unsaved record from executeHouseMethod.
                _cache.Remove($"bets_{_ethLib.blockchainNetwork.network}");
            }
            return result;
        }

        /// <summary>
        /// Sends upVoteHouse through the tracker that getOptimalForVoteTracker picks, passing the
        /// selected House address.
        /// </summary>
        public BlockchainTransaction upVote(Wallet wallet, bool calcNetFeeOnly)
        {
            var houseData = getSelectedHouse();
            if (houseData == null)
                throw new Exception("No House available");

            return executeTrackerMethod(houseData, "upVoteHouse", wallet, new object[] { houseData.address }, calcNetFeeOnly);
        }

        /// <summary>
        /// Same path as upVote, with downVoteHouse.
        /// </summary>
        public BlockchainTransaction downVote(Wallet wallet, bool calcNetFeeOnly)
        {
            var houseData = getSelectedHouse();
            if (houseData == null)
                throw new Exception("No House available");
            return executeTrackerMethod(houseData, "downVoteHouse", wallet, new object[] { houseData.address }, calcNetFeeOnly);
        }

        /// <summary>
        /// Will search for bets with no output found, which means an event didn't save with the proper fashion at sync step
        /// The bet will be updated and subsequently event & output will be saved
        /// </summary>
        public void fixBrokenBets(EthLib lib, HouseData houseData)
        {
            // Bets without an output, on any network, are refreshed from the chain through lib one
            // at a time, and each is saved right after its output lookup; the output stays null
            // when it still does not exist.
            using (var c = new StorageContext())
            {
                foreach (var bet in c.Bets.Where(u => u.output == null && !u.isDeleted))
                {
                    // The chain refresh runs before the lookup below, which reads the bet's
                    // oracleAddress, remoteEventId and outputIdNotMapped.
                    lib.updateBetFromBlockchain(bet, houseData);
                    bet.output = c.OracleEventsOutputs.Where(u => u.oracleEvent.oracleAddress == bet.oracleAddress && u.oracleEvent.network == _ethLib.blockchainNetwork.network && u.oracleEvent.remoteId == bet.remoteEventId && u.remoteId == bet.outputIdNotMapped).FirstOrDefault();
                    c.SaveChanges();
                }
            }
        }

        public void getEventsForBet(UniqueEventPerOracle uniqueEventPerOracle, EthLib lib, HouseData houseData)
        {
            using (var c = new StorageContext())
            {
                // Nothing is done when this output already exists. It matches on the remote event
                // id, the id the new event is created with.
                var eventoutput = c.OracleEventsOutputs.Where(u => u.oracleEvent.oracleAddress == uniqueEventPerOracle.OracleAddress && u.oracleEvent.network == _ethLib.blockchainNetwork.network && u.oracleEvent.remoteId == uniqueEventPerOracle.EventId && u.remoteId == uniqueEventPerOracle.OutputId).FirstOrDefault();
                if (eventoutput != null)
                    return;
                // The oracle must already be stored for this network, as its subcategories are
                // read below.
                var oracle = c.Oracles.Include(s => s.subcategories).Where(u => u.address == uniqueEventPerOracle.OracleAddress && u.network == _ethLib.blockchainNetwork.network).FirstOrDefault();
                // The new event is seeded with its remote id, oracle address and block, then
                // filled from the chain by updateOracleEventsFromBlockchain.
                var newOracleEvent = new OracleEvent { remoteId = (uint)uniqueEventPerOracle.EventId, oracleAddress = uniqueEventPerOracle.OracleAddress, network = _ethLib.blockchainNetwork.network, block = uniqueEventPerOracle.Block, blockUpdated = uniqueEventPerOracle.Block };
                lib.updateOracleEventsFromBlockchain(newOracleEvent, houseData);
                // The chain gives the subcategory's remote id, which is replaced by the local
                // subcategory id, or 0 when none matches; e.g. remote 7 stored as local row 12
                // gives 12.
                var eventSubcategory = oracle.subcategories.Where(u => u.remoteId == newOracleEvent.subcategoryId).FirstOrDefault();
                newOracleEvent.oracle = oracle;
                newOracleEvent.oracleAddress = oracle.address;
                newOracleEvent.oracleSubcategory = eventSubcategory;
                newOracleEvent.subcategoryId = newOracleEvent.oracleSubcategory == null ? 0 : newOracleEvent.oracleSubcategory.id;
                c.OracleEvents.Add(newOracleEvent);
                c.SaveChanges();
                _logger.LogWarning(5000, $"Event: {newOracleEvent.title} On Oracle: {newOracleEvent.oracleAddress} updated/added");
            }

        }

        /// <summary>
        /// Creates the oracle event for an output the database does not hold yet, as
        /// getEventsForBet does, and also drops the cached event list of that oracle; when the
        /// output exists nothing happens.
        /// </summary>
        public void updateOutputs(ulong remoteEventId, uint outputIdNotMapped, string oracleAddress, ulong block, ulong blockUpdated, EthLib lib, HouseData houseData)
        {
            using (var c = new StorageContext())
            {
                var eventoutput = c.OracleEventsOutputs.Where(u => u.oracleEvent.oracleAddress == oracleAddress && u.oracleEvent.network == _ethLib.blockchainNetwork.network && u.oracleEvent.remoteId == remoteEventId && u.remoteId == outputIdNotMapped).FirstOrDefault();
                if (eventoutput == null)
                {
                    var oracle = c.Oracles.Include(s => s.subcategories).Where(u => u.address == oracleAddress && u.network == _ethLib.blockchainNetwork.network).FirstOrDefault();
                    var newOracleEvent = new OracleEvent { remoteId = (uint)remoteEventId, oracleAddress = oracleAddress, network = _ethLib.blockchainNetwork.network, block = block, blockUpdated = blockUpdated };
                    lib.updateOracleEventsFromBlockchain(newOracleEvent, houseData);

                    var eventSubcategory = oracle.subcategories.Where(u => u.remoteId == newOracleEvent.subcategoryId).FirstOrDefault();
                    newOracleEvent.oracle = oracle;
                    newOracleEvent.oracleAddress = oracle.address;
                    newOracleEvent.oracleSubcategory = eventSubcategory;
                    newOracleEvent.subcategoryId = newOracleEvent.oracleSubcategory == null ? 0 : newOracleEvent.oracleSubcategory.id;
                    c.OracleEvents.Add(newOracleEvent);
                    c.SaveChanges();
                    _logger.LogWarning(5000, $"Event: {newOracleEvent.title} On Oracle: {newOracleEvent.oracleAddress} updated/added");
                    _cache.Remove($"Events{oracleAddress.ToLower()}_{_ethLib.blockchainNetwork.network}");


                };
            }
        }



        /// <summary>
        /// Writes a batch of chain bet transactions in one context and saves after each one, so
        /// later transactions in the batch find the rows written by earlier ones.
        /// </summary>
        public void updateBets(List<BetTransaction> betTransactions, EthLib lib, HouseData houseData)
        {
            using (var c = new StorageContext())
            {

                // Transactions are applied in BetEvent order, so placeBet comes before events that
                // need the bet to exist, assuming the enum declares placeBet first.
                foreach (var betTransaction in betTransactions.OrderBy(u => u.betEvent))
                {
                    // bet is the Bet built from chain data that arrives with each transaction, not
                    // a tracked entity.
                    var bet = betTransaction.bet;
                    // Local rows are matched on network and txid, which is how a pending row
                    // written by a player action finds its chain event.
                    var existingTx = c.BetTransactions.Where(u => u.network == betTransaction.network && u.txid == betTransaction.txid).FirstOrDefault();
                    // A chain event whose txid matches a locally recorded Pending transaction
                    // promotes that row to succeeded and copies in the chain values. The first block
                    // and timestamp it sees are kept.
                    if (existingTx != null && existingTx.transactionState == TransactionState.pending)
                    {
                        // Load pulls every BetTransaction with its bet, output and event into this
                        // context, with no filter, so existingTx.bet and its output are filled in
                        // by navigation fix-up.
                        c.BetTransactions.Include(b => b.bet).Include(o => o.bet.output).Include(e => e.bet.output.oracleEvent).Load();
                        if (existingTx.block == 0)
                        {
                            existingTx.block = betTransaction.block;
                            existingTx.createdTimestamp = betTransaction.createdTimestamp;
                        }
                        existingTx.blockUpdated = betTransaction.blockUpdated;
                        existingTx.lastUpdatedTimestamp = betTransaction.lastUpdatedTimestamp;
                        existingTx.transactionState = TransactionState.succeeded;
                        existingTx.amount = betTransaction.amount;
                        existingTx.forecast = betTransaction.forecast;
                        existingTx.betEvent = betTransaction.betEvent;
                        existingTx.forecastValue = existingTx.bet.betType == BetType.poolbet ? existingTx.bet.output.possibleResults[(int)existingTx.forecast] : Utils.ToString(existingTx.forecast, existingTx.bet.output.possibleResults);
                        // The chain gives the bet its remote id only through the placeBet event.
                        if (betTransaction.betEvent == BetEvent.placeBet)
                            existingTx.bet.remoteId = betTransaction.betIdNotMapped;
                        // Timing and cancel state from the chain overwrite the stored bet.
                        existingTx.bet.closeTime = bet.closeTime;
                        existingTx.bet.freezeTime = bet.freezeTime;
                        existingTx.bet.isCancelled = bet.isCancelled;
                        existingTx.bet.eventTimeStamp = bet.eventTimeStamp;
                        _logger.LogWarning(5000, $"{existingTx.betEvent.ToString().ToUpper()} by: {(string.IsNullOrEmpty(existingTx.CreatedByNickname)?existingTx.address: existingTx.CreatedByNickname)} On House: {existingTx.houseAddress} Event: {existingTx.bet.output.oracleEvent.title} Amount: {existingTx.amount} {_ethLib.blockchainNetwork.crypto}");
                        c.SaveChanges();
                    }
                    else
                    {

                        // For new or already succeeded transactions, a missing output on the
                        // incoming bet is looked up locally: by local eventId when remoteEventId
                        // is 0, otherwise by remote event id; outputIdNotMapped must match in both
                        // cases.
                        if (bet.output == null)
                        {
                            if (bet.remoteEventId == 0 && bet.output == null)
                            {
                                bet.output = c.OracleEventsOutputs.Where(u => u.oracleEvent.oracleAddress == bet.oracleAddress && u.oracleEvent.network == _ethLib.blockchainNetwork.network && u.oracleEvent.id == bet.eventId && u.remoteId == bet.outputIdNotMapped).FirstOrDefault();
                            }
                            else
                            if (bet.output == null)
                            {
                                bet.output = c.OracleEventsOutputs.Include(or => or.oracleEvent).Where(u => u.oracleEvent.oracleAddress == bet.oracleAddress && u.oracleEvent.network == _ethLib.blockchainNetwork.network && u.oracleEvent.remoteId == bet.remoteEventId && u.remoteId == bet.outputIdNotMapped).FirstOrDefault();
                            }
                            // When no output is stored, the event is fetched from the chain and
                            // created as in getEventsForBet, then the output is queried again; a
                            // bet whose oracle is unknown is skipped without saving.
                            if (bet.output is null)
                            {
                                var oracle = c.Oracles.Include(s => s.subcategories).Where(u => u.address == bet.oracleAddress && u.network == betTransaction.network).FirstOrDefault();

                                if (oracle == null)
                                    continue;
                                var newOracleEvent = new OracleEvent { remoteId = (uint)bet.remoteEventId, oracleAddress = bet.oracleAddress, network = _ethLib.blockchainNetwork.network, block = betTransaction.block, blockUpdated = betTransaction.blockUpdated };
                                lib.updateOracleEventsFromBlockchain(newOracleEvent, houseData);
                                var eventSubcategory = oracle.subcategories.Where(u => u.remoteId == newOracleEvent.subcategoryId).FirstOrDefault();
                                newOracleEvent.oracle = oracle;
                                newOracleEvent.oracleAddress = oracle.address;
                                newOracleEvent.oracleSubcategory = eventSubcategory;
                                newOracleEvent.subcategoryId = newOracleEvent.oracleSubcategory == null ? 0 : newOracleEvent.oracleSubcategory.id;
                                c.OracleEvents.Add(newOracleEvent);
                                c.SaveChanges();
                                _logger.LogWarning(5000, $"Event: {newOracleEvent.title} On Oracle: {newOracleEvent.oracleAddress} updated/added");
                                bet.output = c.OracleEventsOutputs.Include(or => or.oracleEvent).Where(u => u.oracleEvent.oracleAddress == bet.oracleAddress && u.oracleEvent.network == _ethLib.blockchainNetwork.network && u.oracleEvent.remoteId == bet.remoteEventId && u.remoteId == bet.outputIdNotMapped).FirstOrDefault();
                            }
                        }
                        // forecastValue follows the same rule as in updatePendingBets.
                        betTransaction.forecastValue = bet.betType == BetType.poolbet ? bet.output.possibleResults[(int)betTransaction.forecast] : Utils.ToString(betTransaction.forecast, bet.output.possibleResults);
                        // Bets are matched on network, remote id and House address; a new one
                        // takes the event's local id and this transaction as its only entry.
                        var existingBet = c.Bets.Where(u => u.network == bet.network && u.remoteId == bet.remoteId && u.houseAddress == bet.houseAddress).FirstOrDefault();
                        if (existingBet == null)
                        {
                            bet.eventId = bet.output.oracleEvent.id;
                            bet.transactions = new List<BetTransaction>();
                            bet.transactions.Add(betTransaction);
                            c.Bets.Add(bet);
                        }
                        else
                        {
                            // Loading all bets with their transactions fills
                            // existingBet.transactions before a transaction is added to it.
                            c.Bets.Include(tr => tr.transactions).Load();
                            existingBet.closeTime = bet.closeTime;
                            existingBet.freezeTime = bet.freezeTime;
                            existingBet.isCancelled = bet.isCancelled;
                            existingBet.eventTimeStamp = bet.eventTimeStamp;
                            // A transaction whose txid is already stored as succeeded is not added
                            // again, so replaying the same chain events does not duplicate rows.
                            if (existingTx == null)
                                existingBet.transactions.Add(betTransaction);

                        }
                        c.SaveChanges();
                        _logger.LogWarning(5000, $"{betTransaction.betEvent.ToString().ToUpper()} by: {(string.IsNullOrEmpty(betTransaction.CreatedByNickname) ? betTransaction.address : betTransaction.CreatedByNickname)} On House: {betTransaction.houseAddress} Event: {bet.output.oracleEvent.title} Amount: {betTransaction.amount} {_ethLib.blockchainNetwork.crypto}");
                    }

                }
                // The vote-open keys are built from the session wallet and the first transaction's
                // House only.
                if (betTransactions.Count > 0)
                {
                    _cache.Remove($"bets_{_ethLib.blockchainNetwork.network}");
                    _cache.Remove($"downVoteOpen_{lib.wallet.address}_{betTransactions.FirstOrDefault().houseAddress}_{_ethLib.blockchainNetwork.network}");
                    _cache.Remove($"upVoteOpen_{lib.wallet.address}_{betTransactions.FirstOrDefault().houseAddress}_{_ethLib.blockchainNetwork.network}");
                }
            }
        }

        /// <summary>
        /// Will update the last update info
        /// </summary>
        /// <param name="houses">List of houses with updated info</param>
        public void updateHousesLastUpdate(List<HouseData> houses)
        {


            // Attaching with state Modified writes every mapped column of each House as the caller
            // holds it; an empty list opens no context.
            if (houses.Count > 0)
                using (var c = new StorageContext())
                {
                    foreach (var house in houses)
                    {
                        c.Attach(house);
                        c.Entry(house).State = EntityState.Modified;
                    }
                    c.SaveChanges();
                }
        }

        /// <summary>
        /// Will save/update/insert new house (Gets the data from Blockhain events) in db
        /// </summary>
        /// <param name="houses">The event data which should be saved</param>
        public void updateHouses(List<HouseData> houses)
        {
            using (var c = new StorageContext())
            {
                // Obsolete versions are skipped; Houses are matched on address and network, and
                // one SaveChanges at the end writes all inserts and updates.
                foreach (var houseData in houses.Where(u => !u.obsoleteVersion))
                {

                    // The oracle is found by intOracleAddress on this network and is null when not
                    // stored yet; getHousesLastVersion and getHousesRaw leave out Houses without
                    // an oracle.
                    var oracle = c.Oracles.Where(u => u.address == houseData.intOracleAddress && u.network == _ethLib.blockchainNetwork.network).FirstOrDefault();

                    var existingHouse = c.Houses.Where(u => u.address == houseData.address && u.network == _ethLib.blockchainNetwork.network).FirstOrDefault();
                    if (existingHouse == null)
                    {
                        // New and existing Houses are linked through the oracle matched on this
                        // network.
                        houseData.oracle = oracle;
                        c.Houses.Add(houseData);
                        _logger.LogWarning(5000, "New House: {Address} found. Name {Name} Author {Author}", houseData.address, houseData.name, houseData.creatorName);
                    }
                    else
                    {
                        // Only the listed fields are copied onto a stored House; others such as
                        // version, address, upVotes and downVotes keep their stored values.
                        existingHouse.oracle = oracle;
                        existingHouse.blockUpdated = houseData.blockUpdated;
                        existingHouse.lastUpdatedTimestamp = houseData.lastUpdatedTimestamp;
                        existingHouse.housePercentage = houseData.housePercentage;
                        existingHouse.countryISO = houseData.countryISO;
                        existingHouse.creatorName = houseData.creatorName;
                        existingHouse.name = houseData.name;
                        existingHouse.newBetsPaused = houseData.newBetsPaused;
                        existingHouse.newHouseAddress = houseData.newHouseAddress;
                        existingHouse.shortMessage = houseData.shortMessage;
                        existingHouse.oldOracleAddress = houseData.oldOracleAddress;
                        existingHouse.oraclePercentage = houseData.oraclePercentage;
                        existingHouse.ownersAddresses = houseData.ownersAddresses;
                        existingHouse.ownersPercentage = houseData.ownersPercentage;
                        existingHouse.closeBeforeStartTime = houseData.closeBeforeStartTime;
                        existingHouse.closeEventOutcomeTime = houseData.closeEventOutcomeTime;
                        _logger.LogWarning(5000, "House: {Address} updated. Name {Name} Author {Author}", houseData.address, houseData.name, houseData.creatorName);
                    }

                }

                c.SaveChanges();
            }

        }

        /// <summary>
        /// Will select the latest house by version
        /// </summary>
        /// <returns><see cref="HouseData"/></returns>
        public HouseData getSelectedHouse()
        {
            // The selected House is cached per network for 60 seconds, together with its vote
            // totals and pending vote counts.
            HouseData selectedHouse = _cache.Get<HouseData>($"SelectedHouse_{_ethLib.blockchainNetwork.network}");
            if (selectedHouse != null)
                return selectedHouse;
            using (var c = new StorageContext())
            {
                // Only versions 102 to 105 count as selectable, and the first row flagged
                // isSelected wins.
                selectedHouse = c.Houses.Where(u => u.version >= 102 && u.version <= 105 && u.network == _ethLib.blockchainNetwork.network
                && u.isSelected
                ).Include(o => o.oracle).FirstOrDefault();
                if (selectedHouse == null)
                {
                    // With no flagged House, the latest versions are ranked: unpaused before
                    // paused, then more totalUpVotes, fewer totalDownVotes, more upVotes, fewer
                    // downVotes, most recent update. The winner is flagged and saved with all its
                    // columns marked modified.
                    selectedHouse = getHousesLastVersion().OrderBy(b => b.newBetsPaused).ThenByDescending(v => v.totalUpVotes).ThenBy(v => v.totalDownVotes).ThenByDescending(v => v.upVotes).ThenBy(v => v.downVotes).ThenByDescending(t => t.lastUpdatedTimestamp).FirstOrDefault();
                    if (selectedHouse == null)
                    {
                        return null;
                    }
                    else
                    {
                        selectedHouse.isSelected = true;
                        c.Houses.Attach(selectedHouse);
                        c.Entry(selectedHouse).State = EntityState.Modified;
                        c.SaveChanges();

                    }
                }
                else
                {
                    // A flagged House still needs its totals from older versions; on the ranking
                    // path getHousesLastVersion already filled them.
                    updateHouseData(selectedHouse);
                }
            }
            using (var db = new WalletContext())
            {
                //Vote Pending

                var votes = db.BlockchainTransactions.Where(u => u.confirmed == false && u.network == _ethLib.blockchainNetwork.network && u.to == selectedHouse.address && (u.transactionType == TransactionType.upvote || u.transactionType == TransactionType.downvote)).GroupBy(x => x.transactionType);
                // Unconfirmed up and down vote transactions sent to this House are counted per
                // type; a type with no rows gives 0.
                selectedHouse.pendinglUpVotes = votes.Select(i => new { type = i.Key, pendingVotes = (uint)i.Count() }).Where(u => u.type == TransactionType.upvote).Select(i => i.pendingVotes).FirstOrDefault();
                selectedHouse.pendingDownVotes = votes.Select(i => new { type = i.Key, pendingVotes = (uint)i.Count() }).Where(u => u.type == TransactionType.downvote).Select(i => i.pendingVotes).FirstOrDefault();


            }
            _cache.Set($"SelectedHouse_{_ethLib.blockchainNetwork.network}", selectedHouse, DateTime.Now.AddSeconds(60));
            return selectedHouse;
        }


        /// <summary>
        /// Will return all houses with an oracle
        /// </summary>
        /// <returns>List <see cref="HouseData"/></returns>
        public List<HouseData> getHousesRaw()
        {
            List<HouseData> res;
            using (var c = new StorageContext())
            {
                // Every House from version 102 with an oracle, with no upper version bound and no
                // vote totals filled.
                res = c.Houses.Include(or => or.oracle).Where(u => u.version >= 102 && u.network == _ethLib.blockchainNetwork.network && u.oracle != null).ToList();
            }
            return res;
        }


        /// <summary>
        /// Will return the latest version of each house
        /// </summary>
        /// <returns>List <see cref="HouseData"/></returns>
        public List<HouseData> getHousesLastVersion()
        {
            List<HouseData> res;
            using (var c = new StorageContext())
            {

                // A House is a last version when its newHouseAddress is not the address of another
                // eligible House; e.g. with A replaced by B, A is dropped and B kept, but if B
                // were above version 105 A would stay.
                var allHousesAddresses = c.Houses.Where(u => u.version >= 102 && u.version <= 105 && u.oracle != null && u.network == _ethLib.blockchainNetwork.network).Select(u => u.address).ToList();
                res = c.Houses.Include(or => or.oracle).Where(u => u.version >= 102 && u.version <= 105 && u.oracle != null && u.network == _ethLib.blockchainNetwork.network && !allHousesAddresses.Contains(u.newHouseAddress)).ToList();
            }
            // Totals are filled for each House in parallel; each call opens its own contexts
            // through getHouseVersions.
            Parallel.ForEach(res, u =>
            {
                updateHouseData(u);

            });
            // The first sort key is the local calendar day of the last update, newest day first,
            // so Houses updated at 09:00 and 18:00 on the same day tie and fall through to the
            // vote totals and then the name.
            return res.OrderByDescending(u =>
            {
                return Math.Floor(u.lastUpdatedDateTime.ToLocalTime().ToOADate());
            }).ThenByDescending(u => u.totalUpVotes).ThenBy(u => u.totalDownVotes).ThenBy(u => u.name).ToList();

        }

        /// <summary>
        /// Brings House data
        /// </summary>
        /// <param name="houseAddress">House address</param>
        public HouseData getHouse(string houseAddress)
        {
            // Returns null for an unknown address; otherwise the House with vote totals summed
            // over all its versions.
            using (var c = new StorageContext())
            {
                var res = c.Houses.Include(or => or.oracle).Where(u => u.version >= 102 && u.network == _ethLib.blockchainNetwork.network && u.address == houseAddress).FirstOrDefault();
                if (res != null)
                    updateHouseData(res);
                return res;
            }
        }



        /// <summary>
        /// Fill in votes from previous addresses/versions
        /// </summary>
        /// <param name="houseData"> <see cref="HouseData"/></param>
        void updateHouseData(HouseData houseData)
        {
            // The sum covers every version, this House included; e.g. with totalUpVotes 0, its own
            // upVotes 3 and a predecessor's 2, totalUpVotes becomes 5.
            var versions = getHouseVersions(houseData);
            houseData.totalUpVotes += (uint)versions.Select(u => (int)u.upVotes).DefaultIfEmpty().Sum();
            houseData.totalDownVotes += (uint)versions.Select(u => (int)u.downVotes).DefaultIfEmpty().Sum();
        }



    }
}
