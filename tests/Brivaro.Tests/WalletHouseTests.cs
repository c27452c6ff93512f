/*
 * Checks the wallet endpoints that act on the wallet's balance inside a house contract, comparing
 * the program's answers with what the chain reports through a Nethereum Web3 client that signs
 * with Key0 on chain id 1337. The house is deployed once per process: the static house field holds
 * the deployment task, so the first call to House starts Deploy and later calls await the same
 * task. Deploy gives Key0 a house balance of 1 ETH by placing a pool bet straight on the contract
 * and removing it. Tests that need the house selected first wait for the sync to store it, and
 * refusals are checked by an unchanged nonce, meaning nothing was sent.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Ethereum.ContractParameters;
using Nethereum.Hex.HexTypes;
using Nethereum.Signer;
using Nethereum.Web3;
using Nethereum.Web3.Accounts;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>The wallet's balance in a house, on a house deployed through the admin API.</summary>
    [Collection("program")]
    public class WalletHouseTests
    {
        const string W = "/api/Wallets/";
        readonly ProgramFixture p;
        /// <summary>
        /// Lower-cased so they compare equal to the addresses the program returns and to those used
        /// with the chain.
        /// </summary>
        static readonly string Address0 = EthECKey.GetPublicAddress(ProgramFixture.Key0).ToLower();
        static readonly string Address1 = EthECKey.GetPublicAddress(ProgramFixture.Key1).ToLower();
        /// <summary>
        /// The chain id 1337 is passed to Account, so transactions it signs are for that chain.
        /// </summary>
        static readonly Web3 Chain = new Web3(new Account(ProgramFixture.Key0, 1337), ProgramFixture.ChainUrl);
        /// <summary>
        /// Holding the task rather than the address lets tests that start before the deploy
        /// finishes share the same deployment.
        /// </summary>
        static Task<string> house;

        public WalletHouseTests(ProgramFixture fixture) { p = fixture; }

        /// <summary>
        /// The node returns wei; FromWei turns it into ETH as a decimal, e.g. 10^18 wei is 1 ETH.
        /// </summary>
        static async Task<decimal> ChainBalance(string address) => Web3.Convert.FromWei(await Chain.Eth.GetBalance.SendRequestAsync(address));

        /// <summary>
        /// Calls the house contract's balance function for address and converts the wei result to
        /// ETH.
        /// </summary>
        static async Task<decimal> HouseBalance(string houseAddress, string address) =>
            Web3.Convert.FromWei(await Chain.Eth.GetContract(SmartContracts.houseABI, houseAddress).GetFunction("balance").CallAsync<BigInteger>(address));

        /// <summary>
        /// Sends from Address0 with a gas limit of 1,000,000 and a gas price of 2 gwei; value is in
        /// ETH and converted to wei. Completes only once the receipt is in.
        /// </summary>
        static Task Send(string abi, string address, string function, decimal value, params object[] input) =>
            Chain.Eth.GetContract(abi, address).GetFunction(function).SendTransactionAndWaitForReceiptAsync(Address0, new HexBigInteger(1_000_000),
                new HexBigInteger(Web3.Convert.ToWei(2, Nethereum.Util.UnitConversion.EthUnit.Gwei)), new HexBigInteger(Web3.Convert.ToWei(value)), CancellationToken.None, input);

        /// <summary>
        /// Imports the wallet, deploys an oracle and a house through the admin API (once), and gives the
        /// wallet 1 ETH in the house: a pool bet on an oracle event, taken back by its creator.
        /// </summary>
        async Task<string> House()
        {
            await p.UseWallet(ProgramFixture.Key0);
            // ??= stores the Deploy task only while house is null, so Deploy runs at most once per
            // process.
            return await (house ??= Deploy());
        }

        async Task<string> Deploy()
        {
            var oracle = (string)await p.Call(HttpMethod.Put, "/api/AdminOracle/deployOracle", new { oracleName = "Wallet oracle", oracleCreatorName = "wallet tests" });
            // Both close times are set to 1, and both the house and the oracle take a 10% share.
            var houseAddress = (string)await p.Call(HttpMethod.Put, "/api/AdminHouse/deployHouse", new
            {
                managed = false, houseName = "Wallet house", houseCreatorName = "wallet tests", oracleAddress = oracle,
                housePercentage = 10, oraclePercentage = 10, closeBeforeStartTime = 1, closeEventOutcomeTime = 1
            });
            // Event times are based on the latest block's timestamp, the clock the contracts see,
            // not the local clock.
            var now = (long)(await Chain.Eth.Blocks.GetBlockWithTransactionsHashesByNumber.SendRequestAsync(Nethereum.RPC.Eth.DTOs.BlockParameter.CreateLatest())).Timestamp.Value;
            // The event starts 86,400 s (one day) after the block time and ends 90,000 s (25
            // hours) after it, so bets on it are still open.
            await Send(SmartContracts.oracleABI, oracle, "addUpcomingEvent", 0, 0, "Home - Away", now + 86400, now + 90000, 1, 1, "Winner", 0, new[] { "Home", "Away" }, 0, false);
            // Places a pool bet with 1 ETH attached.
            await Send(SmartContracts.houseABI, houseAddress, "placePoolBet", 1, 1, 0, 0, 0, 0, 0, "wallet tests");
            // After removing the bet, the house credits the 1 ETH to Key0's balance in the house,
            // as the next line checks.
            await Send(SmartContracts.houseABI, houseAddress, "removeBet", 0, 1, "wallet tests");
            Assert.Equal(1m, await HouseBalance(houseAddress, Address0));
            return houseAddress;
        }

        /// <summary>The house deployed and selected, once the sync has stored it.</summary>
        async Task<string> SelectedHouse()
        {
            var houseAddress = await House();
            // selectHouse is asked again, up to a limit of 120, until it answers with this house,
            // that is, once the sync has stored it.
            await ProgramFixture.Eventually(async () => (string)(await p.Post("/api/Houses/selectHouse?address=" + houseAddress))["address"] == houseAddress, 120);
            return houseAddress;
        }

        /// <summary>
        /// The count of transactions sent from Address0; if it is unchanged, nothing was sent.
        /// </summary>
        static async Task<long> Nonce() => (long)(await Chain.Eth.Transactions.GetTransactionCount.SendRequestAsync(Address0)).Value;

        [Fact]
        public async Task GetHouseBalance_is_the_balance_in_the_selected_house()
        {
            var houseAddress = await SelectedHouse();
            var balance = await p.Get(W + "getHouseBalance");
            Assert.Equal(await HouseBalance(houseAddress, Address0), (decimal)balance["houseBalance"]);
            Assert.Equal(await HouseBalance(houseAddress, Address0), (decimal)(await p.Get(W + "getWallet"))["houseBalance"]);
        }

        [Fact]
        public async Task WithdrawFromHouseToWallet_moves_the_amount_to_the_wallet_and_lists_it()
        {
            var houseAddress = await SelectedHouse();
            // Both balances are read before the withdrawal so the change can be checked exactly.
            decimal house0 = await HouseBalance(houseAddress, Address0), wallet0 = await ChainBalance(Address0);
            var tx = await p.Post(W + "withdrawFromHouseToWallet?houseAddress=" + houseAddress + "&amount=0.1");
            var receipt = await Chain.Eth.Transactions.GetTransactionReceipt.SendRequestAsync((string)tx["txId"]);
            // The fee actually paid is gas used times the effective gas price, in wei, converted
            // to ETH; e.g. 50,000 gas at 2 gwei is 0.0001 ETH.
            var fee = Web3.Convert.FromWei(receipt.GasUsed.Value * receipt.EffectiveGasPrice.Value);
            Assert.Equal(house0 - 0.1m, await HouseBalance(houseAddress, Address0));
            Assert.Equal(wallet0 + 0.1m - fee, await ChainBalance(Address0));
            // The networkFee in the answer is an estimate that must not be below the fee paid.
            Assert.True(fee <= (decimal)tx["networkFee"]);
            // listed once indexed, with the fee paid
            await ProgramFixture.Eventually(async () => (await p.Get(W + "filterTransactions?hashes[]=" + tx["txId"] + "&confirmed=true"))
                .Any(t => (decimal)t["amount"] == 0.1m && (decimal)t["networkFee"] == fee), 60);
        }

        [Fact]
        public async Task WithdrawFromHouseToAddress_sends_the_amount_to_the_address()
        {
            var houseAddress = await SelectedHouse();
            decimal house0 = await HouseBalance(houseAddress, Address0), to0 = await ChainBalance(Address1);
            // No house address is given; the withdrawal acts on the selected house.
            await p.Post(W + "withdrawFromHouseToAddress?destinationAddress=" + Address1 + "&amount=0.1");
            Assert.Equal(house0 - 0.1m, await HouseBalance(houseAddress, Address0));
            Assert.Equal(to0 + 0.1m, await ChainBalance(Address1));
        }

        [Fact]
        public async Task A_withdrawal_above_the_house_balance_is_refused_and_nothing_sent()
        {
            var houseAddress = await SelectedHouse();
            var house0 = await HouseBalance(houseAddress, Address0);
            var nonce = await Nonce();
            // Both withdrawal paths end in "amount=", so one loop appends the same too-large
            // amount to each.
            foreach (var path in new[] { "withdrawFromHouseToWallet?houseAddress=" + houseAddress + "&amount=", "withdrawFromHouseToAddress?destinationAddress=" + Address1 + "&amount=" })
            {
                // One ETH over the house balance, written with '.' as the decimal point whatever
                // the local culture.
                var response = await p.Send(HttpMethod.Post, W + path + (house0 + 1).ToString(CultureInfo.InvariantCulture));
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Contains("Insufficient house balance", await response.Content.ReadAsStringAsync());
            }
            // The nonce is unchanged, so neither refusal sent a transaction.
            Assert.Equal(nonce, await Nonce());
            Assert.Equal(house0, await HouseBalance(houseAddress, Address0));
        }

        [Fact]
        public async Task DepositToHouse_is_refused_by_a_version_105_house()
        {
            await SelectedHouse();
            var nonce = await Nonce();
            // The deposit is refused before anything is sent, as the unchanged nonce below checks.
            var response = await p.Send(HttpMethod.Post, W + "depositToHouse?amount=0.1");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Deposits are't supported", await response.Content.ReadAsStringAsync());
            Assert.Equal(nonce, await Nonce());
        }

        [Fact]
        public async Task DeepScanWalletHouseBalances_finds_the_house_holding_a_balance()
        {
            // House, not SelectedHouse: the scan must find the house without it being selected.
            var houseAddress = await House();
            JToken found = null;
            // found is set inside the condition, so after the wait it holds the matching entry.
            await ProgramFixture.Eventually(async () => (found = (await p.Get(W + "deepScanWalletHouseBalances")).SingleOrDefault(h => (string)h["address"] == houseAddress)) != null, 60);
            Assert.Equal(await HouseBalance(houseAddress, Address0), (decimal)found["balance"]);
        }
    }
}
