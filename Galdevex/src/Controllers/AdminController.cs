/*
 * Serves the administrative HTTP API by passing each request to IAdminRepository and turning the
 * outcome into a status code. Actions that change contracts also fetch a wallet with
 * getWallet(null, true). The oracle-facing ones read the oracle of the house that
 * getSelectedHouse() returns, and both lookups run again on every request instead of being cached.
 * An action that binds a body answers an invalid model with 400 before doing anything else.
 * Otherwise the repository call runs inside a try block: a returned value becomes 200, and any
 * exception is logged under a LoggingEvents id and answered with a bare 500.
 */
using Models;
using Models.ViewModels;
using Repositories;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Numerics;

namespace Galdevex.Controllers
{
    /// <summary>
    /// Limits ObjectResult output to JSON, so a string passed to Ok, such as a returned hash or
    /// transaction value, is written as a quoted JSON string rather than plain text. The class
    /// carries no [ApiController] attribute, so invalid models are not rejected automatically,
    /// which is why each action that binds a body tests ModelState itself.
    /// </summary>
    [Produces("application/json")]
    public class AdminController : Controller
    {
        /// <summary>
        /// Does the real work of every action here; each action makes exactly one call on it, and
        /// that call's return value or exception decides the response.
        /// </summary>
        private readonly IAdminRepository _adminRepository;
        /// <summary>
        /// Queried again inside each contract-changing action, always as getWallet(null, true). Its
        /// result is handed straight to the admin repository and is never inspected by this
        /// controller.
        /// </summary>
        private readonly IWalletsRepository _walletsRepository;
        /// <summary>
        /// Used only to read getSelectedHouse().oracle. That value goes to the seven sync actions
        /// and to addUpcomingEvent, setEventOutcome and setOracleSubcategory.
        /// </summary>
        private readonly IHousesRepository _housesRepository;
        /// <summary>
        /// Writes a LogInformation entry after some successful calls. On every failure it writes a
        /// LogError with the full exception text, tagged with a LoggingEvents id that varies by
        /// action.
        /// </summary>
        private readonly ILogger<AdminController> _logger;

        /// <summary>
        /// Filled by dependency injection. The controller holds no other state, so nothing carries
        /// over between requests except what the repositories themselves keep.
        /// </summary>
        public AdminController(
            IAdminRepository adminRepository,
            IWalletsRepository walletsRepository,
            IHousesRepository housesRepository,
            ILogger<AdminController> logger
            )
        {
            _adminRepository = adminRepository;
            _walletsRepository = walletsRepository;
            _housesRepository = housesRepository;
            _logger = logger;
        }

        #region UTILS API

        /// <summary>
        /// With the [controller] token replaced by Admin, the route resolves to POST
        /// api/AdminUtils/smartContractHash. No wallet or house is passed, so this action does not
        /// depend on a house being selected.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Utils" })]
        [HttpPost]
        [Route("api/[controller]Utils/smartContractHash")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void),500)]
        public IActionResult smartContractHash([FromBody] IsAcceptedSmartContractInput isAcceptedSmartContractInput)
        {
            // Without [ApiController], a body that fails binding or data-annotation validation
            // still reaches the action. Returning BadRequest(ModelState) sends 400 with the
            // per-field errors, and the repository is never called.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Only smartContractAddress is taken from the input and forwarded; nothing else on
                // IsAcceptedSmartContractInput is read by this action.
                string hashValue = _adminRepository.smartContractHash(isAcceptedSmartContractInput.smartContractAddress);

                // Written only after the repository call returns, so a throwing call leaves just
                // the error entry from the catch.
                _logger.LogInformation(LoggingEvents.Admin, "Smart contract hash value");

                // The hash string is returned unchanged as the 200 body, serialised as a JSON
                // string because of the class-level Produces attribute.
                return Ok(hashValue);
            }
            catch (Exception ex)
            {
                // ex.ToString() includes the message, the stack trace and any inner exceptions.
                // The log is the only place this detail goes, because the client receives none of
                // it.
                _logger.LogError(LoggingEvents.Admin, ex.ToString());

                // StatusCode(500) produces an empty body, which matches the void type declared for
                // 500 above.
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Binds the same IsAcceptedSmartContractInput as smartContractHash, so both endpoints
        /// accept one body shape. The route resolves to POST
        /// api/AdminUtils/isAcceptedSmartContract.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Utils" })]
        [HttpPost]
        [Route("api/[controller]Utils/isAcceptedSmartContract")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult isAcceptedSmartContract([FromBody] IsAcceptedSmartContractInput isAcceptedSmartContractInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The bool is returned as it comes back, so false is still a 200. Only an
                // exception leads to the 500 path.
                bool res = _adminRepository.isAcceptedSmartContract(isAcceptedSmartContractInput.smartContractAddress);

                _logger.LogInformation(LoggingEvents.Admin, "Check for smart contract acceptance");

                return Ok(res);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Admin, ex.ToString());

                return StatusCode(500);
            }
        }

        #endregion

        #region ORACLE SERVICE API
        /// <summary>
        /// The seven sync actions below take no body, so they have no ModelState check. Each pairs
        /// the selected house's oracle with the wallet and hands both to the repository method of
        /// the same name. The route prefix becomes api/AdminOracle, which these actions share with
        /// the oracle contract actions further down, so route names must stay distinct across both
        /// regions.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Internal Oracle Service" })]
        [HttpPost]
        [Route("api/[controller]Oracle/syncEventsFromfootball_datadotorg")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult syncEventsFromfootball_datadotorg()
        {
            try
            {
                // Arguments are evaluated left to right, so getSelectedHouse() runs before
                // getWallet. If it yields null, reading .oracle throws and the catch takes over.
                // Wait() blocks the request until the returned task finishes, and a faulted task
                // is rethrown as an AggregateException that the catch logs in full.
                _adminRepository.syncEventsFromfootball_datadotorg(_housesRepository.getSelectedHouse().oracle, _walletsRepository.getWallet(null, true)).Wait();


                // Reached only after the task has completed without fault. No success entry is
                // logged, unlike the utility actions.
                return Ok();
            }
            catch (Exception ex)
            {
                // Tagged with the Oracle event id, which lets failures of the sync actions be told
                // apart from Admin-tagged ones in the log.
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same flow as the football_datadotorg event sync; only the repository method differs. The
        /// route resolves to POST api/AdminOracle/syncEventsFromsofascore.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Internal Oracle Service" })]
        [HttpPost]
        [Route("api/[controller]Oracle/syncEventsFromsofascore")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult syncEventsFromsofascore()
        {
            try
            {
                // Because of Wait(), the HTTP response is not sent until the whole sync has
                // finished.
                _adminRepository.syncEventsFromsofascore(_housesRepository.getSelectedHouse().oracle, _walletsRepository.getWallet(null, true)).Wait();


                return Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        [SwaggerOperation(Tags = new[] { "Admin Internal Oracle Service" })]
        [HttpPost]
        [Route("api/[controller]Oracle/syncSubcategoriesFromfootball_datadotorg")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult syncSubcategoriesFromfootball_datadotorg()
        {
            try
            {
                // No Wait() follows this call, so the 200 is sent as soon as the method itself
                // returns.
                _adminRepository.syncSubcategoriesFromfootball_datadotorg(_housesRepository.getSelectedHouse().oracle, _walletsRepository.getWallet(null, true));


                return Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        [SwaggerOperation(Tags = new[] { "Admin Internal Oracle Service" })]
        [HttpPost]
        [Route("api/[controller]Oracle/syncSubcategoriesFromsofascore")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult syncSubcategoriesFromsofascore()
        {
            try
            {
                // Same shape as the football_datadotorg subcategory sync; the repository method is
                // the only difference.
                _adminRepository.syncSubcategoriesFromsofascore(_housesRepository.getSelectedHouse().oracle, _walletsRepository.getWallet(null, true));


                return Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        [SwaggerOperation(Tags = new[] { "Admin Internal Oracle Service" })]
        [HttpPost]
        [Route("api/[controller]Oracle/syncInternalSubcategories")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult syncInternalSubcategories()
        {
            try
            {
                // Gets the same oracle and wallet pair as the other syncs. Like the two
                // subcategory syncs, it is called without Wait().
                _adminRepository.syncInternalSubcategories(_housesRepository.getSelectedHouse().oracle, _walletsRepository.getWallet(null, true));


                return Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        [SwaggerOperation(Tags = new[] { "Admin Internal Oracle Service" })]
        [HttpPost]
        [Route("api/[controller]Oracle/syncEventResultsFromfootball_datadotorg")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult syncEventResultsFromfootball_datadotorg()
        {
            try
            {
                // Result syncs block with Wait() like the event syncs, so a 200 here means the
                // returned task ran to completion.
                _adminRepository.syncEventResultsFromfootball_datadotorg(_housesRepository.getSelectedHouse().oracle, _walletsRepository.getWallet(null, true)).Wait();


                return Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        [SwaggerOperation(Tags = new[] { "Admin Internal Oracle Service" })]
        [HttpPost]
        [Route("api/[controller]Oracle/syncEventResultsFromsofascore")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult syncEventResultsFromsofascore()
        {
            try
            {
                // Counterpart of the previous action for the sofascore source. An exception from
                // the lookups, the call or the waited task ends in the Oracle-tagged error entry
                // and a 500.
                _adminRepository.syncEventResultsFromsofascore(_housesRepository.getSelectedHouse().oracle, _walletsRepository.getWallet(null, true)).Wait();


                return Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }
        #endregion
        #region TRACKER API
        /// <summary>
        /// Resolves to PUT api/AdminTracker/deployTracker. The whole DeployTrackerInput goes to the
        /// repository together with the wallet, and the string it returns becomes the 200 body.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Trackers" })]
        [HttpPut]
        [Route("api/[controller]Tracker/deployTracker")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult deployTracker([FromBody] DeployTrackerInput deployTrackerInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The returned string is passed to the client unchanged; this controller neither
                // parses nor stores it.
                string tx = _adminRepository.deployTracker(deployTrackerInput, _walletsRepository.getWallet(null, true));
                          

                // Written only once deployTracker has returned, so this entry in the log marks a
                // call that did not throw.
                _logger.LogInformation(LoggingEvents.Admin, "Deployed new Tracker contract");

                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Admin, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Binds UpdateNamesInput, the same body type as updateOracleNames, but sends it to the
        /// tracker-specific repository method.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Trackers" })]
        [HttpPost]
        [Route("api/[controller]Tracker/updateTrackerNames")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult updateTrackerNames([FromBody] UpdateNamesInput updateNames)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Only the input and wallet are passed. No selected-house oracle is involved in
                // tracker updates.
                string tx = _adminRepository.updateTrackerNames(updateNames, _walletsRepository.getWallet(null, true));


                _logger.LogInformation(LoggingEvents.Admin, "Update Tracker's names");
                return Ok(tx);
            }
            catch (Exception ex)
            {
                // Failures here are tagged LoggingEvents.House, unlike deployTracker's Admin tag,
                // so they appear among house events when the log is filtered.
                _logger.LogError(LoggingEvents.House, ex.ToString());

                return StatusCode(500);
            }
        }
        /// <summary>
        /// Returns the repository result directly inside Ok, with no success entry. The logger is
        /// used only in the catch.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Trackers" })]
        [HttpPost]
        [Route("api/[controller]Tracker/addEditTrackerHouse")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult addEditTrackerHouse([FromBody] UpdateHouseOnTrackerInput updateHouseOnTrackerInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Whatever addEditTrackerHouse returns is serialised as the 200 body.
                // UpdateHouseOnTrackerInput is forwarded whole, along with the wallet.
                return Ok(_adminRepository.addEditTrackerHouse(updateHouseOnTrackerInput, _walletsRepository.getWallet(null, true)));
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.House, ex.ToString());

                return StatusCode(500);
            }
        }
        #endregion
        #region ORACLE API

        /// <summary>
        /// Resolves to PUT api/AdminOracle/deployOracle. It shares the api/AdminOracle prefix with
        /// the sync actions above.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Oracles" })]
        [HttpPut]
        [Route("api/[controller]Oracle/deployOracle")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult deployOracle([FromBody] DeployOracleInput deployOracleInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Only the input and wallet go with this call; unlike addUpcomingEvent, no
                // selected-house oracle is passed.
                string tx = _adminRepository.deployOracle(deployOracleInput, _walletsRepository.getWallet(null, true));              

                _logger.LogInformation(LoggingEvents.Admin, "Deployed new Oracle contract");

                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Admin, ex.ToString());

                return StatusCode(500);
            }
        }         

        /// <summary>
        /// Same body type as updateTrackerNames. The route resolves to POST
        /// api/AdminOracle/updateOracleNames.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Oracles" })]
        [HttpPost]
        [Route("api/[controller]Oracle/updateOracleNames")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult updateOracleNames([FromBody] UpdateNamesInput updateNames)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The repository string becomes the 200 body. Success is tagged Admin in the log,
                // while a failure is tagged Oracle.
                string tx = _adminRepository.updateOracleNames(updateNames, _walletsRepository.getWallet(null, true));


                _logger.LogInformation(LoggingEvents.Admin, "Update Oracle's names");
                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Resolves to PUT api/AdminOracle/addUpcomingEvent. Besides the input and wallet, the
        /// selected house's oracle is passed last, so the oracle used depends on which house
        /// getSelectedHouse() reports when the request runs.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Oracles" })]
        [HttpPut]
        [Route("api/[controller]Oracle/addUpcomingEvent")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult addUpcomingEvent([FromBody] AddUpcomingEventInput addUpcomingEventInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Evaluation order is the input, then getWallet, then getSelectedHouse(). If the
                // house lookup throws, the wallet has already been fetched but nothing has reached
                // the admin repository.
                string tx = _adminRepository.addUpcomingEvent(addUpcomingEventInput, _walletsRepository.getWallet(null, true), _housesRepository.getSelectedHouse().oracle);

                _logger.LogInformation(LoggingEvents.Admin, "Added new Upcoming Event");

                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Unlike addUpcomingEvent, no oracle is read from the selected house; only the input and
        /// wallet are passed.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Oracles" })]
        [HttpPut]
        [Route("api/[controller]Oracle/addUpcomingEventOutput")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult addUpcomingEventOutput([FromBody] AddUpcomingEventOutputInput addUpcomingEventOutputInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The returned string is sent as the 200 body, and the success entry is tagged
                // Oracle rather than Admin.
                string tx = _adminRepository.addUpcomingEventOutput(addUpcomingEventOutputInput, _walletsRepository.getWallet(null, true));

                _logger.LogInformation(LoggingEvents.Oracle, "Added a new output to Upcoming Event");

                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Changes to an existing event go over POST, while additions in this region use PUT.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Oracles" })]
        [HttpPost]
        [Route("api/[controller]Oracle/updateUpcomingEvent")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult updateUpcomingEvent([FromBody] UpdateUpcomingEventInput updateUpcomingEventInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Forwards the whole UpdateUpcomingEventInput with the wallet. The success entry
                // is written only after the call returns.
                string tx = _adminRepository.updateUpcomingEvent(updateUpcomingEventInput, _walletsRepository.getWallet(null, true));


                _logger.LogInformation(LoggingEvents.Oracle, "Oracle Event updated");
                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Resolves to POST api/AdminOracle/cancelUpcomingEvent. It follows the same validate,
        /// call, log and return sequence with no oracle argument.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Oracles" })]
        [HttpPost]
        [Route("api/[controller]Oracle/cancelUpcomingEvent")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult cancelUpcomingEvent([FromBody] CancelUpcomingEventInput cancelUpcomingEventInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The repository string is returned unchanged. Any exception skips the success
                // entry and yields 500.
                string tx = _adminRepository.cancelUpcomingEvent(cancelUpcomingEventInput, _walletsRepository.getWallet(null, true));


                _logger.LogInformation(LoggingEvents.Oracle, "Oracle Event cancelled");
                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Resolves to POST api/AdminOracle/freezeEventOutcome. The success entry describes the
        /// change as a freeze-time update.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Oracles" })]
        [HttpPost]
        [Route("api/[controller]Oracle/freezeEventOutcome")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult freezeEventOutcome([FromBody] FreezeEventOutcomeInput freezeEventOutcomeInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Only the input and wallet are passed; the selected house is not consulted.
                string tx = _adminRepository.freezeEventOutcome(freezeEventOutcomeInput, _walletsRepository.getWallet(null, true));


                _logger.LogInformation(LoggingEvents.Oracle, "Oracle Event freeze time updated");
                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// One of three oracle actions that also pass the selected house's oracle, alongside
        /// addUpcomingEvent and setOracleSubcategory.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Oracles" })]
        [HttpPost]
        [Route("api/[controller]Oracle/setEventOutcome")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult setEventOutcome([FromBody] SetEventOutcomeInput setEventOutcomeInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Argument order is the input, the wallet, then the oracle, the same order
                // addUpcomingEvent and setOracleSubcategory use.
                string tx = _adminRepository.setEventOutcome(setEventOutcomeInput, _walletsRepository.getWallet(null, true), _housesRepository.getSelectedHouse().oracle);


                _logger.LogInformation(LoggingEvents.Oracle, "Oracle Event outcome set");
                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }


        /// <summary>
        /// Resolves to PUT api/AdminOracle/setOracleSubcategory, following the PUT-for-additions
        /// pattern of this region.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Oracles" })]
        [HttpPut]
        [Route("api/[controller]Oracle/setOracleSubcategory")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult setOracleSubcategory([FromBody] SetOracleSubcategoryInput setOracleSubcategoryInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Passes the selected house's oracle as the third argument, after the input and
                // wallet.
                string tx = _adminRepository.setOracleSubcategory(setOracleSubcategoryInput, _walletsRepository.getWallet(null, true), _housesRepository.getSelectedHouse().oracle);


                _logger.LogInformation(LoggingEvents.Oracle, "Oracle's subcategory added");
                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Resolves to POST api/AdminOracle/hideOracleSubcategory.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Admin Oracles" })]
        [HttpPost]
        [Route("api/[controller]Oracle/hideOracleSubcategory")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult hideOracleSubcategory([FromBody] HideOracleSubcategoryInput hideOracleSubcategoryInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The repository method called here is hideSubcategory, and it takes no oracle
                // argument, unlike setOracleSubcategory.
                string tx = _adminRepository.hideSubcategory(hideOracleSubcategoryInput, _walletsRepository.getWallet(null, true));


                _logger.LogInformation(LoggingEvents.Oracle, "Oracle's subcategory is now hidden");
                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Oracle, ex.ToString());

                return StatusCode(500);
            }
        }


        #endregion

        
        #region HOUSE API
        /// <summary>
        /// Deploys a new House contract. Must be signed and sent by an admin account
        /// </summary>
        /// <param name="deployHouseInput">The House deployment parameters</param>
        /// <returns>Success</returns>
        /// <response code="200">Smart contract address</response>
        /// <response code="500">Internal server error</response>
        [SwaggerOperation(Tags = new[] { "Admin Houses" })]
        [HttpPut]
        [Route("api/[controller]House/deployHouse")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult deployHouse([FromBody] DeployHouseInput deployHouseInput)
        {
            // The same ModelState guard as the other actions, so an invalid DeployHouseInput never
            // reaches the repository.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Only the input and wallet are passed; this action does not consult the selected
                // house.
                string tx = _adminRepository.deployHouse(deployHouseInput, _walletsRepository.getWallet(null, true));
                

                _logger.LogInformation(LoggingEvents.Admin, "Deployed new Oracle contract");

                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.Admin, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Updates House contract properties like Dealer Withdrawal Address and Wager Multiplier
        /// </summary>
        /// <param name="updateHousePropertiesInput">The House properties to update</param>
        /// <returns>Success</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal server error</response>
        [SwaggerOperation(Tags = new[] { "Admin Houses" })]
        [HttpPost]
        [Route("api/[controller]House/updateHouseProperties")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult updateHouseProperties([FromBody] UpdateHousePropertiesInput updateHousePropertiesInput)
        {
            // Resolves to POST api/AdminHouse/updateHouseProperties.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The repository result goes directly into Ok, so no success entry is written.
                return Ok(_adminRepository.updateHouseProperties(updateHousePropertiesInput, _walletsRepository.getWallet(null, true)));
            }
            catch (Exception ex)
            {
                // From here through unLinkNewHouse, every failure is tagged LoggingEvents.DapBack,
                // whereas deployHouse uses Admin.
                _logger.LogError(LoggingEvents.DapBack, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Updates House contract time constants
        /// </summary>
        /// <param name="updateHouseTimeConstantsInput">The House time constants</param>
        /// <returns>Success</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal server error</response>
        [SwaggerOperation(Tags = new[] { "Admin Houses" })]
        [HttpPost]
        [Route("api/[controller]House/setHouseTimeConstants")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult setHouseTimeConstants([FromBody] UpdateHouseTimeConstantsInput updateHouseTimeConstantsInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // After deployHouse, this is the only house action that logs a success entry,
                // tagged Oracle, before returning the string.
                string tx = _adminRepository.setHouseTimeConstants(updateHouseTimeConstantsInput, _walletsRepository.getWallet(null, true));


                _logger.LogInformation(LoggingEvents.Oracle, "Update House time constants");
                return Ok(tx);
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.DapBack, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Changes the oracle used by the House contract
        /// </summary>
        /// <param name="changeHouseOracleInput">The new oracle for the House</param>
        /// <returns>Success</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal server error</response>
        [SwaggerOperation(Tags = new[] { "Admin Houses" })]
        [HttpPost]
        [Route("api/[controller]House/changeHouseOracle")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult changeHouseOracle([FromBody] ChangeHouseOracleInput changeHouseOracleInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The new oracle comes from the input; this action does not read the selected
                // house's current oracle.
                return Ok(_adminRepository.changeHouseOracle(changeHouseOracleInput, _walletsRepository.getWallet(null, true)));
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.DapBack, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Changes the House edge
        /// </summary>
        /// <param name="changeHouseEdgeInput">The new House edge</param>
        /// <returns>Success</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal server error</response>
        [SwaggerOperation(Tags = new[] { "Admin Houses" })]
        [HttpPost]
        [Route("api/[controller]House/changeHouseEdge")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult changeHouseEdge([FromBody] ChangeHouseEdgeInput changeHouseEdgeInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Returned directly with no success entry, so a 200 means only that
                // changeHouseEdge returned without throwing.
                return Ok(_adminRepository.changeHouseEdge(changeHouseEdgeInput, _walletsRepository.getWallet(null, true)));
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.DapBack, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Allows new bets on the House
        /// </summary>
        /// <param name="setHouseShortMessageInput">The House short message</param>
        /// <returns>Success</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal server error</response>
        [SwaggerOperation(Tags = new[] { "Admin Houses" })]
        [HttpPost]
        [Route("api/[controller]House/startNewBets")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult startNewBets([FromBody] SetHouseShortMessageInput setHouseShortMessageInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // startNewBets, stopNewBets and updateShortMessage all bind
                // SetHouseShortMessageInput. One body shape drives three different repository
                // calls, and the route alone decides which one runs.
                return Ok(_adminRepository.startNewBets(setHouseShortMessageInput, _walletsRepository.getWallet(null, true)));
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.DapBack, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Stops new bets on the House
        /// </summary>
        /// <param name="setHouseShortMessageInput">The House short message</param>
        /// <returns>Success</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal server error</response>
        [SwaggerOperation(Tags = new[] { "Admin Houses" })]
        [HttpPost]
        [Route("api/[controller]House/stopNewBets")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult stopNewBets([FromBody] SetHouseShortMessageInput setHouseShortMessageInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Same input type and wallet as startNewBets; only the repository method differs.
                return Ok(_adminRepository.stopNewBets(setHouseShortMessageInput, _walletsRepository.getWallet(null, true)));
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.DapBack, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Updates the House short message
        /// </summary>
        /// <param name="setHouseShortMessageInput">The House short message</param>
        /// <returns>Success</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal server error</response>
        [SwaggerOperation(Tags = new[] { "Admin Houses" })]
        [HttpPost]
        [Route("api/[controller]House/updateShortMessage")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult updateShortMessage([FromBody] SetHouseShortMessageInput setHouseShortMessageInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The result of updateShortMessage is returned directly, and a failure is tagged
                // DapBack.
                return Ok(_adminRepository.updateShortMessage(setHouseShortMessageInput, _walletsRepository.getWallet(null, true)));
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.DapBack, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Links a new smart contract to the dap house api
        /// </summary>
        /// <param name="smartContractAddresPassAddressInput">The House smart contract address</param>
        /// <returns>Success</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal server error | Link was unsuccesful</response>
        [SwaggerOperation(Tags = new[] { "Admin Houses" })]
        [HttpPost]
        [Route("api/[controller]House/linkToNewHouse")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult linkToNewHouse([FromBody] SmartContractAddressPassAddressInput smartContractAddresPassAddressInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // A 500 can come only from an exception thrown out of linkToNewHouse or the wallet
                // lookup. Any value returned, whatever it holds, is sent as a 200.
                return Ok(_adminRepository.linkToNewHouse(smartContractAddresPassAddressInput, _walletsRepository.getWallet(null, true)));
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.DapBack, ex.ToString());

                return StatusCode(500);
            }
        }
        #endregion
        #region BET API

        /// <summary>
        /// Cancels an existing bet, returning the bettor's Ether and closes the Bet. Must be signed and sent by an admin account
        /// </summary>
        /// <param name="cancelBetInput">The bet to cancel</param>
        /// <returns>Success</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal server error</response>
        [SwaggerOperation(Tags = new[] { "Admin Houses" })]
        [HttpPost]
        [Route("api/[controller]House/cancelBet")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult cancelBet([FromBody] CancelBetInput cancelBetInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Although this action sits in the bet region, its route lives under
                // api/AdminHouse and the Admin Houses tag. The whole CancelBetInput goes to the
                // repository with the wallet.
                return Ok(_adminRepository.cancelBet(cancelBetInput, _walletsRepository.getWallet(null, true)));
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.DapBack, ex.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Unlinks the existing smart contract
        /// </summary>
        /// <param name="addressInput">The House smart contract address</param>
        /// <returns>Success</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal server error</response>
        [SwaggerOperation(Tags = new[] { "Admin Houses" })]
        [HttpPost]
        [Route("api/[controller]House/unLinkNewHouse")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult unLinkNewHouse([FromBody] AddressInput addressInput)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Takes a plain AddressInput rather than the input type linkToNewHouse binds. Its
                // result is returned directly with no success entry.
                return Ok(_adminRepository.unLinkNewHouse(addressInput, _walletsRepository.getWallet(null, true)));
            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingEvents.DapBack, ex.ToString());

                return StatusCode(500);
            }
        }
        #endregion


       
    }
}
