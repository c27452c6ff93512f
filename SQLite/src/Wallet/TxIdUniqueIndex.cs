using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations.Wallet
{
    /// <summary>
    /// Makes transaction hashes unique in BlockchainTransactions, as WalletContext declares.
    /// </summary>
    [DbContext(typeof(WalletContext))]
    [Migration("20261214120000_TxIdUniqueIndex")]
    public class TxIdUniqueIndex : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows saved twice before the index existed keep their first copy, so the index can
            // be built.
            migrationBuilder.Sql("DELETE FROM BlockchainTransactions WHERE txId IS NOT NULL AND id NOT IN (SELECT MIN(id) FROM BlockchainTransactions WHERE txId IS NOT NULL GROUP BY txId)");

            migrationBuilder.CreateIndex(
                name: "IX_BlockchainTransactions_txId",
                table: "BlockchainTransactions",
                column: "txId",
                unique: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_BlockchainTransactions_txId",
                table: "BlockchainTransactions");
        }
    }
}
