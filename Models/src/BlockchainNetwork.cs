using Framework;
using Models.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Models
{
    /// <summary>
    /// Settings and sync state for one supported chain.
    /// </summary>
    public class BlockchainNetwork
    {
        public string Alias { get; set; } //readable name for the network (eg. eth-mainnet)
        public string network { get; set; } //network in the form of: "clo"-"testnet" (where testnet stands for testnet|mainnet)
        public string networkOpenNodeURL { get; set; } //network Open node url
        [NotMapped]
        public Nullable<int> GasPriceGwei { get; set; } //custom gas price for current network, if set to 0 = it will automatically check what the actual gas is, else it will override it
        public UInt64 startSyncBlock { get; set; } //at which block to start syncing if it is the first time

        public bool selected { get; set; } //if true then this is the network that is going to be primarily used by the app

        public int excpectedBlockSeconds { get; set; } //how many seconds it takes to block something on the network
        public UInt64 lastSyncedBlock { get; set; } //what is the last block to be scanned
        public String crypto { get; set; }
        public Nullable<UInt64> currentBlock { get; set; }

        public bool isBlockchainNetworkReachable { get; set; }

        [JsonIgnore]
        public List<GasPriceCount> lastGasPrices { get; set; }
        /// <summary>
        /// Mean of recent samples; null or empty lists give 0, e.g. samples 10 and 20 give 15.
        /// </summary>
        public decimal avgGasPrice { get { return lastGasPrices == null ? 0M : lastGasPrices.Select(u => u.gasPrice).DefaultIfEmpty(0).Average(); } }

        public decimal syncPercent { get; set; }

        public bool outOfSync { get; set; }

        public Nullable<UInt64> chainId { get; set; }

        /// <summary>
        /// Block span one sync job covers, with lastSyncedBlock marking the progress so far.
        /// </summary>
        public UInt64 numberOfBlocksPerSyncJob { get; set; }

        public int maxDegreeOfParallelism { get; set; }

        /// <summary>
        /// Run-time only; neither stored nor serialized.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public SyncType syncType { get; set; }

        public TrackersData trackersData { get; set; }
        public OraclesData oraclesData { get; set; }
        public HousesData housesData { get; set; }
    }

    /// <summary>
    /// Root shape holding the list of supported networks.
    /// </summary>
    public class Networks
    {
        public List<BlockchainNetwork> supportedNetworks { get; set; }
    }
}
