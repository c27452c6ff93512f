/*
 * Adds a nullable requestTimeStamp integer column to the BlockchainTransactions table, and drops
 * it again on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace SQLite.Migrations.Wallet
{
    public partial class AlterTransactions : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so rows already in the table simply read NULL and no default
            // value is needed.
            migrationBuilder.AddColumn<long>(
                name: "requestTimeStamp",
                table: "BlockchainTransactions",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up by removing the column.
            migrationBuilder.DropColumn(
                name: "requestTimeStamp",
                table: "BlockchainTransactions");
        }
    }
}
