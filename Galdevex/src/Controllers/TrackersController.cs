/*
 * Serves whitelisted trackers as JSON, either all of them or one looked up by address. Both
 * actions check ModelState and call the trackers repository inside a try block. On any exception
 * they log the error under TRACKERS and answer a bare 500 with no body.
 */
using Models;
using Repositories;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace Galdevex.Controllers
{
    [Produces("application/json")]
    public class TrackersController : Controller
    {
        private readonly ITrackersRepository _trackersRepository;
        private readonly IWalletsRepository _walletsRepository;
        private readonly ILogger _logger;

        public TrackersController(ITrackersRepository trackersRepository, IWalletsRepository walletsRepository, ILogger<TrackersController> logger)
        {
            _trackersRepository = trackersRepository;
            _walletsRepository = walletsRepository;
            _logger = logger;
        }

        /// <summary>
        /// Returns a list of whitelisted trackers
        /// </summary>
        /// <returns></returns>
        [HttpGet("api/[controller]")]
        [ProducesResponseType(typeof(List<TrackerData>), 200)]
        public IActionResult getTrackers()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The repository's list is returned as is, with no filtering by house or oracle
                // here.
                return Ok(_trackersRepository.getTrackers());
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.TRACKERS, x.ToString());
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns an tracker based on address
        /// </summary>
        /// <returns></returns>
        [HttpGet("api/[controller]/getTracker")]
        [ProducesResponseType(typeof(TrackerData), 200)]
        public IActionResult getTracker(string address)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The address is passed on as given, with no case change, unlike the lower-cased
                // wallet address used for event filtering. If the repository returns null,
                // Ok(null) goes out as 204 No Content.
                return Ok(_trackersRepository.getTracker(address));
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.TRACKERS, x.ToString());
                return StatusCode(500);
            }
        }
    }
}
