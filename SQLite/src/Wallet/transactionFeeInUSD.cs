/*
 * Adds a required decimal networkFeeInUSD column to BlockchainTransactions, and removes it on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations.Wallet
{
    public partial class transactionFeeInUSD : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows receive 0 from defaultValue, which keeps them valid under NOT NULL;
            // three old rows end up with three zero fees.
            migrationBuilder.AddColumn<decimal>(
                name: "networkFeeInUSD",
                table: "BlockchainTransactions",
                nullable: false,
                defaultValue: 0m);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "networkFeeInUSD",
                table: "BlockchainTransactions");
        }
    }
}
