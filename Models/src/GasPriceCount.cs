/*
 * Holds one gas price sample and the time it was taken; BlockchainNetwork.avgGasPrice averages the
 * gasPrice values.
 */
using System;

namespace Models
{
    public class GasPriceCount
    {
        public decimal gasPrice { get; set; }
        public DateTime timeStamp { get; set; }
    }
}
