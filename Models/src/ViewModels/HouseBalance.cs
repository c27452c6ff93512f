/*
 * Pairs a house address with its balance; the balance is read from and written to JSON through
 * BigNumbersDecimalConverter.
 */
using Models.JsonConverters;
using Newtonsoft.Json;

namespace Models.ViewModels
{
    public class HouseBalance
    {
        public string address { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(BigNumbersDecimalConverter))]
        public decimal balance { get; set; }
    }
}
