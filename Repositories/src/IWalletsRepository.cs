/*
 * Declares wallet operations: creating, importing and exporting a wallet, reading balances and
 * transactions, moving funds to or from houses and addresses, and managing settings and pending
 * transactions. Every method that moves funds returns a BlockchainTransaction and takes an
 * optional calcNetFeeOnly flag that defaults to false.
 */
using System;
using System.Collections.Generic;
using Models;
using Models.Enums;
using Models.ViewModels;

namespace Repositories
{
    public interface IWalletsRepository
    {
        Wallet importWallet(ImportWalletInput importWalletInput);

        string exportPrivateKey();

        Wallet getWallet(HouseData houseData, bool includeBalances);

        BlockchainTransaction withdrawFromHouse(HouseData house, decimal amount, bool calcNetFeeOnly = false);

        BlockchainTransaction depositToHouse(HouseData houseData, decimal amount, bool calcNetFeeOnly = false);

        BlockchainTransaction withdraw(string destinationAddress, decimal amount,
            bool calcNetFeeOnly = false);

        BlockchainTransaction withdrawFromHouseToAddress(HouseData house, string destinationAddress, decimal amount,
            bool calcNetFeeOnly = false);

        /// <summary>
        /// status defaults to true rather than null, so leaving it out still passes true; every
        /// other filter defaults to null.
        /// </summary>
        List<BlockchainTransaction> filterWalletTransactions(List<string> hashes = null, List<TransactionType> transactionTypes = null, DateTime? from = null, DateTime? to = null, bool? confirmed = null, bool? status = true, string houseAddress = null);
        List<HouseBalance> deepScanWalletHouseBalances(Wallet wallet);

        string ensureValidAddress(string address);

        /// <summary>
        /// This returns the amount as a string, whereas getExchangeRate returns a decimal.
        /// </summary>
        string calculateSendAllAmount(string destinationAddress);
        decimal getExchangeRate();
        /// <summary>
        /// forceResync is optional and defaults to false.
        /// </summary>
        Wallet createWallet(bool forceResync = false);
        void updatePendingTransactions(Ethereum.EthLib lib);
        void updateBlockchainTransactions(List<BlockchainTransaction> blockchainTransactions);
        Settings getSettings();
        Settings setSettings(Settings updateSettings);
        void cancelStuckPendingTransaction(string txId);
        void cancelStuckPendingTransactionUnhandled(string txId);
    }
}
