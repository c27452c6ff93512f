/*
 * Holds one bet's placed-or-modified output decoded by Nethereum, with each Parameter attribute
 * pairing a property with its Solidity ABI type and name.
 */
using Nethereum.ABI.FunctionEncoding.Attributes;
using System.Numerics;

namespace Ethereum.ContractParameters
{
    public class BetPlacedOrModifiedOutputV1
    {
        [Parameter("uint", "id", 1)]
        public uint id { get; set; }

        [Parameter("address", "sender", 1)]
        public string player { get; set; }

        [Parameter("uint", "betEvent", 1)]
        public int betEvent { get; set; }

        /// <summary>
        /// amount is a BigInteger because a uint256 can exceed the range of every built-in .NET
        /// integer type.
        /// </summary>
        [Parameter("uint256", "amount", 1)]
        public BigInteger amount { get; set; }

        [Parameter("uint", "forecast", 1)]
        public uint forecast { get; set; }

        [Parameter("string", "createdBy", 1)]
        public string CreatedByNickname { get; set; }
    }
}
