/*
 * Exposes the house endpoints of a JSON API over the house repository, using the wallet repository
 * only to identify the acting wallet. The getters return all houses, one house by address, or the
 * latest versions. The selection actions set, clear and read the repository's selected house,
 * which BetsController's filters and stats fall back to. The voting actions either send an up or
 * down vote with the wallet loaded by getWallet(null, true), or ask, by wallet address, whether
 * such a vote is open. Each action turns any exception into a logged 500 and returns no error
 * detail.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Repositories;
using Models;
using Models.ViewModels;

namespace Galdevex.Controllers
{
    /// <summary>
    /// Responses are JSON, and each action carries its own api/Houses/... route.
    /// </summary>
    [Produces("application/json")]

    public class HousesController : Controller
    {
        private readonly IHousesRepository _housesRepository;
        private readonly IWalletsRepository _walletsRepository;

        /// <summary>
        /// Each catch here logs the full exception text under event id 1300, distinct from the 1400
        /// logged by BetsController.
        /// </summary>
        private readonly ILogger _logger;

        public HousesController(IHousesRepository housesRepository, IWalletsRepository walletsRepository, ILogger<OraclesController> logger)
        {
            _housesRepository = housesRepository;
            _walletsRepository = walletsRepository;
            _logger = logger;
        }

        #region getters  

        [Route("api/[controller]")]
        [HttpGet]
        [ProducesResponseType(typeof(List<HouseData>), 200)]
        public IActionResult getHousesRaw()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Served at the bare api/Houses route; it takes no arguments and forwards none.
                return Ok(_housesRepository.getHousesRaw());
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/getHouse")]
        [HttpGet]
        [ProducesResponseType(typeof(HouseData), 200)]
        public IActionResult getHouse(string address)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The address is passed exactly as sent, without the lower-casing the bet
                // endpoints apply; a missing address binds to null.
                return Ok(_housesRepository.getHouse(address));
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/getHousesLastVersion")]
        [HttpGet]
        [ProducesResponseType(typeof(List<HouseData>), 200)]
        public IActionResult getHousesLastVersion()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                return Ok(_housesRepository.getHousesLastVersion());
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        #endregion


        #region write functions  

        [Route("api/[controller]/selectHouse")]
        [HttpPost]
        [ProducesResponseType(typeof(HouseData), 200)]
        public IActionResult selectHouse(AddressInput addressInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Only addressInput.address is forwarded. Later calls to getSelectedHouse here and
                // in BetsController read the house the repository then reports as selected.
                return Ok(_housesRepository.selectHouse(addressInput.address));
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/unselectHouse")]
        [HttpPost]
        [ProducesResponseType(typeof(HouseData), 200)]
        public IActionResult unselectHouse()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Takes no input and returns the repository's HouseData result, the same type
                // selectHouse declares.
                return Ok(_housesRepository.unselectHouse());
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/getSelectedHouse")]
        [HttpGet]
        [ProducesResponseType(typeof(HouseData), 200)]
        public IActionResult getSelectedHouse()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                return Ok(_housesRepository.getSelectedHouse());
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/getSelectedHouseVersions")]
        [HttpGet]
        [ProducesResponseType(typeof(List<HouseData>), 200)]
        public IActionResult getSelectedHouseVersions()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The current selection is read first and then handed to getHouseVersions, so the
                // result follows whichever house is selected at that moment.
                return Ok(_housesRepository.getHouseVersions(_housesRepository.getSelectedHouse()));
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/getHouseVersions")]
        [HttpGet]
        [ProducesResponseType(typeof(List<HouseData>), 200)]
        public IActionResult getHouseVersions(string houseAddress)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Looks the house up by the raw address and then lists its versions; a failure in
                // either call ends in the 500 below.
                return Ok(_housesRepository.getHouseVersions(_housesRepository.getHouse(houseAddress)));
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/upVote")]
        [HttpPost]
        [ProducesResponseType(typeof(BlockchainTransaction), 200)]
        public IActionResult upVote(ExecuteTransactionInput executeTransactionInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // calcNetFeeOnly is forwarded unchanged. The wallet is loaded with true as the
                // second argument, as in BetsController's transaction actions.
                return Ok(_housesRepository.upVote(_walletsRepository.getWallet(null, true), executeTransactionInput.calcNetFeeOnly));
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/upVoteOpen")]
        [HttpPost]
        [ProducesResponseType(typeof(bool), 200)]
        public IActionResult upVoteOpen()
        {
            // There is no model-state check here because the action binds no parameters, and the
            // wallet address is passed without lower-casing.
            try
            {
                return Ok(_housesRepository.upVoteOpen(_walletsRepository.getWallet(null, false).address));
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/downVoteOpen")]
        [HttpPost]
        [ProducesResponseType(typeof(bool), 200)]
        public IActionResult downVoteOpen()
        {
            try
            {
                // Mirrors upVoteOpen for down votes and returns the repository's bool.
                return Ok(_housesRepository.downVoteOpen(_walletsRepository.getWallet(null, false).address));
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        [Route("api/[controller]/downVote")]
        [HttpPost]
        [ProducesResponseType(typeof(BlockchainTransaction), 200)]
        public IActionResult downVote(ExecuteTransactionInput executeTransactionInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Follows the same flow as upVote but calls downVote, again passing calcNetFeeOnly
                // through.
                return Ok(_housesRepository.downVote(_walletsRepository.getWallet(null, true), executeTransactionInput.calcNetFeeOnly));
            }
            catch (Exception e)
            {
                _logger.LogError(1300, e.ToString());
                return StatusCode(500);
            }
        }

        #endregion
    }
}
