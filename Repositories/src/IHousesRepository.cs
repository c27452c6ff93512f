/*
 * Declares the data-access contract for houses, the selected house and its oracle, votes, bets,
 * bet transactions and balances, plus write-back methods for houses, bets, events and outputs.
 * Most members return model types such as HouseData, Bet or BlockchainTransaction. Methods that
 * produce a transaction take a Wallet. Only placeBet, publishBet and getBetPropertiesForSharing
 * are asynchronous and return a Task.
 */
using System.Collections.Generic;
using Models;
using Models.Enums;
using Models.ViewModels;

namespace Repositories
{
    public interface IHousesRepository
    {
        List<HouseData> getHousesRaw();
        HouseData getHouse(string houseAddress);
        HouseData getSelectedHouse();
        OracleData getSelectedOracleByHouse();
        HouseData selectHouse(string address);
        HouseData unselectHouse();
        List<HouseData> getHouseVersions(HouseData houseData);
        /// <summary>
        /// calcNetFeeOnly is optional and defaults to false, the same as on downVote, so callers
        /// must pass true explicitly to set it.
        /// </summary>
        BlockchainTransaction upVote(Wallet wallet, bool calcNetFeeOnly = false);
        BlockchainTransaction downVote(Wallet wallet, bool calcNetFeeOnly = false);
        List<HouseData> getHousesLastVersion();
        List<PlayerBetStat> getPlayerBets(string houseAddress, string walletAddress);
        PlayerBetStat getPlayerBet(uint betId, string walletAddress);
        Bet getBet(uint betId, string walletAddress);
        /// <summary>
        /// Every filter here is optional and defaults to null; because the bools are nullable, a
        /// null default stays distinct from an explicit false.
        /// </summary>
        List<Bet> filterBets(List<ulong> betIds=null, List<ulong> eventIds=null, List<uint> remoteIds=null, bool? isCreatedByUser=null, bool? isRemoved=null, bool? isRefuted=null, bool? playerHasBet=null, bool? isOpenForBet=null, bool? isSettled=null, bool? hasOutput=null, bool? isPayable=null, bool? isPending=null, UIBetState? uiBetState=null, string houseAddress=null, string walletAddress=null);
        /// <summary>
        /// limit defaults to 50 and betId is a nullable uint, while the date range and the
        /// category, subcategory and country lists default to null.
        /// </summary>
        List<BetTransaction> getBetTransactions(uint? betId=null, int limit=50, string houseAddress=null, string walletAddress=null, System.DateTime? fromDateTime=null, System.DateTime? toDateTime=null, List<ulong> subCategories = null, List<OracleCategory> categories = null, List<string> countries = null);
        /// <summary>
        /// The chain library and the house are passed in on each call rather than held by the
        /// repository, as they also are for updateBets, getEventsForBet and updateOutputs.
        /// </summary>
        void fixBrokenBets(Ethereum.EthLib lib, HouseData houseData);
        System.Threading.Tasks.Task<BlockchainTransaction> placeBet(Wallet wallet, PlaceBetInput placeBetInput, string placedByNickname);
        BlockchainTransaction callBet(Wallet wallet, CallBetIncreaseWagerInput callBetInput, string placedByNickname);
        BlockchainTransaction increaseWager(Wallet wallet, CallBetIncreaseWagerInput increaseWagerInput, string placedByNickname);
        BlockchainTransaction settleBet(Wallet wallet, BetIdInput betIdInput, string placedByNickname);
        BlockchainTransaction refuteBet(Wallet wallet, BetIdInput betIdInput, string placedByNickname);
        BlockchainTransaction removeBet(Wallet wallet, BetIdInput betIdInput, string placedByNickname);
        UserHouseBalance getHouseBalance(HouseData houseData, Wallet wallet);
        bool upVoteOpen(string walletAddress);
        bool downVoteOpen(string walletAddress);
        void updateHouses(List<HouseData> houses);
        void updateHousesLastUpdate(List<HouseData> houses);
        void updateBets(List<BetTransaction> betTransactions, Ethereum.EthLib lib, HouseData houseData);
        void getEventsForBet(UniqueEventPerOracle uniqueEventPerOracle, Ethereum.EthLib lib, HouseData houseData);
        /// <summary>
        /// The event id and both block numbers are ulong, while the output id is a uint, so callers
        /// must keep these widths apart.
        /// </summary>
        void updateOutputs(ulong remoteEventId, uint outputIdNotMapped, string oracleAddress, ulong block,
            ulong blockUpdated, Ethereum.EthLib lib, HouseData houseData);
        System.Threading.Tasks.Task<string> publishBet(ulong betId, string nickName, string walletAddress, bool showogurl);
        System.Threading.Tasks.Task<object> getBetPropertiesForSharing(ulong betId, string nickName, string walletAddress, bool showogurl);
    }
}
