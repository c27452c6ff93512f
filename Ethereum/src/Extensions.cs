/*
 * Converts addresses into 32-byte event-topic strings so they can be used when filtering indexed
 * address fields.
 */
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.Util;
using System;
using System.Collections.Generic;

namespace Ethereum
{
    public static class Extensions
    {
        private static AddressUtil addressUtil = new AddressUtil();
        public static string toTopic(this string address)
        {
            // The address is normalized to 20 bytes first. Array.ConstrainedCopy throws if fewer
            // than 20 bytes come back.
            address = addressUtil.ConvertToValid20ByteAddress(address);
            var bytesAddress = address.HexToByteArray();
            var byte32Address = new Byte[32];
            // Bytes are copied to offsets 12–31, leaving the first 12 as zero. The result is 0x,
            // 24 zeros, then the 40 lowercase address digits, 66 characters in all.
            Array.ConstrainedCopy(bytesAddress, 0, byte32Address, 12, 20);
            return "0x" + BitConverter.ToString(byte32Address).Replace("-", string.Empty).ToLower();
        }
        /// <summary>
        /// Keeps the input order, so topics[i] belongs to addresses[i].
        /// </summary>
        public static List<string> toTopics(this List<string> addresses)
        {
            List<string> topics = new List<string>();
            foreach (string address in addresses)
            {
                topics.Add(address.toTopic());
            }
            return topics;
        }
    }
}
