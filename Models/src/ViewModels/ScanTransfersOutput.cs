/*
 * Result wrapper that holds a list of blockchain transactions.
 */
using System.Collections.Generic;

namespace Models.ViewModels
{
    public class ScanTransfersOutput
    {
        public List<BlockchainTransaction> blockchainTransactions { get; set; }
    }
}
