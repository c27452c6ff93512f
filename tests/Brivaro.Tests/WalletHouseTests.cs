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
        static readonly string Address0 = EthECKey.GetPublicAddress(ProgramFixture.Key0).ToLower();
        static readonly string Address1 = EthECKey.GetPublicAddress(ProgramFixture.Key1).ToLower();
        static readonly Web3 Chain = new Web3(new Account(ProgramFixture.Key0, 1337), ProgramFixture.ChainUrl);
        static Task<string> house;

        public WalletHouseTests(ProgramFixture fixture) { p = fixture; }

        static async Task<decimal> ChainBalance(string address) => Web3.Convert.FromWei(await Chain.Eth.GetBalance.SendRequestAsync(address));

        static async Task<decimal> HouseBalance(string houseAddress, string address) =>
            Web3.Convert.FromWei(await Chain.Eth.GetContract(SmartContracts.houseABI, houseAddress).GetFunction("balance").CallAsync<BigInteger>(address));

        static Task Send(string abi, string address, string function, decimal value, params object[] input) =>
            Chain.Eth.GetContract(abi, address).GetFunction(function).SendTransactionAndWaitForReceiptAsync(Address0, new HexBigInteger(1_000_000),
                new HexBigInteger(Web3.Convert.ToWei(2, Nethereum.Util.UnitConversion.EthUnit.Gwei)), new HexBigInteger(Web3.Convert.ToWei(value)), CancellationToken.None, input);

        /// <summary>
        /// Imports the wallet, deploys an oracle and a house through the admin API (once), and gives the
        /// wallet 1 ETH in the house: a pool bet on an oracle event, taken back by its creator.
        /// </summary>
        async Task<string> House()
        {
            await ProgramFixture.Eventually(async () => (string)(await p.Post(W + "importWallet?PK=" + ProgramFixture.Key0))["address"] == Address0, 30);
            return await (house ??= Deploy());
        }

        async Task<string> Deploy()
        {
            var oracle = (string)await p.Call(HttpMethod.Put, "/api/AdminOracle/deployOracle", new { oracleName = "Wallet oracle", oracleCreatorName = "wallet tests" });
            var houseAddress = (string)await p.Call(HttpMethod.Put, "/api/AdminHouse/deployHouse", new
            {
                managed = false, houseName = "Wallet house", houseCreatorName = "wallet tests", oracleAddress = oracle,
                housePercentage = 10, oraclePercentage = 10, closeBeforeStartTime = 1, closeEventOutcomeTime = 1
            });
            var now = (long)(await Chain.Eth.Blocks.GetBlockWithTransactionsHashesByNumber.SendRequestAsync(Nethereum.RPC.Eth.DTOs.BlockParameter.CreateLatest())).Timestamp.Value;
            await Send(SmartContracts.oracleABI, oracle, "addUpcomingEvent", 0, 0, "Home - Away", now + 86400, now + 90000, 1, 1, "Winner", 0, new[] { "Home", "Away" }, 0, false);
            await Send(SmartContracts.houseABI, houseAddress, "placePoolBet", 1, 1, 0, 0, 0, 0, 0, "wallet tests");
            await Send(SmartContracts.houseABI, houseAddress, "removeBet", 0, 1, "wallet tests");
            Assert.Equal(1m, await HouseBalance(houseAddress, Address0));
            return houseAddress;
        }

        [Fact]
        public async Task DeepScanWalletHouseBalances_finds_the_house_holding_a_balance()
        {
            var houseAddress = await House();
            JToken found = null;
            await ProgramFixture.Eventually(async () => (found = (await p.Get(W + "deepScanWalletHouseBalances")).SingleOrDefault(h => (string)h["address"] == houseAddress)) != null, 60);
            Assert.Equal(await HouseBalance(houseAddress, Address0), (decimal)found["balance"]);
        }
    }
}
