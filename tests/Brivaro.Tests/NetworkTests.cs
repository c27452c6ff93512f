/*
 * Drives the running program's network endpoints over HTTP and checks selection, switching and
 * forced resync against the supportedNetworks list in the program's own config.json. Sync progress
 * is judged by comparing getSelectedNetwork's lastSyncedBlock and syncPercent with the chain head
 * read over JSON-RPC. Sync restarts are counted by matching a log line in the program output the
 * fixture captures. All tests share one program through the "program" collection, so the switching
 * test puts the first network back before it ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>The network jobs (NetworkController) through the program on the stand-ins.</summary>
    [Collection("program")]
    public class NetworkTests
    {
        const string N = "/api/Network/";
        readonly ProgramFixture p;
        /// <summary>
        /// Read once from the same config.json the program runs with. The switch test needs at
        /// least two entries in this list.
        /// </summary>
        static readonly JToken Configured = JObject.Parse(File.ReadAllText(Path.Combine(ProgramFixture.Root, "Galdevex", "config.json")))["Networks"]["supportedNetworks"];

        public NetworkTests(ProgramFixture fixture) { p = fixture; }

        /// <summary>How many sync passes of the network have started from its start block.</summary>
        int PassesFromStart(string network) => Regex.Matches(StartTests.Log(p), network + " blockchain sync started. Last synced block: 0,").Count;

        Task SyncedOn(string network) => Synced(p, network);

        /// <summary>The selected network is the given one (if given) and its sync has reached the head the chain has now.</summary>
        internal static async Task Synced(ProgramFixture p, string network = null)
        {
            // eth_blockNumber answers with a hex string such as "0x1f", which parses with base 16
            // to 31. The head is read once before waiting, so blocks mined later do not move the
            // target.
            long head = Convert.ToInt64((string)await ProgramFixture.Rpc("eth_blockNumber"), 16);
            await ProgramFixture.Eventually(async () =>
            {
                var net = await p.Get(N + "getSelectedNetwork");
                // Accepts a lag of up to three blocks behind the captured head (head 100 accepts
                // 97), but requires syncPercent to be exactly 100. The wait lasts up to 180
                // seconds.
                return (network == null || (string)net["network"] == network) && (long)net["lastSyncedBlock"] >= head - 3 && (decimal)net["syncPercent"] == 100;
            }, 180);
        }

        [Fact]
        public async Task The_selected_network_is_the_one_flagged_in_the_list()
        {
            var selected = await p.Get(N + "getSelectedNetwork");
            Assert.True((bool)selected["isBlockchainNetworkReachable"]);
            Assert.Equal((string)selected["network"], (string)(await p.Get(N + "getNetworks")).Single(n => (bool)n["selected"])["network"]);
        }

        [Fact]
        public async Task Switching_to_the_second_network_selects_it_and_the_sync_follows()
        {
            string first = (string)Configured[0]["network"], second = (string)Configured[1]["network"];
            // Counted before the switch, so the later count can only be higher if a new pass from
            // block 0 has started.
            int passes = PassesFromStart(second);
            try
            {
                var answer = await p.Post(N + "switchNetwork?network=" + second);
                Assert.Equal(second, (string)answer["network"]);
                Assert.Equal(new[] { second }, (await p.Get(N + "getNetworks")).Where(n => (bool)n["selected"]).Select(n => (string)n["network"]));
                await SyncedOn(second);
                Assert.True(PassesFromStart(second) > passes);

                // a network the config does not hold answers nothing and changes nothing, no name is a bad request
                Assert.Equal(HttpStatusCode.NoContent, (await p.Send(HttpMethod.Post, N + "switchNetwork?network=no-such-network")).StatusCode);
                Assert.Equal(second, (string)(await p.Get(N + "getSelectedNetwork"))["network"]);
                Assert.Equal(HttpStatusCode.BadRequest, (await p.Send(HttpMethod.Post, N + "switchNetwork")).StatusCode);
            }
            finally
            {
                // Runs in finally, so the shared program returns to the first network even when an
                // assertion fails. The wait for its sync comes after the finally block.
                await p.Post(N + "switchNetwork?network=" + first);
            }
            await SyncedOn(first);
        }

        [Fact]
        public async Task ForceResync_starts_the_sync_again_from_the_start_block()
        {
            string network = (string)(await p.Get(N + "getSelectedNetwork"))["network"];
            // The baseline count lets the poll below tell a fresh pass from block 0 apart from
            // earlier ones in the log.
            int passes = PassesFromStart(network);
            await p.Get(N + "forceResync");
            // The log is polled every half second for up to the default 90 seconds until the count
            // grows.
            await ProgramFixture.Eventually(() => Task.FromResult(PassesFromStart(network) > passes));
            await SyncedOn(network);
        }
    }
}
