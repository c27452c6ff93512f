/*
 * Result wrapper that holds lists of trackers, tracker-house links and blockchain transactions.
 */
using System.Collections.Generic;

namespace Models.ViewModels
{
    public class ScanTrackersOutput
    {
        public List<TrackerData> trackers { get; set; }
        public List<TrackerHouse> trackerHouses { get; set; }

        public List<BlockchainTransaction> blockchainTransactions { get; set; }
    }
}
