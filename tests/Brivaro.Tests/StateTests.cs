/*
 * Calls the program's state endpoints over HTTP. It checks the key/value store round trip and its
 * error codes, and the gas price multiplier, including its effect on the gas price of a real
 * withdrawal on the local chain. It also compares the country, category and version lists with
 * Constants.Countries, the OracleCategory enum and the built assembly. Gas settings are restored
 * in finally blocks, because every class in the collection shares one program.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Numerics;
using System.Reflection;
using System.Threading.Tasks;
using Framework;
using Models.Enums;
using Nethereum.Signer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>The state jobs (StateController) through the program on the stand-ins.</summary>
    [Collection("program")]
    public class StateTests
    {
        const string S = "/api/State/";
        readonly ProgramFixture p;

        public StateTests(ProgramFixture fixture) { p = fixture; }

        /// <summary>
        /// Returns the raw response, so status codes can be checked without Call's success
        /// assertion.
        /// </summary>
        Task<HttpResponseMessage> Put(string path) => p.Send(HttpMethod.Put, path);

        [Fact]
        public async Task A_key_set_is_read_back_and_listed()
        {
            // A Guid key keeps this test's entries apart from others in the shared program's state
            // store.
            string key = "test-" + Guid.NewGuid().ToString("N");
            // The value contains braces, quotes and commas, so it is URL-escaped.
            Assert.Equal(HttpStatusCode.OK, (await Put(S + "setStateForKey?key=" + key + "&value=" + Uri.EscapeDataString("{\"a\":[1,2]}"))).StatusCode);
            Assert.Equal(new JArray(1, 2), (await p.Get(S + "getStateForKey/" + key))["a"]);
            Assert.Contains((await p.Get(S + "getAll")), s => (string)s["key"] == key && (string)s["value"] == "{\"a\":[1,2]}");

            // a key without a value is refused; a missing key has no content; a value that is not JSON cannot be read
            Assert.Equal(HttpStatusCode.BadRequest, (await Put(S + "setStateForKey?key=" + key)).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, (await p.Http.GetAsync(S + "getStateForKey/missing-" + key)).StatusCode);
            // Storing invalid JSON is accepted; the failure shows only when it is read back, as a
            // 500.
            await Put(S + "setStateForKey?key=" + key + "&value=not-json{");
            Assert.Equal(HttpStatusCode.InternalServerError, (await p.Http.GetAsync(S + "getStateForKey/" + key)).StatusCode);
        }

        [Fact]
        public async Task The_gas_price_multiplier_set_is_read_back_and_prices_transactions()
        {
            // The withdrawal below is signed by Key0's wallet.
            await p.UseWallet(ProgramFixture.Key0);
            try
            {
                Assert.Equal(HttpStatusCode.OK, (await Put(S + "setGasPriceMultiplier?newGasPriceMultiplier=2.5")).StatusCode);
                Assert.Equal(2.5m, (decimal)await p.Get(S + "getGasPriceMultiplier"));

                // a withdrawal reuses the price calculateSendAllAmount cached (5 minutes), so that price is taken anew
                await p.Get("/api/Wallets/calculateSendAllAmount?address=0x000000000000000000000000000000000000dead");
                var tx = await p.Post("/api/Wallets/withdraw?destinationAddress=0x000000000000000000000000000000000000dead&amount=0.0001");
                var sent = await ProgramFixture.Rpc("eth_getTransactionByHash", (string)tx["txId"]);
                // Substring(2) strips "0x", and the leading "0" keeps a high first digit from
                // parsing as negative: "0x80" becomes "080", which is 128 rather than -128.
                var nodePrice = BigInteger.Parse("0" + ((string)await ProgramFixture.Rpc("eth_gasPrice")).Substring(2), System.Globalization.NumberStyles.HexNumber);
                // A multiplier of 2.5 is checked as nodePrice * 5 / 2 with integer division, so a
                // node price of 1,000,000,007 expects 2,500,000,017.
                Assert.Equal(nodePrice * 5 / 2, BigInteger.Parse("0" + ((string)sent["gasPrice"]).Substring(2), System.Globalization.NumberStyles.HexNumber));
            }
            finally { await Put(S + "setGasPriceMultiplier?newGasPriceMultiplier=1"); }
        }

        [Fact]
        public async Task Countries_are_the_supported_list()
        {
            var countries = await p.Get(S + "getCountries");
            Assert.Equal(Constants.Countries.Select(c => c.code + " " + c.name), countries.Select(c => (string)c["code"] + " " + c["name"]));
        }

        [Fact]
        public async Task Categories_show_the_Description_names()
        {
            var categories = await p.Get(S + "getCategories");
            // Each expected entry is the enum's number, its name and its Description attribute, in
            // enum order.
            var expected = Enum.GetValues<OracleCategory>().Select(c => (int)c + " " + c + " " +
                typeof(OracleCategory).GetField(c.ToString()).GetCustomAttribute<DescriptionAttribute>().Description);
            Assert.Equal(expected, categories.Select(c => c["id"] + " " + c["category"] + " " + c["displayName"]));
            // The first enum value's description is expected to contain "Football (Soccer)".
            Assert.Contains("Football (Soccer)", expected.First());
        }

        [Fact]
        public async Task Version_is_the_build_version()
        {
            // Reads the Debug build output under Root, the same binaries that dotnet run
            // --no-build starts.
            var dll = Path.Combine(ProgramFixture.Root, "Galdevex", "bin", "Debug", "net10.0", "Galdevex.dll");
            Assert.Equal(FileVersionInfo.GetVersionInfo(dll).ProductVersion, (string)await p.Get(S + "getVersion"));
        }
    }
}
