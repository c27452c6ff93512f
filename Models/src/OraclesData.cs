/*
 * Holds the known oracle addresses and a toBlock number; BlockchainNetwork keeps one as
 * oraclesData.
 */
using System;
using Newtonsoft.Json;

namespace Models
{
	public class OraclesData
	{
		public string[] knownOracles { get; set; }

		public UInt64 toBlock { get; set; }
	}
}
