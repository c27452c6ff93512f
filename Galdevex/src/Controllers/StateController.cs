/*
 * Exposes stored application state, the gas price multiplier and fixed reference data (countries,
 * oracle categories and the build version) as JSON. Key-value state and the multiplier go through
 * the state repository. Countries come from Constants, categories are built from the
 * OracleCategory enum, and the version is read from assembly metadata. Each action catches any
 * exception, logs it under STATE (the categories action under the raw id 4000) and answers a bare
 * 500. The two gas multiplier actions skip the ModelState check that the others make.
 */
using Framework;
using Models;
using Models.Enums;
using Models.ViewModels;
using Repositories;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Galdevex.Controllers
{
    [Produces("application/json")]
    public class StateController : Controller
    {
        /// <summary>
        /// Backs the key-value state and the gas multiplier; the countries, categories and version
        /// actions don't touch it.
        /// </summary>
        private readonly IStateRepository _stateRepository;
        private readonly ILogger _logger;

        public StateController(IStateRepository stateRepository, ILogger<StateController> logger)
        {
            _stateRepository = stateRepository;
            _logger = logger;
        }

        /// <summary>
        /// Gets the percentage of a gas price multiplier.
        /// This is an adjustable buffer for calcuating gas pricing.
        /// Production should be set to at least 0.
        /// But needs to accomodate changes in gas along network conditions (1.5).
        /// </summary>
        /// <returns>Gas Price Multipler in Percentage</returns>
        [HttpGet("api/[controller]/getGasPriceMultiplier")]
        [ProducesResponseType(typeof(object), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult getGasPriceMultiplier()
        {   
            try
            {
                return Ok(_stateRepository.getGasPriceMultiplier());
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.STATE, x.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Sets the percentage of a gas price multiplier.
        /// This is an adjustable buffer for calcuating gas pricing.
        /// Production should be set to at least 0.
        /// But needs to accomodate changes in gas along network conditions (1.5).
        /// </summary>
        /// <returns>Gas Price Multipler in Percentage</returns>
        [HttpPut("api/[controller]/setGasPriceMultiplier")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult setGasPriceMultiplier(decimal newGasPriceMultiplier)
        {
            try
            {
                // There is no ModelState check, so the repository is called even when the value
                // failed to bind. In that case the parameter holds 0.
                return Ok(_stateRepository.setGasPriceMultiplier(newGasPriceMultiplier));
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.STATE, x.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Gets state for a value specified by key
        /// </summary>
        /// <param name="key">State value key</param>
        /// <returns></returns>
        [HttpGet("api/[controller]/getStateForKey/{key}")]
        [ProducesResponseType(typeof(object), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult getStateForKey(string key)
        {
            // The key comes from a route segment, so a request without one doesn't match this
            // action at all.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The stored value is a JSON string. It is parsed below so that the client gets a
                // JSON value rather than a quoted string.
                string response = _stateRepository.getStateForKey(key);

                _logger.LogInformation(LoggingEvents.STATE, "Requested value for key " + key);

                // For example, a stored 42 comes back as the number 42 and a stored {"a":1} as
                // that object. A null or non-JSON string throws here and answers 500, after the
                // info line above has already been logged.
                return Ok(JsonConvert.DeserializeObject(response));
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.STATE, x.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Sets state for a key, with a value, and an OPTIONAL timeout, and changeType
        /// </summary>
        /// <returns></returns>
        [HttpPut("api/[controller]/setStateForKey")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult setState(StateStorage state)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // TryValidateModel runs the validation rules of StateStorage and records any
                // errors in ModelState. Every failure gets the same fixed message, whichever
                // member was at fault.
                if (!TryValidateModel(state))
                {
                    _logger.LogWarning(LoggingEvents.STATE, "Key,Value required");

                    return BadRequest("Key,Value required");
                }

                // The info line is written only after setState returns, so a failed save is logged
                // only as an error.
                _stateRepository.setState(state);

                _logger.LogInformation(LoggingEvents.STATE, "Saved state for key " + state.key);

                return Ok();
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.STATE, x.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Gets all state values
        /// </summary>
        [HttpGet("api/[controller]/getAll")]
        [ProducesResponseType(typeof(List<StateStorage>), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult getAll()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                List<StateStorage> response = _stateRepository.getAll();

                _logger.LogInformation(LoggingEvents.STATE, "Requested all stored states values");

                return Ok(response);
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.STATE, x.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Gets all supported countries
        /// </summary>
        [HttpGet("api/[controller]/getCountries")]
        [ProducesResponseType(typeof(List<Country>), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult getCountries()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Returns the shared Constants.Countries list itself; nothing is copied or read
                // from storage.
                List<Country> response = Constants.Countries;

                _logger.LogInformation(LoggingEvents.STATE, "Requested all supported countries");

                return Ok(response);
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.STATE, x.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Gets all supported categories
        /// </summary>
        [HttpGet("api/[controller]/getCategories")]
        [ProducesResponseType(typeof(List<OracleCategoryViewModel>), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult getCategories()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Each OracleCategory member becomes one entry, in the order Enum.GetValues
                // returns them. For example, a member named X with value 2 yields id 2, category
                // "X", and the displayName that GetDisplayName gives. Cast<int> unboxes each
                // value, which holds while the enum's underlying type is int.
                List<OracleCategoryViewModel> response = Enum.GetValues(typeof(OracleCategory)).Cast<int>().Select(x => new OracleCategoryViewModel() { id = x, category = ((OracleCategory)x).ToString(), displayName = ((OracleCategory)x).GetDisplayName() }).ToList();

                _logger.LogInformation(4000, "Requested all supported categories");

                return Ok(response);
            }
            catch (System.Exception x)
            {
                _logger.LogError(4000, x.ToString());

                return StatusCode(500);
            }
        }

        /// <summary>
        /// Gets the actual build version of this API
        /// </summary>
        [HttpGet("api/[controller]/getVersion")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult getVersion()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // Reads the informational version stamped on the assembly that holds this
                // controller. If the attribute is absent, GetCustomAttribute returns null, the
                // property access throws, and the client gets 500.
                string response = this.GetType().Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

                return Ok(response);
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.STATE, x.ToString());

                return StatusCode(500);
            }
        }
    }
}
