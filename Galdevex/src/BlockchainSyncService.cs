/*
 * Runs a hosted background loop that keeps a local store in step with the selected blockchain
 * network. Each pass reads the chain head and splits the new block range into parallel scan jobs
 * for trackers, houses, oracles, events, bets and wallet transfers. It refreshes the found items
 * from the chain through EthLib and hands them to the repositories. Progress and reachability are
 * written onto the shared BlockchainNetwork object and broadcast to all SignalR clients, and cache
 * entries built from changed data are removed. The head block is stored only at the end of a pass,
 * so a pass that is abandoned or throws rescans the same range on the next pass. Resync markers, a
 * changed selected house or a changed contract hash restart or abandon the pass, and failures
 * shrink the parallelism and job size.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Ethereum;
using Framework;
using Galdevex.Hubs;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Models;
using Models.Enums;
using Models.Helper;
using Models.ViewModels;
using Repositories;
using SQLite;

namespace Galdevex
{
    /// <summary>
    /// Hosted service whose ExecuteAsync runs until the host stops. Every step of a pass reads and
    /// mutates the same BlockchainNetwork instance from the configured Networks list.
    /// </summary>
    public class BlockchainSyncService : BackgroundService
    {
        private readonly ILogger<BlockchainSyncService> _logger;
        private readonly IHubContext<SignalRNotificationHub> _hubContext;
        private readonly IHousesRepository _housesRepository;
        private readonly IStateRepository _stateRepository;
        private readonly IWalletsRepository _walletsRepository;
        private readonly ITrackersRepository _trackersRepository;
        private readonly IOraclesRepository _oraclesRepository;
        /// <summary>
        /// Reloaded from the houses repository on every pass. SyncEvents reads the oracle address
        /// and oracle creation block from this field rather than from its own parameter, so it must
        /// be set before SyncEvents is called.
        /// </summary>
        private HouseData selectedHouse;
        /// <summary>
        /// Taken from the options once. Its BlockchainNetwork entries are mutated in place for the
        /// selection flag, progress, reachability and the tuning values lowered after failures.
        /// </summary>
        private Networks _networks;
        /// <summary>
        /// Carries the current network and wallet. setNetwork and setWallet change them for every
        /// later call, including the scan jobs started with Task.Run.
        /// </summary>
        private EthLib _ethLib;
        private IMemoryCache _cache;
        private readonly IServiceProvider _provider;

        /// <summary>
        /// Only stores the injected dependencies. The network objects are read from the options
        /// value once, so all later changes go to that single instance.
        /// </summary>
        public BlockchainSyncService(IServiceProvider serviceProvider, IHubContext<SignalRNotificationHub> hubContext,
            ILogger<BlockchainSyncService> logger,
            IOptions<Networks> networks,
            IHousesRepository housesRepository,
            IWalletsRepository walletsRepository,
            ITrackersRepository trackersRepository,
            IOraclesRepository oraclesRepository,
            IStateRepository stateRepository,
            EthLib ethLib,
            IMemoryCache memoryCache)
        {
            _logger = logger;
            _hubContext = hubContext;
            _networks = networks.Value;
            _walletsRepository = walletsRepository;
            _housesRepository = housesRepository;
            _trackersRepository = trackersRepository;
            _oraclesRepository = oraclesRepository;
            _stateRepository = stateRepository;
            _ethLib = ethLib;
            _cache = memoryCache;
            _provider = serviceProvider;
        }

        /// <summary>
        /// Broadcasts the whole network object, with its progress, block numbers and flags, to
        /// every connected client under "handleConnectionState". It is called after almost every
        /// step so the UI can follow the sync.
        /// </summary>
        private void pushNetworkChange(BlockchainNetwork net)
        {
            // The returned task is not awaited, so the sync carries on without waiting for
            // delivery to the clients.
            _hubContext.Clients.All.SendAsync("handleConnectionState", net);
        }

        /// <summary>
        /// Scans the given oracle addresses over the block range from fromBlock (or the network's
        /// last synced block) up to toBlock in numberOfTasks + 1 parallel jobs. It merges the
        /// per-job results, refreshes each oracle and subcategory from the chain and stores them.
        /// It reports progress as syncPercent plus 4, 10, 12, 14, 16 and finally 18. The caller
        /// must pass a numberOfTasks computed from the same start block, or the jobs will not reach
        /// toBlock.
        /// </summary>
        private async Task syncOracles(ulong numberOfTasks, BlockchainNetwork net, ulong toBlock, List<string> oraclesForScan, decimal syncPercent, ulong? fromBlock = null)
        {
            var oracleTasks = new List<Task<ScanOraclesOutput>>();

            // The bound is inclusive so the last, partial range is covered. For example, from 1000
            // to 26000 with 10000 blocks per job gives 2 tasks and three jobs: 1000–11000,
            // 11000–21000 and 21000–26000. Neighbouring jobs share their boundary block, and the
            // grouping below removes the resulting duplicates.
            for (ulong i = 0; i <= numberOfTasks; i++)
            {
                // An explicit fromBlock lets the caller rescan newly seen oracles from
                // startSyncBlock instead of from the last synced block.
                var tmpFrom = (fromBlock ?? net.lastSyncedBlock) + (i * net.numberOfBlocksPerSyncJob);
                var tmpTo = Math.Min(toBlock, (fromBlock ?? net.lastSyncedBlock) + ((i + 1) * net.numberOfBlocksPerSyncJob));
                // tmpFrom and tmpTo are declared inside the loop, so each lambda captures its own
                // range rather than the final loop value.
                var oracleTask = Task.Run(() => _ethLib.scanOracles(oraclesForScan, tmpFrom, tmpTo));
                oracleTasks.Add(oracleTask);
            }

            _logger.LogInformation(LoggingEvents.SyncBlockchain, "Syncing Oracles");
            // If any job throws, the exception surfaces here and propagates to the catch in
            // ExecuteAsync, and the pass does not store its head block.
            await Task.WhenAll(oracleTasks.ToArray());
            net.syncPercent = syncPercent + 4;
            pushNetworkChange(net);

            // This query is deferred because it has no ToList. It is re-evaluated for each lookup
            // in the ForEach below. For each address it takes the lowest creation block and the
            // highest blockUpdated seen across all jobs.
            var oraclesBlocks =
                oracleTasks.SelectMany(u => u.Result.oracles)
                    .GroupBy(p => p.address)
                    .Select(gr => new
                        {address = gr.Key, blockCreated = gr.Min(u => u.block), blockUpdated = gr.Max(u => u.blockUpdated.Value)}
                    );


            // Keeps one record per oracle address: the copy from the earliest block.
            var oracles = oracleTasks.SelectMany(u => u.Result.oracles).OrderBy(k => k.block).GroupBy(p => p.address)
                .Select(g => g.First()).ToList();

            // Widens the kept record to cover every job. For example, an oracle reported at block
            // 1200 with update 1200 in one job and at block 15000 with update 15300 in another
            // ends up with block 1200 and blockUpdated 15300.
            oracles.ForEach(u =>
            {
                u.block = oraclesBlocks.Where(i => i.address == u.address).Select(o => o.blockCreated).FirstOrDefault();
                u.blockUpdated = oraclesBlocks.Where(i => i.address == u.address).Select(o => o.blockUpdated).FirstOrDefault();
            });

            // Subcategories are deduplicated per oracle address and remote id, keeping the
            // earliest-block copy.
            var subcategories = oracleTasks.SelectMany(u => u.Result.subcategories)
                .OrderBy(k => k.block)
                .GroupBy(p => new {p.oracleAddress, p.remoteId }).Select(g => g.First()).ToList();

            // Each oracle is refreshed from the chain in parallel. The obsoleteVersion flag used
            // just below is read after this refresh.
            Parallel.ForEach(oracles, new ParallelOptions { MaxDegreeOfParallelism = net.maxDegreeOfParallelism }, u =>
            {
                _ethLib.updateOraclesFromBlockchain(u);
            });

            net.syncPercent = syncPercent + 10;
            pushNetworkChange(net);

            // Subcategories whose oracle is marked obsolete are dropped, so they are neither
            // refreshed nor stored.
            subcategories.RemoveAll(u => oracles.Where(o => o.obsoleteVersion).Select(i => i.address).ToList().IndexOf(u.oracleAddress) > -1);
            Parallel.ForEach(subcategories, new ParallelOptions { MaxDegreeOfParallelism = net.maxDegreeOfParallelism }, u => { _ethLib.updateOracleSubcategoriesFromBlockchain(u); });

            net.syncPercent = syncPercent + 12;
            pushNetworkChange(net);

            // Oracles are stored before their subcategories.
            _oraclesRepository.updateOracles(oracles);

            net.syncPercent = syncPercent + 14;
            pushNetworkChange(net);

            _oraclesRepository.updateSubcategories(subcategories);

            net.syncPercent = syncPercent + 16;
            pushNetworkChange(net);

            // The subcategory cache key is built from the lowercased contract address and the
            // current EthLib network, the same shape used in SyncEvents. This way the next read
            // rebuilds it from the updated store.
            foreach (var contractAddress in oracles.Select(u => u.address).Distinct())
            {
                _cache.Remove($"Subcategories{contractAddress.ToLower()}_{_ethLib.blockchainNetwork.network}");
            }

            net.syncPercent = syncPercent + 18;
            pushNetworkChange(net);

        }

        /// <summary>
        /// Scans the selected house's oracle for events over fromBlock–toBlock in parallel jobs. It
        /// passes existingEventIds through to the scanner, refreshes each event from the chain for
        /// houseData, stores the events and clears the dependent caches. It reports networkProgress
        /// plus 11, 19 and 20.
        /// </summary>
        private async Task SyncEvents(BlockchainNetwork net, ulong fromBlock, ulong toBlock, List<Tuple<string, uint>> existingEventIds, decimal networkProgress,
            HouseData houseData)
        {
            // Blocks before the oracle was created cannot hold its events, so scanning starts at
            // whichever is later. For example, fromBlock 1000 with the oracle created at 8000
            // starts at 8000.
            var shift = Math.Max(fromBlock, selectedHouse.oracle.block);
            // With shift 8000, toBlock 30000 and 10000 blocks per job, this gives 2, so three jobs
            // run: 8000–18000, 18000–28000 and 28000–30000. shift must not exceed toBlock, because
            // the subtraction is unsigned.
            var numberOfSyncJobs = (toBlock - shift) / net.numberOfBlocksPerSyncJob;

            var oracleEventsTasks = new List<Task<ScanEventsOutput>>();
            for (ulong i = 0; i <= numberOfSyncJobs; i++)
            {
                var tmpFrom = shift + (i * net.numberOfBlocksPerSyncJob);
                var tmpTo = Math.Min(toBlock, shift + ((i + 1) * net.numberOfBlocksPerSyncJob));
                // The oracle address is lowercased before being passed to the scanner.
                var scanEventsTask = Task.Run(() => _ethLib.scanEvents(tmpFrom, tmpTo,
                    selectedHouse.oracle.address.ToLower(), existingEventIds));
                oracleEventsTasks.Add(scanEventsTask);
            }

            _logger.LogInformation(LoggingEvents.SyncBlockchain, "Syncing Events");
            await Task.WhenAll(oracleEventsTasks.ToArray());
            net.syncPercent = networkProgress + 11;
            pushNetworkChange(net);
            // One event per remote id is kept, the copy with the lowest block.
            var oracleEvents = oracleEventsTasks.SelectMany(u => u.Result.oracleEvents).OrderBy(k => k.block).GroupBy(p => new {p.remoteId}).Select(g => g.First()).ToList();

            // Events are refreshed concurrently, limited to the network's configured degree of
            // parallelism.
            Parallel.ForEach(oracleEvents, new ParallelOptions {MaxDegreeOfParallelism = net.maxDegreeOfParallelism}, u =>
            {
                _ethLib.updateOracleEventsFromBlockchain(u, houseData);
            });
            net.syncPercent = networkProgress + 19;
            pushNetworkChange(net);

            // The events are stored before the caches are cleared, so a rebuild of a cleared entry
            // reads the new rows.
            _oraclesRepository.updateOracleEvents(oracleEvents);

            // The cache is cleared only when something changed. Errors from the removals are
            // ignored.
            if (oracleEvents.Count > 0)
            {
                try
                {
                    _cache.Remove($"Events{selectedHouse.oracle.address.ToLower()}_{_ethLib.blockchainNetwork.network}");
                    _cache.Remove($"Subcategories{selectedHouse.oracle.address.ToLower()}_{_ethLib.blockchainNetwork.network}");
                    _cache.Remove($"bets_{_ethLib.blockchainNetwork.network}");
                }
                catch { }
            }

            net.syncPercent = networkProgress + 20;
            pushNetworkChange(net);

        }


        /// <summary>
        /// Chooses the network once at startup, then repeats sync passes until cancellation. Each
        /// pass re-reads state, finds the chain head, handles resync markers and runs the steps in
        /// order: trackers, houses, oracles, house updates, tracker links, then events, bets and
        /// transfers for the selected house. It stores the head block last. Every wait goes through
        /// Task.Delay with an empty continuation, so cancellation ends the wait without throwing
        /// and the loop condition then stops the service.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Filled from the wallet on each pass. It is used in cache keys and, in topic form, to
            // filter transfers.
            var walletAddress = "";
            var walletAddressAsTopic = "";
            BlockchainNetwork net;
            // The network with the most recent networkLastSync row is resumed if it is still in
            // the supported list. Otherwise the network already flagged as selected in
            // configuration is used.
            using (var ctx = new StorageContext())
            {
                var blockFromHistory = ctx.Blocks.OrderByDescending(u => u.networkLastSync).FirstOrDefault();

                if (blockFromHistory != null)
                {
                    var network = _networks.supportedNetworks.Where(u => u.network == blockFromHistory.network)
                        .FirstOrDefault();
                    if (network != null)
                    {
                        // Clears every flag first so that only the resumed network ends up
                        // selected.
                        _networks.supportedNetworks.ForEach(u => u.selected = false);
                        // Select sets the flag as a side effect, and FirstOrDefault makes the
                        // query run.
                        net = _networks.supportedNetworks.Where(u => u.network == blockFromHistory.network)
                            .Select(c =>
                            {
                                c.selected = true;
                                return c;
                            }).FirstOrDefault();
                    }
                    else
                    {
                        net = _networks.supportedNetworks.Where(u => u.selected).FirstOrDefault();
                    }
                }
                else
                {
                    net = _networks.supportedNetworks.Where(u => u.selected).FirstOrDefault();
                }
            }

            // The selection is applied again for whichever branch chose net, leaving exactly the
            // entries with net's network flagged. The loop reads this flag at the start of every
            // pass.
            _networks.supportedNetworks.ForEach(u => u.selected = false);
            _networks.supportedNetworks.Where(u => u.network == net.network).Select(c =>
            {
                c.selected = true;
                return c;
            }).FirstOrDefault();

            // EthLib must point at the chosen network before the contract hash and chain head are
            // read from it.
            _ethLib.setNetwork(net);

            // The selected house may differ on the chosen network, so any cached value is
            // discarded.
            _cache.Remove($"SelectedHouse_{net.network}");

            _logger.LogWarning(LoggingEvents.SyncBlockchain,
                $"Web Path: {Path.Combine(Directory.GetCurrentDirectory(), "wwwroot")}");
            Utils.OpenBrowsers();

            _logger.LogWarning(LoggingEvents.SyncBlockchain, $"Start syncing {net.network} network");
            var gasPriceMultiplier = _stateRepository.getGasPriceMultiplier();
            // The supported-contract hash is compared with the hash stored for the network. A
            // difference forces the first pass to start from startSyncBlock, and the flag is
            // cleared only after a pass completes and stores the new hash.
            var supportedContractsHash = _ethLib.getSupportedSmartContractsHash();
            var resyncDueSupportedContractsHashMismatch = supportedContractsHash !=
                                             _stateRepository.getSupportedSmartContractsStoredHash(net.network);

            // A pass ends either normally or early through continue. Every early exit skips
            // storing the head block, so the next pass restarts from the same block.
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // Re-reading the flag each pass lets a network switch made elsewhere take
                    // effect at the next pass.
                    net = _networks.supportedNetworks.Where(u => u.selected).FirstOrDefault();

                    using (var throttler = new SemaphoreSlim(net.maxDegreeOfParallelism))
                    {
                        Models.Block lastSyncedBlock;
                        using (var ctx = new StorageContext())
                        {
                            // Each network has one Block row holding its last stored block and a
                            // syncType marker.
                            lastSyncedBlock = ctx.Blocks.Where(i => i.network == net.network).FirstOrDefault();

                            if (lastSyncedBlock == null)
                            {
                                // A network seen for the first time gets a row at startSyncBlock,
                                // which makes this pass an initial sync.
                                lastSyncedBlock = new Models.Block
                                {
                                    block = net.startSyncBlock,
                                    network = net.network,
                                    networkLastSync = DateTime.UtcNow
                                };
                                ctx.Blocks.Add(lastSyncedBlock);
                                ctx.SaveChanges();
                                net.lastSyncedBlock = lastSyncedBlock.block;
                            }
                            else if (resyncDueSupportedContractsHashMismatch)
                            {
                                // Only the in-memory start is reset here. The stored row keeps its
                                // block until the end of a successful pass overwrites it.
                                net.lastSyncedBlock = net.startSyncBlock;
                                _logger.LogError(LoggingEvents.SyncBlockchain,
                                    "Force resync supported smart contracts have changed");
                            }
                            else if (lastSyncedBlock.block == net.startSyncBlock)
                            {
                                // When the stored row is still at startSyncBlock, the hash is read
                                // again and the mismatch flag recomputed from it.
                                supportedContractsHash = _ethLib.getSupportedSmartContractsHash();
                                resyncDueSupportedContractsHashMismatch = supportedContractsHash !=
                                                                          _stateRepository.getSupportedSmartContractsStoredHash(
                                                                              net.network);
                                net.lastSyncedBlock = lastSyncedBlock.block;
                            }
                            else
                            {
                                net.lastSyncedBlock = lastSyncedBlock.block;
                            }
                        }


                        // Happens when the selected network changed since the last pass. EthLib is
                        // switched before any scanning.
                        if (net.network != _ethLib.blockchainNetwork.network)
                        {
                            _ethLib.setNetwork(net);

                            // Update Gas Price Multiplier
                            gasPriceMultiplier = _stateRepository.getGasPriceMultiplier();
                        }

                        // Fetch wallet.
                        _ethLib.setWallet(_walletsRepository.getWallet(null, false));
                        // Lowercased so it matches the lowercased addresses used in cache keys and
                        // the bet filter. The topic form is what the transfer scan receives.
                        walletAddress = _ethLib.wallet.address.ToLower();
                        walletAddressAsTopic = walletAddress.toTopic();

                        // Fetch selected house
                        selectedHouse = _housesRepository.getSelectedHouse();

                        // Pending wallet transactions are refreshed through EthLib on every pass,
                        // before the head block is read.
                        _walletsRepository.updatePendingTransactions(_ethLib);

                        ulong toBlock;
                        try
                        {
                            // Gas price is fetched for logging only when no sample exists or the
                            // newest sample is more than 30 seconds old. For example, a last
                            // sample at 12:00:00 triggers a fetch at 12:00:31 but not at 12:00:20.
                            if (net.lastGasPrices == null || net.lastGasPrices.Count == 0 ||
                                net.lastGasPrices.OrderByDescending(i => i.timeStamp).Take(1)
                                    .Select(k => k.timeStamp)
                                    .FirstOrDefault() < DateTime.UtcNow.AddSeconds(-30))
                            {
                                _logger.LogWarning(LoggingEvents.SyncBlockchain,
                                    $"{net.network} blockchain Gas Price(last {20} Minutes): {_ethLib.GetGasPrice()} Wei");
                            }

                            // A failure here or in the gas price call lands in the catch below and
                            // marks the network unreachable.
                            toBlock = _ethLib.getLastBlock();


                            // Nothing new: the network is reported as fully synced and the pass
                            // waits 10 seconds before looking again.
                            if (toBlock == net.lastSyncedBlock)
                            {
                                net.isBlockchainNetworkReachable = true;
                                net.syncPercent = 100;
                                net.currentBlock = net.lastSyncedBlock;
                                pushNetworkChange(net);
                                await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken)
                                    .ContinueWith(tsk => { });
                                continue;
                            }

                            // A head below the configured start block means the node is not at a
                            // usable height yet, so the pass waits instead of scanning.
                            if (toBlock < net.startSyncBlock)
                            {
                                _logger.LogError(LoggingEvents.SyncBlockchain,
                                    $"Network wrong state detected. Waiting...");
                                net.isBlockchainNetworkReachable = true;
                                net.syncPercent = 100;
                                net.currentBlock = net.lastSyncedBlock;
                                pushNetworkChange(net);
                                await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken)
                                    .ContinueWith(tsk => { });
                                continue;
                            }

                            // The head is behind the stored block, so the start is moved to one
                            // block below the head. For example, stored 5000 with head 4990
                            // rescans 4989–4990. The stored row changes only if the pass
                            // completes.
                            if (toBlock < net.lastSyncedBlock)
                            {
                                _logger.LogError(LoggingEvents.SyncBlockchain,
                                    $"Network wrong state detected. Resync last blocks");
                                net.lastSyncedBlock = toBlock - 1;
                                net.isBlockchainNetworkReachable = true;
                                net.currentBlock = net.lastSyncedBlock;
                                pushNetworkChange(net);
                            }
                        }
                        catch (Exception e)
                        {
                            // The network is flagged unreachable and out of sync with 0% progress.
                            // The pass retries after 10 seconds.
                            net.isBlockchainNetworkReachable = false;
                            net.outOfSync = true;
                            net.syncPercent = 0;
                            pushNetworkChange(net);
                            _logger.LogError(LoggingEvents.SyncBlockchain, "Exception {Exception}", e.ToString());
                            await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken)
                                .ContinueWith(tsk => { });
                            continue;
                        }

                        net.isBlockchainNetworkReachable = true;
                        // A resync marker restarts the network from startSyncBlock. All bets
                        // and bet transactions are deleted, and cached house and vote entries are
                        // dropped, because the data no longer matches the chain.
                        if (lastSyncedBlock.syncType == SyncType.resync || net.syncType == SyncType.resync)
                        {
                            _cache.Remove($"SelectedHouse_{net.network}");
                            if (selectedHouse != null)
                            {
                                _cache.Remove(
                                    $"downVoteOpen_{walletAddress}_{selectedHouse.address}_{_ethLib.blockchainNetwork.network}");
                                _cache.Remove(
                                    $"upVoteOpen_{walletAddress}_{selectedHouse.address}_{_ethLib.blockchainNetwork.network}");
                            }

                            using (var ctx = new StorageContext())
                            {
                                ctx.BetTransactions.RemoveRange(ctx.BetTransactions);
                                ctx.Bets.RemoveRange(ctx.Bets);
                                ctx.SaveChanges();
                            }

                            // The in-memory marker is cleared here so it fires once. The stored
                            // row keeps its resync marker until the end of the pass, where that
                            // marker lets the new head be stored and resets it to normal.
                            net.lastSyncedBlock = net.startSyncBlock;
                            net.syncType = SyncType.normal;
                            // The wallet is fetched again after the reset so the address used
                            // below is current.
                            _ethLib.setWallet(_walletsRepository.getWallet(null, false));
                            walletAddress = _ethLib.wallet.address.ToLower();
                            walletAddressAsTopic = walletAddress.toTopic();
                            _logger.LogCritical(LoggingEvents.SyncBlockchain, $"Resync Network {net.network}");
                        }

                        // Flags a lag of more than 5 blocks. The subtraction cannot go negative
                        // because the checks above ensure the head is at or above both
                        // startSyncBlock and lastSyncedBlock.
                        net.outOfSync = toBlock - net.lastSyncedBlock > 5;
                        net.syncPercent = 0;
                        pushNetworkChange(net);
                        _logger.LogWarning(LoggingEvents.SyncBlockchain,
                            $"{net.network} blockchain sync started. Last synced block: {lastSyncedBlock.block}, Last network block: {toBlock} {net.syncPercent}%");



                        // currentBlock shows the head this pass is syncing to. lastSyncedBlock
                        // advances only at the end.
                        net.currentBlock = toBlock;


                        try
                        {
                            // true when this pass starts from startSyncBlock. It covers a fresh
                            // network, a resync reset and a forced resync after a contract hash
                            // mismatch.
                            bool initialSync = net.startSyncBlock == net.lastSyncedBlock;
                            // Integer division, so the loops below run this many plus one jobs.
                            // For example, 1000 to 26000 at 10000 per job gives 2 and three jobs.
                            var numberOfTasks = (toBlock - net.lastSyncedBlock) / net.numberOfBlocksPerSyncJob;
                            _logger.LogInformation(LoggingEvents.SyncBlockchain,
                                $"{net.network} blockchain sync tasks: {numberOfTasks}");

                            // Start empty so the later tracker-link steps work when the
                            // known-tracker shortcut skips scanning.
                            var trackerHouses = new List<TrackerHouse>();
                            var trackers = new List<TrackerData>();

                            // Tracker, house and oracle scanning runs when the stored sync type
                            // is normal or the pass starts from startSyncBlock (a resync after a
                            // house or wallet change re-reads the houses and their oracles).
                            if (lastSyncedBlock.syncType == SyncType.normal || initialSync)
                            {
                                // net.syncType is checked between steps. When it reads resync, the
                                // pass is abandoned before the block is stored, so the range is
                                // rescanned next pass.
                                if (net.syncType == SyncType.resync)
                                    continue;
                                // On an initial sync with a configured known-tracker list, the
                                // list is used directly instead of scanning the whole range for
                                // trackers.
                                if (initialSync && ((net.trackersData != null)))
                                {
                                    // Known trackers get block 0 and the current network. Their
                                    // details come from the chain refresh below.
                                    trackers = net.trackersData != null
                                        ? net.trackersData.knownTrackers.Select(u =>
                                            new TrackerData {address = u, block = 0, network = net.network}).ToList()
                                        : new List<TrackerData>();
                                    net.syncPercent = 2;
                                    pushNetworkChange(net);
                                }
                                else
                                {
                                    // Trackers are scanned in the same block ranges as the other
                                    // steps.
                                    var tasks = new List<Task<ScanTrackersOutput>>();
                                    for (ulong i = 0; i <= numberOfTasks; i++)
                                    {
                                        var tmpFrom = net.lastSyncedBlock + (i * net.numberOfBlocksPerSyncJob);
                                        var tmpTo = Math.Min(toBlock,
                                            net.lastSyncedBlock + ((i + 1) * net.numberOfBlocksPerSyncJob));
                                        var trackersTask = Task.Run(() => _ethLib.scanTrackers(tmpFrom, tmpTo));
                                        tasks.Add(trackersTask);
                                    }

                                    _logger.LogInformation(LoggingEvents.SyncBlockchain, "Syncing Trackers");
                                    await Task.WhenAll(tasks.ToArray());
                                    net.syncPercent = 2;
                                    pushNetworkChange(net);

                                    // continue leaves the try and moves to the next loop pass, so
                                    // a resync requested while scanning discards this pass's
                                    // results before anything is stored.
                                    if (net.syncType == SyncType.resync)
                                        continue;

                                    // Deferred query, evaluated for each lookup below. It holds
                                    // the earliest creation block and latest update block per
                                    // tracker across all jobs.
                                    var trackersBlocks =
                                        tasks.SelectMany(u => u.Result.trackers)
                                            .GroupBy(p => p.address)
                                            .Select(gr => new
                                                {address = gr.Key, blockCreated = gr.Min(u => u.block), blockUpdated = gr.Max(u => u.blockUpdated.Value)}
                                            );

                                    // One tracker per address is kept, the copy with the lowest
                                    // block. Its block fields are then widened to the values
                                    // merged across jobs.
                                    trackers = tasks.SelectMany(u => u.Result.trackers).OrderBy(k => k.block).GroupBy(p => p.address)
                                        .Select(g => g.First()).ToList();

                                    trackers.ForEach(u =>
                                    {
                                        u.block = trackersBlocks.Where(i => i.address == u.address).Select(o => o.blockCreated).FirstOrDefault();
                                        u.blockUpdated = trackersBlocks.Where(i => i.address == u.address).Select(o => o.blockUpdated).FirstOrDefault();
                                    });

                                    // Links are deduplicated per tracker–house pair. They take
                                    // their block numbers from their tracker's merged values, not
                                    // their own.
                                    trackerHouses = tasks.SelectMany(u => u.Result.trackerHouses).OrderBy(k => k.block)
                                        .GroupBy(p => new {p.trackerAddress, p.houseAddress}).Select(g => g.First()).ToList();

                                    trackerHouses.ForEach(u =>
                                    {
                                        u.block = trackersBlocks.Where(i => i.address == u.trackerAddress).Select(o => o.blockCreated).FirstOrDefault();
                                        u.blockUpdated = trackersBlocks.Where(i => i.address == u.trackerAddress).Select(o => o.blockUpdated).FirstOrDefault();
                                    });

                                    if (net.syncType == SyncType.resync)
                                        continue;
                                }

                                // Each tracker is refreshed from the chain in parallel. This runs
                                // for scanned trackers and known-list trackers alike.
                                Parallel.ForEach(trackers, new ParallelOptions { MaxDegreeOfParallelism = net.maxDegreeOfParallelism }, u => { _ethLib.updateTrackersFromBlockchain(u); });

                                net.syncPercent = 10;
                                pushNetworkChange(net);

                                if (net.syncType == SyncType.resync)
                                    continue;
                                // Links whose tracker is marked obsolete after the refresh are
                                // dropped before storing.
                                trackerHouses.RemoveAll(u =>
                                    trackers.Where(o => o.obsoleteVersion)
                                    .Select(i => i.address).ToList().IndexOf(u.trackerAddress) > -1);

                                if (net.syncType == SyncType.resync)
                                    continue;

                                // Trackers are stored here. Their house links are stored only
                                // after the houses themselves, further down.
                                _trackersRepository.updateTrackers(trackers);
                                net.syncPercent = 12;
                                pushNetworkChange(net);

                                if (net.syncType == SyncType.resync)
                                    continue;

                                if (net.syncType == SyncType.resync)
                                    continue;

                                // Houses are scanned over the same block ranges as the trackers.
                                var houseTasks = new List<Task<ScanHousesOutput>>();
                                for (ulong i = 0; i <= numberOfTasks; i++)
                                {
                                    var tmpFrom = net.lastSyncedBlock + (i * net.numberOfBlocksPerSyncJob);
                                    var tmpTo = Math.Min(toBlock,
                                        net.lastSyncedBlock + ((i + 1) * net.numberOfBlocksPerSyncJob));
                                    var housesTask = Task.Run(() => _ethLib.scanHouses(tmpFrom, tmpTo));
                                    houseTasks.Add(housesTask);
                                }

                                if (net.syncType == SyncType.resync)
                                    continue;

                                _logger.LogInformation(LoggingEvents.SyncBlockchain, "Syncing Houses");
                                await Task.WhenAll(houseTasks.ToArray());
                                net.syncPercent = 30;
                                pushNetworkChange(net);
                                if (net.syncType == SyncType.resync)
                                    continue;

                                // Deferred query giving each house address its earliest creation
                                // block and latest update block across all jobs.
                                var housesBlocks =
                                    houseTasks.SelectMany(u => u.Result.houses)
                                        .GroupBy(p => p.address)
                                        .Select(gr => new
                                            {address = gr.Key, blockCreated = gr.Min(u => u.block), blockUpdated = gr.Max(u => u.blockUpdated.Value)}
                                        );


                                // The earliest-block copy of each house is kept, and its block
                                // fields are then replaced with the merged values.
                                var houses = houseTasks.SelectMany(u => u.Result.houses).OrderBy(k => k.block).GroupBy(p => p.address)
                                    .Select(g => g.First()).ToList();
                                
                                 houses.ForEach(u =>
                                 {
                                     u.block = housesBlocks.Where(i => i.address == u.address).Select(o => o.blockCreated).FirstOrDefault();
                                     u.blockUpdated = housesBlocks.Where(i => i.address == u.address).Select(o => o.blockUpdated).FirstOrDefault();
                                 });
                                if (net.syncType == SyncType.resync)
                                    continue;

                                // Store houses
                                Parallel.ForEach(houses, new ParallelOptions {MaxDegreeOfParallelism = net.maxDegreeOfParallelism}, u => { _ethLib.updateHousesFromBlockchain(u, true); });

                                // Obsolete houses are refreshed first but are not stored, and
                                // their oracles are not scanned. Their addresses are kept for the
                                // tracker filter below.
                                var obsoleteHouses = houses.Where(o => o.obsoleteVersion).Select(i => i.address).ToList();
                                // Obsolete houses leave the list here, so later steps (oracle
                                // selection, storing, tracker links) see only current houses.
                                houses.RemoveAll(u => u.obsoleteVersion);

                                net.syncPercent = 34;
                                pushNetworkChange(net);


                                if (net.syncType == SyncType.resync)
                                    continue;

                                // On an initial sync, or when no house is selected yet, every
                                // oracle named by the scanned houses is synced. Otherwise only the
                                // selected house's oracle is scanned over the new range.
                                if (initialSync || selectedHouse == null)
                                {
                                    // The base of 34 makes the oracle step report from 38 up to
                                    // 52.
                                    await syncOracles(numberOfTasks, net, toBlock, houses.Select(u => u.intOracleAddress).Distinct().ToList(), 34);
                                }
                                else
                                {
                                    await syncOracles(numberOfTasks, net, toBlock, new List<string> {selectedHouse.oracle.address}, 34);
                                }
                                // An oracle a house names for the first time is read from the start, as in an initial sync
                                var newOracles = houses.Select(u => u.intOracleAddress).Distinct().Where(u => _oraclesRepository.getOracle(u) == null).ToList();
                                // The repository lookup runs after the previous oracle sync has
                                // stored its results. Only oracles still unknown are read from
                                // startSyncBlock, with the job count taken over that longer range.
                                // On an initial sync the first call already covered them from the
                                // start.
                                if (!initialSync && newOracles.Count > 0)
                                    await syncOracles((toBlock - net.startSyncBlock) / net.numberOfBlocksPerSyncJob, net, toBlock, newOracles, 34, net.startSyncBlock);

                                if (net.syncType == SyncType.resync)
                                    continue;


                                // Only current houses are stored. The caches are cleared
                                // afterwards only when at least one house changed.
                                _housesRepository.updateHouses(houses);
                                if (houses.Count > 0)
                                {
                                    _cache.Remove($"SelectedHouse_{net.network}");
                                    _cache.Remove($"bets_{_ethLib.blockchainNetwork.network}");

                                    // Events and Oracles are synced by a specific house
                                    if (selectedHouse != null)
                                    {
                                        _cache.Remove(
                                            $"Events{selectedHouse.oracle.address.ToLower()}_{_ethLib.blockchainNetwork.network}");
                                    }
                                }


                                if (net.syncType == SyncType.resync)
                                    continue;
                                net.syncPercent = 35;
                                pushNetworkChange(net);

                                // House last-update times are scanned only when neither external
                                // data sync constant is enabled.
                                if (!Constants.syncSofascore && !Constants.syncFootballDataOrg)
                                {
                                    var housesLastVersion = _housesRepository.getHousesLastVersion();

                                    Parallel.ForEach(housesLastVersion, new ParallelOptions
                                            {MaxDegreeOfParallelism = net.maxDegreeOfParallelism},
                                        u => { _ethLib.scanHousesLastUpdate(u); });

                                    // Only houses whose last update actually changed are written
                                    // back.
                                    _housesRepository.updateHousesLastUpdate(housesLastVersion.Where(u => u.lastUpdateModified)
                                        .ToList());
                                    if (net.syncType == SyncType.resync)
                                        continue;
                                    net.syncPercent = 36;
                                    pushNetworkChange(net);
                                }
                                // Trackers

                                if (net.syncType == SyncType.resync)
                                    continue;
                                // Tracker links to the houses found obsolete in this pass are
                                // neither checked nor stored.
                                trackerHouses.RemoveAll(u => obsoleteHouses.IndexOf(u.houseAddress) > -1);

                                // On an initial sync, every remaining tracker is paired with every
                                // current house as a link to check. For example, 2 trackers and 3
                                // houses give 6 candidate links.
                                if (initialSync)
                                {
                                    foreach (var tracker in trackers)
                                    {
                                        foreach (var house in houses)
                                        {
                                            trackerHouses.Add(new TrackerHouse
                                            {
                                                trackerAddress = tracker.address,
                                                tracker = tracker,
                                                houseAddress = house.address,
                                                house = house,
                                                network = net.network
                                            });
                                        }
                                    }
                                }

                                // Each candidate link is refreshed from the chain to find whether
                                // the house is registered on that tracker.
                                Parallel.ForEach(trackerHouses,
                                    new ParallelOptions {MaxDegreeOfParallelism = net.maxDegreeOfParallelism}, u =>
                                    {
                                        _ethLib.updateRegisteredHousesOnTrackerFromBlockchain(u);
                                    });

                                // This value is not pushed. The next push reports 40.
                                net.syncPercent = 38;

                                if (net.syncType == SyncType.resync)
                                    continue;


                                // The selected house's vote caches for this wallet are cleared
                                // only when tracker links changed.
                                if (trackerHouses.Count > 0 && selectedHouse != null)
                                {
                                    _cache.Remove(
                                        $"downVoteOpen_{walletAddress}_{selectedHouse.address}_{_ethLib.blockchainNetwork.network}");
                                    _cache.Remove(
                                        $"upVoteOpen_{walletAddress}_{selectedHouse.address}_{_ethLib.blockchainNetwork.network}");
                                }

                                _trackersRepository.updateTrackerHouses(trackerHouses);
                                if (net.syncType == SyncType.resync)
                                    continue;
                                net.syncPercent = 40;
                                pushNetworkChange(net);
                            }
                            else
                            {
                                // When the stored marker is not normal and this is not an initial
                                // sync, the tracker and house steps are skipped and progress jumps
                                // to 40.
                                net.syncPercent = 40;
                                pushNetworkChange(net);
                            }

                            // A null house is reloaded, since houses may have been stored above.
                            // If the repository now names a different house, the pass is abandoned
                            // so the next pass starts from fresh state for that house.
                            if (selectedHouse == null)
                            {
                                selectedHouse = _housesRepository.getSelectedHouse();
                            }
                            else if (selectedHouse.address.ToLower() != _housesRepository.getSelectedHouse().address.ToLower())
                            {
                                continue;
                            }



                            if (selectedHouse != null)
                            {
                                // When events are scanned up front on an initial sync, they use
                                // the 40–60 span of progress, and syncShift moves the bet steps 20
                                // points higher. For example, 45 becomes 65.
                                int syncShift = 0;
                                // Scan Events
                                if (initialSync && net.syncType != SyncType.resync)
                                {
                                    // An empty id list is passed, so the initial event scan runs
                                    // without a list of existing event ids.
                                    await SyncEvents(net, net.lastSyncedBlock, toBlock,
                                        new List<Tuple<string, uint>>(), 40, selectedHouse);
                                    syncShift = 20;
                                }


                                // Scan Bets
                                // We remove existing bets for resync
                                var existingEventIds = new List<Tuple<string, uint>>();
                                // On an initial sync, every row of BetTransactions and Bets is
                                // deleted, whatever its network, before the bets are rescanned
                                // from the start.
                                if (initialSync)
                                {
                                    using (var ctx = new StorageContext())
                                    {
                                        ctx.BetTransactions.RemoveRange(ctx.BetTransactions);
                                        ctx.Bets.RemoveRange(ctx.Bets);
                                        ctx.SaveChanges();
                                    }
                                }


                                var betTasks = new List<Task<ScanBetsOutput>>();
                                // Bets cannot predate their house, so scanning starts at whichever
                                // is later. For example, last synced 1000 with the house created
                                // at 12000 starts at 12000.
                                var shift = Math.Max(net.lastSyncedBlock, selectedHouse.block);
                                var numberOfScanBetsTasks = (toBlock - shift) / net.numberOfBlocksPerSyncJob;
                                for (ulong i = 0; i <= numberOfScanBetsTasks; i++)
                                {
                                    var tmpFrom = shift + (i * net.numberOfBlocksPerSyncJob);
                                    var tmpTo = Math.Min(toBlock, shift + ((i + 1) * net.numberOfBlocksPerSyncJob));
                                    var betsTask = Task.Run(() => _ethLib.scanBets(tmpFrom, tmpTo,
                                        selectedHouse));
                                    betTasks.Add(betsTask);
                                }

                                _logger.LogInformation(LoggingEvents.SyncBlockchain, "Syncing Bets");
                                await Task.WhenAll(betTasks.ToArray());
                                net.syncPercent = 45 + syncShift;
                                pushNetworkChange(net);

                                // One transaction per txid is kept, the copy with the lowest
                                // block, since neighbouring jobs share boundary blocks.
                                var betTransactions = betTasks.SelectMany(u => u.Result.betTransactions).OrderBy(k => k.block)
                                    .GroupBy(p => p.txid).Select(g => g.First()).ToList();

                                if (betTransactions.Count > 0)
                                {
                                    // Only bet ids for the selected house are queried. The house
                                    // address is compared lowercased.
                                    var betIds =
                                        betTransactions.Where(u => u.houseAddress == selectedHouse.address.ToLower()).Select(u => u.betIdNotMapped)
                                            .Distinct();

                                    // ConcurrentBag collects results from the parallel calls. Its
                                    // order is not guaranteed, and nothing below relies on it.
                                    var playerBetsListCB = new ConcurrentBag<Tuple<uint, uint>>();
                                    Parallel.ForEach(betIds,
                                        new ParallelOptions {MaxDegreeOfParallelism = net.maxDegreeOfParallelism}, u =>
                                        {
                                            playerBetsListCB.Add(
                                                _ethLib.getPlayerBetTotalBets(u, selectedHouse.address.ToLower()));
                                        });

                                    var playerBetsList = playerBetsListCB.ToList();

                                    net.syncPercent = 47 + syncShift;
                                    pushNetworkChange(net);

                                    // On an initial sync with none of the three constants set,
                                    // bets are left out when their event closed in the past, they
                                    // involve another address, and the second value returned for
                                    // the bet id is 0. Their transactions and entries are removed
                                    // from both lists.
                                    if (!Constants.syncAllOnInitialSync && !Constants.syncSofascore && !Constants.syncFootballDataOrg && initialSync)
                                    {
                                        var toBeRemovedBets = betTransactions.Where(u =>
                                            u.betEventCloseDateTime.HasValue &&
                                            u.betEventCloseDateTime < DateTime.UtcNow &&
                                            u.address != walletAddress).Select(u => u.betIdNotMapped).Distinct()
                                            .Where(u => playerBetsList
                                                            .Where(k => k.Item2 == 0)
                                                            .Select(kl => kl.Item1).ToList().IndexOf(u) > -1).ToList();
                                        betTransactions.RemoveAll(u => toBeRemovedBets.IndexOf(u.betIdNotMapped) > -1);
                                        playerBetsList.RemoveAll(u => toBeRemovedBets.IndexOf(u.Item1) > -1);
                                    }


                                    // Transaction timestamps are filled in from the chain before
                                    // the transactions are stored.
                                    Parallel.ForEach(betTransactions, new ParallelOptions { MaxDegreeOfParallelism = net.maxDegreeOfParallelism }, u => { _ethLib.updateTransactionTimeStampFromBlockchain(u); });
                                    net.syncPercent = 49 + syncShift;
                                    pushNetworkChange(net);

                                    //Fetch Bets
                                    var fetchedBets = new ConcurrentBag<Bet>();
                                    // Full bet details are fetched for each remaining bet id and
                                    // its second value.
                                    Parallel.ForEach(playerBetsList, new ParallelOptions { MaxDegreeOfParallelism = net.maxDegreeOfParallelism }, u => { fetchedBets.Add(_ethLib.getBetInfo(u.Item1, u.Item2, selectedHouse)); });
                                    net.syncPercent = 55 + syncShift;
                                    pushNetworkChange(net);

                                    var bets = fetchedBets.ToList();

                                    // One entry per event output referenced by the fetched bets.
                                    // Distinct relies on how OutputIds defines equality.
                                    var outputIdsFromBets = bets.Select(u => new OutputIds()
                                    {
                                        remoteEventId = u.remoteEventId,
                                        outputIdNotMapped = u.outputIdNotMapped,
                                        oracleAddress = u.oracleAddress
                                    }).Distinct();




                                    var updateOutputsExceptions = new ConcurrentBag<OutputIds>();

                                    // This step always uses 10 parallel workers, independent of
                                    // the network setting. Failures are collected instead of
                                    // stopping the loop.
                                    Parallel.ForEach(outputIdsFromBets,
                                        new ParallelOptions {MaxDegreeOfParallelism = 10}, u =>
                                        {
                                            try
                                            {
                                                // The block range passed is the lowest to highest
                                                // block among all of this pass's bet transactions.
                                                _housesRepository.updateOutputs(u.remoteEventId, u.outputIdNotMapped,
                                                    u.oracleAddress,
                                                    betTransactions.Min(i => i.block),
                                                    betTransactions.Max(i => i.block), _ethLib, selectedHouse);
                                            }
                                            catch (Exception ex)
                                            {
                                                updateOutputsExceptions.Add(u);
                                            }
                                        }
                                    );
                                    // Failed outputs are retried once, one at a time. An exception
                                    // during the retry propagates to the pass's catch and the pass
                                    // is not stored.
                                    if (updateOutputsExceptions.Count > 0)
                                    {
                                        _logger.LogWarning(LoggingEvents.SyncBlockchain,
                                            $"Storing Event outputs to db partially  for {updateOutputsExceptions.Count} items. Retrying.... ");
                                        updateOutputsExceptions.ToList()
                                            .ForEach(u =>
                                            {
                                                _housesRepository.updateOutputs(u.remoteEventId, u.outputIdNotMapped,
                                                    u.oracleAddress,
                                                    betTransactions.Min(i => i.block),
                                                    betTransactions.Max(i => i.block), _ethLib, selectedHouse);
                                            });
                                    }


                                    net.syncPercent = 57 + syncShift;
                                    pushNetworkChange(net);

                                    // Each transaction is linked to its fetched bet by remote id.
                                    // The link is null when the bet was not fetched.
                                    betTransactions.ForEach(u =>
                                    {
                                        u.bet = bets.Where(i => i.remoteId == u.betIdNotMapped).FirstOrDefault();
                                    });
                                    // Store Bet Created
                                    _housesRepository.updateBets(
                                        betTransactions.Where(u => u.betEvent == BetEvent.placeBet).ToList(),
                                        _ethLib, selectedHouse);
                                    net.syncPercent = 59 + syncShift;
                                    pushNetworkChange(net);
                                    // Store Call Bet
                                    _housesRepository.updateBets(
                                        betTransactions.Where(u => u.betEvent == BetEvent.callBet).ToList(),
                                        _ethLib, selectedHouse);
                                    net.syncPercent = 60 + syncShift;
                                    pushNetworkChange(net);
                                    // Store Player Cancel Bet
                                    _housesRepository.updateBets(
                                        betTransactions.Where(u => u.betEvent == BetEvent.removeBet).ToList(),
                                        _ethLib, selectedHouse);
                                    net.syncPercent = 61 + syncShift;
                                    pushNetworkChange(net);
                                    // Store Refute Bet
                                    _housesRepository.updateBets(
                                        betTransactions.Where(u => u.betEvent == BetEvent.refuteBet).ToList(),
                                        _ethLib, selectedHouse);
                                    net.syncPercent = 62 + syncShift;
                                    pushNetworkChange(net);
                                    // Store Player Win Bet
                                    _housesRepository.updateBets(
                                        betTransactions.Where(u => u.betEvent == BetEvent.settleWinnedBet).ToList(),
                                        _ethLib, selectedHouse);
                                    net.syncPercent = 63 + syncShift;
                                    pushNetworkChange(net);
                                    // Store Settle Cancelled Bet
                                    _housesRepository.updateBets(
                                        betTransactions.Where(u => u.betEvent == BetEvent.settleCancelledBet).ToList(),
                                        _ethLib, selectedHouse);
                                    net.syncPercent = 64 + syncShift;
                                    pushNetworkChange(net);
                                    // Wager increases and house cancellations are stored together
                                    // in one call, the last of the fixed sequence of bet kinds.
                                    _housesRepository.updateBets(
                                        betTransactions.Where(u => u.betEvent == BetEvent.increaseWager ||
                                                                   u.betEvent == BetEvent.cancelledByHouse).ToList(),
                                        _ethLib, selectedHouse);
                                    net.syncPercent = 65 + syncShift;
                                    pushNetworkChange(net);

                                }

                                // Sync oracle must be run before events
                                // We pass existing event ids from transactions
                                // Only events that exist in bets will be syncd and any changes to them

                                if (!initialSync)
                                {
                                    // On later passes, the event scan receives the event ids that
                                    // already have bets for the selected house's oracle.
                                    existingEventIds =
                                        _oraclesRepository.existingEventIdsForBets(selectedHouse.oracle.address
                                            .ToLower());
                                    net.syncPercent = 66 + syncShift;
                                    pushNetworkChange(net);
                                    // syncShift is 0 here, so the event step reports 77, 85 and
                                    // 86.
                                    await SyncEvents(net, net.lastSyncedBlock, toBlock, existingEventIds, 66 + syncShift,
                                        selectedHouse);
                                }
                                // Scan Transfers
                                var scanTransfersOutputsTasks = new List<Task<ScanTransfersOutput>>();
                                // Transfers use the same job ranges as the main scan, each
                                // starting no earlier than the house's creation block.
                                for (ulong i = 0; i <= numberOfTasks; i++)
                                {
                                    var tmpFrom = net.lastSyncedBlock + (i * net.numberOfBlocksPerSyncJob);
                                    var tmpTo = Math.Min(toBlock,
                                        net.lastSyncedBlock + ((i + 1) * net.numberOfBlocksPerSyncJob));
                                    var scanTransfersTask = Task.Run(() =>
                                        _ethLib.scanTransfers(Math.Max(tmpFrom, selectedHouse.block), tmpTo, selectedHouse,
                                            walletAddressAsTopic));
                                    scanTransfersOutputsTasks.Add(scanTransfersTask);
                                }

                                _logger.LogInformation(LoggingEvents.SyncBlockchain, "Syncing Transfers");
                                await Task.WhenAll(scanTransfersOutputsTasks.ToArray());
                                net.syncPercent = 90;
                                pushNetworkChange(net);

                                // Results from all jobs are flattened without deduplication.
                                var blockchainTransactions = scanTransfersOutputsTasks
                                    .SelectMany(u => u.Result.blockchainTransactions).ToList();

                                // Each transaction is refreshed using the head block of this pass.
                                Parallel.ForEach(blockchainTransactions,
                                    new ParallelOptions {MaxDegreeOfParallelism = net.maxDegreeOfParallelism},
                                    u => { _ethLib.updateTransaction(u, toBlock); });
                                net.syncPercent = 95;
                                pushNetworkChange(net);

                                _walletsRepository.updateBlockchainTransactions(blockchainTransactions);
                            }

                            // The head block is stored only when the stored row is normal or this
                            // pass cleared a resync, and only here, at the end of the pass. If
                            // anything failed earlier, the same range is rescanned.
                            using (var ctx = new StorageContext())
                            {
                                // The row is read again so the check uses its current marker.
                                var blockFromHistory = ctx.Blocks.Where(u => u.network == net.network)
                                    .FirstOrDefault();
                                // The head is stored when the row's marker was resync at pass
                                // start (this pass carried out that resync) or the row is
                                // currently normal. A row that is marked resync now but was not at
                                // pass start is left as it is, so the next pass runs the resync.
                                if (lastSyncedBlock.syncType == SyncType.resync ||
                                    blockFromHistory.syncType == SyncType.normal)
                                {
                                    blockFromHistory.syncType = SyncType.normal;
                                    blockFromHistory.block = toBlock;
                                    blockFromHistory.networkLastSync = DateTime.UtcNow;
                                    ctx.Blocks.Update(blockFromHistory);
                                    ctx.SaveChanges();
                                    net.lastSyncedBlock = toBlock;
                                    net.syncPercent = 100;
                                    net.outOfSync = false;
                                    pushNetworkChange(net);
                                }
                            }

                            // The new contract hash is saved once a pass reaches this point, so
                            // the forced restart from startSyncBlock happens only once.
                            if (resyncDueSupportedContractsHashMismatch)
                            {
                                _stateRepository.setSupportedSmartContractsStoredHash(supportedContractsHash, net.network);
                                resyncDueSupportedContractsHashMismatch = false;
                            }
                        }
                        catch (DbUpdateConcurrencyException ex)
                        {
                            // The pass is not stored and retries after 10 seconds, with settings
                            // unchanged.
                            _logger.LogCritical(LoggingEvents.SyncBlockchain, $"Resync Network {net.network}");
                            await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken)
                                .ContinueWith(tsk => { });
                        }

                        catch (Exception ex)
                        {
                            // Any other failure makes the next pass lighter: one fewer worker,
                            // never below 1.
                            if (net.maxDegreeOfParallelism > 1)
                            {
                                net.maxDegreeOfParallelism = net.maxDegreeOfParallelism - 1;
                            }

                            // Job size shrinks by 5000 while above 5000. For example, 20000
                            // becomes 15000, 10000, then 5000, while 7000 drops to 2000 and then
                            // stays.
                            if (net.numberOfBlocksPerSyncJob > 5000)
                            {
                                net.numberOfBlocksPerSyncJob = net.numberOfBlocksPerSyncJob - 5000;
                            }

                            _logger.LogError(LoggingEvents.SyncBlockchain, "Exception {Exception}", ex.ToString());
                            await Task.Delay(TimeSpan.FromSeconds(1), stoppingToken).ContinueWith(tsk => { });
                        }

                        // Skipped when the pass ends early through continue.
                        _logger.LogWarning(LoggingEvents.SyncBlockchain, $"{net.network} blockchain sync ended. Last synced block: {toBlock}, Last network block: {toBlock}  {net.syncPercent}%");
                        await Task.Delay(TimeSpan.FromSeconds(1), stoppingToken).ContinueWith(tsk => { });
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the inner try, such as reading the stored block or
                    // the wallet. The loop retries after 5 seconds.
                    _logger.LogError(LoggingEvents.SyncBlockchain, "Exception {Exception}", ex.ToString());
                    await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken).ContinueWith(tsk => { });
                }
            }
        }
    }
}
