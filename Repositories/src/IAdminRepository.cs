using Ethereum;
using Framework;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Models;
using Models.Enums;
using Models.ViewModels;
using Nethereum.Util;
using SQLite;
using System;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Repositories
{
    /// <summary>
    /// Admin operations for trackers, oracles, houses and events; the string-returning ones take
    /// the acting wallet, and most return a string result.
    /// </summary>
    public interface IAdminRepository
    {
        //Tracker functions
        string deployTracker(DeployTrackerInput deployTrackerInput, Wallet wallet);

        //Oracle functions
        string deployOracle(DeployOracleInput deployOracleInput, Wallet wallet);

        string deployHouse(DeployHouseInput deployHouseInput, Wallet wallet);

        string updateTrackerNames(UpdateNamesInput updateNames, Wallet wallet);

        string updateOracleNames(UpdateNamesInput updateNames, Wallet wallet);

        string setHouseTimeConstants(UpdateHouseTimeConstantsInput updateHouseTimeConstantsInput, Wallet wallet);

        /// <summary>
        /// Takes OracleData along with the wallet, as addUpcomingEvent and setEventOutcome do.
        /// </summary>
        string setOracleSubcategory(SetOracleSubcategoryInput setOracleSubcategoryInput, Wallet wallet, OracleData oracleData);

        string hideSubcategory(HideOracleSubcategoryInput hideOracleSubcategoryInput, Wallet wallet);

        string addEditTrackerHouse(UpdateHouseOnTrackerInput updateHouseOnTrackerInput, Wallet wallet);

        string addUpcomingEvent(AddUpcomingEventInput addUpcomingEventInput, Wallet wallet, OracleData oracleData);

        string addUpcomingEventOutput(AddUpcomingEventOutputInput addUpcomingEventOutputInput, Wallet wallet);

        string updateUpcomingEvent(UpdateUpcomingEventInput updateUpcomingEventInput, Wallet wallet);

        string cancelUpcomingEvent(CancelUpcomingEventInput cancelUpcomingEventInput, Wallet wallet);

        /// <summary>
        /// Set event outcome for Oracles (including forbidderId)
        /// </summary>
        /// <param name="setEventOutcomeInput"></param>
        /// <param name="wallet"></param>
        /// <param name="oracleData"></param>
        /// <returns></returns>
        string setEventOutcome(SetEventOutcomeInput setEventOutcomeInput, Wallet wallet, OracleData oracleData);

        string updateHouseProperties(UpdateHousePropertiesInput updateHousePropertiesInput, Wallet wallet);

        string changeHouseOracle(ChangeHouseOracleInput changeHouseOracleInput, Wallet wallet);

        string changeHouseEdge(ChangeHouseEdgeInput changeHouseEdgeInput, Wallet wallet);

        string unLinkNewHouse(AddressInput addressInput, Wallet wallet);

        /// <summary>
        /// The input carries both a smart contract address and a pass address.
        /// </summary>
        string linkToNewHouse(SmartContractAddressPassAddressInput smartContractAddressPassAddressInput, Wallet wallet);

        /// <summary>
        /// startNewBets, stopNewBets and updateShortMessage all take the same house short message
        /// input.
        /// </summary>
        string startNewBets(SetHouseShortMessageInput setHouseShortMessageInput, Wallet wallet);

        string stopNewBets(SetHouseShortMessageInput setHouseShortMessageInput, Wallet wallet);

        string updateShortMessage(SetHouseShortMessageInput setHouseShortMessageInput, Wallet wallet);

        /// <summary>
        /// Cancel bet (refund every punter for both pending and alredy approved including platform fee)
        /// </summary>
        /// <param name="cancelBetInput"></param>
        /// <param name="wallet"></param>
        /// <returns></returns>
        string cancelBet(CancelBetInput cancelBetInput, Wallet wallet);

        /// <summary>
        /// Freeze event outcome
        /// </summary>
        /// <param name="freezeEventOutcomeInput"></param>
        /// <param name="wallet"></param>
        /// <returns></returns>
        string freezeEventOutcome(FreezeEventOutcomeInput freezeEventOutcomeInput, Wallet wallet);


        #region football-data.org

        /// <summary>
        /// Sync events from football-data.org
        /// </summary>
        /// <exception cref="Exception"></exception>
        Task syncEventsFromfootball_datadotorg(OracleData oracle, Wallet wallet);

        /// <summary>
        /// Sync subcategories from football-data.org
        /// </summary>
        /// <exception cref="Exception"></exception>
        void syncSubcategoriesFromfootball_datadotorg(OracleData oracle, Wallet wallet);

        /// <summary>
        /// Sync event results from football-data.org
        /// </summary>
        /// <exception cref="Exception"></exception>
        Task syncEventResultsFromfootball_datadotorg(OracleData oracle, Wallet wallet);


        /// <summary>
        /// Sync our own subcategories.
        /// </summary>
        /// <exception cref="Exception"></exception>
        void syncInternalSubcategories(OracleData oracle, Wallet wallet);

        #endregion

        #region sofascore

        /// <summary>
        /// Sync subcategories from sofascore
        /// </summary>
        /// <exception cref="Exception"></exception>
        void syncSubcategoriesFromsofascore(OracleData oracle, Wallet wallet);

        /// <summary>
        /// Sync events from sofascore
        /// </summary>
        /// <exception cref="Exception"></exception>
        Task syncEventsFromsofascore(OracleData oracle, Wallet wallet);

        /// <summary>
        /// Sync event results from sofascore
        /// </summary>
        /// <exception cref="Exception"></exception>
        Task syncEventResultsFromsofascore(OracleData oracle, Wallet wallet);

        #endregion

        /// <summary>
        /// Checks whether an address is accepted as a smart contract.
        /// </summary>
        bool isAcceptedSmartContract(string address);

        /// <summary>
        /// Returns a hash for the contract at the given address.
        /// </summary>
        string smartContractHash(string address);
    }
}
