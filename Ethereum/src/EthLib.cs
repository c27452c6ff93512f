/*
 * Reads and writes contracts on one Ethereum node through Nethereum and, for two raw calls,
 * RestSharp JSON-RPC. setNetwork and setWallet build the shared web3 client; every later read, log
 * scan and signed transaction goes through it. The scan methods pull event logs for a block window
 * in which fromBlock is already processed and a toBlock of 0 means getLastBlock, and they return
 * light records keyed by address and block. The update and get methods then fill those records
 * from contract getters and block timestamps, choosing the ABI and the packed-field layout from
 * the contract's reported version, with 105 as the split. Transactions are priced by GetGasPrice,
 * which keeps rolling samples on blockchainNetwork, and scans accept a contract only when its
 * bytecode hash, cached in MemoryCache, is on the accepted list.
 */
using Framework.CMC;
using Nethereum.ABI.FunctionEncoding;
using Nethereum.Contracts;
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.Hex.HexTypes;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.Signer;
using Nethereum.Util;
using Nethereum.Web3;
using Nethereum.Web3.Accounts;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Numerics;
using System.Threading.Tasks;
using EthAccounts = Nethereum.Web3.Accounts;
using Framework;

namespace Ethereum
{
    /// <summary>
    /// Holds one network and at most one wallet at a time, and every query and transaction uses the
    /// web3 instance built from them, so callers configure it before anything else. The class takes
    /// no locks. getPlayerBetsInfo runs getPlayerBetStat on several threads against the same web3,
    /// and GetGasPrice changes the sample list stored on blockchainNetwork.
    /// </summary>
    public class EthLib
    {
        /// <summary>
        /// Network settings that nearly every method reads: node URL, chain id, network name,
        /// crypto, sync bounds, known contract lists and the gas-price sample list that GetGasPrice
        /// appends to.
        /// </summary>
        public Models.BlockchainNetwork blockchainNetwork { get; set; }
        /// <summary>
        /// Wallet whose private key web3 signs with. getPlayerBetTotalBets and
        /// getPlayerHouseTotalBets also read its address, so those two fail while it is null.
        /// </summary>
        public Models.ViewModels.Wallet wallet { get; set; }
        /// <summary>
        /// Client built by setNetwork or setWallet. With a wallet it wraps an Account, so
        /// TransactionManager and contract sends are signed with that key; without one it is a
        /// plain client for the node URL.
        /// </summary>
        public Web3 web3 { get; set; }

        /// <summary>
        /// Leaves every property null. setNetwork must run before any other method, since those
        /// methods dereference blockchainNetwork or web3.
        /// </summary>
        public EthLib()
        {

        }

        /// <summary>
        /// Replaces the network and rebuilds web3 for it. If a wallet is already present, its key
        /// is wrapped in an Account so transactions are still signed after a network switch;
        /// otherwise web3 is unsigned. A null argument is stored first and then throws on the
        /// chainId check.
        /// </summary>
        public void setNetwork(Models.BlockchainNetwork newBlockchainNetwork)
        {
            blockchainNetwork = newBlockchainNetwork;
            // With a chain id the Account signs for that chain; without one the Account is created
            // from the key alone.
            if (newBlockchainNetwork.chainId != null)
                web3 = wallet != null ? new Web3(new Account(wallet.PK, (BigInteger)newBlockchainNetwork.chainId.Value), blockchainNetwork.networkOpenNodeURL) : new Web3(blockchainNetwork.networkOpenNodeURL);
            else
                web3 = wallet != null ? new Web3(new Account(wallet.PK), blockchainNetwork.networkOpenNodeURL) : new Web3(blockchainNetwork.networkOpenNodeURL);
        }

        /// <summary>
        /// Switches the signing wallet. blockchainNetwork must already be set, because the chain id
        /// and node URL are read from it. Nothing is rebuilt when the new address equals the
        /// current one, so a different PK under the same address leaves web3 unchanged. On the
        /// first call the null-conditional comparison lets wallet still be null.
        /// </summary>
        public void setWallet(Models.ViewModels.Wallet newWallet)
        {
            if (newWallet.address != wallet?.address)
            {
                wallet = newWallet;
                if (blockchainNetwork.chainId != null)
                    web3 = new Web3(new Account(wallet.PK, blockchainNetwork.chainId), blockchainNetwork.networkOpenNodeURL);
                else
                    web3 = new Web3(new Account(wallet.PK), blockchainNetwork.networkOpenNodeURL);
            }
        }

        /// <summary>
        /// Reads the head block number with a direct JSON-RPC POST instead of going through web3,
        /// so it needs only the node URL. The result is a hex string such as 0x3e8, which
        /// HexBigInteger parses to 1000. Unlike getLastBlock it subtracts nothing.
        /// </summary>
        public ulong getLastBlockRaw()
        {
            var rpcClient = new RestSharp.RestClient(blockchainNetwork.networkOpenNodeURL);
            var request = new RestSharp.RestRequest(RestSharp.Method.POST);
            request.AddHeader("Content-type", "application/json");
            request.AddJsonBody(new { jsonrpc = "2.0", method = "eth_blockNumber", id = 1 });
            return (ulong)new HexBigInteger(rpcClient.Execute<Models.JsonRpc.JsonRpcResponse>(request).Data.result).Value;
        }

        /// <summary>
        /// Posts txpool_content with the current UTC tick count as the request id and passes the
        /// result string through the same hex parsing as getLastBlockRaw.
        /// </summary>
        public ulong getTxpool()
        {
            var rpcClient = new RestSharp.RestClient(blockchainNetwork.networkOpenNodeURL);
            var request = new RestSharp.RestRequest(RestSharp.Method.POST);
            request.AddHeader("Content-type", "application/json");
            request.AddJsonBody(new { jsonrpc = "2.0", method = "txpool_content", id = DateTime.UtcNow.Ticks });
            return (ulong)new HexBigInteger(rpcClient.Execute<Models.JsonRpc.JsonRpcResponse>(request).Data.result).Value;
        }

        /// <summary>
        /// The node's head block minus 3. Every scan called with toBlock 0, and alterTransaction's
        /// finality check, use this value, so they stay 3 blocks behind the head. At head 1000 it
        /// returns 997.
        /// </summary>
        public ulong getLastBlock()
        {
            return (ulong)web3.Eth.Blocks.GetBlockNumber.SendRequestAsync().Result.Value - 3;
        }

        /// Get on-chain tracker data
        /// <param name="address"> Tracker address. </param>
        public Models.TrackerData getTrackerData(string address)
        {
            // Calls the tracker's trackerData getter and blocks on the result, so RPC or decode
            // failures reach the caller. The record returned has no block or timestamp fields;
            // callers such as trackerCreated fill those in.
            var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.trackerABI, address);
            var function = contract.GetFunction("trackerData");
            var trackerData = function.CallDeserializingToObjectAsync<ContractParameters.TrackerDataOutput>().Result;

            // killed depends only on the version: a tracker reporting version 0 is marked killed.
            return new Models.TrackerData()
            {
                address = address,
                creatorName = trackerData.creatorName,
                managed = trackerData.managed,
                name = trackerData.name,
                killed = trackerData.trackerVersion == 0,
                version = trackerData.trackerVersion
            };
        }

        /// <summary>
        /// Reads the tracker's houses entry for one house. Addresses returned by the contract are
        /// lowercased, but the two addresses passed in are stored as given, so later comparisons
        /// depend on the case callers used.
        /// </summary>
        public Models.TrackerHouse getTrackerHouseData(string trackerAddress, string houseAddress)
        {
            var trackerContract = web3.Eth.GetContract(ContractParameters.SmartContracts.trackerABI, trackerAddress);
            var trackerFunction = trackerContract.GetFunction("houses");
            var trackerHouseData = trackerFunction.CallDeserializingToObjectAsync<ContractParameters.TrackerHouseOutput>(houseAddress).Result;

            return new Models.TrackerHouse()
            {
                upVotes = trackerHouseData.upVotes,
                downVotes = trackerHouseData.downVotes,
                isActive = trackerHouseData.isActive,
                trackerAddress = trackerAddress,
                houseAddress = houseAddress,
                oldHouseAddress = trackerHouseData.oldAddress.ToLower(),
                owner = trackerHouseData.owner.ToLower()
            };
        }

        /// <summary>
        /// Reads oracle properties in two steps. getOracleVersion is called through the current
        /// oracle ABI, and oracleData is then called through the ABI that matches the result. Only
        /// exactly 105 selects the current layout; any other value, including one above 105, is
        /// decoded with the pre-105 layout.
        /// </summary>
        public Models.OracleData getOracleData(string address)
        {
            uint oracleVersion = 0;
            var versionContract = web3.Eth.GetContract(ContractParameters.SmartContracts.oracleABI, address);
            var versionFunction = versionContract.GetFunction("getOracleVersion");
            var versionOutput = versionFunction.CallDeserializingToObjectAsync<ContractParameters.UintOutput>().Result;
            oracleVersion = versionOutput.value;

            var contract = web3.Eth.GetContract(oracleVersion == 105 ? ContractParameters.SmartContracts.oracleABI : ContractParameters.SmartContracts.OracleBefore105ABI, address);
            var function = contract.GetFunction("oracleData");

            if (oracleVersion == 105)
            {
                var oracleData = function.CallDeserializingToObjectAsync<ContractParameters.OracleDataOutput>().Result;

                // The 105 layout carries no close times, so both are set to 0. For 105 oracles,
                // updateOracleEventsFromBlockchain takes the close offsets from the house instead.
                return new Models.OracleData()
                {
                    address = address,
                    name = oracleData.name,
                    creatorName = oracleData.creatorName,
                    closeBeforeStartTime = 0,
                    closeEventOutcomeTime = 0,
                    version = oracleData.version
                };
            }
            else
            {
                // Pre-105 oracles store closeBeforeStartTime and closeEventOutcomeTime themselves,
                // and both are copied unchanged.
                var oracleData = function.CallDeserializingToObjectAsync<ContractParameters.OracleDataOutputBefore105>().Result;

                return new Models.OracleData()
                {
                    address = address,
                    name = oracleData.name,
                    creatorName = oracleData.creatorName,
                    closeBeforeStartTime = oracleData.closeBeforeStartTime,
                    closeEventOutcomeTime = oracleData.closeEventOutcomeTime,
                    version = oracleData.version
                };
            }
        }

        /// Get on-chain oracle owner
        /// <param name="address"> Oracler address. </param>
        public string getOracleOwner(string address)
        {
            // Calls owner() through the current oracle ABI whatever the oracle's version, and
            // lowercases the result, so a null address throws here.
            var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.oracleABI, address);
            var function = contract.GetFunction("owner");
            var owner = function.CallDeserializingToObjectAsync<ContractParameters.AddressOutput>().Result;

            return owner.value.ToLower();
        }

        /// Get on-chain Oracle subcategory data
        /// <param name="address"> Oracler address. </param>
        public Models.OracleSubcategory getOracleSubcategoryData(string address, uint subcategoryId)
        {
            // Reads one subcategories entry by numeric id, which becomes remoteId. The raw
            // category number is cast straight to OracleCategory with no range check, so an
            // unknown number stays as an undefined enum value.
            var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.oracleABI, address);
            var function = contract.GetFunction("subcategories");
            var subcategoryData = function.CallDeserializingToObjectAsync<ContractParameters.OracleSubcategoryDataOutput>(subcategoryId).Result;

            return new Models.OracleSubcategory()
            {
                country = subcategoryData.country,
                hidden = subcategoryData.hidden,
                remoteId = subcategoryId,
                name = subcategoryData.name,
                oracleAddress = address,
                oracleCategory = (Models.Enums.OracleCategory)subcategoryData.oracleCategory
            };
        }

        /// Get on-chain transaction details
        /// <param name="tx"> Blockchain transaction </param>
        public Tuple<Models.Enums.TransactionState?, ulong?, long?> alterTransaction(Models.BlockchainTransaction tx)
        {
            // Returns (state, block, timestamp) and updates tx in place. A missing receipt, or a
            // receipt in a block newer than getLastBlock, gives (pending, null, null). Any
            // exception, including a failed RPC, gives three nulls, so a null state means the
            // check itself could not be made.
            try
            {
                var receipt = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(tx.txId).Result;
                // Example: at head 1000 getLastBlock is 997, so a receipt in block 998 still
                // reports pending and one in block 997 is treated as final.
                if (receipt != null && (ulong)receipt.BlockNumber.Value <= getLastBlock())
                {
                    // The receipt status of 1 means success; any other value is mapped to the
                    // failed state below.
                    tx.status = receipt.Status.Value == 1;
                    // The block is fetched only for its timestamp, which becomes tx.timeStamp and
                    // the third tuple item.
                    var block = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(receipt.BlockNumber).Result;
                    tx.timeStamp = (long)block.Timestamp.Value;
                    tx.confirmed = true;
                    if ((tx.transactionType == Models.Enums.TransactionType.depositToHouse) || (tx.transactionType == Models.Enums.TransactionType.withdrawFromHouse))
                    {
                        // Deposits and withdrawals change house balances, so the MemoryCache entry
                        // SelectedHouse_ plus the network name is removed and the next lookup of
                        // that key misses. Other transaction types leave the cache alone.
                        var cache = System.Runtime.Caching.MemoryCache.Default;
                        cache.Remove("SelectedHouse_" + blockchainNetwork.network);
                    }
                    return new Tuple<Models.Enums.TransactionState?, ulong?, long?>(tx.status.Value ? Models.Enums.TransactionState.succeeded : Models.Enums.TransactionState.failed, (ulong)receipt.BlockNumber.Value, tx.timeStamp);
                }
                return new Tuple<Models.Enums.TransactionState?, ulong?, long?>(Models.Enums.TransactionState.pending, null, null);
            }
            catch
            {
                return new Tuple<Models.Enums.TransactionState?, ulong?, long?>(null, null, null);
            }
        }

        /// Send a cancel transaction
        public void cancelTransaction(Models.ViewModels.Wallet wallet, string txId)
        {
            // Acts only while txId has no receipt. Once that transaction is mined, this method
            // sends nothing.
            var receipt = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(txId).Result;
            if (receipt == null)
            {
                // The latest mined transaction count equals the nonce of the wallet's next unmined
                // transaction. A zero-value transfer to the wallet itself with that nonce and
                // twice the current gas price competes for the same nonce slot, and the network
                // accepts only one of the two.
                var nonce = web3.Eth.Transactions.GetTransactionCount.SendRequestAsync(wallet.address, BlockParameter.CreateLatest()).Result;
                var gasLimit = new HexBigInteger(21000);
                var gasPrice = new HexBigInteger(2 * GetGasPrice());
                var input = new TransactionInput("",
                    Nethereum.Hex.HexConvertors.Extensions.HexByteConvertorExtensions.EnsureHexPrefix(wallet.address),
                    Nethereum.Hex.HexConvertors.Extensions.HexByteConvertorExtensions.EnsureHexPrefix(wallet.address),
                    gasLimit,
                    gasPrice,
                    new HexBigInteger(0));
                input.Nonce = nonce;
                // Signed by the Account inside web3, that is, the wallet given to setWallet or
                // setNetwork; the wallet parameter supplies only the addresses and the nonce
                // lookup. The call then blocks while polling for the new transaction's receipt.
                var replacementTxId = web3.TransactionManager.SendTransactionAsync(input).Result;
                var replacementReceipt = web3.TransactionManager.TransactionReceiptService.PollForReceiptAsync(replacementTxId).Result;
            }
        }

        /// Scan blockchain for newly created trackers since the last scan
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        public List<Models.TrackerData> trackerCreated(ulong fromBlock, ulong toBlock)
        {
            // Searches every address for trackerCreatedTopic logs. fromBlock counts as already
            // processed, so the range starts one block later, and a toBlock of 0 means up to
            // getLastBlock. Example: fromBlock 500, toBlock 0 and head 1000 query blocks 501 to
            // 997.
            var newEventsFilter = new NewFilterInput
            {
                Address = new string[] { },
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { ContractParameters.SmartContracts.trackerCreatedTopic }
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            List<Models.TrackerData> output = new List<Models.TrackerData>();
            foreach (var filterLog in filterlogs)
            {
                // Each log costs a getTrackerData call plus a block fetch. There is no catch, so
                // one failing tracker aborts the whole scan.
                var newTrackerData = getTrackerData(filterLog.Address);
                // Only versions from 102 up to, but not including, 1518261712 are kept. The update
                // methods use the same bounds to mark houses, oracles and trackers obsolete.
                if (newTrackerData.version >= 102 && newTrackerData.version < 1518261712)
                {
                    newTrackerData.block = (ulong)filterLog.BlockNumber.Value;
                    newTrackerData.network = blockchainNetwork.network;
                    // Block number and timestamp both come from the log's block, so the creation
                    // and last-updated timestamps start out equal.
                    var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(filterLog.BlockNumber).Result;
                    newTrackerData.blockUpdated = (ulong)blockinfo.Number.Value;
                    newTrackerData.createdTimestamp = (long)blockinfo.Timestamp.Value;
                    newTrackerData.lastUpdatedTimestamp = (long)blockinfo.Timestamp.Value;
                    output.Add(newTrackerData);
                }
            }

            return output;
        }

        /// Get block timestamp
        /// <param name="blockNumber"> Block number. </param>
        public long updateTimestampFromBlock(ulong blockNumber)
        {
            // Fetches the whole block, with its transactions, only to read its Unix timestamp in
            // seconds.
            var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(blockNumber)).Result;
            return (long)blockinfo.Timestamp.Value;
        }

        /// Update betTransation timestamp
        /// <param name="betTransaction"> Bettransaction object. </param>
        public void updateTransactionTimeStampFromBlockchain(Models.BetTransaction betTransaction)
        {
            // Marks a bet transaction as not updated since creation: blockUpdated becomes its own
            // block, and both timestamps get that block's time.
            betTransaction.blockUpdated = betTransaction.block;
            var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(betTransaction.block)).Result;
            betTransaction.createdTimestamp = (long)blockinfo.Timestamp.Value;
            betTransaction.lastUpdatedTimestamp = betTransaction.createdTimestamp;
        }

        /// Get house last updated block
        /// <param name="house"> House object. </param>
        public void scanHousesLastUpdate(Models.HouseData house)
        {
            // Reads lastBettingActivity from the house and treats the value as a block number.
            var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, house.address);
            var function = contract.GetFunction("lastBettingActivity");
            var lastBettingActivity = function.CallDeserializingToObjectAsync<ContractParameters.UintOutput>().Result;
            var block = lastBettingActivity.value;

            // Only moves forward. A value not above house.blockUpdated changes nothing, and a null
            // blockUpdated makes the lifted comparison false, so the house is left as it is.
            // lastUpdateModified records that fields changed.
            if (block > house.blockUpdated)
            {
                house.blockUpdated = block;
                var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(house.blockUpdated.Value)).Result;
                house.lastUpdatedTimestamp = (long)blockinfo.Timestamp.Value;
                house.lastUpdateModified = true;
            }
        }

        /// Update house listing from betting transactions
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        public void scanHousesLastUpdateUsingBettingTransactions(ulong fromBlock, ulong toBlock, Models.HouseData house)
        {
            // Searches only this house's bet events, starting at the later of fromBlock + 1 and
            // the house's blockUpdated, so blocks already reflected are not scanned again.
            // house.blockUpdated must be non-null, because .Value is read without a check. The
            // nested array in the first topic slot matches any of the three bet-event versions.
            var newEventsFilter = new NewFilterInput
            {
                Address = new string[] { house.address },
                FromBlock = new BlockParameter(System.Math.Max(fromBlock + 1, house.blockUpdated.Value)),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { new object[] {
                    ContractParameters.SmartContracts.betPlacedOrModifiedTopic,
                    ContractParameters.SmartContracts.betPlacedOrModifiedTopicV1,
                    ContractParameters.SmartContracts.betPlacedOrModifiedTopicV2
                }}
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            // DefaultIfEmpty(0) keeps Max from throwing on an empty result. Example: with
            // blockUpdated 900 and logs in blocks 950 and 970 the result is 970; with no logs it
            // stays 900 and the update below is skipped.
            var blockno = Math.Max(filterlogs.Select(u => (ulong)u.BlockNumber.Value).DefaultIfEmpty(0UL).Max(), house.blockUpdated.Value);

            if (blockno > (house.blockUpdated.Value))
            {
                house.blockUpdated = blockno;
                var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(house.blockUpdated.Value)).Result;
                house.lastUpdatedTimestamp = (long)blockinfo.Timestamp.Value;
                house.lastUpdateModified = true;
            }
        }

        /// Scan blockchain for new bets since the last scan
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        /// <param name="house"> House Object </param>
        public async Task<Models.ViewModels.ScanBetsOutput> scanBets(UInt64 fromBlock, UInt64 toBlock, Models.HouseData house)
        {
            // The inner topic array lets one query return all three bet-event versions for this
            // house. The range rules match the other scans, with a toBlock of 0 resolved through
            // getLastBlock.
            var newEventsFilter = new NewFilterInput
            {
                Address = new string[] { house.address },
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { new object[] {
                    ContractParameters.SmartContracts.betPlacedOrModifiedTopic,
                    ContractParameters.SmartContracts.betPlacedOrModifiedTopicV1,
                    ContractParameters.SmartContracts.betPlacedOrModifiedTopicV2,
                }}
            };
            // The log query is awaited, but the per-log block lookups below still block on
            // .Result.
            var filterlogs = await web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter);
            var output = new Models.ViewModels.ScanBetsOutput();
            output.betTransactions = new List<Models.BetTransaction>();
            foreach (var filterLog in filterlogs)
            {
                // Any exception while handling one log is swallowed and that log is dropped, so
                // the output can be shorter than the log list.
                try
                {
                    var eventDecoder = new EventTopicDecoder();
                    // Entries are grouped by transaction hash within this call only. A hash seen
                    // again moves its blockUpdated forward and reloads that block's timestamp
                    // instead of adding a second entry.
                    var existingTransaction = output.betTransactions.Where(u => u.txid == filterLog.TransactionHash).FirstOrDefault();
                    if (existingTransaction != null)
                    {
                        existingTransaction.blockUpdated = Math.Max(existingTransaction.blockUpdated.Value, (ulong)filterLog.BlockNumber.Value);
                        var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(existingTransaction.blockUpdated.Value)).Result;
                        existingTransaction.lastUpdatedTimestamp = (long)blockinfo.Timestamp.Value;
                    }
                    else
                    {
                        var newBetTransaction = new Models.BetTransaction();
                        newBetTransaction.network = blockchainNetwork.network;
                        newBetTransaction.block = (ulong)filterLog.BlockNumber.Value;
                        newBetTransaction.network = blockchainNetwork.network;
                        newBetTransaction.txid = filterLog.TransactionHash;
                        newBetTransaction.houseAddress = filterLog.Address;

                        // The event version comes from whichever topic constant appears among the
                        // log's topics, checked in the order base, V1, V2. V1 adds
                        // CreatedByNickname, and V2 also adds the event close time. A log matching
                        // none of them is still added, with only the fields set above.
                        if (((object[])filterLog.Topics).Where(u => (String)u == ContractParameters.SmartContracts.betPlacedOrModifiedTopic).Count() > 0)
                        {
                            var eventObj = eventDecoder.DecodeTopics<ContractParameters.BetPlacedOrModifiedOutput>(filterLog.Topics, filterLog.Data);
                            newBetTransaction.betEvent = (Models.Enums.BetEvent)eventObj.betEvent;
                            newBetTransaction.address = eventObj.player.ToLower();
                            // Amounts arrive in wei and are stored in Ether; for example
                            // 250000000000000000 wei becomes 0.25.
                            newBetTransaction.amount = Web3.Convert.FromWei(eventObj.amount, UnitConversion.EthUnit.Ether);
                            newBetTransaction.betIdNotMapped = eventObj.id;
                            newBetTransaction.forecast = eventObj.forecast;
                        }
                        else if (((object[])filterLog.Topics).Where(u => (String)u == ContractParameters.SmartContracts.betPlacedOrModifiedTopicV1).Count() > 0)
                        {
                            var eventObj = eventDecoder.DecodeTopics<ContractParameters.BetPlacedOrModifiedOutputV1>(filterLog.Topics, filterLog.Data);
                            newBetTransaction.betEvent = (Models.Enums.BetEvent)eventObj.betEvent;
                            newBetTransaction.address = eventObj.player.ToLower();
                            newBetTransaction.amount = Web3.Convert.FromWei(eventObj.amount, UnitConversion.EthUnit.Ether);
                            newBetTransaction.betIdNotMapped = eventObj.id;
                            newBetTransaction.forecast = eventObj.forecast;
                            newBetTransaction.CreatedByNickname = eventObj.CreatedByNickname;
                        }
                        else if (((object[])filterLog.Topics).Where(u => (String)u == ContractParameters.SmartContracts.betPlacedOrModifiedTopicV2).Count() > 0)
                        {
                            var eventObj = eventDecoder.DecodeTopics<ContractParameters.BetPlacedOrModifiedOutputV2>(filterLog.Topics, filterLog.Data);
                            newBetTransaction.betEvent = (Models.Enums.BetEvent)eventObj.betEvent;
                            newBetTransaction.address = eventObj.player.ToLower();
                            newBetTransaction.amount = Web3.Convert.FromWei(eventObj.amount, UnitConversion.EthUnit.Ether);
                            newBetTransaction.betIdNotMapped = eventObj.id;
                            newBetTransaction.forecast = eventObj.forecast;
                            newBetTransaction.CreatedByNickname = eventObj.CreatedByNickname;
                            newBetTransaction.betEventCloseTimeStamp = (long)eventObj.closeDateTime;
                        }
                        output.betTransactions.Add(newBetTransaction);
                    }
                }
                catch { }
            }
            return output;
        }

        /// Scan blockchain for new smart contract (houses) since the last scan
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        public async Task<Models.ViewModels.ScanHousesOutput> scanHouses(ulong fromBlock, ulong toBlock)
        {
            // If the network has housesData and its toBlock is 0 or beyond the requested toBlock,
            // the query is limited to knownHouses; otherwise any address may match. Example: with
            // housesData.toBlock 5000, a toBlock of 4000 uses the known list and a toBlock of 6000
            // searches all addresses. A requested toBlock of 0 uses the list whenever housesData
            // exists.
            var newEventsFilter = new NewFilterInput
            {
                Address = blockchainNetwork?.housesData != null && (blockchainNetwork.housesData.toBlock == 0 || blockchainNetwork.housesData.toBlock > toBlock) ? blockchainNetwork.housesData.knownHouses : new string[] { },
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { new object[] {
                    ContractParameters.SmartContracts.houseCreatedTopic,
                    ContractParameters.SmartContracts.housePropertiesUpdatedTopic
                }}
            };
            var filterlogs = await web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter);
            var output = new Models.ViewModels.ScanHousesOutput();
            output.houses = new List<Models.HouseData>();
            foreach (var filterLog in filterlogs)
            {
                // Each log's address needs a bytecode fetch, cached by getByteCode, and its hash
                // must be on the accepted list. Logs from other contracts are ignored.
                if (isAcceptedSmartContract(filterLog.Address))
                {
                    try
                    {
                        // One HouseData per address per call. Later logs from the same house only
                        // raise blockUpdated, while block keeps the block of the first log seen.
                        // An exception for one log is swallowed.
                        var existingHouse = output.houses.Where(u => u.address == filterLog.Address).FirstOrDefault();
                        if (existingHouse != null)
                        {
                            existingHouse.blockUpdated = Math.Max(existingHouse.blockUpdated.Value, (ulong)filterLog.BlockNumber.Value);
                        }
                        else
                        {
                            var newHouseData = new Models.HouseData();
                            newHouseData.address = filterLog.Address;
                            newHouseData.block = (ulong)filterLog.BlockNumber.Value;
                            newHouseData.blockUpdated = (ulong)filterLog.BlockNumber.Value;
                            newHouseData.network = blockchainNetwork.network;
                            output.houses.Add(newHouseData);
                        }
                    }
                    catch { }
                }
            }
            return output;
        }

        /// Scan smart contract for wallet transfers
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        /// <param name="house"> House Object </param>
        /// <param name="wallets"> Array of wallets in the format of 32-bytes version of the wallet. Wallet is left padded with '0' value until it is 32 bytes.</param>
        public async Task<Models.ViewModels.ScanTransfersOutput> scanTransfers(ulong fromBlock, ulong toBlock, Models.HouseData house, string wallets)
        {
            // Filters on the house address as emitter and on the given padded wallet topic in the
            // second slot, so only transfers involving that wallet come back. wallets here is a
            // single topic value, not a list.
            var newEventsFilter = new NewFilterInput
            {
                Address = new string[] { house.address.ToLower() },
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] {
                    ContractParameters.SmartContracts.transferTopic,
                    wallets
                }
            };
            var logs = await web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter);
            var output = new Models.ViewModels.ScanTransfersOutput();
            output.blockchainTransactions = new List<Models.BlockchainTransaction>();
            foreach (var filterLog in logs)
            {
                var eventDecoder = new EventTopicDecoder();
                // Decoding happens outside the try, so a log that fails to decode aborts the whole
                // scan rather than being skipped.
                var eventObj = eventDecoder.DecodeTopics<ContractParameters.transferOutput>(filterLog.Topics, filterLog.Data);
                try
                {
                    var newBlockchainTransaction = new Models.BlockchainTransaction()
                    {
                        txId = filterLog.TransactionHash,
                        from = eventObj.inbound ? eventObj.wallet.ToLower() : filterLog.Address,
                        to = eventObj.inbound ? filterLog.Address : eventObj.wallet.ToLower(),
                        amount = Web3.Convert.FromWei(eventObj.amount, UnitConversion.EthUnit.Ether),
                        crypto = blockchainNetwork.crypto,
                        network = blockchainNetwork.network,
                        transactionType = eventObj.inbound ? Models.Enums.TransactionType.depositToHouse : Models.Enums.TransactionType.withdrawFromHouse
                    };
                    // The receipt and transaction requests start together and are joined through
                    // .Result on the next line, so the two lookups overlap.
                    var txreceipt = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(newBlockchainTransaction.txId);
                    var tx = web3.Eth.Transactions.GetTransactionByHash.SendRequestAsync(newBlockchainTransaction.txId);
                    // The fee is gas used times the transaction's gas price, converted from wei.
                    // Example: 60000 gas at 20000000000 wei is 1.2e15 wei, or 0.0012 Ether. Both
                    // USD values multiply by the Framework.CMC.Tools rate, which is fetched once
                    // for each.
                    newBlockchainTransaction.networkFee = Web3.Convert.FromWei(txreceipt.Result.GasUsed.Value * tx.Result.GasPrice.Value, UnitConversion.EthUnit.Ether);
                    newBlockchainTransaction.networkFeeInUSD = newBlockchainTransaction.networkFee * Framework.CMC.Tools.getCryptoExchangeRate(blockchainNetwork.crypto);
                    newBlockchainTransaction.amountInUSD = newBlockchainTransaction.amount * Framework.CMC.Tools.getCryptoExchangeRate(blockchainNetwork.crypto);

                    // The first 8 hex characters of the call data are the 4-byte function
                    // selector. They are matched against the house ABI to recognise a withdrawal
                    // to another address; a selector the ABI lacks leaves the transfer as it is.
                    var input = tx.Result.Input.Replace("0x", "");
                    if (!String.IsNullOrEmpty(input))
                    {
                        // Substring(0, 8) needs at least 8 hex characters; shorter call data
                        // throws, and the catch drops this transfer.
                        var methodSignature = input.Substring(0, 8);
                        var contract = new Contract((Nethereum.RPC.EthApiService)web3.Eth, ContractParameters.SmartContracts.houseABI, filterLog.Address);
                        var functionAbi = contract.ContractBuilder.ContractABI.Functions.Where(u => u.Sha3Signature == methodSignature).FirstOrDefault();

                        // For withdrawToAddress, the first decoded parameter is the destination,
                        // stored lowercased as externalWalletAddress.
                        if (functionAbi?.Name == "withdrawToAddress")
                        {
                            var function = contract.GetFunction("withdrawToAddress");
                            var inputDecode = function.DecodeInput(input);
                            newBlockchainTransaction.externalWalletAddress = ((String)inputDecode.FirstOrDefault().Result).ToLower();
                        }

                    }
                    // A transfer is added only after the fee, USD and selector steps all succeed;
                    // a failure in any of them leaves it out.
                    output.blockchainTransactions.Add(newBlockchainTransaction);
                }
                catch { }
            }
            return output;
        }

        /// Scan tracker contracts for votes
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        /// <param name="smartContracts"> Array of smart contracts. </param>
        /// <param name="wallets"> Array of wallets in the format of 32-bytes version of the wallet. Wallet is left padded with '0' value until it is 32 bytes.</param>
        /// <param name="existingTransactions"> List of existing transactions by tx id that we do not need to deocode. </param>
        public async Task<Models.ViewModels.ScanTransfersOutput> scanVotes(ulong fromBlock, ulong toBlock, List<string> smartContracts, List<string> wallets, List<string> existingTransactions)
        {
            // Queries the given tracker contracts for trackerHouseUpdateTopic logs whose second
            // topic is any of the wallet topics. The wallet list becomes an OR set in that slot.
            var newEventsFilter = new NewFilterInput
            {
                Address = smartContracts.ToArray(),
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] {
                    ContractParameters.SmartContracts.trackerHouseUpdateTopic,
                    wallets.ToArray<object>()
                }
            };
            var logs = await web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter);

            var output = new Models.ViewModels.ScanTransfersOutput();
            output.blockchainTransactions = new List<Models.BlockchainTransaction>();
            foreach (var filterLog in logs)
            {
                // Transactions already known to the caller are skipped before decoding. The list
                // lookup is linear for each log.
                if (existingTransactions.IndexOf(filterLog.TransactionHash) < 0)
                {

                    var eventDecoder = new EventTopicDecoder();
                    // Logs are decoded with the same transferOutput type as in scanTransfers and
                    // mapped the same way, but amountInUSD is fixed at 0 and no fee is looked up.
                    // As in scanTransfers, decoding sits outside the try.
                    var eventObj = eventDecoder.DecodeTopics<ContractParameters.transferOutput>(filterLog.Topics, filterLog.Data);
                    try
                    {

                        var newBlockchainTransaction = new Models.BlockchainTransaction()
                        {
                            txId = filterLog.TransactionHash,
                            from = (eventObj.inbound ? eventObj.wallet.ToLower() : filterLog.Address),
                            to = (eventObj.inbound ? filterLog.Address : eventObj.wallet.ToLower()),
                            amount = Web3.Convert.FromWei(eventObj.amount, UnitConversion.EthUnit.Ether),
                            amountInUSD = 0,
                            crypto = blockchainNetwork.crypto,
                            network = blockchainNetwork.network,
                            transactionType = eventObj.inbound ? Models.Enums.TransactionType.depositToHouse : Models.Enums.TransactionType.withdrawFromHouse
                        };
                        output.blockchainTransactions.Add(newBlockchainTransaction);
                    }
                    catch { }
                }
            }
            return output;
        }

        /// Scan blockchain for new oracles since the last scan
        /// <param name="oracles"> List of oracle addresses. </param>
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        public async Task<Models.ViewModels.ScanOraclesOutput> scanOracles(List<string> oracles, ulong fromBlock, ulong toBlock)
        {
            var epoch = Utils.convertToEpoch(DateTime.UtcNow);
            // Limited to the given oracle addresses. The inner topic array matches creation,
            // property updates, subcategory additions and subcategory updates in one query.
            var newEventsFilter = new NewFilterInput
            {
                Address = oracles.ToArray(),
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { new object[] {
                    ContractParameters.SmartContracts.oracleCreatedTopic,
                    ContractParameters.SmartContracts.oraclePropertiesUpdatedTopic,
                    ContractParameters.SmartContracts.oracleSubcategoryAddedTopic,
                    ContractParameters.SmartContracts.oracleSubcategoriesUpdatedTopic
                }}
            };
            var filterlogs = await web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter);
            var output = new Models.ViewModels.ScanOraclesOutput();
            output.oracles = new List<Models.OracleData>();
            output.subcategories = new List<Models.OracleSubcategory>();
            foreach (var filterLog in filterlogs)
            {
                // There is no per-log catch here, so a failed bytecode fetch or decode faults the
                // whole task.
                if (isAcceptedSmartContract(filterLog.Address))
                {
                    // Oracle records are deduplicated by address, keeping the first block seen as
                    // block and the highest as blockUpdated.
                    var existingOracle = output.oracles.Where(u => u.address == filterLog.Address).FirstOrDefault();
                    if (existingOracle != null)
                        existingOracle.blockUpdated = Math.Max(existingOracle.blockUpdated.Value, (ulong)filterLog.BlockNumber.Value);
                    else
                    {
                        var newOracleData = new Models.OracleData();
                        newOracleData.address = filterLog.Address;
                        newOracleData.block = (ulong)filterLog.BlockNumber.Value;
                        newOracleData.blockUpdated = (ulong)filterLog.BlockNumber.Value;
                        newOracleData.network = blockchainNetwork.network;
                        output.oracles.Add(newOracleData);
                    }
                    // Both subcategory topics are decoded with OracleSubcategoriesUpdatedOutput to
                    // get the id, and subcategories are keyed by oracle address plus that id.
                    if (((object[])filterLog.Topics).Where(u => (String)u == ContractParameters.SmartContracts.oracleSubcategoryAddedTopic || (String)u == ContractParameters.SmartContracts.oracleSubcategoriesUpdatedTopic).Count() > 0)
                    {
                        var eventDecoder = new EventTopicDecoder();
                        var eventObject = eventDecoder.DecodeTopics<ContractParameters.OracleSubcategoriesUpdatedOutput>(filterLog.Topics, filterLog.Data);
                        var existingOracleSubcategory = output.subcategories.Where(u => u.oracleAddress == filterLog.Address && u.remoteId == eventObject.id).FirstOrDefault();
                        if (existingOracleSubcategory != null)
                            existingOracleSubcategory.blockUpdated = Math.Max(existingOracleSubcategory.blockUpdated.Value, (ulong)filterLog.BlockNumber.Value);
                        else
                        {
                            var newOracleSubcategory = new Models.OracleSubcategory();
                            newOracleSubcategory.oracleAddress = filterLog.Address;
                            newOracleSubcategory.remoteId = eventObject.id;
                            newOracleSubcategory.block = (ulong)filterLog.BlockNumber.Value;
                            newOracleSubcategory.blockUpdated = (ulong)filterLog.BlockNumber.Value;
                            newOracleSubcategory.network = blockchainNetwork.network;
                            output.subcategories.Add(newOracleSubcategory);
                        }
                    }
                }
            }

            return output;
        }

        /// scanEvents
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        /// <param name="oracleAddress"> Oracle address </param>
        public async Task<Models.ViewModels.ScanEventsOutput> scanEvents(ulong fromBlock, ulong toBlock, string oracleAddress, List<Tuple<string, uint>> existingEventIds)
        {
            // Current Unix time in seconds, used below to drop events that have already closed.
            var nowEpoch = (uint)Utils.convertToEpoch(DateTime.UtcNow);
            var newEventsFilter = new NewFilterInput
            {
                Address = new string[] { oracleAddress },
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { new object[] {
                    ContractParameters.SmartContracts.upcomingEventUpdatedNewWithCloseTimeTopic
                }}
            };
            var filterlogs = await web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter);
            var output = new Models.ViewModels.ScanEventsOutput();
            output.oracleEvents = new List<Models.OracleEvent>();
            foreach (var filterLog in filterlogs)
            {
                var eventDecoder = new EventTopicDecoder();
                // Decoding sits outside any try, so one malformed log faults the whole scan.
                var eventObject = eventDecoder.DecodeTopics<ContractParameters.UpcomingEventUpdatedOutput>(filterLog.Topics, filterLog.Data);

                // existingEventIds is matched on Item2 only; Item1 is not compared. Example: with
                // now at 1000, an event closing at 900 is kept only if its id is in the list, and
                // one closing at 1000 is always kept.
                if (eventObject.closeDateTime >= nowEpoch || existingEventIds.Where(u => u.Item2 == eventObject.id).Count() != 0)
                {
                    //Scan event only if not freezed or it is existing event (update to any scanned information)

                    var existingEvent = output.oracleEvents.Where(u => u.oracleAddress == filterLog.Address && u.remoteId == eventObject.id).FirstOrDefault();
                    // Repeated logs for the same oracle and event id only raise blockUpdated.
                    if (existingEvent != null)
                        existingEvent.blockUpdated = Math.Max(existingEvent.blockUpdated.Value, (ulong)filterLog.BlockNumber.Value);
                    else
                    {
                        var newEvent = new Models.OracleEvent();
                        newEvent.oracleAddress = filterLog.Address;
                        newEvent.remoteId = eventObject.id;
                        newEvent.block = (ulong)filterLog.BlockNumber.Value;
                        newEvent.blockUpdated = (ulong)filterLog.BlockNumber.Value;
                        newEvent.network = blockchainNetwork.network;
                        output.oracleEvents.Add(newEvent);
                    }
                }
            }
            return output;
        }

        /// Scan blockchain for new trackers
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        public async Task<Models.ViewModels.ScanTrackersOutput> scanTrackers(ulong fromBlock, ulong toBlock)
        {
            // Uses knownTrackers under the same rule scanHouses applies to knownHouses, and
            // matches creation, name-update and house-update topics in one query.
            var newEventsFilter = new NewFilterInput
            {
                Address = blockchainNetwork?.trackersData != null && (blockchainNetwork.trackersData.toBlock == 0 || blockchainNetwork.trackersData.toBlock > toBlock) ? blockchainNetwork.trackersData.knownTrackers : new string[] { },
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { new object[] {
                    ContractParameters.SmartContracts.trackerCreatedTopic,
                    ContractParameters.SmartContracts.trackerUpdateTrackerNamesTopic,
                    ContractParameters.SmartContracts.trackerHouseUpdateTopic,
                }}
            };
            var filterlogs = await web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter);
            var output = new Models.ViewModels.ScanTrackersOutput();
            output.trackers = new List<Models.TrackerData>();
            output.trackerHouses = new List<Models.TrackerHouse>();
            foreach (var filterLog in filterlogs)
            {
                if (isAcceptedSmartContract(filterLog.Address))
                {
                    // House-update logs also produce a TrackerHouse keyed by tracker address and
                    // lowercased house address. Every accepted log, whatever its kind, also
                    // records or refreshes the tracker itself below.
                    if (((object[])filterLog.Topics).Where(u => (String)u == ContractParameters.SmartContracts.trackerHouseUpdateTopic).Count() > 0)
                    {
                        var eventDecoder = new EventTopicDecoder();
                        var eventObject = eventDecoder.DecodeTopics<ContractParameters.TrackerHouseChangedOutput>(filterLog.Topics, filterLog.Data);
                        var existingTrackerHouse = output.trackerHouses.Where(u => u.trackerAddress == filterLog.Address && u.houseAddress == eventObject.houseAddress.ToLower()).FirstOrDefault();
                        if (existingTrackerHouse != null)
                            existingTrackerHouse.blockUpdated = Math.Max(existingTrackerHouse.blockUpdated.Value, (ulong)filterLog.BlockNumber.Value);
                        else
                        {
                            var newTrackerHouse = new Models.TrackerHouse();
                            newTrackerHouse.trackerAddress = filterLog.Address;
                            newTrackerHouse.houseAddress = eventObject.houseAddress.ToLower();
                            newTrackerHouse.block = (ulong)filterLog.BlockNumber.Value;
                            newTrackerHouse.blockUpdated = (ulong)filterLog.BlockNumber.Value;
                            newTrackerHouse.network = blockchainNetwork.network;
                            output.trackerHouses.Add(newTrackerHouse);
                        }
                    }

                    var existingTracker = output.trackers.Where(u => u.address == filterLog.Address).FirstOrDefault();
                    if (existingTracker != null)
                        existingTracker.blockUpdated = Math.Max(existingTracker.blockUpdated.Value, (ulong)filterLog.BlockNumber.Value);
                    else
                    {
                        var newTracker = new Models.TrackerData();
                        newTracker.address = filterLog.Address;
                        newTracker.block = (ulong)filterLog.BlockNumber.Value;
                        newTracker.blockUpdated = (ulong)filterLog.BlockNumber.Value;
                        newTracker.network = blockchainNetwork.network;
                        output.trackers.Add(newTracker);
                    }
                }
            }
            return output;
        }

        /// Update house model from on-chain information
        /// <param name="house"> house Object. </param>
        /// <param name="created"> true - Status was created; false - Status updated. </param>
        public void updateHousesFromBlockchain(Models.HouseData house, bool created)
        {
            // Fills house from contract getters. The whole body sits in one try, so a network
            // error, a decode error and the empty-owner check all end the same way:
            // obsoleteVersion is true and the fields set before the failure remain.
            try
            {
                // getHouseVersion is read through the current house ABI first. Its value picks the
                // ABI for the remaining calls: the current one only for exactly 105, and
                // house104ABI for anything else.
                var versionContract = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, house.address);
                var versionFunction = versionContract.GetFunction("getHouseVersion");
                var versionOutput = versionFunction.CallDeserializingToObjectAsync<ContractParameters.UintOutput>().Result;
                uint houseVersion = versionOutput.value;

                var contract = web3.Eth.GetContract(houseVersion == 105 ? ContractParameters.SmartContracts.houseABI : ContractParameters.SmartContracts.house104ABI, house.address);
                var function = contract.GetFunction("houseData");

                // Both branches copy the same fields and differ only in the decoded output type.
                // Oracle addresses are lowercased, so a null address ends in the catch.
                if (houseVersion < 105)
                {
                    var houseData = function.CallDeserializingToObjectAsync<ContractParameters.HouseDataOutputBefore105>().Result;


                    house.version = houseData.version;
                    house.managed = houseData.managed;
                    house.name = houseData.name;
                    house.creatorName = houseData.creatorName;
                    house.housePercentage = houseData.housePercentage;
                    house.newBetsPaused = houseData.newBetsPaused;
                    house.intOracleAddress = houseData.oracleAddress.ToLower();
                    house.shortMessage = houseData.shortMessage;
                    house.oldOracleAddress = houseData.oldOracleAddress.ToLower();
                    house.oraclePercentage = houseData.oraclePercentage;
                }
                else
                {
                    var houseData = function.CallDeserializingToObjectAsync<ContractParameters.HouseDataOutput>().Result;

                    house.version = houseData.version;
                    house.managed = houseData.managed;
                    house.name = houseData.name;
                    house.creatorName = houseData.creatorName;
                    house.housePercentage = houseData.housePercentage;
                    house.newBetsPaused = houseData.newBetsPaused;
                    house.intOracleAddress = houseData.oracleAddress.ToLower();
                    house.shortMessage = houseData.shortMessage;
                    house.oldOracleAddress = houseData.oldOracleAddress.ToLower();
                    house.oraclePercentage = houseData.oraclePercentage;
                }
                // Versions outside 102 to 1518261712 (upper bound excluded) are flagged obsolete
                // and skip the owner and timestamp reads.
                if (house.version < 102 || house.version >= 1518261712)
                    house.obsoleteVersion = true;
                else
                {
                    // _newHouseAddress is read through the ABI chosen above, whatever the accepted
                    // version.
                    var newHouseAddressFunction = contract.GetFunction("_newHouseAddress");
                    var newHouseAddressOutput = newHouseAddressFunction.CallDeserializingToObjectAsync<ContractParameters.AddressOutput>().Result;
                    house.newHouseAddress = newHouseAddressOutput.value.ToLower();

                    var owners = new List<string>();
                    if (house.version < 105)
                    {
                        var ownercontract = web3.Eth.GetContract(ContractParameters.SmartContracts.house104ABI, house.address);
                        function = ownercontract.GetFunction("houseData");
                        // Older houses expose owners only by index, so indices 0 to 19 are tried
                        // in turn, stopping at the first empty address. A failing index is
                        // swallowed and the loop moves to the next one, so at most 20 owners are
                        // collected.
                        for (int i = 0; i < 20; i++)
                        {
                            try
                            {
                                var ownersFunction = ownercontract.GetFunction("owners");
                                var ownersFunctionResult = ownersFunction.CallDeserializingToObjectAsync<ContractParameters.AddressOutput>(i).Result;
                                string owner = ownersFunctionResult.value?.ToLower();
                                if (String.IsNullOrEmpty(owner)) break;
                                owners.Add(owner);
                            }
                            catch
                            {
                                //IndexOutOfRangeException
                            }
                        }

                        house.ownersAddresses = owners.ToArray();
                        // One ownerPerc call per collected owner, in the same order, so
                        // ownersPercentage[i] belongs to ownersAddresses[i].
                        house.ownersPercentage = (from u in house.ownersAddresses
                                                  select ownercontract.GetFunction("ownerPerc").CallDeserializingToObjectAsync<ContractParameters.UintOutput>(u).Result.value).ToArray();
                    }
                    else
                    {
                        // From version 105 a house has a single owner, recorded with a share of
                        // 1000, and the two close offsets are read from the house itself.
                        var ownerFunction = contract.GetFunction("owner");
                        var ownerResult = ownerFunction.CallDeserializingToObjectAsync<ContractParameters.AddressOutput>().Result;
                        string owner = ownerResult.value.ToLower();
                        owners.Add(owner);
                        house.ownersAddresses = owners.ToArray();
                        house.ownersPercentage = new uint[1] { 1000 };


                        var closeBeforeStartTimeFunction = contract.GetFunction("closeBeforeStartTime");
                        var closeBeforeStartTimeResult = closeBeforeStartTimeFunction.CallDeserializingToObjectAsync<ContractParameters.UintOutput>().Result;
                        // The offsets are cast to int. updateOracleEventsFromBlockchain multiplies
                        // them by 60 before applying them to event timestamps.
                        house.closeBeforeStartTime = (int)closeBeforeStartTimeResult.value;

                        var closeEventOutcomeTimeFunction = contract.GetFunction("closeEventOutcomeTime");
                        var closeEventOutcomeTimeResult = closeEventOutcomeTimeFunction.CallDeserializingToObjectAsync<ContractParameters.UintOutput>().Result;
                        house.closeEventOutcomeTime = (int)closeEventOutcomeTimeResult.value;
                    }

                    // Reaching this point with no owners throws, and the catch turns that into
                    // obsoleteVersion.
                    if (owners.Count == 0)
                        throw new Exception("Zero length owners not allowed");

                    // house.block is read only for a newly created house; houseUpdated builds
                    // records without a block and passes false. blockUpdated must be set in both
                    // cases.
                    if (created)
                    {
                        var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(house.block)).Result;
                        house.createdTimestamp = (long)blockinfo.Timestamp.Value;
                    }
                    var blockinfoupdated = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(house.blockUpdated.Value)).Result;
                    house.lastUpdatedTimestamp = (long)blockinfoupdated.Timestamp.Value;
                }
            }
            catch
            {
                house.obsoleteVersion = true;
            }
        }

        /// Update Oracle model from on-chain information
        /// <param name="oracle"> oracle Object. </param>
        public void updateOraclesFromBlockchain(Models.OracleData oracle)
        {
            // Copies oracle properties through getOracleData and loads both timestamps. Any
            // failure, including a null blockUpdated, marks the oracle obsolete instead of
            // throwing.
            try
            {
                var remoteOracle = getOracleData(oracle.address);
                // The same version bounds as for houses and trackers decide obsolescence.
                if (remoteOracle.version < 102 || remoteOracle.version >= 1518261712)
                    oracle.obsoleteVersion = true;
                else
                {
                    oracle.name = remoteOracle.name;
                    oracle.creatorName = remoteOracle.creatorName;
                    oracle.closeBeforeStartTime = remoteOracle.closeBeforeStartTime;
                    oracle.closeEventOutcomeTime = remoteOracle.closeEventOutcomeTime;
                    oracle.version = remoteOracle.version;
                    var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(oracle.block)).Result;
                    oracle.createdTimestamp = (long)blockinfo.Timestamp.Value;
                    var blockinfoupdated = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(oracle.blockUpdated.Value)).Result;
                    oracle.lastUpdatedTimestamp = (long)blockinfoupdated.Timestamp.Value;
                }
            }
            catch
            {
                oracle.obsoleteVersion = true;
            }
        }

        /// Update Oracle Subcategory subcategory from on-chain information
        /// <param name="oracleSubcategory"> Subcategory Object. </param>
        public void updateOracleSubcategoriesFromBlockchain(Models.OracleSubcategory oracleSubcategory)
        {
            // No try here, so a failed getter or block fetch reaches the caller. Both block and
            // blockUpdated must be set, since both timestamps are loaded.
            var remoteOracleSubcategory = getOracleSubcategoryData(oracleSubcategory.oracleAddress, oracleSubcategory.remoteId);
            oracleSubcategory.country = remoteOracleSubcategory.country;
            oracleSubcategory.hidden = remoteOracleSubcategory.hidden;
            oracleSubcategory.name = remoteOracleSubcategory.name;
            oracleSubcategory.oracleCategory = remoteOracleSubcategory.oracleCategory;
            var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(oracleSubcategory.block)).Result;
            oracleSubcategory.createdTimestamp = (long)blockinfo.Timestamp.Value;
            var blockinfoupdated = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(oracleSubcategory.blockUpdated.Value)).Result;
            oracleSubcategory.lastUpdatedTimestamp = (long)blockinfoupdated.Timestamp.Value;
        }

        /// Update oracle event model from on-chain information
        /// <param name="oracleEvent"> Oracle Event Object. </param>
        /// <param name="houseData"> House Data Object. </param>
        public void updateOracleEventsFromBlockchainBefore105(Models.OracleEvent oracleEvent, Models.HouseData houseData)
        {
            // Pre-105 oracles return each event field separately, including close and freeze
            // times, so nothing is unpacked or derived here.
            var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.OracleBefore105ABI, oracleEvent.oracleAddress);
            var function = contract.GetFunction("events");
            var upcomingEvent = function.CallDeserializingToObjectAsync<ContractParameters.UpcomingEventOutputBefore105>(oracleEvent.remoteId).Result;

            oracleEvent.title = upcomingEvent.title;
            oracleEvent.startTimestamp = upcomingEvent.startDateTime;
            oracleEvent.endTimestamp = upcomingEvent.endDateTime;
            oracleEvent.announcement = upcomingEvent.announcement;
            oracleEvent.freezeTimestamp = upcomingEvent.freezeDateTime;
            oracleEvent.closeTimestamp = upcomingEvent.closeDateTime;
            oracleEvent.isCancelled = upcomingEvent.isCancelled;
            oracleEvent.oracleCategory = (Models.Enums.OracleCategory)upcomingEvent.categoryId;
            oracleEvent.subcategoryId = upcomingEvent.subcategoryId;
            oracleEvent.eventOutputs = new List<Models.OracleEventOutput>();
            // Each output is one eventOutputs call. String-array outputs add one call per possible
            // result plus one for a set outcome, and set numeric outputs add one more. An event
            // with 3 outputs of 4 options each and set outcomes costs 1 + 3 × (1 + 4 + 1) = 19
            // calls.
            for (uint i = 0; i < upcomingEvent.totalAvailableOutputs; i++)
            {
                var outputFunction = contract.GetFunction("eventOutputs");
                var output = outputFunction.CallDeserializingToObjectAsync<ContractParameters.UpcomingEventOutputOutputBefore105>(oracleEvent.remoteId, i).Result;
                var newEventOutput = new Models.OracleEventOutput()
                {
                    announcement = output.announcement,
                    remoteId = i,
                    eventOutputType = (Models.Enums.EventOutputType)output.eventOutputType,
                    isEventOutcomeSet = output.isSet,
                    title = output.title,
                    decimals = output.decimals
                };
                // Possible results are read only for string-array outputs, one bytes32 value at a
                // time, keyed by event, output and index.
                if (newEventOutput.eventOutputType == Models.Enums.EventOutputType.stringarray)
                {
                    newEventOutput.possibleResults = new List<string>();
                    for (uint j = 0; j < output.possibleResultsCount; j++)
                    {
                        var possibleOutputFunction = contract.GetFunction("eventOutputPossibleResults");
                        var possibleOutput = possibleOutputFunction.CallDeserializingToObjectAsync<ContractParameters.Bytes32Output>(oracleEvent.remoteId, i, j).Result;
                        newEventOutput.possibleResults.Add(possibleOutput.value);
                    }
                }
                // Outcomes are fetched only once set. For unset outputs, eventOutcome and
                // numericOutcome are not assigned.
                if ((newEventOutput.eventOutputType == Models.Enums.EventOutputType.stringarray) && newEventOutput.isEventOutcomeSet)
                {
                    var eventOutcomeFunction = contract.GetFunction("eventOutcome");
                    var eventOutcome = eventOutcomeFunction.CallDeserializingToObjectAsync<ContractParameters.UintOutput>(oracleEvent.remoteId, i).Result;
                    newEventOutput.eventOutcome = eventOutcome.value;
                }
                if ((newEventOutput.eventOutputType == Models.Enums.EventOutputType.numeric) && newEventOutput.isEventOutcomeSet)
                {
                    var eventOutcomeFunction = contract.GetFunction("eventNumericOutcomes");
                    var f = eventOutcomeFunction.CallDeserializingToObjectAsync<ContractParameters.EventOutcomeNumeric>(oracleEvent.remoteId, i).Result;
                    newEventOutput.numericOutcome = new List<decimal>();

                    // Numeric outcomes are stored as integers scaled by 10^decimals. For example,
                    // 12345 with 2 decimals gives 123.45. The six slots are always added in order,
                    // whether or not all are used.
                    newEventOutput.numericOutcome.Add((decimal)f.outcome1 / (decimal)Math.Pow(10, newEventOutput.decimals));
                    newEventOutput.numericOutcome.Add((decimal)f.outcome2 / (decimal)Math.Pow(10, newEventOutput.decimals));
                    newEventOutput.numericOutcome.Add((decimal)f.outcome3 / (decimal)Math.Pow(10, newEventOutput.decimals));
                    newEventOutput.numericOutcome.Add((decimal)f.outcome4 / (decimal)Math.Pow(10, newEventOutput.decimals));
                    newEventOutput.numericOutcome.Add((decimal)f.outcome5 / (decimal)Math.Pow(10, newEventOutput.decimals));
                    newEventOutput.numericOutcome.Add((decimal)f.outcome6 / (decimal)Math.Pow(10, newEventOutput.decimals));
                }
                oracleEvent.eventOutputs.Add(newEventOutput);
            }
        }

        /// Update oracle event model from on-chain information
        /// <param name="oracleEvent"> Oracle Event Object. </param>
        /// <param name="houseData"> House Data Object. </param>
        public void updateOracleEventsFromBlockchain(Models.OracleEvent oracleEvent, Models.HouseData houseData)
        {
            // Chooses the path by the oracle version stored on the house: below 105 the event is
            // read field by field, otherwise from the packed layout below. houseData.oracle must
            // be loaded.
            if (houseData.oracle.version < 105)
            {
                updateOracleEventsFromBlockchainBefore105(oracleEvent, houseData);
                return;
            }

            var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.oracleABI, oracleEvent.oracleAddress);
            var function = contract.GetFunction("events");
            var upcomingEvent = function.CallDeserializingToObjectAsync<ContractParameters.UpcomingEventOutput>(oracleEvent.remoteId).Result;

            oracleEvent.title = upcomingEvent.title;
            oracleEvent.announcement = upcomingEvent.announcement;
            oracleEvent.isCancelled = upcomingEvent.isCancelled;
            // dataCombined packs six 32-bit values, lowest first: start, end, subcategory id,
            // category, output count and update timestamp. Each one is taken by shifting 32 × n
            // bits and masking with 2^32 − 1. Example: data = 5 × 2^32 + 3 gives start 3 and end
            // 5.
            var data = upcomingEvent.dataCombined;
            oracleEvent.startTimestamp = (long)((data & ((1L << 32) - 1)));
            oracleEvent.endTimestamp = (long)((data >> (32)) & ((1L << 32) - 1));
            // This layout stores no per-event close or freeze time; both come from the house
            // offsets times 60. Example: start 10000 with closeBeforeStartTime 15 gives close
            // 9100, and end 20000 with closeEventOutcomeTime 30 gives freeze 21800. Both house
            // values must be non-null.
            oracleEvent.closeTimestamp = oracleEvent.startTimestamp - (houseData.closeBeforeStartTime.Value * 60);
            oracleEvent.freezeTimestamp = oracleEvent.endTimestamp + (houseData.closeEventOutcomeTime.Value * 60);
            oracleEvent.subcategoryId = (ulong)((data >> (32 * 2)) & ((1L << 32) - 1));                                                     //_ocSubcategoryId
            oracleEvent.oracleCategory = (Models.Enums.OracleCategory)((uint)((data >> (32 * 3)) & ((1L << 32) - 1)));                      //_category      
            var totalEventOutputs = (uint)((data >> (32 * 4)) & ((1L << 32) - 1));
            oracleEvent.timeStamp = (long)((data >> (32 * 5)) & ((1L << 32) - 1));

            oracleEvent.eventOutputs = new List<Models.OracleEventOutput>();
            for (uint i = 0; i < totalEventOutputs; i++)
            {
                var outputFunction = contract.GetFunction("eventOutputs");
                var output = outputFunction.CallDeserializingToObjectAsync<ContractParameters.UpcomingEventOutputOutput>(oracleEvent.remoteId, i).Result;
                // Each output's dataCombined holds the possible-result count in bits 0-31, the
                // output update timestamp in bits 32-63 and the decimals in bits 64-95, replacing
                // the separate fields of the pre-105 output.
                data = output.dataCombined;
                var possibleResultsCount = (uint)(data & ((1L << 32) - 1));
                var newOutputTimeStamp = (long)((data >> (32)) & ((1L << 32) - 1));
                var decimals = (uint)((data >> (32 * 2)) & ((1L << 32) - 1));

                var newEventOutput = new Models.OracleEventOutput()
                {
                    announcement = output.announcement,
                    remoteId = i,
                    eventOutputType = (Models.Enums.EventOutputType)output.eventOutputType,
                    outputUpdateTimestamp = newOutputTimeStamp,
                    isEventOutcomeSet = output.isSet,
                    title = output.title,
                    decimals = decimals
                };
                // Possible results and outcomes are read as in the pre-105 method, except that the
                // count comes from the packed word.
                if (newEventOutput.eventOutputType == Models.Enums.EventOutputType.stringarray)
                {
                    newEventOutput.possibleResults = new List<string>();
                    for (uint j = 0; j < possibleResultsCount; j++)
                    {
                        var possibleOutputFunction = contract.GetFunction("eventOutputPossibleResults");
                        var possibleOutput = possibleOutputFunction.CallDeserializingToObjectAsync<ContractParameters.Bytes32Output>(oracleEvent.remoteId, i, j).Result;
                        newEventOutput.possibleResults.Add(possibleOutput.value);
                    }
                }
                if ((newEventOutput.eventOutputType == Models.Enums.EventOutputType.stringarray) && newEventOutput.isEventOutcomeSet)
                {
                    var eventOutcomeFunction = contract.GetFunction("eventOutcome");
                    var eventOutcome = eventOutcomeFunction.CallDeserializingToObjectAsync<ContractParameters.UintOutput>(oracleEvent.remoteId, i).Result;
                    newEventOutput.eventOutcome = eventOutcome.value;
                }
                if ((newEventOutput.eventOutputType == Models.Enums.EventOutputType.numeric) && newEventOutput.isEventOutcomeSet)
                {
                    var eventOutcomeFunction = contract.GetFunction("eventNumericOutcomes");
                    var f = eventOutcomeFunction.CallDeserializingToObjectAsync<ContractParameters.EventOutcomeNumeric>(oracleEvent.remoteId, i).Result;
                    newEventOutput.numericOutcome = new List<decimal>();
                    // Same scaling as the pre-105 path, but decimals come from the packed word;
                    // with decimals 0 the outcomes stay unchanged.
                    newEventOutput.numericOutcome.Add((decimal)f.outcome1 / (decimal)Math.Pow(10, newEventOutput.decimals));
                    newEventOutput.numericOutcome.Add((decimal)f.outcome2 / (decimal)Math.Pow(10, newEventOutput.decimals));
                    newEventOutput.numericOutcome.Add((decimal)f.outcome3 / (decimal)Math.Pow(10, newEventOutput.decimals));
                    newEventOutput.numericOutcome.Add((decimal)f.outcome4 / (decimal)Math.Pow(10, newEventOutput.decimals));
                    newEventOutput.numericOutcome.Add((decimal)f.outcome5 / (decimal)Math.Pow(10, newEventOutput.decimals));
                    newEventOutput.numericOutcome.Add((decimal)f.outcome6 / (decimal)Math.Pow(10, newEventOutput.decimals));
                }
                oracleEvent.eventOutputs.Add(newEventOutput);
            }
        }

        /// Update trackers from on-chain information
        /// <param name="tracker"> Tracker Object. </param>
        public void updateTrackersFromBlockchain(Models.TrackerData tracker)
        {
            // Refreshes a tracker from getTrackerData. The version bounds and failure handling
            // match the house and oracle updaters, so any exception marks it obsolete.
            try
            {
                var trackerContent = getTrackerData(tracker.address);
                if (trackerContent.version < 102 || trackerContent.version >= 1518261712)
                    tracker.obsoleteVersion = true;
                else
                {
                    tracker.creatorName = trackerContent.creatorName;
                    tracker.managed = trackerContent.managed;
                    tracker.name = trackerContent.name;
                    tracker.killed = trackerContent.version == 0;
                    tracker.version = trackerContent.version;
                    // Unlike the oracle and subcategory updaters, timestamps load only when
                    // available: creation time when block is above 0, and update time when
                    // blockUpdated is set.
                    if (tracker.block > 0)
                    {
                        var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(tracker.block)).Result;
                        tracker.createdTimestamp = (long)blockinfo.Timestamp.Value;
                    }
                    if (tracker.blockUpdated != null)
                    {
                        var blockinfoupdated = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(tracker.blockUpdated.Value)).Result;
                        tracker.lastUpdatedTimestamp = (long)blockinfoupdated.Timestamp.Value;
                    }
                }
            }
            catch
            {
                tracker.obsoleteVersion = true;
            }
        }

        /// Update registered houses on a tracker from on-chain information
        /// <param name="registeredHouseOnTracker"> Tracker house object. </param>
        public void updateRegisteredHousesOnTrackerFromBlockchain(Models.TrackerHouse registeredHouseOnTracker)
        {
            // Copies votes, active flag, previous house address and owner. There is no catch, so
            // failures reach the caller. Timestamps follow the same guards as
            // updateTrackersFromBlockchain.
            var remoteTrackerHouse = getTrackerHouseData(registeredHouseOnTracker.trackerAddress, registeredHouseOnTracker.houseAddress);
            registeredHouseOnTracker.upVotes = remoteTrackerHouse.upVotes;
            registeredHouseOnTracker.downVotes = remoteTrackerHouse.downVotes;
            registeredHouseOnTracker.isActive = remoteTrackerHouse.isActive;
            registeredHouseOnTracker.oldHouseAddress = remoteTrackerHouse.oldHouseAddress;
            registeredHouseOnTracker.owner = remoteTrackerHouse.owner;

            if (registeredHouseOnTracker.block > 0)
            {
                var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(registeredHouseOnTracker.block)).Result;
                registeredHouseOnTracker.createdTimestamp = (long)blockinfo.Timestamp.Value;
            }
            if (registeredHouseOnTracker.blockUpdated != null)
            {
                var blockinfoupdated = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(new BlockParameter(registeredHouseOnTracker.blockUpdated.Value)).Result;
                registeredHouseOnTracker.lastUpdatedTimestamp = (long)blockinfoupdated.Timestamp.Value;
            }
        }

        public List<Models.TrackerData> updateTrackerNames(ulong fromBlock, ulong toBlock, string[] supportedContracts)
        {
            // Returns one refreshed tracker per address that emitted a name-update event in the
            // range. An empty list returns early, because an empty address array is what
            // trackerCreated and houseCreated use to search every contract.
            if (supportedContracts.Count() == 0)
                return new List<Models.TrackerData>();

            var newEventsFilter = new NewFilterInput
            {
                Address = supportedContracts,
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { ContractParameters.SmartContracts.trackerUpdateTrackerNamesTopic }
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            List<Models.TrackerData> output = new List<Models.TrackerData>();
            // Logs are walked newest first, and an address already in the output is skipped, so
            // each tracker's blockUpdated and timestamp come from its latest event. Addresses
            // compare without regard to case. Example: events in blocks 800 and 950 yield one
            // entry with blockUpdated 950.
            foreach (var filterLog in filterlogs.OrderByDescending(u => u.BlockNumber.Value))
            {
                try
                {
                    if (output.Where(u => u.address.ToLower() == filterLog.Address.ToLower()).Count() > 0)
                        continue;

                    // A failure for one log is swallowed and that tracker is left out.
                    var trackerData = getTrackerData(filterLog.Address);
                    trackerData.blockUpdated = (ulong)filterLog.BlockNumber.Value;

                    var blockinfoupdated = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(filterLog.BlockNumber).Result;
                    trackerData.lastUpdatedTimestamp = (long)blockinfoupdated.Timestamp.Value;

                    output.Add(trackerData);
                }
                catch { }
            }

            return output;
        }

        public List<Models.TrackerHouse> trackerHouseUpdated(ulong fromBlock, ulong toBlock, string[] supportedContracts)
        {
            if (supportedContracts.Count() == 0)
                return new List<Models.TrackerHouse>();

            var newEventsFilter = new NewFilterInput
            {
                Address = supportedContracts,
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { ContractParameters.SmartContracts.trackerHouseUpdateTopic }
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            List<Models.TrackerHouse> output = new List<Models.TrackerHouse>();
            // Same newest-first walk as updateTrackerNames, but deduplicated on the pair of
            // tracker and house address.
            foreach (var filterLog in filterlogs.OrderByDescending(u => u.BlockNumber.Value))
            {
                try
                {
                    var eventDecoder = new EventTopicDecoder();
                    var eventObject = eventDecoder.DecodeTopics<ContractParameters.TrackerHouseChangedOutput>(filterLog.Topics, filterLog.Data);
                    if (output.Where(u => u.trackerAddress.ToLower() == filterLog.Address.ToLower() && u.houseAddress.ToLower() == eventObject.houseAddress.ToLower()).Count() > 0)
                        continue;
                    var trackerHouse = getTrackerHouseData(filterLog.Address, eventObject.houseAddress);
                    // block and blockUpdated both come from the newest event for the pair, so the
                    // creation and update timestamps are that block's time.
                    trackerHouse.block = (ulong)filterLog.BlockNumber.Value;
                    trackerHouse.network = blockchainNetwork.network;
                    var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(filterLog.BlockNumber).Result;
                    trackerHouse.blockUpdated = (ulong)blockinfo.Number.Value;
                    trackerHouse.createdTimestamp = (long)blockinfo.Timestamp.Value;
                    trackerHouse.lastUpdatedTimestamp = (long)blockinfo.Timestamp.Value;
                    output.Add(trackerHouse);
                }
                catch { }
            }

            return output;
        }

        /// Check if a wallet address has an upvote or downvote for the house on the tracker.
        /// <param name="trackerHouse"> TrackerHouse object. </param>
        /// <param name="walletAddress"> Wallet address. </param>
        /// <param name="isUpVote"> If upVote or downVote. </param>
        public void playerHasVoted(Models.TrackerHouse trackerHouse, string walletAddress, bool isUpVote)
        {
            // Sets hasAlreadyVoted from playerUpvoted or playerDownvoted, each taking the wallet
            // and the house address. The other vote direction is not checked.
            var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.trackerABI, trackerHouse.trackerAddress);
            if (isUpVote)
                trackerHouse.hasAlreadyVoted = contract.GetFunction("playerUpvoted").CallDeserializingToObjectAsync<ContractParameters.BoolOutput>(walletAddress, trackerHouse.houseAddress).Result.value;
            else
                trackerHouse.hasAlreadyVoted = contract.GetFunction("playerDownvoted").CallDeserializingToObjectAsync<ContractParameters.BoolOutput>(walletAddress, trackerHouse.houseAddress).Result.value;
        }

        /// Update player current bets including total bets amount and whether bet has been settled or refuted.
        /// <param name="bet"> Bet Object. </param>
        /// <param name="walletAddress"> Wallet address. </param>
        public Models.ViewModels.PlayerBetStat getPlayerBetStat(Models.Bet bet, string walletAddress)
        {
            // The ABI is chosen from the house version: house104ABI below 105, the current one
            // otherwise. bet.house must be loaded.
            var contract = web3.Eth.GetContract(bet.house.version < 105 ? ContractParameters.SmartContracts.house104ABI : ContractParameters.SmartContracts.houseABI, bet.houseAddress);
            // The four getters start together, and their Results are joined while betStat is
            // built, so the calls overlap. A failure in any of them throws from this method,
            // outside the try below.
            var playerBetRefutedTask = contract.GetFunction("playerBetRefuted").CallDeserializingToObjectAsync<ContractParameters.BoolOutput>(walletAddress, bet.remoteId);
            var playerBetSettledTask = contract.GetFunction("playerBetSettled").CallDeserializingToObjectAsync<ContractParameters.BoolOutput>(walletAddress, bet.remoteId);
            var playerBetTotalAmountTask = contract.GetFunction("playerBetTotalAmount").CallDeserializingToObjectAsync<ContractParameters.Uint256Output>(walletAddress, bet.remoteId);
            var playerBetTotalBetsTask = contract.GetFunction("playerBetTotalBets").CallDeserializingToObjectAsync<ContractParameters.UintOutput>(walletAddress, bet.remoteId);
            var betStat = new Models.ViewModels.PlayerBetStat
            {
                bet = bet,
                createdByPlayer = (bet.createdBy == walletAddress),
                playerBetRefuted = playerBetRefutedTask.Result.value,
                playerBetSettled = playerBetSettledTask.Result.value,
                playerBetTotalAmount = Web3.Convert.FromWei(playerBetTotalAmountTask.Result.value, UnitConversion.EthUnit.Ether),
                playerTransactions = bet.transactions.Where(u => u.address == walletAddress).ToList(),
                playerBetTotalBets = playerBetTotalBetsTask.Result.value
            };
            // placeBet and callBet transactions are reduced to distinct forecast and value
            // pairs. Each pair then gets one on-chain wager lookup.
            var forecastStakes = betStat.playerTransactions.Where(u => u.betEvent == Models.Enums.BetEvent.placeBet || u.betEvent == Models.Enums.BetEvent.callBet).Select(fr => new { fr.forecast, fr.forecastValue }).Distinct().ToList();

            betStat.playerForecasts = new List<Models.ViewModels.PlayerForecast>();
            var ClosedForBetting = (betStat.bet.output.oracleEvent.isCancelled || betStat.bet.isCancelled || (betStat.bet.output.oracleEvent.freezeDateTime < DateTime.UtcNow && !betStat.bet.output.eventOutcome.HasValue));
            try
            {
                // Only pool and head-to-head bets produce forecasts; other bet types leave the
                // list empty. Each pair triggers one playerBetForecastWager call keyed by forecast
                // alone, so two pairs that share a forecast read the same wager.
                foreach (var forecastStake in forecastStakes)
                {
                    if (bet.betType == Models.Enums.BetType.poolbet)
                    {
                        // A pool forecast carries its single recorded forecast value.
                        var forecastPool = new Models.ViewModels.PlayerForecast
                        {
                            forecast = forecastStake.forecast,
                            forecastValues = new List<string>() { forecastStake.forecastValue },
                            forecastWager = Web3.Convert.FromWei(contract.GetFunction("playerBetForecastWager").CallDeserializingToObjectAsync<ContractParameters.Uint256Output>(walletAddress, betStat.bet.remoteId, forecastStake.forecast).Result.value, UnitConversion.EthUnit.Ether)
                        };
                        betStat.playerForecasts.Add(forecastPool);
                    }
                    else if (bet.betType == Models.Enums.BetType.headtohead)
                    {
                        // Head-to-head values are expanded from the forecast by Utils.ToListString
                        // against the output's possible results.
                        var forecastPool = new Models.ViewModels.PlayerForecast
                        {
                            forecast = forecastStake.forecast,
                            forecastValues = Utils.ToListString(forecastStake.forecast, bet.output.possibleResults),
                            forecastWager = Web3.Convert.FromWei(contract.GetFunction("playerBetForecastWager").CallDeserializingToObjectAsync<ContractParameters.Uint256Output>(walletAddress, betStat.bet.remoteId, forecastStake.forecast).Result.value, UnitConversion.EthUnit.Ether)
                        };
                        betStat.playerForecasts.Add(forecastPool);
                    }
                }
            }
            catch { }
            // If a wager call throws, the loop stops without an error and the forecasts collected
            // so far are returned.
            return betStat;
        }

        /// Update player current bets including total bets amount and whether bet has been settled or refuted.
        /// <param name="bets"> List Bet Object. </param>
        /// <param name="walletAddress"> Wallet address. </param>
        public List<Models.ViewModels.PlayerBetStat> getPlayerBetsInfo(List<Models.Bet> bets, string walletAddress)
        {
            var resultCollection = new ConcurrentBag<Models.ViewModels.PlayerBetStat>();
            // Runs getPlayerBetStat for each bet on up to maxDegreeOfParallelism threads, all
            // sharing this instance's web3. ConcurrentBag keeps no order, so results need not
            // follow the order of bets. An exception in any item surfaces as an AggregateException
            // from Parallel.ForEach.
            Parallel.ForEach(bets, new ParallelOptions { MaxDegreeOfParallelism = blockchainNetwork.maxDegreeOfParallelism }, u =>
            {
                resultCollection.Add(getPlayerBetStat(u, walletAddress));
            });
            return resultCollection.ToList();
        }

        /// Get pending amount for bets
        public decimal getPlayerPendingBetAmount(Models.Bet bet, string walletAddress)
        {
            // Always uses the current house ABI. The two calls run one after the other. The result
            // is the player's total stake in Ether while the bet is unsettled, and zero once it is
            // settled.
            var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, bet.houseAddress);
            var settledFunction = contract.GetFunction("playerBetSettled");
            var settled = settledFunction.CallDeserializingToObjectAsync<ContractParameters.BoolOutput>(walletAddress, bet.remoteId).Result;

            var totalAmountFunction = contract.GetFunction("playerBetTotalAmount");
            var totalAmount = totalAmountFunction.CallDeserializingToObjectAsync<ContractParameters.Uint256Output>(walletAddress, bet.remoteId).Result;

            return !settled.value ? Web3.Convert.FromWei(totalAmount.value, UnitConversion.EthUnit.Ether) : decimal.Zero;
        }

        /// Update blockchain transaction on confirmation
        public void updateTransaction(Models.BlockchainTransaction blockchainTransaction, BigInteger currentBlock)
        {
            // Requires an existing receipt; for a pending transaction the receipt is null and the
            // lines below throw.
            var receipt = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(blockchainTransaction.txId).Result;
            var tx = web3.Eth.Transactions.GetTransactionByHash.SendRequestAsync(blockchainTransaction.txId).Result;
            // Confirmed as soon as currentBlock is past the receipt's block. Example: with the
            // receipt in block 500, currentBlock 500 is unconfirmed and 501 is confirmed.
            blockchainTransaction.confirmed = (currentBlock - receipt.BlockNumber.Value > 0);
            blockchainTransaction.networkFee = Web3.Convert.FromWei((receipt.GasUsed.Value) * tx.GasPrice.Value, UnitConversion.EthUnit.Ether);
            var block = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(receipt.BlockNumber).Result;
            // requestTimeStamp and timeStamp both take the mining block's time.
            blockchainTransaction.requestTimeStamp = (long)block.Timestamp.Value;
            blockchainTransaction.timeStamp = (long)block.Timestamp.Value;
            blockchainTransaction.status = receipt.Status.Value == 1;
        }

        /// Update bet placed on blockchain
        public void updateBetFromBlockchain(Models.Bet bet, Models.HouseData houseData)
        {
            // playerTotalBets is passed as uint, and getBetInfo chooses the path by house version.
            // Only the listed fields are copied, so remoteId and houseAddress on bet stay as they
            // were.
            var remoteBet = getBetInfo(bet.remoteId, (uint)bet.playerTotalBets, houseData);
            bet.betType = remoteBet.betType;
            bet.closeTime = remoteBet.closeTime;
            bet.createdBy = remoteBet.createdBy;
            bet.oracleAddress = remoteBet.oracleAddress;
            bet.remoteEventId = remoteBet.eventId;
            bet.freezeTime = remoteBet.freezeTime;
            bet.isCancelled = remoteBet.isCancelled;
            bet.maximumWager = remoteBet.maximumWager;
            bet.minimumWager = remoteBet.minimumWager;
            bet.network = blockchainNetwork.network;
            bet.outputIdNotMapped = remoteBet.outputIdNotMapped;
            bet.payoutRate = remoteBet.payoutRate;
            bet.eventTimeStamp = remoteBet.eventTimeStamp;
        }

        public Tuple<uint, uint> getPlayerBetTotalBets(uint betRemoteId, string houseAddress)
        {
            // Counts the bets the current wallet placed on one bet id, returned with the id so
            // results gathered from several calls can be matched back.
            var contractContent = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, houseAddress);
            var contractFunc = contractContent.GetFunction("playerBetTotalBets");
            var contractResult = contractFunc.CallDeserializingToObjectAsync<ContractParameters.UintOutput>(wallet.address, betRemoteId).Result;
            return new Tuple<uint, uint>(betRemoteId, contractResult.value);
        }

        public uint getPlayerHouseTotalBets(string houseAddress)
        {
            // Total bets by the current wallet on the house, read through the current ABI. wallet
            // must be set.
            var contractContent = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, houseAddress);
            var contractFunc = contractContent.GetFunction("totalPlayerBets");
            var contractResult = contractFunc.CallDeserializingToObjectAsync<ContractParameters.UintOutput>(wallet.address).Result;
            return contractResult.value;
        }

        public Models.Bet getBetInfoBefore105(uint betRemoteId, string houseAddress, uint playerBets)
        {
            // Reads a pre-105 bet through the current house ABI into the older output type. Wait
            // reports failures as AggregateException.
            var contractContent = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, houseAddress);
            var contractFunc = contractContent.GetFunction("bets");
            var contractResult = contractFunc.CallDeserializingToObjectAsync<ContractParameters.BetDataOutputBefore105>(betRemoteId);
            contractResult.Wait();
            // Every field is stored separately here, so nothing is unpacked, and remoteId comes
            // from the struct's own id.
            return new Models.Bet()
            {
                playerTotalBets = playerBets,
                betType = (Models.Enums.BetType)contractResult.Result.betType,
                closeTime = (long)contractResult.Result.closeDateTime,
                createdBy = contractResult.Result.createdBy.ToLower(),
                oracleAddress = contractResult.Result.oracleAddress.ToLower(),
                remoteEventId = contractResult.Result.eventId,
                freezeTime = (long)contractResult.Result.freezeDateTime,
                isCancelled = contractResult.Result.isCancelled,
                maximumWager = Web3.Convert.FromWei(contractResult.Result.maximumWager, UnitConversion.EthUnit.Ether),
                minimumWager = Web3.Convert.FromWei(contractResult.Result.minimumWager, UnitConversion.EthUnit.Ether),
                network = blockchainNetwork.network,
                outputIdNotMapped = contractResult.Result.outputId,
                payoutRate = (decimal)contractResult.Result.payoutRate,
                remoteId = contractResult.Result.id,
                houseAddress = houseAddress
            };
        }
        public Models.Bet getBetInfo(uint betRemoteId, uint playerBets, Models.HouseData houseData)
        {
            // Pre-105 houses go to getBetInfoBefore105; later houses return a packed dataCombined
            // that is decoded below.
            if (houseData.version < 105)
            {
                return getBetInfoBefore105(betRemoteId, houseData.address, playerBets);
            }

            var contractContent = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, houseData.address);
            var contractFunc = contractContent.GetFunction("bets");
            var contractResult = contractFunc.CallDeserializingToObjectAsync<ContractParameters.BetDataOutput>(betRemoteId);
            contractResult.Wait();

            // Layout, lowest bits first: event id 0-31, output id 32-63, bits 64-95 not read,
            // close time 96-127, freeze time 128-159, payout rate in the 24 bits 160-183 and event
            // timestamp 184-215. Example: a payout rate of 1500 stored at bit 160 is read back as
            // (data >> 160) & 16777215 = 1500.
            var data = contractResult.Result.dataCombined;
            long closeTime = (long)((data >> (32 * 3)) & ((1L << 32) - 1));
            long freezeTime = (long)((data >> (32 * 4)) & ((1L << 32) - 1));
            var eventId = (ulong)(data & ((1L << 32) - 1));
            var outputId = (uint)(data >> (32 * 1) & ((1L << 32) - 1));
            var payoutRate = (uint)((data >> (32 * 5)) & ((1 << 24) - 1));
            long eventTimeStamp = (long)((data >> (32 * 5 + 24)) & ((1L << 32) - 1));


            // remoteId is the requested id, because no id field is read from this layout.
            return new Models.Bet()
            {
                playerTotalBets = playerBets,
                betType = (Models.Enums.BetType)contractResult.Result.betType,
                closeTime = closeTime,
                createdBy = contractResult.Result.createdBy.ToLower(),
                oracleAddress = contractResult.Result.oracleAddress.ToLower(),
                remoteEventId = eventId,
                freezeTime = freezeTime,
                isCancelled = contractResult.Result.isCancelled,
                maximumWager = Web3.Convert.FromWei(contractResult.Result.maximumWager, UnitConversion.EthUnit.Ether),
                minimumWager = Web3.Convert.FromWei(contractResult.Result.minimumWager, UnitConversion.EthUnit.Ether),
                network = blockchainNetwork.network,
                outputIdNotMapped = outputId,
                payoutRate = payoutRate,
                remoteId = betRemoteId,
                houseAddress = houseData.address,
                eventTimeStamp = eventTimeStamp
            };
        }

        /// Scan blockchain for new bets with or modified
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        /// <param name="supportedContracts"> List of supported smart contracts. </param>
        public List<Models.BetTransaction> betPlacedOrModified(ulong fromBlock, ulong toBlock, string[] supportedContracts)
        {
            // Single-topic variant of scanBets. Only the base bet event is matched, every log is
            // decoded with the base output type, and player addresses are kept as decoded rather
            // than lowercased.
            if (supportedContracts.Count() == 0)
                return new List<Models.BetTransaction>();
            
            var newEventsFilter = new NewFilterInput
            {
                Address = supportedContracts,
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { ContractParameters.SmartContracts.betPlacedOrModifiedTopic }
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            List<Models.BetTransaction> output = new List<Models.BetTransaction>();
            foreach (var filterLog in filterlogs)
            {
                try
                {
                    var eventDecoder = new EventTopicDecoder();
                    var eventObject = eventDecoder.DecodeTopics<ContractParameters.BetPlacedOrModifiedOutput>(filterLog.Topics, filterLog.Data);
                    var eventBetTransaction = new Models.BetTransaction()
                    {
                        betEvent = (Models.Enums.BetEvent)eventObject.betEvent,
                        address = eventObject.player,
                        amount = Web3.Convert.FromWei(eventObject.amount, UnitConversion.EthUnit.Ether),
                        network = blockchainNetwork.network,
                        block = (ulong)filterLog.BlockNumber.Value,
                        txid = filterLog.TransactionHash,
                        betIdNotMapped = eventObject.id,
                        forecast = eventObject.forecast,
                        houseAddress = filterLog.Address
                    };
                    // Each log costs a block fetch for its timestamps; a failure drops only that
                    // log.
                    var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(filterLog.BlockNumber).Result;
                    eventBetTransaction.blockUpdated = (ulong)blockinfo.Number.Value;
                    eventBetTransaction.createdTimestamp = (long)blockinfo.Timestamp.Value;
                    eventBetTransaction.lastUpdatedTimestamp = (long)blockinfo.Timestamp.Value;
                    output.Add(eventBetTransaction);
                }
                catch { }
            }
            return output;
        }

        /// Return oracle created details
        public List<Models.OracleData> oracleCreated(ulong fromBlock, ulong toBlock)
        {
            // Searches every address for oracle creation. Oracles below version 102 are skipped,
            // and no upper version bound is applied here.
            var newEventsFilter = new NewFilterInput
            {
                Address = new string[] { },
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { ContractParameters.SmartContracts.oracleCreatedTopic }
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            List<Models.OracleData> output = new List<Models.OracleData>();
            foreach (var filterLog in filterlogs)
            {
                try
                {
                    var newOracleData = getOracleData(filterLog.Address);
                    if (newOracleData.version < 102)
                        continue;
                    newOracleData.block = (ulong)filterLog.BlockNumber.Value;
                    newOracleData.network = blockchainNetwork.network;
                    var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(filterLog.BlockNumber).Result;
                    newOracleData.blockUpdated = (ulong)blockinfo.Number.Value;
                    newOracleData.createdTimestamp = (long)blockinfo.Timestamp.Value;
                    newOracleData.lastUpdatedTimestamp = (long)blockinfo.Timestamp.Value;
                    output.Add(newOracleData);
                }
                catch { }
            }
            return output;
        }

        /// Return oracle updated details
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        /// <param name="supportedContracts"> List of supported smart contracts. </param>
        public List<Models.OracleData> oraclePropertiesUpdated(ulong fromBlock, ulong toBlock, string[] supportedContracts)
        {
            // Newest first with one entry per oracle address, as in updateTrackerNames. Versions
            // below 102 are skipped before an entry is added.
            if (supportedContracts.Count() == 0)
                return new List<Models.OracleData>();

            var newEventsFilter = new NewFilterInput
            {
                Address = supportedContracts,
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { ContractParameters.SmartContracts.oraclePropertiesUpdatedTopic }
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            List<Models.OracleData> output = new List<Models.OracleData>();
            foreach (var filterLog in filterlogs.OrderByDescending(u => u.BlockNumber.Value))
            {
                try
                {
                    if (output.Where(u => u.address.ToLower() == filterLog.Address.ToLower()).Count() > 0)
                        continue;
                    var newOracleData = getOracleData(filterLog.Address);
                    if (newOracleData.version < 102)
                        continue;
                    newOracleData.blockUpdated = (ulong)filterLog.BlockNumber.Value;
                    var blockinfoupdated = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(filterLog.BlockNumber).Result;
                    newOracleData.lastUpdatedTimestamp = (long)blockinfoupdated.Timestamp.Value;
                    output.Add(newOracleData);
                }
                catch { }
            }
            return output;
        }

        /// Return subcategory created details
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        /// <param name="supportedContracts"> List of supported smart contracts. </param>
        public List<Models.OracleSubcategory> oracleSubcategoryAdded(ulong fromBlock, ulong toBlock, string[] supportedContracts)
        {
            // Every subcategory-added log yields its own entry, without deduplication. The id is
            // decoded from the log and the rest is loaded through getOracleSubcategoryData.
            if (supportedContracts.Count() == 0)
                return new List<Models.OracleSubcategory>();

            var newEventsFilter = new NewFilterInput
            {
                Address = supportedContracts,
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { ContractParameters.SmartContracts.oracleSubcategoryAddedTopic }
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            List<Models.OracleSubcategory> output = new List<Models.OracleSubcategory>();
            foreach (var filterLog in filterlogs)
            {
                try
                {
                    var eventDecoder = new EventTopicDecoder();
                    var eventObject = eventDecoder.DecodeTopics<ContractParameters.OracleSubcategoriesUpdatedOutput>(filterLog.Topics, filterLog.Data);
                    var newOracleSC = getOracleSubcategoryData(filterLog.Address, eventObject.id);
                    newOracleSC.block = (ulong)filterLog.BlockNumber.Value;
                    newOracleSC.network = blockchainNetwork.network;
                    var blockinfo = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(filterLog.BlockNumber).Result;
                    newOracleSC.blockUpdated = (ulong)blockinfo.Number.Value;
                    newOracleSC.createdTimestamp = (long)blockinfo.Timestamp.Value;
                    newOracleSC.lastUpdatedTimestamp = (long)blockinfo.Timestamp.Value;
                    output.Add(newOracleSC);
                }
                catch { }
            }
            return output;
        }

        /// Return subcategory updated details
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        /// <param name="supportedContracts"> List of supported smart contracts. </param>
        public List<Models.OracleSubcategory> oracleSubcategoryUpdated(ulong fromBlock, ulong toBlock, string[] supportedContracts)
        {
            // Keeps one entry per oracle address and subcategory id, taken from the newest event;
            // blockUpdated and the timestamp come from that event's block.
            if (supportedContracts.Count() == 0)
                return new List<Models.OracleSubcategory>();

            var newEventsFilter = new NewFilterInput
            {
                Address = supportedContracts,
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { ContractParameters.SmartContracts.oracleSubcategoriesUpdatedTopic }
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            List<Models.OracleSubcategory> output = new List<Models.OracleSubcategory>();
            foreach (var filterLog in filterlogs.OrderByDescending(u => u.BlockNumber.Value))
            {
                try
                {
                    var eventDecoder = new EventTopicDecoder();
                    var eventObject = eventDecoder.DecodeTopics<ContractParameters.OracleSubcategoriesUpdatedOutput>(filterLog.Topics, filterLog.Data);
                    if (output.Where(u => u.oracleAddress.ToLower() == filterLog.Address.ToLower() && u.remoteId == eventObject.id).Count() > 0)
                        continue;
                    var remoteOracleSC = getOracleSubcategoryData(filterLog.Address, eventObject.id);
                    var blockinfoupdated = web3.Eth.Blocks.GetBlockWithTransactionsByNumber.SendRequestAsync(filterLog.BlockNumber).Result;
                    remoteOracleSC.blockUpdated = (ulong)blockinfoupdated.Number.Value;
                    remoteOracleSC.lastUpdatedTimestamp = (long)blockinfoupdated.Timestamp.Value;
                    output.Add(remoteOracleSC);
                }
                catch { }

            }
            return output;
        }

        /// Return houses created details
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        public List<Models.HouseData> houseCreated(ulong fromBlock, ulong toBlock)
        {
            // Finds houses from creation logs anywhere on chain and fills each through
            // updateHousesFromBlockchain with created true, so both timestamps load. Houses below
            // version 102 or marked obsolete are dropped.
            var newEventsFilter = new NewFilterInput
            {
                Address = new string[] { },
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { ContractParameters.SmartContracts.houseCreatedTopic }
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            List<Models.HouseData> output = new List<Models.HouseData>();
            foreach (var filterLog in filterlogs)
            {
                try
                {
                    var houseData = new Models.HouseData
                    {
                        address = filterLog.Address,
                        block = (ulong)filterLog.BlockNumber.Value,
                        blockUpdated = (ulong)filterLog.BlockNumber.Value,
                        network = blockchainNetwork.network
                    };
                    updateHousesFromBlockchain(houseData, true);
                    if ((houseData.version < 102) || (houseData.obsoleteVersion))
                        continue;
                    output.Add(houseData);
                }
                catch { }
            }
            return output;
        }

        /// Return houses updated details
        /// <param name="fromBlock"> Start block location </param>
        /// <param name="toBlock"> Stop location </param>
        /// <param name="supportedContracts"> List of supported smart contracts. </param>
        public List<Models.HouseData> houseUpdated(ulong fromBlock, ulong toBlock, string[] supportedContracts)
        {
            // Newest first, one entry per house address. The record has no block, which is why
            // updateHousesFromBlockchain is called with created false.
            if (supportedContracts.Count() == 0)
                return new List<Models.HouseData>();

            var newEventsFilter = new NewFilterInput
            {
                Address = supportedContracts,
                FromBlock = new BlockParameter(fromBlock + 1),
                ToBlock = new BlockParameter(toBlock == 0 ? getLastBlock() : toBlock),
                Topics = new object[] { ContractParameters.SmartContracts.housePropertiesUpdatedTopic }
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            List<Models.HouseData> output = new List<Models.HouseData>();
            foreach (var filterLog in filterlogs.OrderByDescending(u => u.BlockNumber.Value))
            {
                try
                {
                    if (output.Where(u => u.address.ToLower() == filterLog.Address.ToLower()).Count() > 0)
                        continue;

                    var houseData = new Models.HouseData
                    {
                        address = filterLog.Address,
                        blockUpdated = (ulong)filterLog.BlockNumber.Value,
                        network = blockchainNetwork.network
                    };
                    updateHousesFromBlockchain(houseData, false);
                    if ((houseData.version < 102) || (houseData.obsoleteVersion))
                        continue;
                    output.Add(houseData);
                }
                catch { }
            }
            return output;
        }

        /// Create a valid address
        public string EnsureValidAddress(string address)
        {
            // Accepts the ethereum: URI form by removing that prefix, checks only the length, then
            // makes sure the 0x prefix is present. An invalid length throws.
            address = address.Replace("ethereum:", "");
            var addressUtil = new Nethereum.Util.AddressUtil();
            if (!addressUtil.IsValidAddressLength(address))
                throw new Exception("Invalid address");
            return address.EnsureHexPrefix();
        }

        public List<Models.ViewModels.HouseBalance> deepScanWalletHouseBalances(string address)
        {
            // Walks every house-creation log from startSyncBlock to lastSyncedBlock, both
            // inclusive, and asks each house for the address's balance, one call after another.
            // Houses are not checked against accepted bytecode. Houses whose call fails or whose
            // balance is zero are left out.
            var newEventsFilter = new NewFilterInput
            {
                Address = new string[] { },
                FromBlock = new BlockParameter(blockchainNetwork.startSyncBlock),
                ToBlock = new BlockParameter(blockchainNetwork.lastSyncedBlock),
                Topics = new object[] { ContractParameters.SmartContracts.houseCreatedTopic }
            };
            var filterlogs = web3.Eth.Filters.GetLogs.SendRequestAsync(newEventsFilter).Result;
            List<Models.ViewModels.HouseBalance> output = new List<Models.ViewModels.HouseBalance>();
            foreach (var filterLog in filterlogs)
            {
                try
                {
                    var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, filterLog.Address);
                    var function = contract.GetFunction("balance");
                    var balanceOutput = function.CallDeserializingToObjectAsync<ContractParameters.Uint256Output>(address).Result;

                    var houseBalance = new Models.ViewModels.HouseBalance()
                    {
                        address = filterLog.Address,
                        balance = Web3.Convert.FromWei(balanceOutput.value, UnitConversion.EthUnit.Ether)
                    };

                    if (houseBalance.balance > decimal.Zero)
                        output.Add(houseBalance);
                }
                catch { }
            }
            return output;
        }

        /// Get Minimum Wallet Balance Warning Amount
        public decimal getMinWalletBalanceWarningAmount()
        {
            // avgGasPrice times 1,000,000, treated as wei and converted to Ether. Example:
            // avgGasPrice 20000000000 gives 2e16 wei, or 0.02 Ether.
            return Web3.Convert.FromWei(new BigInteger(blockchainNetwork.avgGasPrice) * 1000000, UnitConversion.EthUnit.Ether);
        }

        /// Get Wallet account
        public Models.ViewModels.Wallet getWallet(Models.WalletData walletData, Models.HouseData houseData, bool includeBalances)
        {
            // Balances are looked up only when includeBalances is true, and the house balance also
            // needs houseData; otherwise both are zero and no RPC is made.
            return new Models.ViewModels.Wallet()
            {
                address = walletData.address.ToLower(),
                crypto = blockchainNetwork.crypto,
                balance = includeBalances ? Web3.Convert.FromWei(web3.Eth.GetBalance.SendRequestAsync(walletData.address).Result.Value, UnitConversion.EthUnit.Ether) : decimal.Zero,
                PK = walletData.PK,
                houseBalance = houseData != null && includeBalances ? getUserHouseBalance(houseData.address, walletData.address) : decimal.Zero
            };
        }

        /// Create a new address
        public Models.WalletData createWallet()
        {
            // Generates a new random key and returns its private key with the lowercased address.
            // Nothing is sent to the chain.
            var ecKey = EthECKey.GenerateKey();
            return new Models.WalletData()
            {
                address = ecKey.GetPublicAddress().ToLower(),
                PK = ecKey.GetPrivateKey(),
                crypto = blockchainNetwork.crypto,
                LastUpdated = DateTime.UtcNow,
            };
        }

        /// Execute oracle method
        public OutgoingTransaction executeOracleMethod(Models.ViewModels.Wallet wallet, string method, string oracleAddress, object[] input, bool calcNetFeeOnly, long version)
        {
            // The oracle ABI is chosen by the version the caller passes: the pre-105 ABI below
            // 105, the current one otherwise.
            var contractContent = web3.Eth.GetContract(version < 105 ? ContractParameters.SmartContracts.OracleBefore105ABI : ContractParameters.SmartContracts.oracleABI, oracleAddress);
            var contractFunc = contractContent.GetFunction($"{method}");
            return executeBlockchainTransaction(wallet.address, input, calcNetFeeOnly, contractFunc);
        }

        /// Execute house method
        public OutgoingTransaction executeHouseMethod(Models.ViewModels.Wallet wallet, string method, Models.HouseData houseData, object[] input, bool calcNetFeeOnly, decimal? amount)
        {
            // Three house ABIs apply: HouseBefore104ABI below 104, house104ABI for exactly 104 and
            // houseABI above that. An amount, when given, is converted from Ether to wei and sent
            // as the transaction value; null sends no value.
            var contractContent = web3.Eth.GetContract(houseData.version < 104 ? ContractParameters.SmartContracts.HouseBefore104ABI : (houseData.version == 104 ? ContractParameters.SmartContracts.house104ABI : ContractParameters.SmartContracts.houseABI), houseData.address);
            var contractFunc = contractContent.GetFunction($"{method}");
            return executeBlockchainTransaction(wallet.address, input, calcNetFeeOnly, contractFunc, amount.HasValue ? new HexBigInteger(Web3.Convert.ToWei(amount.Value, UnitConversion.EthUnit.Ether)) : null);
        }

        /// Execute tracker method
        /// <param name="method"> Method name. </param>
        /// <param name="trackerAddress"> Tracker Address. </param>
        public OutgoingTransaction executeTrackerMethod(Models.ViewModels.Wallet wallet, string method, string trackerAddress, object[] input, bool calcNetFeeOnly)
        {
            // Tracker methods always use the current tracker ABI and send no value.
            var contractContent = web3.Eth.GetContract(ContractParameters.SmartContracts.trackerABI, trackerAddress);
            var contractFunc = contractContent.GetFunction($"{method}");
            return executeBlockchainTransaction(wallet.address, input, calcNetFeeOnly, contractFunc);
        }

        /// Import a wallet
        public Models.WalletData importWallet(string PK)
        {
            // Derives the lowercased address from the given private key; the key is stored as
            // passed.
            var addr = EthECKey.GetPublicAddress(PK).ToLower();
            return new Models.WalletData()
            {
                address = addr,
                PK = PK,
                crypto = blockchainNetwork.crypto,
                LastUpdated = DateTime.UtcNow
            };
        }

        /// Get house balance for registered user 
        /// <param name="houseAddress"> House address. </param>
        /// <param name="walletAddress"> Wallet address. </param>
        public decimal getUserHouseBalance(string houseAddress, string walletAddress)
        {
            // The player's balance inside the house, converted from wei to Ether.
            var function = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, houseAddress).GetFunction("balance");
            var balance = function.CallDeserializingToObjectAsync<ContractParameters.Uint256Output>(walletAddress).Result;
            return Web3.Convert.FromWei(balance.value, UnitConversion.EthUnit.Ether);
        }

        /// Withdraw from house for a registerd user
        /// <param name="from"> Wallet Object. </param>
        /// <param name="houseAddress"> House address. </param>
        /// <param name="amount"> Amount to withdraw. </param>
        /// <param name="calcNetFeeOnly"> Calculate only the given fee for the transaction </param>
        public OutgoingTransaction withdrawFromHouse(Models.ViewModels.Wallet from, string houseAddress, decimal amount, bool calcNetFeeOnly)
        {
            // Withdraws to the calling wallet, with the amount converted to wei as the only
            // argument.
            var function = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, houseAddress).GetFunction("withdraw");
            var input = new object[1] { Web3.Convert.ToWei(amount, UnitConversion.EthUnit.Ether) };

            return executeBlockchainTransaction(from.address, input, calcNetFeeOnly, function);
        }

        /// Withdraw from house for a registerd user to another address
        /// <param name="wallet"> Wallet Object. </param>
        /// <param name="houseAddress"> House address. </param>
        /// <param name="amount"> Amount to withdraw. </param>
        /// <param name="calcNetFeeOnly"> Calculate only the given fee for the transaction </param>
        public OutgoingTransaction withdrawFromHouseToAddress(Models.ViewModels.Wallet wallet, string houseAddress, string destinationAddress, decimal amount, bool calcNetFeeOnly)
        {
            // Arguments follow the contract's order: destination first, then the amount in wei.
            // scanTransfers recognizes these calls by selector and records the destination.
            var function = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, houseAddress).GetFunction("withdrawToAddress");
            var input = new object[2] { destinationAddress, Web3.Convert.ToWei(amount, UnitConversion.EthUnit.Ether) };

            return executeBlockchainTransaction(wallet.address, input, calcNetFeeOnly, function);
        }

        /// Execute blockchain transaction
        /// <param name="sourceAddress"> Source wallet. </param>
        /// <param name="input"> Input to the method. </param>
        /// <param name="calcNetFeeOnly"> Calculate only the given fee for the transaction </param>
        /// <param name="function"> Function to call </param>
        /// <param name="value"> Amount of eth to send (in wei) </param>
        public OutgoingTransaction executeBlockchainTransaction(string sourceAddress, object[] input, bool calcNetFeeOnly, Function function, HexBigInteger value = null)
        {
            // Gas is estimated with the same sender, value and inputs, and the estimate is used as
            // the exact gas limit. The fee returned is the estimate times GetGasPrice, in Ether.
            // Example: 50000 gas at 20000000000 wei is 1e15 wei, or 0.001 Ether. With
            // calcNetFeeOnly nothing is sent and txId stays empty, but GetGasPrice still records a
            // sample.
            var estimateGas = function.EstimateGasAsync(sourceAddress, null, value, input).Result;
            var gasPrice = GetGasPrice();
            var txId = "";
            if (!calcNetFeeOnly)
                txId = function.SendTransactionAsync(sourceAddress, estimateGas, new HexBigInteger(gasPrice), value, input).Result;
            return new OutgoingTransaction()
            {
                txId = txId,
                crypto = blockchainNetwork.crypto,
                networkFee = Web3.Convert.FromWei(estimateGas.Value * gasPrice, UnitConversion.EthUnit.Ether)
            };
        }

        public OutgoingTransaction transfer(Models.ViewModels.Wallet from, decimal amount, string destinationAddress, BigInteger? gasPrice, bool calcNetFeeOnly, bool isETHTransfer)
        {
            // The gas limit is fixed, not estimated: 21000 when isETHTransfer is true, 45000
            // otherwise. isETHTransfer changes only this limit; either way the transaction moves
            // amount as native value with no data. Example: 21000 gas at 20000000000 wei costs
            // 4.2e14 wei, or 0.00042 Ether.
            var estimateGasLimit = new BigInteger(isETHTransfer ? 21000 : 45000);
            if (gasPrice is null)
                gasPrice = GetGasPrice();
            var networkFee = Web3.Convert.FromWei(gasPrice.Value * estimateGasLimit, UnitConversion.EthUnit.Ether);
            var txId = "";
            if (!calcNetFeeOnly)
            {
                var input = new TransactionInput("",
                    Nethereum.Hex.HexConvertors.Extensions.HexByteConvertorExtensions.EnsureHexPrefix(destinationAddress),
                    Nethereum.Hex.HexConvertors.Extensions.HexByteConvertorExtensions.EnsureHexPrefix(from.address),
                    new HexBigInteger(estimateGasLimit),
                    new HexBigInteger(gasPrice.Value),
                    new HexBigInteger(Web3.Convert.ToWei(amount, UnitConversion.EthUnit.Ether)));
                // Sent through web3's TransactionManager, so the Account set by setWallet or
                // setNetwork signs it; from.address only fills the from field.
                txId = web3.TransactionManager.SendTransactionAsync(input).Result;
            }
            return new OutgoingTransaction()
            {
                txId = txId,
                networkFee = networkFee,
                crypto = blockchainNetwork.crypto,
                gasPrice = gasPrice.Value,
                gasLimit = estimateGasLimit
            };
        }

        public string getSupportedSmartContractsHash()
        {
            // Hashes the accepted bytecode hashes joined in list order, so the result changes if
            // any entry or the order changes.
            return Web3.Sha3(string.Join("", Constants.validSmartContractsSha3));
        }

        public string smartContractHash(string address)
        {
            // Hash of the contract's bytecode string from getByteCode, the same value
            // isAcceptedSmartContract looks up.
            return Web3.Sha3(getByteCode(address));
        }

        /// Check if the smart contract is an accepted one
        public bool isAcceptedSmartContract(string address)
        {
            // A contract is accepted when its bytecode hash appears in
            // Constants.validSmartContractsSha3.
            var hash = Web3.Sha3(getByteCode(address));
            return Constants.validSmartContractsSha3.IndexOf(hash) > -1;
        }

        /// Get smart contract bytecode
        public string getByteCode(string address)
        {
            // The cache key combines address and network name, so the same address on two networks
            // is fetched separately. Entries expire one month after they are stored.
            var byteCode = (string)System.Runtime.Caching.MemoryCache.Default.Get("Bin_" + address + "_" + blockchainNetwork.network);
            // A null or empty cached value counts as a miss and triggers a fetch.
            if (String.IsNullOrEmpty(byteCode))
            {
                byteCode = web3.Eth.GetCode.SendRequestAsync(address).Result;
                System.Runtime.Caching.MemoryCache.Default.Set("Bin_" + address + "_" + blockchainNetwork.network, byteCode, DateTime.Now.AddMonths(1));
            }

            return byteCode;
        }

        /// Deploy tracker contract
        /// <param name="wallet"> Wallet Object. </param>
        /// <param name="deployTrackerInput"> DeployTrackerInput Object. </param>
        public async Task<string> deployTracker(Models.ViewModels.Wallet wallet, Models.ViewModels.DeployTrackerInput deployTrackerInput)
        {
            var gasPrice = GetGasPrice();
            // Deploys with a fixed gas limit of 4700000 and the smoothed gas price, passes tracker
            // name, creator name, managed flag and the literal 105 to the constructor, and waits
            // for the receipt before returning the new contract address.
            var transactionReceipt = await web3.Eth.DeployContract.SendRequestAndWaitForReceiptAsync(
                ContractParameters.SmartContracts.trackerABI,
                ContractParameters.SmartContracts.trackerByteCode,
                wallet.address,
                new HexBigInteger(4700000),
                new HexBigInteger(gasPrice),
                null,
                null,
                deployTrackerInput.trackerName,
                deployTrackerInput.trackerCreatorName,
                deployTrackerInput.trackerIsManaged,
                105);
            return transactionReceipt.ContractAddress;
        }

        /// Deploy oracle contract
        /// <param name="wallet"> Wallet Object. </param>
        /// <param name="deployOracleInput"> DeployOracleInput Object. </param>
        public async Task<string> deployOracle(Models.ViewModels.Wallet wallet, Models.ViewModels.DeployOracleInput deployOracleInput)
        {
            var gasPrice = GetGasPrice();
            // Same flow for oracles: fixed gas limit of 4700000, name and creator name, then the
            // literal 105, and the contract address from the receipt.
            var transactionReceipt = await web3.Eth.DeployContract.SendRequestAndWaitForReceiptAsync(
                ContractParameters.SmartContracts.oracleABI,
                ContractParameters.SmartContracts.oracleByteCode,
                wallet.address,
                new HexBigInteger(4700000),
                new HexBigInteger(gasPrice),
                null,
                null,
                deployOracleInput.oracleName,
                deployOracleInput.oracleCreatorName,
                105);
            return transactionReceipt.ContractAddress;
        }

        /// Deploy house contract
        /// <param name="wallet"> Wallet Object. </param>
        /// <param name="deployHouseInput"> DeployHouseInput Object. </param>
        public async Task<string> deployHouse(Models.ViewModels.Wallet wallet, Models.ViewModels.DeployHouseInput deployHouseInput)
        {
            var gasPrice = GetGasPrice();
            // House deployment uses a gas limit of 6500000. The constructor arguments are
            // positional and end with 105u, so changing their order here changes what the contract
            // receives.
            var transactionReceipt = await web3.Eth.DeployContract.SendRequestAndWaitForReceiptAsync(
                ContractParameters.SmartContracts.houseABI,
                ContractParameters.SmartContracts.houseByteCode,
                wallet.address,
                new HexBigInteger(6500000),
                new HexBigInteger(gasPrice),
                null,
                null,
                deployHouseInput.managed,
                deployHouseInput.houseName,
                deployHouseInput.houseCreatorName,
                deployHouseInput.oracleAddress,
                deployHouseInput.housePercentage,
                deployHouseInput.oraclePercentage,
                deployHouseInput.closeBeforeStartTime,
                deployHouseInput.closeEventOutcomeTime,
                105u);
            return transactionReceipt.ContractAddress;
        }

        /// Execute tracker method
        /// <param name="wallet"> Wallet Object. </param>
        /// <param name="address"> Tracker address. </param>
        /// <param name="method"> Method Name. </param>
        /// <param name="input"> Method input. </param>
        public async Task<string> executeTrackerMethod(Models.ViewModels.Wallet wallet, string address, string method, params object[] input)
        {
            // Async overload: estimates gas, sends with zero value and waits for the receipt,
            // returning its hash. The gas estimate still blocks on .Result.
            var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.trackerABI, address);
            var methodInfo = contract.GetFunction(method);
            var estimate = methodInfo.EstimateGasAsync(wallet.address, null, null, input).Result;
            var gasPrice = GetGasPrice();
            var receipt = await methodInfo.SendTransactionAndWaitForReceiptAsync(wallet.address, new HexBigInteger(estimate.Value), new HexBigInteger(gasPrice), new HexBigInteger(0), (System.Threading.CancellationTokenSource)null, input);
            return receipt.TransactionHash;
        }

        /// Execute oracle method
        /// <param name="wallet"> Wallet Object. </param>
        /// <param name="address"> Oracle address. </param>
        /// <param name="method"> Method Name. </param>
        /// <param name="input"> Method input. </param>
        public async Task<string> executeOracleMethod(Models.ViewModels.Wallet wallet, string address, string method, params object[] input)
        {
            // Same flow against the current oracle ABI, whatever the oracle's version.
            var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.oracleABI, address);
            var methodInfo = contract.GetFunction(method);
            var estimate = methodInfo.EstimateGasAsync(wallet.address, null, null, input).Result;
            var gasPrice = GetGasPrice();
            var receipt = await methodInfo.SendTransactionAndWaitForReceiptAsync(wallet.address, new HexBigInteger(estimate.Value), new HexBigInteger(gasPrice), new HexBigInteger(0), (System.Threading.CancellationTokenSource)null, input);
            return receipt.TransactionHash;
        }

        /// Execute house method
        /// <param name="wallet"> Wallet Object. </param>
        /// <param name="address"> House address. </param>
        /// <param name="method"> Method Name. </param>
        /// <param name="input"> Method input. </param>
        public async Task<string> executeHouseMethod(Models.ViewModels.Wallet wallet, string address, string method, params object[] input)
        {
            // Same flow against the current house ABI, whatever the house's version, with zero
            // value.
            var contract = web3.Eth.GetContract(ContractParameters.SmartContracts.houseABI, address);
            var methodInfo = contract.GetFunction(method);
            var estimate = methodInfo.EstimateGasAsync(wallet.address, null, null, input).Result;
            var gasPrice = GetGasPrice();
            var receipt = await methodInfo.SendTransactionAndWaitForReceiptAsync(wallet.address, new HexBigInteger(estimate.Value), new HexBigInteger(gasPrice), new HexBigInteger(0), (System.Threading.CancellationTokenSource)null, input);
            return receipt.TransactionHash;
        }

        /// Converts value from wei to ethereum
        /// <param name="Wei"> Amount to convert. </param>
        public decimal weiToEthereum(BigInteger Wei)
        {
            // Divides by 10^18 in decimal. Example: 1500000000000000000 becomes 1.5. The explicit
            // conversion from BigInteger to decimal throws OverflowException for values beyond
            // decimal's range.
            return (decimal)Wei / (decimal)(Math.Pow(10, 18));
        }

        /// Converts value from ethereum to wei
        /// <param name="amount"> Amount to convert. </param>
        public BigInteger ethereumToWei(decimal amount)
        {
            // Multiplies by 10^18 and drops any fraction of a wei. Example: 1.5 gives
            // 1500000000000000000. The decimal multiplication throws OverflowException once the
            // product exceeds decimal's range.
            return new BigInteger(amount * (decimal)(Math.Pow(10, 18)));
        }

        /// Get gwei
        /// <param name="GWei"> Convert from GWei. </param>
        public BigInteger DecimalToGWei(decimal GWei)
        {
            // Converts an amount in gwei to wei; 2.5 gives 2500000000.
            return Web3.Convert.ToWei(GWei, UnitConversion.EthUnit.Gwei);
        }


        /// Get Gas price using average weighted over 20 minutes
        public BigInteger GetGasPrice()
        {
            // Keeps a rolling 20-minute sample list on blockchainNetwork, so every user of that
            // network object shares it. A configured GasPriceGwei replaces the node's price as the
            // sample, but the node is still queried.
            if (blockchainNetwork.lastGasPrices == null)
                blockchainNetwork.lastGasPrices = new List<Models.GasPriceCount>();
            decimal gasPriceBase = (decimal)web3.Eth.GasPrice.SendRequestAsync().Result.Value;
            if (blockchainNetwork.GasPriceGwei.HasValue)
                gasPriceBase = (decimal)Web3.Convert.ToWei(blockchainNetwork.GasPriceGwei.Value, UnitConversion.EthUnit.Gwei);
            blockchainNetwork.lastGasPrices.Add(new Models.GasPriceCount()
            {
                gasPrice = gasPriceBase,
                timeStamp = DateTime.UtcNow
            });
            // Old samples are removed after the new one is added, so the list is never empty when
            // averaged. Example: samples of 10 and 20 gwei in the window average 15 gwei, which is
            // then multiplied by Constants.gasPriceMultiplier; Max keeps the result at 1 wei or
            // more.
            blockchainNetwork.lastGasPrices.RemoveAll(u => u.timeStamp < DateTime.UtcNow.AddMinutes(-20));
            decimal gasPrice = Math.Max(blockchainNetwork.lastGasPrices.Average(u => u.gasPrice) * Constants.gasPriceMultiplier, 1);

            // ToWei with the Wei unit turns the decimal result into a BigInteger amount in wei.
            return Web3.Convert.ToWei(gasPrice, UnitConversion.EthUnit.Wei);
        }
    }
}
