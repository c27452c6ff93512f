/*
 * Holds the known tracker addresses and a toBlock number; BlockchainNetwork keeps one as
 * trackersData.
 */
using System;
using Newtonsoft.Json;

namespace Models
{
    public class TrackersData
    {
        public string[] knownTrackers { get; set; }

        public UInt64 toBlock { get; set; }
    }
}
