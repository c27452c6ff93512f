using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Framework.CMC
{
    /// <summary>
    /// CoinMarketCap quotes under Constants.cmcApiUrl.
    /// </summary>
    public static class Tools
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private static readonly Dictionary<string, Tuple<decimal, DateTime>> cache = new Dictionary<string, Tuple<decimal, DateTime>>();

        /// <summary>
        /// USD per coin, cached per symbol for a few minutes (a failure for one minute); 0 on a null
        /// symbol or a failure, since it runs inside JSON getters.
        /// </summary>
        public static decimal getCryptoExchangeRate(this string crypto)
        {
            if (string.IsNullOrEmpty(crypto)) return 0;
            var symbol = crypto.ToUpperInvariant();
            lock (cache)
            {
                if (cache.TryGetValue(symbol, out var cached) && cached.Item2 > DateTime.UtcNow) return cached.Item1;
                try
                {
                    var json = client.GetStringAsync(Constants.cmcApiUrl + "/v1/cryptocurrency/quotes/latest?symbol=" + Uri.EscapeDataString(symbol)).GetAwaiter().GetResult();
                    var rate = JObject.Parse(json)["data"][symbol]["quote"]["USD"]["price"].Value<decimal>();
                    cache[symbol] = Tuple.Create(rate, DateTime.UtcNow.AddMinutes(5));
                    return rate;
                }
                catch
                {
                    var last = cached == null ? 0 : cached.Item1;
                    cache[symbol] = Tuple.Create(last, DateTime.UtcNow.AddMinutes(1));
                    return last;
                }
            }
        }
    }
}
