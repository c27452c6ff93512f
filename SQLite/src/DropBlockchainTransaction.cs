using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations
{
    /// <summary>
    /// Drops the BlockchainTransaction table that TxHashIsNowUniqueIndex created in the storage
    /// file. Wallet transactions live in WalletContext's BlockchainTransactions.
    /// </summary>
    [DbContext(typeof(StorageContext))]
    [Migration("20261214120001_DropBlockchainTransaction")]
    public class DropBlockchainTransaction : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "BlockchainTransaction");
        }

        /// <summary>
        /// The table held no rows that anything read, so rolling back does not rebuild it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
