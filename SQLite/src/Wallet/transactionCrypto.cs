/*
 * Adds a nullable crypto text column to BlockchainTransactions, and removes it when the migration
 * is reverted.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations.Wallet
{
    public partial class transactionCrypto : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Allowing NULL lets existing rows take NULL, so no default value is given.
            migrationBuilder.AddColumn<string>(
                name: "crypto",
                table: "BlockchainTransactions",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "crypto",
                table: "BlockchainTransactions");
        }
    }
}
