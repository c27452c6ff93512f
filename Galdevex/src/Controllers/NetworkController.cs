using Models;
using Models.ViewModels;
using Repositories;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Galdevex.Controllers
{
    /// <summary>
    /// All actions here answer in JSON. Each one logs failures under the NETWORK event id and
    /// answers them with status 500, sending the exception message as the body.
    /// </summary>
    [Produces("application/json")]
    public class NetworkController : Controller
    {
        private readonly INetworkRepository _networkRepository;
        private readonly IWalletsRepository _walletsRepository;
        private readonly ILogger _logger;

        public NetworkController(INetworkRepository networkRepository, IWalletsRepository walletsRepository, ILogger<NetworkController> logger)
        {
            _networkRepository = networkRepository;
            _walletsRepository = walletsRepository;
            _logger = logger;
        }

        /// <summary>
        /// Switch to a new blockain network.
        /// This will terminate and restart the process.
        /// </summary>
        /// <param name="switchNetworkInput">Network to switch to</param>
        /// <returns>Information about the newly switched to network</returns>
        [HttpPost("api/[controller]/switchNetwork")]
        [ProducesResponseType(typeof(BlockchainNetwork), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult switchNetwork(SwitchNetworkInput switchNetworkInput)
        {
            // An invalid switchNetworkInput is answered with 400 before the repository is called,
            // so a bad request never starts a switch.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The success line is logged only after switchNetwork returns without throwing. An
                // unknown network changes nothing and answers null (204).
                BlockchainNetwork response = _networkRepository.switchNetwork(switchNetworkInput.network);

                _logger.LogInformation(LoggingEvents.NETWORK, "Switched to network " + switchNetworkInput.network);

                return Ok(response);
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.NETWORK, x.ToString());

                return StatusCode(500, x.Message);
            }
        }

        /// <summary>
        /// Forces a blockchain resync (service restart)
        /// </summary>
        /// <returns></returns>
        [HttpGet("api/[controller]/forceResync")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public async System.Threading.Tasks.Task<IActionResult> forceResync()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The call is awaited inside the try block, so a faulted task is caught here and
                // becomes a 500 like any other failure.
                await _networkRepository.forceResync();

                return Ok();
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.NETWORK, x.ToString());

                return StatusCode(500, x.Message);
            }
        }

        /// <summary>
        /// Returns a list of blockain networks
        /// supported by the Brivaro wallet.
        /// Including network name, commision (fee to Brivaro),
        /// and various contract/event addresses.
        /// </summary>
        /// <returns>A list of blockchain networks supported</returns>
        [HttpGet("api/[controller]/getNetworks")]
        [ProducesResponseType(typeof(System.Collections.Generic.List<BlockchainNetwork>), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult getNetworks()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                System.Collections.Generic.List<BlockchainNetwork> response = _networkRepository.getNetworks();

                _logger.LogInformation(LoggingEvents.NETWORK, "Supported Blockchain networks returned");

                return Ok(response);
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.NETWORK, x.ToString());

                return StatusCode(500, x.Message);
            }
        }

        /// <summary>
        /// Returns the current blockchain
        /// network the Brivaro wallet is
        /// connected to.
        /// </summary>
        /// <returns>Current blockchain network</returns>
        [HttpGet("api/[controller]/getSelectedNetwork")]
        [ProducesResponseType(typeof(BlockchainNetwork), 200)]
        [ProducesResponseType(typeof(void), 500)]
        public IActionResult getSelectedNetwork()
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The result is read at once for isBlockchainNetworkReachable, so a null result
                // throws and is answered with 500.
                BlockchainNetwork response = _networkRepository.getSelectedNetwork();

                _logger.LogInformation(LoggingEvents.NETWORK, "Current Blockchain network returned");

                // A selected network that cannot be reached is still returned in full, but with
                // status 504 instead of 200. Callers get its details either way.
                if (response.isBlockchainNetworkReachable)
                {
                    return Ok(response);
                }

                return StatusCode(504, response);
            }
            catch (System.Exception x)
            {
                _logger.LogError(LoggingEvents.NETWORK, x.ToString());

                return StatusCode(500, x.Message);
            }
        }
    }
}
