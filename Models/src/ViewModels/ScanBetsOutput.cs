/*
 * Result wrapper that holds a list of bet transactions.
 */
using System.Collections.Generic;

namespace Models.ViewModels
{
    public class ScanBetsOutput
    {
        public List<BetTransaction> betTransactions { get; set; }
    }
}
