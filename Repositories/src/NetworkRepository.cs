/*
 * Keeps the configured blockchain network list in memory and tracks which one is selected through
 * each entry's selected flag. Switching the network sets that flag and then resets local data:
 * wallet transactions and stored house, bet, oracle and block rows are deleted. A single block row
 * is then seeded at the new network's start block. switchNetwork must set the flag before
 * forceResync runs, because the resync reads the selection back to pick the start block and cache
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Models;
using SQLite;

namespace Repositories
{
    public class NetworkRepository : INetworkRepository
    {
        /// <summary>
        /// Same list object held by the options value, not a copy, so flag changes here are seen by
        /// anything else holding that list.
        /// </summary>
        private readonly List<BlockchainNetwork> _blockchainNetworks;

        public NetworkRepository(IOptions<Networks> networks)
        {
            _blockchainNetworks = networks.Value.supportedNetworks;
        }

        public BlockchainNetwork switchNetwork(string network)
        {
            // Clears every flag first so at most one network stays selected. If no entry matches,
            // nothing changes and null is returned.
            if (!_blockchainNetworks.Any(u => u.network == network))
                return null;
            _blockchainNetworks.ForEach(u => u.selected = false);
            // Select sets the flag lazily, and FirstOrDefault stops at the first match, so if two
            // entries share a name only the first becomes selected.
            var selectedNetwork = _blockchainNetworks
                .Where(u => u.network == network)
                .Select(c =>
                {
                    c.selected = true;
                    return c;
                }).FirstOrDefault();
            // Blocks the caller until the whole resync, including its ten second pause, has
            // finished.
            forceResync().Wait();

            return selectedNetwork;
        }

        public async Task forceResync()
        {
            using (WalletContext _walletContext = new WalletContext())
            {
                //Remove all transactions
                _walletContext.BlockchainTransactions.RemoveRange(_walletContext.BlockchainTransactions);
                // Saved on its own, outside the storage transaction below, so these deletions stay
                // even if the storage step fails.
                _walletContext.SaveChanges();
            }

            // Needs a selected network; with none this is null and the property reads below throw.
            BlockchainNetwork blockchainNetwork = getSelectedNetwork();
            using (StorageContext _storageContext = new StorageContext())
            using (var transaction = _storageContext.Database.BeginTransaction())
            {
                //Remove all loaded data and block
                _storageContext.TrackerHouses.RemoveRange(_storageContext.TrackerHouses);
                _storageContext.Trackers.RemoveRange(_storageContext.Trackers);

                _storageContext.Houses.RemoveRange(_storageContext.Houses);
                _storageContext.BetTransactions.RemoveRange(_storageContext.BetTransactions);
                _storageContext.Bets.RemoveRange(_storageContext.Bets);

                _storageContext.OracleSubcategories.RemoveRange(_storageContext.OracleSubcategories);
                _storageContext.OracleEventsOutputs.RemoveRange(_storageContext.OracleEventsOutputs);
                _storageContext.OracleEvents.RemoveRange(_storageContext.OracleEvents);
                _storageContext.Oracles.RemoveRange(_storageContext.Oracles);


                _storageContext.Blocks.RemoveRange(_storageContext.Blocks);

                // Leaves exactly one block row, so syncing restarts from the network's configured
                // start block.
                _storageContext.Blocks.Add(new Block { block = blockchainNetwork.startSyncBlock,
                                                       network = blockchainNetwork.network,
                                                       // marked as a resync, so a sync pass already running does not store its head over it
                                                       syncType = Models.Enums.SyncType.resync,
                                                       networkLastSync = DateTime.UtcNow});
                _storageContext.SaveChanges();
                // Deletions and the seed block become visible together or not at all.
                transaction.Commit();
            }
            
            //Remove cache selected house
            System.Runtime.Caching.MemoryCache.Default.Remove("SelectedHouse_" + blockchainNetwork.network);
            
            //Little wait before system sync from start block
            await Task.Delay(TimeSpan.FromSeconds(10)).ContinueWith(tsk => { });
        }

        public List<BlockchainNetwork> getNetworks()
        {
            // Returns the live list, so callers editing it change the selection state here too.
            return _blockchainNetworks;
        }

        public BlockchainNetwork getSelectedNetwork()
        {
            return _blockchainNetworks.Where(u => u.selected).FirstOrDefault();
        }
    }
}
