/*
 * Holds the known house addresses and a toBlock number; BlockchainNetwork keeps one as housesData.
 */
using System;
using Newtonsoft.Json;

namespace Models
{
    public class HousesData
    {
        public string[] knownHouses { get; set; }

        public UInt64 toBlock { get; set; }
    }
}
