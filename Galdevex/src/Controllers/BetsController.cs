/*
 * Exposes the bet endpoints of a JSON API as thin wrappers over the house, wallet and oracle
 * repositories. The transaction actions (remove, refute, settle, call, increase wager and place)
 * load the wallet with getWallet(null, true) and pass it, the request model and the settings
 * nickname to the house repository. The reads and the publish and sharing actions use
 * getWallet(null, false) only for its lower-cased address. Several reads fall back to the
 * repository's selected house when no house address is given. Each action first rejects an invalid
 * model state with 400, then turns any exception into a logged 500 without sending the error text
 * to the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Repositories;
using Models;
using Models.ViewModels;
using Models.Enums;

namespace Galdevex.Controllers
{
    /// <summary>
    /// Results are serialized as JSON, and routes are set per action, so [controller] resolves to
    /// "Bets" in each path.
    /// </summary>
    [Produces("application/json")]

    public class BetsController : Controller
    {
        private readonly IHousesRepository _housesRepository;
        private readonly IWalletsRepository _walletsRepository;
        /// <summary>
        /// Used only by filterBets, to turn text, date, category, subcategory and country filters
        /// into event ids.
        /// </summary>
        private readonly IOraclesRepository _oraclesRepository;

        /// <summary>
        /// Each catch block in this controller logs the full exception text under event id 1400.
        /// </summary>
        private readonly ILogger _logger;

        public BetsController(IHousesRepository housesRepository, IWalletsRepository walletsRepository, IOraclesRepository oraclesRepository, ILogger<OraclesController> logger)
        {
            _housesRepository = housesRepository;
            _walletsRepository = walletsRepository;
            _oraclesRepository = oraclesRepository;
            _logger = logger;
        }

        #region write functions  

        [Route("api/[controller]/removeBet")]
        [HttpPost]
        [ProducesResponseType(typeof(BlockchainTransaction), 200)]
        public IActionResult removeBet(BetIdInput betIdInput)
        {
            // Binding errors on BetIdInput stop the request here with 400, before any wallet or
            // settings are loaded.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The configured nickname is read on every call, and the repository's result is
                // returned unchanged as the 200 body.
                return Ok(_housesRepository.removeBet(_walletsRepository.getWallet(null, true), betIdInput, _walletsRepository.getSettings().nickname));
            }
            catch (Exception e)
            {
                // Exceptions from the wallet, settings or repository calls all end up here, and
                // only the status code 500 reaches the caller.
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        /// <summary>
        /// This is PUT rather than POST, and betId and showogurl are bound as simple values;
        /// showogurl is false when the request omits it.
        /// </summary>
        [Route("api/[controller]/publishBet")]
        [HttpPut]
        [ProducesResponseType(typeof(string), 200)]
        public async Task<IActionResult> publishBet(ulong betId, bool showogurl = false)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Unlike the transaction actions, this passes the bet id, nickname and lower-cased
                // wallet address rather than a wallet object, and awaits a string result.
                return Ok(await _housesRepository.publishBet(betId, _walletsRepository.getSettings().nickname, _walletsRepository.getWallet(null, false).address.ToLower(), showogurl));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/getBetPropertiesForSharing")]
        [HttpGet]
        public async Task<IActionResult> getBetPropertiesForSharing(ulong betId, bool showogurl = false)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Takes the same arguments as publishBet but is served over GET and declares no
                // response type.
                return Ok(await _housesRepository.getBetPropertiesForSharing(betId, _walletsRepository.getSettings().nickname, _walletsRepository.getWallet(null, false).address.ToLower(), showogurl));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/refuteBet")]
        [HttpPost]
        [ProducesResponseType(typeof(BlockchainTransaction), 200)]
        public IActionResult refuteBet(BetIdInput betIdInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Has the same shape as removeBet: the wallet, the input model and the nickname go
                // to the repository's refuteBet.
                return Ok(_housesRepository.refuteBet(_walletsRepository.getWallet(null, true), betIdInput, _walletsRepository.getSettings().nickname));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/settleBet")]
        [HttpPost]
        [ProducesResponseType(typeof(BlockchainTransaction), 200)]
        public IActionResult settleBet(BetIdInput betIdInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Has the same shape as removeBet, calling settleBet.
                return Ok(_housesRepository.settleBet(_walletsRepository.getWallet(null, true), betIdInput, _walletsRepository.getSettings().nickname));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/callBet")]
        [HttpPost]
        [ProducesResponseType(typeof(BlockchainTransaction), 200)]
        public IActionResult callBet(CallBetIncreaseWagerInput callBetInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // callBet and increaseWager share the CallBetIncreaseWagerInput model, so only the
                // repository method called differs.
                return Ok(_housesRepository.callBet(_walletsRepository.getWallet(null, true), callBetInput, _walletsRepository.getSettings().nickname));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/increaseWager")]
        [HttpPost]
        [ProducesResponseType(typeof(BlockchainTransaction), 200)]
        public IActionResult increaseWager(CallBetIncreaseWagerInput increaseWagerInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                return Ok(_housesRepository.increaseWager(_walletsRepository.getWallet(null, true), increaseWagerInput, _walletsRepository.getSettings().nickname));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/placeBet")]
        [HttpPost]
        [ProducesResponseType(typeof(BlockchainTransaction), 200)]
        public async Task<IActionResult> placeBet(PlaceBetInput placeBetInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // placeBet is the only transaction action that awaits the repository; an exception
                // from the awaited task is still caught below.
                return Ok(await _housesRepository.placeBet(_walletsRepository.getWallet(null, true), placeBetInput, _walletsRepository.getSettings().nickname));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        #endregion

        #region readonly functions  
        [Route("api/[controller]/getPlayerBetStats")]
        [HttpGet]
        [ProducesResponseType(typeof(List<PlayerBetStat>), 200)]
        public IActionResult getPlayerBetStats(string houseAddress = "", string walletAddress = "")
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Empty or missing arguments fall back to the selected house and the own wallet,
                // and both addresses are lower-cased either way. Example: houseAddress "" and
                // walletAddress "0xAB" become the selected house's address and "0xab".
                return Ok(_housesRepository.getPlayerBets(string.IsNullOrEmpty(houseAddress) ? _housesRepository.getSelectedHouse().address.ToLower() :
                    houseAddress.ToLower(), string.IsNullOrEmpty(walletAddress) ? _walletsRepository.getWallet(null, false).address.ToLower() : walletAddress.ToLower()));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/getPlayerBet")]
        [HttpGet]
        [ProducesResponseType(typeof(PlayerBetStat), 200)]
        public IActionResult getPlayerBet(uint betId, string walletAddress = "")
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // walletAddress follows the same rule: an empty value means the own wallet's
                // lower-cased address, and any other value is lower-cased as given.
                return Ok(_housesRepository.getPlayerBet(betId, string.IsNullOrEmpty(walletAddress) ? _walletsRepository.getWallet(null, false).address.ToLower() : walletAddress.ToLower()));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/filterBets")]
        [HttpGet]
        [ProducesResponseType(typeof(List<Bet>), 200)]
        public IActionResult filterBets(List<ulong> betIds, List<ulong> eventIds, List<uint> remoteIds, List<ulong> eventOutputIds, string matchText,
                DateTime? fromDate, DateTime? toDate, List<ulong> subCategories, List<OracleCategory> categories, List<string> countries,
                 bool? isCreatedByUser, bool? isRemoved, bool? isRefuted, bool? playerHasBet, bool? isOpenForBet, bool? isSettled, bool? hasOutput, bool? isPayable, bool? isPending, UIBetState? uiBetState, string walletAddress = "")
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The selected house supplies the oracle and the house address for both the event
                // search and the bet filter.
                var house = _housesRepository.getSelectedHouse();
                // Only the wallet's address is used, and it is lower-cased each time;
                // house.address is passed unchanged.
                var wallet = _walletsRepository.getWallet(null, false);

                // && binds tighter than ||. Event ids come from filterEvents when none were given
                // and a date or match text is set, or when any subcategory, category or country is
                // given. In the second case, any eventIds the caller sent are replaced. Only
                // isOpenForBet == true narrows events to Upcoming; null or false use All.
                if (eventIds.Count == 0 && (fromDate != null || toDate != null || !string.IsNullOrEmpty(matchText)) || subCategories.Count > 0 || countries.Count > 0 || categories.Count > 0)
                    eventIds = _oraclesRepository.filterEvents(new List<ulong>(), matchText, fromDate, toDate, subCategories, categories, countries,
                        house.oracle, isOpenForBet.HasValue && isOpenForBet.Value ? EventsFilter.Upcoming : EventsFilter.All, null, wallet.address.ToLower(),
                        house.address, false).Select(i => i.id).ToList();
                else if (eventIds.Count == 0)
                    eventIds = null;

                // matchText and the dates reach the bet filter only through eventIds. Example:
                // eventIds [5] with matchText "final" and no category, subcategory or country
                // keeps [5] and ignores the text. eventIds [] with the same text is replaced by
                // the ids from filterEvents. Empty eventIds with no filters at all become null.
                return Ok(_housesRepository.filterBets(betIds, eventIds, remoteIds, isCreatedByUser, isRemoved, isRefuted, playerHasBet, isOpenForBet,
                    isSettled, hasOutput, isPayable, isPending, uiBetState, house.address, wallet.address.ToLower()));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/betTransactions")]
        [HttpGet]
        [ProducesResponseType(typeof(List<BetTransaction>), 200)]
        public IActionResult getBetTransactions(uint? betId, int limit, bool playerOnly, DateTime? fromDateTime, DateTime? toDateTime, List<ulong> subCategories, List<OracleCategory> categories, List<string> countries)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // With playerOnly false, the wallet argument is an empty string instead of an
                // address. The house is always the selected one, and the limit, dates and category
                // filters pass through unchanged.
                return Ok(_housesRepository.getBetTransactions(betId, limit, _housesRepository.getSelectedHouse().address.ToLower(), playerOnly ? _walletsRepository.getWallet(null, false).address.ToLower() : "",
                    fromDateTime, toDateTime, subCategories, categories, countries));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/Bet/{betId}")]
        [HttpGet]
        [ProducesResponseType(typeof(OracleEvent), 200)]
        public IActionResult getBet(uint betId)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Reads a single bet for the own wallet's lower-cased address; here the bet id
                // comes from the route segment rather than a query value.
                return Ok(_housesRepository.getBet(betId, _walletsRepository.getWallet(null, false).address.ToLower()));
            }
            catch (Exception e)
            {
                _logger.LogError(1400, e.ToString());
                return StatusCode(500);
            }
        }

        #endregion
    }
}
