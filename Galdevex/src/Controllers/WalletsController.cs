using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Models;
using Models.Enums;
using Models.ViewModels;
using Repositories;

namespace Galdevex.Controllers
{
	/// <summary>
	/// Produces forces the JSON formatter even for string results, so endpoints returning
	/// Ok(string) send a quoted JSON string rather than plain text.
	/// </summary>
	[Produces("application/json")]
	public class WalletsController : Controller
	{
		private readonly IWalletsRepository _walletsRepository;
		private readonly IHousesRepository _houseRepository;
		private readonly ILogger _logger;

		public WalletsController(IWalletsRepository walletsRepository, 
								 IHousesRepository houseRepository, 
								 ILogger<WalletsController> logger)
		{
			// All three dependencies come from DI; none are null-checked.
			_walletsRepository = walletsRepository;
			_houseRepository = houseRepository;
			_logger = logger;
		}

		/// <summary>
		/// Return the wallet balance and address information.
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		[ProducesResponseType(typeof(Wallet), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/createWallet")]
		public IActionResult createWallet()
		{
			try
			{
				Wallet wallet = _walletsRepository.createWallet(true);
				return Ok(wallet);
			}
			catch (Exception e)
			{
				// Every log entry in this controller uses event id 2000, so entries are told apart
				// by message, not by id.
				_logger.LogError(2000, e.ToString());
				// Returns a bare 500 with no body; the endpoints from setSettings onward put
				// e.Message in the response instead.
				return StatusCode(500);
			}
		}

		/// <summary>
		/// Return the wallet balance and address information.
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		[ProducesResponseType(typeof(Wallet), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/getWallet")]
		public IActionResult getWallet()
		{
			try
			{
				HouseData houseInfo = _houseRepository.getSelectedHouse();
				Wallet wallet = _walletsRepository.getWallet(houseInfo, true);
				return Ok(wallet);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500);
			}
		}

		/// <summary>
		/// Cancels a transaction that is currently stuck in pending status. The pending 
		/// status will be cleared but the transaction will NOT be rolled back.
		/// </summary>
		[HttpPost]
		[ProducesResponseType(200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/cancelTransaction")]
		public IActionResult cancelTransaction(string txId)
		{
			try
			{
				// txId is bound from route, query or form; if absent it arrives as null and is
				// passed on unchecked.
				_walletsRepository.cancelStuckPendingTransaction(txId);
				return Ok();
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500);
			}
		}

		/// <summary>
		/// Cancels a transaction that is currently stuck in pending status. The pending 
		/// status will be cleared but the transaction will NOT be rolled back.
		/// </summary>
		[HttpPost]
		[ProducesResponseType(200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/cancelStuckPendingTransactionUnhandled")]
		public IActionResult cancelStuckPendingTransactionUnhandled(string txId)
		{
			try
			{
				// Same contract as cancelTransaction but calls the repository's Unhandled variant.
				_walletsRepository.cancelStuckPendingTransactionUnhandled(txId);
				return Ok();
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500);
			}
		}

		/// <summary>
		/// Return the daemon settings.
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		[ProducesResponseType(typeof(Settings), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/getSettings")]
		public IActionResult getSettings()
		{
			try
			{
				Settings settings = _walletsRepository.getSettings();
				return Ok(settings);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500);
			}
		}

		/// <summary>
		/// Save the daemon settings. Can not be performed while there is any pending transactions.
		/// </summary>
		/// <param name="settings"></param>
		/// <returns></returns>
		[HttpPost]
		[ProducesResponseType(typeof(Settings), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/setSettings")]
		public IActionResult setSettings([FromQuery]Settings settings)
		{
			// [FromQuery] binds settings from the query string only, so a POST body is ignored
			// here.
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}
			
			try
			{
				Settings savedSettings = _walletsRepository.setSettings(settings);
				return Ok(savedSettings);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}
		
		/// <summary>
		/// Imports a wallet qa and returns the (new) wallet balance and address information.
		/// </summary>
		/// <param name="importWalletInput"></param>
		/// <returns></returns>
		[HttpPost]
		[ProducesResponseType(typeof(Wallet), 200)]
		[ProducesResponseType(400)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/importWallet")]
		public IActionResult importWallet(ImportWalletInput importWalletInput)
		{
			// Without [FromBody], importWalletInput is filled from form fields, route or query
			// values, not from a JSON body; the same holds for the other input models below.
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}

			try
			{
				// The BadRequest text assumes a missing private key is the only way this
				// validation can fail.
				if (!TryValidateModel(importWalletInput))
				{
					_logger.LogWarning(2000, "Private key required");
					return BadRequest("Private key required");
				}

				Wallet wallet = _walletsRepository.importWallet(importWalletInput);
				return Ok(wallet);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}

		/// <summary>
		/// Return the number to use in the calculateNetFeeOnly for the send all use case replicating what the hyperdex client does for all transactions. 
		/// This is the same as the actual send all amount and is in a different http response for simple testing.
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		[ProducesResponseType(typeof(string), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/calculateSendAllAmount")]
		public IActionResult calculateSendAllAmount(string address)
		{
			try
			{
				// The amount is returned as a string and serialized as a JSON string.
				string result = _walletsRepository.calculateSendAllAmount(address);
				return Ok(result);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}
		
		/// <summary>
		/// Withdraw ARS from a wallet. Can only withdraw amounts less than or equal 
		/// to the amounts in the selected house. Returns a transaction id.
		/// </summary>
		/// <param name="withdrawInput"></param>
		/// <returns></returns>
		[HttpPost]
		[ProducesResponseType(typeof(BlockchainTransaction), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/withdraw")]
		public IActionResult withdraw(WithdrawInput withdrawInput)
		{
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}
			
			try
			{
				// The message assumes a missing destination address is the reason validation
				// failed.
				if (!TryValidateModel(withdrawInput))
				{
					_logger.LogWarning(2000, "Destination address is required");
					return BadRequest("Destination address is required");
				}

				BlockchainTransaction blockchainTx = _walletsRepository.withdraw(
					withdrawInput.destinationAddress, 
					withdrawInput.amount, 
					withdrawInput.calcNetFeeOnly);
				return Ok(blockchainTx);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}
		
		/// <summary>
		/// Withdraw ARS from the selected smart house. Can only withdraw amounts less than or equal 
		/// to the amounts in the selected house. Returns a transaction id.
		/// </summary>
		/// <param name="withdrawInput"></param>
		/// <returns></returns>
		[HttpPost]
		[ProducesResponseType(typeof(BlockchainTransaction), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/withdrawFromHouseToAddress")]
		public IActionResult withdrawFromHouseToAddress(WithdrawInput withdrawInput)
		{
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}
			
			try
			{
				if (!TryValidateModel(withdrawInput))
				{
					_logger.LogWarning(2000, "Destination address is required");
					return BadRequest("Destination address is required");
				}
				
				// getSelectedHouse runs inside the try, so a failure to find the selected house
				// also comes back as a 500 with its message.
				BlockchainTransaction blockchainTx = _walletsRepository.withdrawFromHouseToAddress(
					_houseRepository.getSelectedHouse(),
					withdrawInput.destinationAddress, 
					withdrawInput.amount, 
					withdrawInput.calcNetFeeOnly);
				return Ok(blockchainTx);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}
		
		/// <summary>
		/// Validates if the address provided is a valid Brivaro address. If not, an exception is thrown.
		/// </summary>
		/// <param name="address"></param>
		/// <returns>A bool if the address is valid</returns>
		[HttpGet]
		[ProducesResponseType(typeof(string), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/ensureValidAddress")]
		public IActionResult ensureValidAddress(string address)
		{
			try
			{
				string validAddress = _walletsRepository.ensureValidAddress(address);
				return Ok(validAddress);
			}
			catch (Exception e)
			{
				// Nothing is logged here; an invalid address surfaces only as a 500 whose body is
				// the exception message, so callers must treat 500 as "not valid".
				return StatusCode(500, e.Message);
			}
		}

		/// <summary>
		/// Return balance of a smart house owned by the wallent. If you don't provide a house address, the first house will be used.
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		[ProducesResponseType(typeof(UserHouseBalance), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/getHouseBalance")]
		public IActionResult getHouseBalance()
		{
			try
			{
				HouseData houseInfo = _houseRepository.getSelectedHouse();
				// The wallet is loaded for the same house as the balance, so both describe one
				// house.
				UserHouseBalance userHouseBalance = _houseRepository.getHouseBalance(houseInfo, _walletsRepository.getWallet(houseInfo, true));
				return Ok(userHouseBalance);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}

		/// <summary>
		/// Get the ARS network exchange rate. This is the ratio you can convert ARS 
		/// into HYP and vice versa. For example if the rate was 0.0003 then 1 HYP = 0.0003 ARS.
		/// The decimal value is the number of hypos needed to purchase 1 ARS (hardcoded to 10,000)
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		[ProducesResponseType(typeof(decimal), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/getExchangeRate")]
		public IActionResult getExchangeRate()
		{
			try
			{
				decimal exchangeRate = _walletsRepository.getExchangeRate();
				return Ok(exchangeRate);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}

		/// <summary>
		/// Get all the wallet transactions on the selected address.
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		[ProducesResponseType(typeof(List<BlockchainTransaction>), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/transactions")]
		public IActionResult transactions()
		{
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}

			try
			{
				// The null-conditional short-circuits the whole chain, so with no selected house,
				// null is passed as the address filter instead of throwing.
				string yourHouseAddress = _houseRepository.getSelectedHouse()?.address.ToLower();
				
				// Empty lists and all-null filters match a filterTransactions call with no query
				// parameters, so both endpoints share one filtering path.
				List<BlockchainTransaction> txs = _walletsRepository.filterWalletTransactions(
					new List<string>(),
					new List<TransactionType>(), 
					null,
					null,
					null,
					null,
					yourHouseAddress);

				return Ok(txs);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}

		/// <summary>
		/// Gets all the wallet transactions on a selected address that meet certain criteria.
		/// Any null filter input will be ignored.
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		[ProducesResponseType(typeof(List<BlockchainTransaction>), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/filterTransactions")]
		public IActionResult filterTransactions(
			[FromQuery(Name = "hashes[]")]
			List<string> hashes, 
			[FromQuery(Name = "transactionTypes[]")]
			List<TransactionType> transactionTypes, 
			[FromQuery]
			DateTime? from, 
			[FromQuery]
			DateTime? to,
			[FromQuery]
			bool? confirmed,
			[FromQuery]
			bool? status)
		{
			// A query value that fails to bind, such as a transactionTypes[] entry that is not a
			// TransactionType, makes ModelState invalid and returns 400 before the repository is
			// called.
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}

			try
			{
				// Same null handling as in transactions: no selected house means a null address
				// filter.
				string yourHouseAddress = _houseRepository.getSelectedHouse()?.address.ToLower();
				
				List<BlockchainTransaction> txs = _walletsRepository.filterWalletTransactions(
					hashes,
					transactionTypes, 
					from,
					to,
					confirmed,
					status,
					yourHouseAddress);

				return Ok(txs);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}
		
		/// <summary>
		/// Scans the entire blockchain for transactions that are linked to your wallet address and their associated smart houses.
		/// This is primarily used after a wallet import so that the full list of smart smart houses can be recalled.
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		[ProducesResponseType(typeof(List<HouseBalance>), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/deepScanWalletHouseBalances")]
		public IActionResult deepScanWalletHouseBalances()
		{
			try
			{
				// no house provided as we're deep scanning
				List<HouseBalance> houseBalances = _walletsRepository.deepScanWalletHouseBalances(_walletsRepository.getWallet(null, true));
				return Ok(houseBalances);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}
		
		/// <summary>
		/// Withdraw ARS from a smart house to your private ARS wallet. Can only withdraw amounts less than or equal 
		/// to the amounts in the selected house. Returns a transaction id. Using the calcNetFeeOnly field will allow you to calculate the send all amount.
		/// </summary>
		/// <param name="walletDepositWithdrawInput"></param>
		/// <returns></returns>
		[HttpPost]
		[ProducesResponseType(typeof(BlockchainTransaction), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/withdrawFromHouseToWallet")]
		public IActionResult withdrawFromHouseToWallet(WalletDepositWithdrawInput walletDepositWithdrawInput)
		{
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}
			
			try
			{
				HouseData withdrawingHouse = 
					string.IsNullOrEmpty(walletDepositWithdrawInput.houseAddress) 		// If a house address isn't provided
						? _houseRepository.getSelectedHouse() 							// use the currently selected house
						: _houseRepository.getHouse(walletDepositWithdrawInput.houseAddress); 	// otherwise, get the specified house
				
				BlockchainTransaction blockchainTx = _walletsRepository.withdrawFromHouse(
					withdrawingHouse, 
					walletDepositWithdrawInput.amount, 
					walletDepositWithdrawInput.calcNetFeeOnly);
				
				// This runs even when calcNetFeeOnly is set; a null result from the repository
				// throws here and becomes a 500.
				_logger.LogInformation(2000, "Withdraw transaction send. TxId " + blockchainTx.txId);
				return Ok(blockchainTx);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}

		/// <summary>
		/// Deposit ARS from your wallet into your currently selected house. Can only deposit amounts less than or equal to your balance in your private ARS wallet. Returns a transaction id. Using the calcNetFeeOnly field will allow you to calculate the send all amount.
		/// </summary>
		/// <param name="walletDepositWithdrawInput"></param>
		/// <returns></returns>
		[HttpPost]
		[ProducesResponseType(typeof(BlockchainTransaction), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/depositToHouse")]
		public IActionResult depositToHouse(WalletDepositWithdrawInput walletDepositWithdrawInput)
		{
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}
			
			try
			{
				// Unlike withdrawFromHouseToWallet, walletDepositWithdrawInput.houseAddress is
				// ignored; deposits always go to the selected house.
				HouseData depositingHouse = _houseRepository.getSelectedHouse();
				
				BlockchainTransaction blockchainTx = _walletsRepository.depositToHouse(
					depositingHouse, 
					walletDepositWithdrawInput.amount, 
					walletDepositWithdrawInput.calcNetFeeOnly);
				
				_logger.LogInformation(2000, "Withdraw transaction send. TxId " + blockchainTx.txId);
				return Ok(blockchainTx);
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}
		
		/// <summary>
		/// Returns the wallet private key in WIF format. THIS SHOULD BE USED WITH CAUTION.
		/// </summary>
		/// <returns></returns>
		[HttpPost]
		[ProducesResponseType(typeof(string), 200)]
		[ProducesResponseType(500)]
		[Route("api/[controller]/exportPrivateKey")]
		public IActionResult exportPrivateKey()
		{
			try
			{
				// The key in WIF goes into the response body; only failures are logged.
				return Ok(_walletsRepository.exportPrivateKey());
			}
			catch (Exception e)
			{
				_logger.LogError(2000, e.ToString());
				return StatusCode(500, e.Message);
			}
		}
	}
}
