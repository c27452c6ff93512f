/*
 * Records an outgoing transaction's id, gas settings and fee, with the fee's USD value computed on
 * demand.
 */
using System.Numerics;
using Framework.CMC;

namespace Ethereum
{
    public class OutgoingTransaction
    {
        public string txId { get; set; }

        public BigInteger gasPrice { get; set; }

        public BigInteger gasLimit { get; set; }

        public decimal  networkFee { get; set; }

        /// <summary>
        /// Recomputed on every read from the current exchange rate for the crypto symbol.
        /// </summary>
        public decimal networkFeeInUSD => networkFee * crypto.getCryptoExchangeRate();

        public string crypto { get; set; }
    }
}
