/*
 * Carries the same decoded bet fields as BetPlacedOrModifiedOutputV1 plus closeDateTime, and
 * Nethereum maps each property through its Parameter attribute's ABI type and name.
 */
using Nethereum.ABI.FunctionEncoding.Attributes;
using System.Numerics;

namespace Ethereum.ContractParameters
{
    public class BetPlacedOrModifiedOutputV2
    {
        [Parameter("uint", "id", 1)]
        public uint id { get; set; }

        /// <summary>
        /// The ABI field is named sender but decodes into player as a string, so property names
        /// need not match ABI names.
        /// </summary>
        [Parameter("address", "sender", 1)]
        public string player { get; set; }

        [Parameter("uint", "betEvent", 1)]
        public int betEvent { get; set; }

        [Parameter("uint256", "amount", 1)]
        public BigInteger amount { get; set; }

        [Parameter("uint", "forecast", 1)]
        public uint forecast { get; set; }

        [Parameter("string", "createdBy", 1)]
        public string CreatedByNickname { get; set; }

        /// <summary>
        /// closeDateTime is the one field absent from the V1 layout.
        /// </summary>
        [Parameter("uint", "closeDateTime", 1)]
        public uint closeDateTime { get; set; }
    }
}
