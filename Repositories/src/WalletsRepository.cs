/*
 * Keeps one local wallet and its transaction log in a WalletContext store and hands all chain work
 * to EthLib. Creating or importing a wallet wipes every stored wallet and transaction, and can
 * reset the sync position in StorageContext so blocks are rescanned. Each transfer method asks
 * EthLib for the outgoing transaction or its fee, checks balances, and records a
 * BlockchainTransaction only when calcNetFeeOnly is false. Pending and stuck transactions are
 * reconciled against the chain; a failed one marks its betting transaction failed, deletes the bet
 * for placeBet, and clears the cached bet and vote entries. State is shared through EthLib's
 * wallet and blockchainNetwork, the memory cache (gas price, bets, votes) and the static
 * Constants.autoClearStuckTransactionAfterMinutes.
 */
using Ethereum;
using Framework;
using Framework.CMC;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Models;
using Models.Enums;
using Models.ViewModels;
using Nethereum.Util;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Repositories
{
    /// <summary>
    /// Each method opens its own short-lived WalletContext or StorageContext and disposes it before
    /// returning, so no database context outlives a call.
    /// </summary>
    public class WalletsRepository : IWalletsRepository
    {
        private readonly ILogger<WalletsRepository> _logger;

        /// <summary>
        /// Keys used here are "CachedGasPrice", written by calculateSendAllAmount and read by
        /// withdraw, and the per-network "bets_", "downVoteOpen_" and "upVoteOpen_" entries, which
        /// are removed whenever a betting transaction's state changes.
        /// </summary>
        private IMemoryCache _cache;

        /// <summary>
        /// Besides doing chain calls, this object holds the shared blockchainNetwork whose network
        /// value scopes every query here and whose sync fields are rewritten when the wallet is
        /// replaced.
        /// </summary>
        private EthLib _ethLib { get; set; }

        public WalletsRepository(EthLib ethLib,
            ILogger<WalletsRepository> logger,
            IMemoryCache memoryCache)
        {
            _ethLib = ethLib;
            this._logger = logger;
            this._cache = memoryCache;
        }

        /// <summary>
        /// Get Settings
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public Models.Settings getSettings()
        {
            // Reads the first Settings row. With no row, it saves one with empty nickname and
            // timeZone through setSettings, which calls back here; the row now exists, so the
            // recursion stops after one round.
            using (var context = new WalletContext())
            {
                var settings = context.Settings.FirstOrDefault();
                if (settings == null)
                {
                    return this.setSettings(new Models.Settings() { nickname = "", timeZone = "" });
                }
                else
                {
                    // A stored null nickname is replaced only on the returned object; SaveChanges
                    // is not called, so the database keeps null.
                    if (settings.nickname == null)
                    {
                        settings.nickname = "";
                    }
                    return settings;
                }
            }
        }


        /// <summary>
        /// Upsert of the single Settings row: a new row is added whole, while an existing row only
        /// takes nickname and timeZone. The result is re-read through getSettings, so callers get
        /// the null-nickname normalisation too.
        /// </summary>
        public Models.Settings setSettings(Models.Settings updateSettings)
        {
            using (var context = new WalletContext())
            {
                var settings = context.Settings.FirstOrDefault();
                if (settings == null)
                {
                    context.Settings.Add(updateSettings);
                }
                else
                {
                    settings.nickname = updateSettings.nickname;
                    settings.timeZone = updateSettings.timeZone;

                    context.Settings.Update(settings);
                }
                context.SaveChanges();
                return this.getSettings();
            }
        }

        /// <summary>
        /// Create Wallet
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public Wallet createWallet(bool forceResync)
        {
            // New keys are generated before the store is touched, so a failure in EthLib leaves
            // the existing wallet in place.
            var walletData = _ethLib.createWallet();
            using (var context = new WalletContext())
            {
                // Every wallet and every recorded transaction, on all networks, is removed, so the
                // store holds exactly one wallet afterwards and no history from the previous
                // address.
                context.Wallets.RemoveRange(context.Wallets);
                context.BlockchainTransactions.RemoveRange(context.BlockchainTransactions);

                context.Wallets.Add(new WalletData()
                {
                    address = walletData.address,
                    PK = walletData.PK,
                    crypto = walletData.crypto,
                    LastUpdated = System.DateTime.UtcNow
                });
                context.SaveChanges();
            }

            //Force scan from StartSyncBlock
            if (forceResync)
            {
                // A resync resets both the in-memory network state and the persisted Blocks row to
                // startSyncBlock, so scanning starts again from there. With no Blocks row for this
                // network, neither is changed.
                using (var context = new StorageContext())
                {
                    var currentBlock = context.Blocks.Where(u => u.network == _ethLib.blockchainNetwork.network)
                            .FirstOrDefault();

                    if (currentBlock != null)
                    {
                        _ethLib.blockchainNetwork.lastSyncedBlock = _ethLib.blockchainNetwork.startSyncBlock;
                        _ethLib.blockchainNetwork.outOfSync = true;
                        _ethLib.blockchainNetwork.syncPercent = 0;
                        _ethLib.blockchainNetwork.syncType = SyncType.resync;

                        currentBlock.block = _ethLib.blockchainNetwork.startSyncBlock;
                        currentBlock.syncType = SyncType.resync;
                        context.Blocks.Update(currentBlock);
                    }

                    context.SaveChanges();
                    Task.Delay(TimeSpan.FromSeconds(3)).Wait();
                }
            }

            // A wallet row now exists, so getWallet takes its EthLib path and does not come back
            // into createWallet; balances are not loaded.
            return this.getWallet(null, false);
        }

        /// <summary>
        /// Update all transactions on storage
        /// </summary>
        /// <param name="blockchainTransactions"></param>
        /// <exception cref="Exception"></exception>
        public void updateBlockchainTransactions(List<BlockchainTransaction> blockchainTransactions)
        {
            // Transactions are matched on network and txId. New ones are added whole, while known
            // ones only get their USD amount and network fee fields refreshed, so fields such as
            // confirmed keep their stored values. Everything is saved in one SaveChanges at the
            // end.
            using (var context = new WalletContext())
            {
                foreach (var blockchainTransaction in blockchainTransactions)
                {
                    var currentBlockchainTransaction = context.BlockchainTransactions
                            .Where(u => u.network == _ethLib.blockchainNetwork.network && u.txId == blockchainTransaction.txId)
                            .FirstOrDefault();

                    if (currentBlockchainTransaction == null)
                    {
                        context.Add(blockchainTransaction);
                    }
                    else
                    {
                        currentBlockchainTransaction.amountInUSD = blockchainTransaction.amountInUSD;
                        currentBlockchainTransaction.networkFee = blockchainTransaction.networkFee;
                        currentBlockchainTransaction.networkFeeInUSD = blockchainTransaction.networkFeeInUSD;
                    }

                    // Logged for every input transaction, whether it was added or updated.
                    _logger.LogWarning(new EventId(5000),
                        $"Transfer {blockchainTransaction.amount} {blockchainTransaction.crypto} from {blockchainTransaction.from} to {blockchainTransaction.to}");
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Cancel pending transactions
        /// </summary>
        /// <param name="txId"></param>
        public void cancelStuckPendingTransactionUnhandled(string txId)
        {

            // The txId goes straight to EthLib with the current wallet, with no lookup, age check
            // or local bookkeeping, unlike cancelStuckPendingTransaction.
            _ethLib.cancelTransaction(_ethLib.wallet, txId);
        }


        /// <summary>
        /// Cancel pending transactions
        /// </summary>
        /// <param name="txId"></param>
        public void cancelStuckPendingTransaction(string txId)
        {
            using (var context = new WalletContext())
            {
                // Only transactions requested before now minus the configured minutes qualify.
                // Example: with 30 minutes, a request made 20 minutes ago is skipped and one made
                // 45 minutes ago is eligible.
                var stuckBefore = Utils.convertToEpoch(System.DateTime.UtcNow.AddMinutes(-Constants.autoClearStuckTransactionAfterMinutes));
                // A null or empty txId matches any unconfirmed transaction on this network; when
                // several qualify, the one with the latest timeStamp is chosen.
                var stuckPendingTransaction = context.BlockchainTransactions
                        .Where(u => u.confirmed == false &&
                            u.network == _ethLib.blockchainNetwork.network &&
                            u.requestTimeStamp < stuckBefore &&
                            (string.IsNullOrEmpty(txId) || u.txId == txId)
                        )
                        .OrderByDescending(u => u.timeStamp)
                        .FirstOrDefault();

                if (stuckPendingTransaction != null)
                {
                    // The cancellation is sent to the chain before any local record is changed.
                    _ethLib.cancelTransaction(_ethLib.wallet, stuckPendingTransaction.txId);

                    using (var contextStorage = new StorageContext())
                    {
                        var bettingTransaction = contextStorage.BetTransactions.Where(u => u.txid == stuckPendingTransaction.txId).FirstOrDefault();

                        if (bettingTransaction != null)
                        {
                            if (bettingTransaction.betEvent == BetEvent.placeBet)
                            {
                                // Loads the bet navigation of the betting transactions so that
                                // bettingTransaction.bet is populated for the lookup by id.
                                contextStorage.BetTransactions.Include(b => b.bet).Load();
                                var bet = contextStorage.Bets.Where(u => u.id == bettingTransaction.bet.id).FirstOrDefault();
                                // A failed placeBet transaction means the bet was never created,
                                // so the bet itself is marked deleted as well as the transaction
                                // being rejected.
                                bet.isDeleted = true;
                            }
                            // The betting transaction is kept and marked failed, whatever its
                            // event type.
                            bettingTransaction.transactionState = TransactionState.failed;

                            _logger.LogError($"Transaction {bettingTransaction.txid} deleted");
                            contextStorage.SaveChanges();

                            // Dropping these entries makes the next read rebuild the bet list and
                            // the vote-open flags for this wallet and house.
                            _cache.Remove($"bets_{this._ethLib.blockchainNetwork.network}");
                            _cache.Remove($"downVoteOpen_{this._ethLib.wallet.address}_{bettingTransaction.houseAddress}_{this._ethLib.blockchainNetwork.network}");
                            _cache.Remove($"upVoteOpen_{this._ethLib.wallet.address}_{bettingTransaction.houseAddress}_{this._ethLib.blockchainNetwork.network}");
                        }
                    }

                    // The wallet's own record is deleted outright rather than marked, so it
                    // disappears from filterWalletTransactions.
                    context.BlockchainTransactions.Remove(stuckPendingTransaction);
                    _logger.LogWarning(new EventId(5000),
                        $"Transaction: {stuckPendingTransaction.txId} removed: {stuckPendingTransaction.confirmed}");

                    context.SaveChanges();
                    // The shared threshold grows by 10 minutes after every successful
                    // cancellation. Example: 30 becomes 40, so the next candidate must be at least
                    // 40 minutes old.
                    Constants.autoClearStuckTransactionAfterMinutes = Constants.autoClearStuckTransactionAfterMinutes + 10;
                }
                else
                {
                    // Also raised when a given txId exists but is confirmed, on another network or
                    // not yet old enough.
                    throw new Exception("Not stuck transaction found");
                }
            }
        }

        /// <summary>
        /// Update Blockchain Pending Transactions
        /// </summary>
        /// <param name="lib"></param>
        /// <exception cref="Exception"></exception>
        public void updatePendingTransactions(EthLib lib)
        {
            // Works on the passed EthLib's network and wallet for the query and the vote cache
            // keys, while the bets cache key takes its network from the injected EthLib.
            using (var contextWallet = new WalletContext())
            {
                //Pending transactions
                var pendingTransactions = contextWallet.BlockchainTransactions
                        .Where(u => u.confirmed == false && u.network == lib.blockchainNetwork.network);

                foreach (var pendingTransaction in pendingTransactions)
                {
                    // The returned tuple carries a nullable state (Item1), block (Item2) and
                    // timestamp (Item3). SaveChanges right after stores, one transaction at a
                    // time, any changes alterTransaction made to the tracked pendingTransaction.
                    var newTransactionDetails = lib.alterTransaction(pendingTransaction);
                    _logger.LogWarning(new EventId(5000),
                        $"Transaction: {pendingTransaction.txId} confirmed: {pendingTransaction.confirmed}");
                    contextWallet.SaveChanges();

                    // Only a failed state reaches the bet update below.
                    if (newTransactionDetails.Item1 != null &&
                        newTransactionDetails.Item1 == TransactionState.failed)
                    {
                        using (var contextStorage = new StorageContext())
                        {
                            var bettingTransaction = contextStorage.BetTransactions
                                .Where(u => u.txid == pendingTransaction.txId)
                                .FirstOrDefault();
                            if (bettingTransaction != null)
                            {
                                if (newTransactionDetails.Item1.Value == TransactionState.failed)
                                {
                                    if (bettingTransaction.betEvent == BetEvent.placeBet)
                                    {
                                        // Same loading step as in cancelStuckPendingTransaction,
                                        // so that bettingTransaction.bet is populated before the
                                        // bet is looked up and marked deleted.
                                        contextStorage.BetTransactions.Include(b => b.bet).Load();
                                        var bet = contextStorage.Bets.Where(u => u.id == bettingTransaction.bet.id).FirstOrDefault();
                                        bet.isDeleted = true;
                                    }
                                    bettingTransaction.transactionState = TransactionState.failed;
                                    _logger.LogError($"Transaction {bettingTransaction.txid} rejected from Blockchain");
                                }
                                else
                                {
                                    if (bettingTransaction.block == 0)
                                    {
                                        bettingTransaction.block = newTransactionDetails.Item2.Value;
                                        //Set transaction Date/Time only First time
                                        bettingTransaction.createdTimestamp = newTransactionDetails.Item3.Value;
                                    }
                                    //Set last update date/time
                                    bettingTransaction.blockUpdated = newTransactionDetails.Item2.Value;
                                    bettingTransaction.lastUpdatedTimestamp = newTransactionDetails.Item3.Value;
                                    bettingTransaction.transactionState = newTransactionDetails.Item1.Value;
                                }

                                contextStorage.SaveChanges();
                                // Cleared only when a betting transaction matched, so unrelated
                                // wallet transfers leave the cached bets alone.
                                _cache.Remove($"bets_{this._ethLib.blockchainNetwork.network}");
                                _cache.Remove($"downVoteOpen_{lib.wallet.address}_{bettingTransaction.houseAddress}_{this._ethLib.blockchainNetwork.network}");
                                _cache.Remove($"upVoteOpen_{lib.wallet.address}_{bettingTransaction.houseAddress}_{this._ethLib.blockchainNetwork.network}");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Import Wallet
        /// </summary>
        /// <param name="importWalletInput"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public Wallet importWallet(ImportWalletInput importWalletInput)
        {
            // Same wipe as createWallet: all wallets and all transactions on every network are
            // removed before the imported wallet is stored.
            using (var context = new WalletContext())
            {
                context.Wallets.RemoveRange(context.Wallets);
                context.BlockchainTransactions.RemoveRange(context.BlockchainTransactions);

                // The private key is lowercased before it is passed to EthLib, so keys that differ
                // only in letter case import as the same key.
                context.Wallets.Add(this._ethLib.importWallet(importWalletInput.PK.ToLower()));
                context.SaveChanges();
            }

            using (var context = new StorageContext())
            {
                var currentBlock = context.Blocks.Where(u => u.network == _ethLib.blockchainNetwork.network)
                        .FirstOrDefault();

                // Unlike createWallet, the resync is not optional here: an imported address may
                // already have history, so the scan position returns to startSyncBlock whenever a
                // Blocks row exists.
                if (currentBlock != null)
                {
                    _ethLib.blockchainNetwork.lastSyncedBlock = _ethLib.blockchainNetwork.startSyncBlock;
                    _ethLib.blockchainNetwork.outOfSync = true;
                    _ethLib.blockchainNetwork.syncPercent = 0;
                    _ethLib.blockchainNetwork.syncType = SyncType.resync;

                    currentBlock.block = _ethLib.blockchainNetwork.startSyncBlock;
                    currentBlock.syncType = SyncType.resync;
                    context.Blocks.Update(currentBlock);
                }

                context.SaveChanges();
                Task.Delay(TimeSpan.FromSeconds(3)).Wait();
            }

            // Returned with balances loaded, whereas createWallet returns the wallet without them.
            return this.getWallet(null, true);
        }

        /// <summary>
        /// Ensure a valid address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public string ensureValidAddress(string address)
        {
            return _ethLib.EnsureValidAddress(address);
        }

        /// <summary>
        /// Calculate and return TX cost from WD all.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public string calculateSendAllAmount(string destinationAddress)
        {
            // Asks EthLib for a fee-only transfer of 0 to the destination and returns the balance
            // minus that fee. Example: balance 1.5 and fee 0.002 give "1.498"; InvariantCulture
            // keeps the decimal point as "." whatever the locale.
            using (var context = new WalletContext())
            {
                var wallet = this.getWallet(null, true);
                var outgoing = this._ethLib.transfer(wallet, 0, destinationAddress, null, true, true);

                //Cache manage and not recalculate all the time when user navigates to send?showCost=true
                this._cache.Set("CachedGasPrice", outgoing.gasPrice, DateTime.Now.AddMinutes(5));
                // Nothing stops the result from being negative when the fee exceeds the balance.
                return string.Format(CultureInfo.InvariantCulture, "{0}", wallet.balance - outgoing.networkFee);
            }
        }

        /// <summary>
        /// Get chain coin exchange rate in USD from current fiat selected
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public decimal getExchangeRate()
        {
            return Tools.getCryptoExchangeRate(_ethLib.blockchainNetwork.crypto);
        }

        /// <summary>
        /// Make a Wallet withdrawal
        /// </summary>
        /// <param name="toAddress"></param>
        /// <param name="amount"></param>
        /// <exception cref="Exception"></exception>
        public BlockchainTransaction withdraw(string destinationAddress, decimal amount, bool calcNetFeeOnly)
        {
            using (var context = new WalletContext())
            {
                // The wallet is fetched with balances because the check below compares them with
                // the amount plus the fee.
                var wallet = this.getWallet(houseData: null, includeBalances: true);
                // The gas price comes from the cache entry set by calculateSendAllAmount and is
                // null when that entry has expired after five minutes or was never set.
                var outgoing = this._ethLib.transfer(from: wallet, amount: amount, destinationAddress: destinationAddress,
                    gasPrice: (BigInteger?)this._cache.Get("CachedGasPrice"), calcNetFeeOnly: calcNetFeeOnly, isETHTransfer: true);

                // The balance must cover both the amount and the fee, in fee-only mode too.
                // Example: balance 1.0, amount 0.99, fee 0.02 needs 1.01, so it throws.
                if (wallet.balance < amount + outgoing.networkFee)
                {
                    throw new Exception("Insufficient balance on your Wallet.");
                }

                // amountInUSD uses the exchange rate at request time, and requestTimeStamp is the
                // epoch value that the stuck-transaction age check and the date filters compare
                // against.
                var transaction = new BlockchainTransaction()
                {
                    amount = amount,
                    amountInUSD = amount * Tools.getCryptoExchangeRate(this._ethLib.blockchainNetwork.crypto),
                    from = wallet.address,
                    networkFee = outgoing.networkFee,
                    to = destinationAddress,
                    transactionType = TransactionType.withdraw,
                    txId = outgoing.txId,
                    network = this._ethLib.blockchainNetwork.network,
                    crypto = this._ethLib.blockchainNetwork.crypto,
                    networkFeeInUSD = outgoing.networkFeeInUSD,
                    requestTimeStamp = Utils.convertToEpoch(DateTime.UtcNow)
                };

                if (!calcNetFeeOnly)
                {
                    context.BlockchainTransactions.Add(transaction);
                    context.SaveChanges();
                }

                return transaction;
            }
        }

        /// <summary>
        /// Deposit to House
        /// </summary>
        /// <param name="houseData"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public BlockchainTransaction depositToHouse(HouseData houseData, decimal amount, bool calcNetFeeOnly)
        {
            // Houses at version 104 or above are rejected before the wallet or the chain is
            // touched.
            if (houseData.version >= 104)
            {
                throw new Exception("Deposits are't supported by this Brivaro version. Please downgrade");
            }

            using (var context = new WalletContext())
            {
                var wallet = this.getWallet(houseData: null, includeBalances: true);
                var outgoing = this._ethLib.transfer(from: wallet, amount: amount, destinationAddress: houseData.address,
                    gasPrice: null, calcNetFeeOnly: calcNetFeeOnly, isETHTransfer: false);

                // Unlike withdraw, this check is skipped in fee-only mode and leaves the network
                // fee out. Example: balance 1.0 and amount 1.0 pass even with a fee.
                if (!calcNetFeeOnly && wallet.balance < amount)
                {
                    throw new Exception("Insufficient balance. Please make a deposit.");
                }

                var transaction = new BlockchainTransaction()
                {
                    amount = amount,
                    amountInUSD = amount * Tools.getCryptoExchangeRate(this._ethLib.blockchainNetwork.crypto),
                    from = wallet.address,
                    networkFee = outgoing.networkFee,
                    to = houseData.address,
                    transactionType = TransactionType.depositToHouse,
                    txId = outgoing.txId,
                    network = this._ethLib.blockchainNetwork.network,
                    crypto = this._ethLib.blockchainNetwork.crypto,
                    networkFeeInUSD = outgoing.networkFeeInUSD,
                    requestTimeStamp = Utils.convertToEpoch(DateTime.UtcNow)
                };
                if (!calcNetFeeOnly)
                {
                    context.BlockchainTransactions.Add(transaction);
                    context.SaveChanges();
                }

                return transaction;
            }
        }

        /// <summary>
        /// Get internal house balance on Wallet.
        /// </summary>
        /// <param name="wallet"></param>
        /// <returns></returns>
        public List<HouseBalance> deepScanWalletHouseBalances(Wallet wallet)
        {
            // Only the wallet's address is used; the scan itself is done by EthLib.
            return _ethLib.deepScanWalletHouseBalances(wallet.address);
        }

        /// <summary>
        /// Withdraw From House
        /// </summary>
        /// <param name="houseData"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public BlockchainTransaction withdrawFromHouse(HouseData house, decimal amount, bool calcNetFeeOnly)
        {
            using (var context = new WalletContext())
            {
                // The wallet is fetched for this house, so its houseBalance can be checked against
                // the amount below.
                var wallet = this.getWallet(houseData: house, includeBalances: true);
                var outgoing = this._ethLib.withdrawFromHouse(from: wallet, houseAddress: house.address, amount: amount, 
                    calcNetFeeOnly: calcNetFeeOnly);

                // Two separate checks: the wallet must pay the network fee, while the amount comes
                // out of the house balance. Example: wallet 0.001, fee 0.002 fails on the first
                // check even with enough in the house.
                if (wallet.balance < outgoing.networkFee)
                {
                    throw new Exception("Insufficient balance on your Wallet");
                }

                if (wallet.houseBalance < amount)
                {
                    throw new Exception("Insufficient balance on your betting account.");
                }

                // Recorded as moving from the house address to the wallet, so
                // filterWalletTransactions still finds it through the to address.
                var transaction = new BlockchainTransaction()
                {
                    amount = amount,
                    amountInUSD = amount * Tools.getCryptoExchangeRate(this._ethLib.blockchainNetwork.crypto),
                    from = house.address,
                    networkFee = outgoing.networkFee,
                    to = wallet.address,
                    transactionType = TransactionType.withdrawFromHouse,
                    txId = outgoing.txId,
                    network = this._ethLib.blockchainNetwork.network,
                    crypto = this._ethLib.blockchainNetwork.crypto,
                    networkFeeInUSD = outgoing.networkFeeInUSD,
                    requestTimeStamp = Utils.convertToEpoch(DateTime.UtcNow)
                };
                if (!calcNetFeeOnly)
                {
                    context.BlockchainTransactions.Add(transaction);
                    context.SaveChanges();
                }

                return transaction;
            }
        }

        /// <summary>
        /// Filter Wallet transactions
        /// </summary>
        /// <param name="hashes"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="confirmed"></param>
        /// <returns></returns>
        public List<BlockchainTransaction> filterWalletTransactions(List<string> hashes, List<TransactionType> transactionTypes, DateTime? from, DateTime? to, bool? confirmed, bool? status, string houseAddress)
        {
            // Empty hash and type lists mean no filter, so neither list may be null. Addresses are
            // compared in lower case on both sides. The from bound is exclusive and the to bound
            // inclusive: with both set to the same instant, a transaction stamped exactly then
            // passes the to check but fails the from check.
            var walletAddress = this.getWallet(null, false).address.ToLower();
            var fromTimeStamp = from.HasValue ? Utils.convertToEpoch(from.Value) : 0;
            var toTimeStamp = to.HasValue ? Utils.convertToEpoch(to.Value) : 0;
            using (var context = new WalletContext())
            {
                return context.BlockchainTransactions
                    .Where(u => (u.network == _ethLib.blockchainNetwork.network) &&
                        (u.from.ToLower() == walletAddress || u.to.ToLower() == walletAddress) &&
                        (hashes.Count == 0 || hashes.Contains(u.txId)) &&
                        (transactionTypes.Count == 0 || transactionTypes.Contains(u.transactionType)) &&
                        (!from.HasValue || u.requestTimeStamp > fromTimeStamp) &&
                        (!to.HasValue || u.requestTimeStamp <= toTimeStamp) &&
                        (!confirmed.HasValue || u.confirmed == confirmed) &&
                        (!status.HasValue || u.status == status)
                    ).ToList();
            }
        }

        /// <summary>
        /// Withdraw From House
        /// </summary>
        /// <param name="houseData"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public BlockchainTransaction withdrawFromHouseToAddress(HouseData house, string destinationAddress, decimal amount, bool calcNetFeeOnly)
        {
            // Same fee and house-balance checks as withdrawFromHouse, but the chain call names a
            // third destination address.
            using (var context = new WalletContext())
            {
                var wallet = this.getWallet(houseData: house, includeBalances: true);
                var outgoing = this._ethLib.withdrawFromHouseToAddress(wallet, 
                    house.address,
                    destinationAddress,
                    amount, 
                    calcNetFeeOnly);

                if (wallet.balance < outgoing.networkFee)
                {
                    throw new Exception("Insufficient balance on your Wallet");
                }

                if (wallet.houseBalance < amount)
                {
                    throw new Exception("Insufficient balance on your betting account.");
                }

                // Recorded from the wallet to the house, with the real destination kept in
                // externalWalletAddress and the same withdrawFromHouse type as a withdrawal to the
                // wallet.
                var transaction = new BlockchainTransaction()
                {
                    amount = amount,
                    amountInUSD = amount * Tools.getCryptoExchangeRate(
                    this._ethLib.blockchainNetwork.crypto),
                    from = wallet.address,
                    networkFee = outgoing.networkFee,
                    to = house.address,
                    externalWalletAddress = destinationAddress,
                    transactionType = TransactionType.withdrawFromHouse,
                    txId = outgoing.txId,
                    network = this._ethLib.blockchainNetwork.network,
                    crypto = this._ethLib.blockchainNetwork.crypto,
                    networkFeeInUSD = outgoing.networkFeeInUSD,
                    requestTimeStamp = Utils.convertToEpoch(DateTime.UtcNow)
                };
                if (!calcNetFeeOnly)
                {
                    context.BlockchainTransactions.Add(transaction);
                    context.SaveChanges();
                }

                return transaction;
            }
        }

        /// <summary>
        /// Export wallet private key
        /// </summary>
        /// <returns></returns>
        public string exportPrivateKey()
        {
            using (var context = new WalletContext())
            {
                // The most recently updated wallet row is used, matching getWallet's choice.
                var currentWallet = context.Wallets.OrderByDescending(u => u.LastUpdated).FirstOrDefault();
                if (currentWallet == null)
                {
                    // With no wallet stored, a new one is created without resync and its key is
                    // returned, so this call can change the stored wallet.
                    return this.createWallet(false).PK;
                }
                else
                {
                    return currentWallet.PK;
                }
            }
        }

        /// <summary>
        /// Get Wallet
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public Wallet getWallet(HouseData houseData, bool includeBalances)
        {
            using (var context = new WalletContext())
            {
                // The newest row by LastUpdated is taken; after createWallet or importWallet it is
                // the only row.
                var currentWallet = context.Wallets.OrderByDescending(u => u.LastUpdated).FirstOrDefault();
                if (currentWallet == null)
                {
                    // On an empty store the result comes from createWallet's own getWallet(null,
                    // false) call, so the requested house and balances are not applied on this
                    // path.
                    return this.createWallet(false);
                }
                else
                {
                    var wallet = _ethLib.getWallet(currentWallet, houseData, includeBalances);
                    // The warning threshold comes from EthLib and is set on every wallet returned
                    // through this path.
                    wallet.minWalletBalanceWarningAmount = _ethLib.getMinWalletBalanceWarningAmount();
                    return wallet;
                }
            }
        }
    }
}
