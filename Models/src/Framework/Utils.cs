using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Framework
{
    /// <summary>
    /// Epoch conversions, forecast bit masks and the browser opener.
    /// </summary>
    public static class Utils
    {
        /// <summary>Unix seconds to a UTC DateTime.</summary>
        public static DateTime convertFromEpoch(long epochSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(epochSeconds).UtcDateTime;
        }

        /// <summary>DateTime to Unix seconds; an Unspecified kind is taken as UTC.</summary>
        public static long convertToEpoch(DateTime date)
        {
            return new DateTimeOffset(date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : date.ToUniversalTime()).ToUnixTimeSeconds();
        }

        /// <summary>The possible results whose bit is set in the forecast (bit i is possibleResults[i]).</summary>
        public static List<string> ToListString(uint forecast, List<string> possibleResults)
        {
            var result = new List<string>();
            for (int i = 0; i < possibleResults.Count && i < 32; i++)
                if ((forecast & (1u << i)) != 0) result.Add(possibleResults[i]);
            return result;
        }

        /// <summary>The same selection as ToListString, as one string.</summary>
        public static string ToString(uint forecast, List<string> possibleResults)
        {
            return string.Join(", ", ToListString(forecast, possibleResults));
        }

        /// <summary>The bitwise complement of the value as 32 binary digits.</summary>
        public static string ToNegativeBinary(uint value)
        {
            return Convert.ToString((int)~value, 2).PadLeft(32, '0');
        }

        /// <summary>Binary digits back to a uint.</summary>
        public static uint toUint(string binary)
        {
            return Convert.ToUInt32(binary, 2);
        }

        /// <summary>Bit array to a mask, bit i = bits[i]; at most 32 bits.</summary>
        public static uint BitArrayToUint(BitArray bits)
        {
            if (bits.Length > 32) throw new ArgumentException("At most 32 bits");
            uint result = 0;
            for (int i = 0; i < bits.Length; i++)
                if (bits[i]) result |= 1u << i;
            return result;
        }

        /// <summary>Opens Constants.homePageUrl in the default browser when Constants.openBrowsers; never throws.</summary>
        public static void OpenBrowsers()
        {
            try
            {
                if (!Constants.openBrowsers) return;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    Process.Start(new ProcessStartInfo(Constants.homePageUrl) { UseShellExecute = true });
                else
                    Process.Start(RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "open" : "xdg-open", Constants.homePageUrl);
            }
            catch
            {
            }
        }
    }
}
