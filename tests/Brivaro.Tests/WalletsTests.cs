/*
 * Covers the wallet endpoints (create, import, export, settings, address checks, rate,
 * withdrawals, fee calculation, transaction listing and cancellation) on the running program,
 * checking balances and nonces straight from the node over JSON-RPC through ProgramFixture.Rpc.
 * The expected USD rate is read from rates.json in ProgramFixture.ApisData. The cancellation tests
 * build a transfer the node keeps pending by signing it with a nonce one past the next, so the
 * cancel that takes the missing nonce lets both be mined. One test writes a row straight into the
 * program's wallet.db so a transaction appears to have been sent an hour earlier.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Numerics;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Nethereum.Signer;
using Nethereum.Util;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>The wallet jobs and its transfers, through the program on the stand-ins.</summary>
    [Collection("program")]
    public class WalletsTests
    {
        const string W = "/api/Wallets/";
        readonly ProgramFixture p;
        static readonly string Address0 = EthECKey.GetPublicAddress(ProgramFixture.Key0).ToLower();
        static readonly string Address1 = EthECKey.GetPublicAddress(ProgramFixture.Key1).ToLower();

        public WalletsTests(ProgramFixture fixture) { p = fixture; }

        /// <summary>
        /// eth_getBalance returns hex wei such as "0xde0b6b3a7640000"; the "0x" is cut and a "0"
        /// prepended so the hex parse never reads a high first digit as negative, then the result
        /// is divided by 10^18, giving 1 ETH here.
        /// </summary>
        static async Task<decimal> ChainBalance(string address) =>
            (decimal)BigInteger.Parse("0" + ((string)await ProgramFixture.Rpc("eth_getBalance", address, "latest")).Substring(2), NumberStyles.HexNumber) / 1e18m;

        /// <summary>
        /// Convert.ToInt64 with base 16 accepts the "0x" prefix the node returns.
        /// </summary>
        static async Task<long> Nonce(string address) => Convert.ToInt64((string)await ProgramFixture.Rpc("eth_getTransactionCount", address, "latest"), 16);

        /// <summary>
        /// Read from the same data folder the fixture uses, keyed by "ETH".
        /// </summary>
        static decimal Rate => JObject.Parse(File.ReadAllText(Path.Combine(ProgramFixture.ApisData, "rates.json"))).Value<decimal>("ETH");

        /// <summary>Imports the key; again if the background services' first wallet, made on the fresh data folder, overwrote it.</summary>
        async Task<JToken> Import(string key)
        {
            await p.UseWallet(key);
            return await p.Get(W + "getWallet");
        }

        /// <summary>
        /// A transfer the node keeps pending: its nonce is one past the next, so it waits for the gap to
        /// be filled. Returns its hash and the send, which the node answers once it is mined.
        /// </summary>
        static async Task<(string hash, Task sent)> StuckTransaction()
        {
            // Value 0, gas price 2 gwei, gas limit 21,000, chain 1337. With the next nonce at 7,
            // this is signed with 8, and the node keeps it until nonce 7 is used.
            var raw = new LegacyTransactionSigner().SignTransaction(ProgramFixture.Key0, 1337, Address1, 0, await Nonce(Address0) + 1, 2_000_000_000, 21000);
            // The hash is the Keccak hash of the signed bytes, computed here so the transfer can
            // be looked up before it is mined.
            var hash = "0x" + Sha3Keccack.Current.CalculateHashFromHex(raw);
            // Not awaited: the send completes only once the transfer is mined, which the caller
            // awaits after the cancel.
            var sent = ProgramFixture.Rpc("eth_sendRawTransaction", "0x" + raw);
            // Waits until the node knows the transfer, so the cancel finds it.
            await ProgramFixture.Eventually(async () => (await ProgramFixture.Rpc("eth_getTransactionByHash", hash)).Type != JTokenType.Null, 10);
            return (hash, sent);
        }

        [Fact]
        public async Task CreateWallet_makes_a_new_key_that_exportPrivateKey_returns()
        {
            var wallet = await p.Get(W + "createWallet");
            // A newly created key has nothing on the chain.
            Assert.Equal(0m, (decimal)wallet["balance"]);
            Assert.Equal((string)wallet["address"], (await p.Get(W + "getWallet"))["address"].ToString());
            var key = (string)await p.Post(W + "exportPrivateKey");
            // The exported key derives the same address the wallet reports.
            Assert.Equal((string)wallet["address"], EthECKey.GetPublicAddress(key).ToLower());
        }

        [Fact]
        public async Task ImportWallet_of_a_funded_key_shows_its_chain_balance_in_ETH_and_USD()
        {
            var wallet = await Import(ProgramFixture.Key0);
            Assert.Equal(Address0, (string)wallet["address"]);
            Assert.Equal(ProgramFixture.Key0, (string)await p.Post(W + "exportPrivateKey"));
            wallet = await p.Get(W + "getWallet");
            var balance = (decimal)wallet["balance"];
            Assert.Equal(await ChainBalance(Address0), balance);
            Assert.True(balance > 0);
            // Compared to 2 decimal places, the USD balance is the ETH balance times the rate.
            Assert.Equal(balance * Rate, (decimal)wallet["balanceInUSD"], 2);
        }

        [Fact]
        public async Task SetSettings_stores_nickname_and_time_zone()
        {
            // The time zone's slash is URL-encoded as %2F.
            var saved = await p.Post(W + "setSettings?nickname=Ann&timeZone=Europe%2FMadrid");
            Assert.Equal("Ann", (string)saved["nickname"]);
            var settings = await p.Get(W + "getSettings");
            Assert.Equal("Ann", (string)settings["nickname"]);
            Assert.Equal("Europe/Madrid", (string)settings["timeZone"]);
        }

        [Fact]
        public async Task EnsureValidAddress_accepts_an_address_and_refuses_a_malformed_one()
        {
            // An "ethereum:" prefix without "0x" is accepted and answered in the 0x form.
            Assert.Equal("0x" + Address1.Substring(2), (string)await p.Get(W + "ensureValidAddress?address=ethereum:" + Address1.Substring(2)));
            var response = await p.Http.GetAsync(W + "ensureValidAddress?address=0x12345");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            // the reason alone, not the exception with its stack trace
            Assert.Equal("\"Invalid address\"", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task GetExchangeRate_is_the_CoinMarketCap_rate()
        {
            Assert.Equal(Rate, (decimal)await p.Get(W + "getExchangeRate"));
        }

        [Fact]
        public async Task Withdraw_sends_the_coins_to_the_address()
        {
            await Import(ProgramFixture.Key0);
            decimal before0 = await ChainBalance(Address0), before1 = await ChainBalance(Address1);
            var tx = await p.Post(W + "withdraw?destinationAddress=" + Address1 + "&amount=0.25");
            Assert.StartsWith("0x", (string)tx["txId"]);
            // The receiving balance is polled because the transfer may not be mined when the
            // answer comes.
            await ProgramFixture.Eventually(async () => await ChainBalance(Address1) == before1 + 0.25m, 30);
            // Here the reported networkFee equals what was paid, to the wei.
            Assert.Equal(before0 - 0.25m - (decimal)tx["networkFee"], await ChainBalance(Address0));
        }

        [Fact]
        public async Task Withdraw_above_the_wallet_balance_is_refused()
        {
            await Import(ProgramFixture.Key0);
            var nonce = await Nonce(Address0);
            // With calcNetFeeOnly the program's own balance check refuses the amount.
            var feeOnly = await p.Send(HttpMethod.Post, W + "withdraw?destinationAddress=" + Address1 + "&amount=1000000&calcNetFeeOnly=true");
            Assert.Equal(HttpStatusCode.InternalServerError, feeOnly.StatusCode);
            Assert.Contains("Insufficient balance on your Wallet.", await feeOnly.Content.ReadAsStringAsync());
            // sent for real, the node refuses it
            var sent = await p.Send(HttpMethod.Post, W + "withdraw?destinationAddress=" + Address1 + "&amount=1000000");
            Assert.Equal(HttpStatusCode.InternalServerError, sent.StatusCode);
            // The node's refusal leaves the nonce unchanged, so nothing was sent.
            Assert.Equal(nonce, await Nonce(Address0));
        }

        [Fact]
        public async Task CalculateSendAllAmount_is_the_balance_less_the_transfer_fee()
        {
            await Import(ProgramFixture.Key0);
            var balance = (decimal)(await p.Get(W + "getWallet"))["balance"];
            // The fee for a plain transfer, asked for with amount 0 and calcNetFeeOnly so nothing
            // is sent.
            var fee = (decimal)(await p.Post(W + "withdraw?destinationAddress=" + Address1 + "&amount=0&calcNetFeeOnly=true"))["networkFee"];
            // Returned as a string and parsed with '.' as the decimal point.
            var all = decimal.Parse((string)await p.Get(W + "calculateSendAllAmount?address=" + Address1), CultureInfo.InvariantCulture);
            // E.g. a balance of 10 with a fee of 0.000042 gives 9.999958.
            Assert.Equal(balance - fee, all);
        }

        [Fact]
        public async Task Transactions_list_the_withdrawal_once_indexed_and_filter_it()
        {
            await Import(ProgramFixture.Key0);
            var tx = await p.Post(W + "withdraw?destinationAddress=" + Address1 + "&amount=0.125");
            string txId = (string)tx["txId"];
            JToken listed = null;
            await ProgramFixture.Eventually(async () =>
            {
                // SingleOrDefault: the transaction must appear at most once in the list.
                listed = (await p.Get(W + "transactions")).SingleOrDefault(t => (string)t["txId"] == txId);
                return listed != null && (bool)listed["confirmed"];
            }, 60);
            Assert.Equal(0.125m, (decimal)listed["amount"]);
            Assert.Equal((decimal)tx["networkFee"], (decimal)listed["networkFee"]);
            Assert.True((bool)listed["status"]);
            Assert.Equal(Address1, (string)listed["to"]);

            // Matching by hash, type withdraw and confirmed returns exactly this transaction.
            var found = await p.Get(W + "filterTransactions?hashes[]=" + txId + "&transactionTypes[]=withdraw&confirmed=true");
            Assert.Equal(txId, (string)found.Single()["txId"]);
            // The same hash under the depositToHouse type returns nothing.
            Assert.Empty(await p.Get(W + "filterTransactions?hashes[]=" + txId + "&transactionTypes[]=depositToHouse"));
        }

        [Fact]
        public async Task CancelStuckPendingTransactionUnhandled_clears_a_pending_transaction()
        {
            await Import(ProgramFixture.Key0);
            // Taken before the stuck transfer, which uses nonce + 1.
            var nonce = await Nonce(Address0);
            var (stuck, sent) = await StuckTransaction();
            await p.Post(W + "cancelStuckPendingTransactionUnhandled?txId=" + stuck);
            // the cancel takes the missing nonce, so the stuck transfer is no longer pending
            await sent;
            // Both the cancel at nonce and the stuck transfer at nonce + 1 are mined, so the count
            // is nonce + 2.
            Assert.Equal(nonce + 2, await Nonce(Address0));
        }

        [Fact]
        public async Task CancelTransaction_clears_a_stuck_transaction_and_refuses_a_recent_one()
        {
            await Import(ProgramFixture.Key0);
            // The selected network's name, stored on the row below so the program matches it to
            // the current network.
            var network = (string)(await p.Get("/api/Network/getNetworks")).First(n => (bool)n["selected"])["network"];
            var recent = await p.Post(W + "withdraw?destinationAddress=" + Address1 + "&amount=0.001");
            // A withdrawal just sent is refused for cancelling.
            Assert.Equal(HttpStatusCode.InternalServerError, (await p.Send(HttpMethod.Post, W + "cancelTransaction?txId=" + recent["txId"])).StatusCode);

            var (stuck, sent) = await StuckTransaction();
            // as if the program had sent it an hour ago
            using (var db = new SqliteConnection("Data Source=" + Path.Combine(p.DataPath, "wallet.db")))
            {
                db.Open();
                // The columns the program reads for a sent transaction, with requestTimeStamp an
                // hour back in Unix seconds.
                var insert = db.CreateCommand();
                insert.CommandText = "INSERT INTO BlockchainTransactions (amount, confirmed, \"from\", \"to\", network, networkFee, transactionType, txId, requestTimeStamp) " +
                    "VALUES ('0', 0, $a, $b, $n, '0', 1, $t, $r)";
                insert.Parameters.AddWithValue("$a", Address0);
                insert.Parameters.AddWithValue("$b", Address1);
                insert.Parameters.AddWithValue("$n", network);
                insert.Parameters.AddWithValue("$t", stuck);
                insert.Parameters.AddWithValue("$r", DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeSeconds());
                insert.ExecuteNonQuery();
            }
            // With the row an hour old, the cancel is accepted.
            await p.Post(W + "cancelTransaction?txId=" + stuck);
            await sent;
            // After the cancel, the stuck hash is no longer found by the filter.
            Assert.Empty(await p.Get(W + "filterTransactions?hashes[]=" + stuck));
        }
    }
}
