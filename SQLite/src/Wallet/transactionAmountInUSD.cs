/*
 * Adds a required decimal amountInUSD column to BlockchainTransactions, and removes it on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations.Wallet
{
    public partial class transactionAmountInUSD : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A NOT NULL column needs a default, so rows already in the table get 0 instead of
            // violating the constraint.
            migrationBuilder.AddColumn<decimal>(
                name: "amountInUSD",
                table: "BlockchainTransactions",
                nullable: false,
                defaultValue: 0m);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "amountInUSD",
                table: "BlockchainTransactions");
        }
    }
}
