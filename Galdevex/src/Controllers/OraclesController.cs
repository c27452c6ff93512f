/*
 * Serves oracle data as JSON over HTTP GET: the whitelisted oracles, one oracle by address, single
 * events, and lists of subcategories, countries, categories and filtered events. Each action
 * checks ModelState and calls the oracles repository inside a try block. On any exception it logs
 * the error under ORACLE_FILTER and answers a bare 500 with no body. The subcategory, country and
 * category lists are scoped to the oracle that the houses repository reports as selected. Event
 * filtering reads the selected house for both its oracle and its address, and adds the current
 * wallet's address.
 */
using System;
using System.Collections.Generic;
using Models;
using Models.Enums;
using Models.ViewModels;
using Repositories;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Galdevex.Controllers
{
    [Produces("application/json")]
    public class OraclesController : Controller
    {
        private readonly IOraclesRepository _oraclesRepository;
        /// <summary>
        /// Supplies the selected house or its oracle. Only the list and filter actions consult it;
        /// getOracles, getOracle and getEvent go to the oracles repository directly.
        /// </summary>
        private readonly IHousesRepository _housesRepository;
        /// <summary>
        /// Used here only by filterEvents, to read the current wallet's address.
        /// </summary>
        private readonly IWalletsRepository _walletsRepository;
        private readonly ILogger _logger;

        public OraclesController(IOraclesRepository oraclesRepository, IHousesRepository housesRepository, IWalletsRepository walletsRepository, ILogger<OraclesController> logger)
        {
            _oraclesRepository = oraclesRepository;
            _housesRepository = housesRepository;
            _walletsRepository = walletsRepository;
            _logger = logger;
        }

        /// <summary>
        /// Returns a list of whitelisted oracles
        /// </summary>
        /// <returns></returns>
        [HttpGet("api/[controller]")]
        [ProducesResponseType(typeof(List<OracleData>), 200)]
        public IActionResult getOracles()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                return Ok(_oraclesRepository.getOracles());
            }
            catch (System.Exception x)
            {
                // The full exception, stack trace included, goes only to the log. The client sees
                // status 500 and no message, unlike the network actions, which send the exception
                // message.
                _logger.LogError(LoggingEvents.ORACLE_FILTER, x.ToString());
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns an oracle based on address
        /// </summary>
        /// <returns></returns>
        [HttpGet("api/[controller]/getOracle")]
        [ProducesResponseType(typeof(OracleData), 200)]
        public IActionResult getOracle(string address)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // If no oracle matches the address and the repository returns null, the default
                // formatters turn Ok(null) into 204 No Content rather than 200.
                return Ok(_oraclesRepository.getOracle(address));
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.ORACLE_FILTER, x.ToString());
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns a list of whitelisted subcategories on an oracle
        /// </summary>
        /// <returns></returns>
        [HttpGet("api/[controller]/subCategories")]
        [ProducesResponseType(typeof(List<OracleSubcategory>), 200)]
        public IActionResult getOracleSubcategories(List<OracleCategory> categories, List<string> countries)
        {
            // The lists bind from repeated query keys such as ?categories=A&categories=B. A
            // category value that doesn't bind to OracleCategory marks ModelState invalid, so this
            // returns 400 before either repository is called.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // getSelectedOracleByHouse runs first, so a failure to resolve the selected oracle
                // also ends in the 500 branch below.
                return Ok(_oraclesRepository.getOracleSubCategories(_housesRepository.getSelectedOracleByHouse(), categories, countries));
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.ORACLE_FILTER, x.ToString());
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Gets a list of all oracle countries
        /// </summary>
        /// <returns></returns>
        [HttpGet("api/[controller]/countries")]
        [ProducesResponseType(typeof(List<Country>), 200)]
        public IActionResult getOracleCountries()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                return Ok(_oraclesRepository.getOracleCountries(_housesRepository.getSelectedOracleByHouse()));
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.ORACLE_FILTER, x.ToString());
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Gets a list of all oracle categories
        /// </summary>
        /// <returns></returns>
        [HttpGet("api/[controller]/categories")]
        [ProducesResponseType(typeof(List<string>), 200)]
        public IActionResult getOracleCategories()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                return Ok(_oraclesRepository.getOracleCategories(_housesRepository.getSelectedOracleByHouse()));
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.ORACLE_FILTER, x.ToString());
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Gets an oracle event based on an oracle event Id
        /// </summary>
        /// <param name="eventId">Oracle event id</param>
        /// <returns>OracleEvent details</returns>
        [HttpGet("api/[controller]/Event/{eventId}")]
        [ProducesResponseType(typeof(OracleEvent), 200)]
        public IActionResult getEvent(uint eventId)
        {
            // A route value that can't bind to uint, such as Event/abc or Event/-1, leaves
            // ModelState invalid. It gets 400 here rather than reaching the repository.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                return Ok(_oraclesRepository.getEvent(eventId));
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.ORACLE_FILTER, x.ToString());
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Gets a list of all oracle events
        /// </summary>
        /// <returns>A list of all oracle Events</returns>
        [HttpGet("api/[controller]/filterEvents")]
        [ProducesResponseType(typeof(List<OracleEvent>), 200)]
        public IActionResult filterEvents(List<ulong> eventIds, string matchText, DateTime? fromDate, DateTime? toDate, List<ulong> subCategories, List<OracleCategory> categories, List<string> countries, bool? hasBet, EventsFilter eventsFilter = EventsFilter.All)
        {
            // fromDate, toDate and hasBet are null when absent from the query, and they are passed
            // on as null.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The house is read once, so the oracle and the house address passed below come
                // from the same HouseData object.
                HouseData house = _housesRepository.getSelectedHouse();
                // The wallet address is passed in lower case. If getWallet(null, false) returns no
                // wallet or no address, this line throws and the request gets 500. eventsFilter is
                // All when the caller leaves it out.
                return Ok(_oraclesRepository.filterEvents(eventIds, matchText, fromDate, toDate,
                                                    subCategories, categories, countries,
                                                    house.oracle, eventsFilter, hasBet,
                                                    _walletsRepository.getWallet(null, false).address.ToLower(),
                                                    house.address, true));
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.ORACLE_FILTER, x.ToString());
                return StatusCode(500);
            }
        }
    }
}
