/*
 * Creates the BlockchainTransactions table that the column-adding migrations in this folder alter,
 * and drops it on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations.Wallet
{
    public partial class MoveTransactions : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Value-type columns amount, confirmed, networkFee and transactionType reject NULL,
            // while the string columns and the optional status and timeStamp accept it.
            migrationBuilder.CreateTable(
                name: "BlockchainTransactions",
                columns: table => new
                {
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    amount = table.Column<decimal>(nullable: false),
                    confirmed = table.Column<bool>(nullable: false),
                    from = table.Column<string>(nullable: true),
                    network = table.Column<string>(nullable: true),
                    networkFee = table.Column<decimal>(nullable: false),
                    status = table.Column<bool>(nullable: true),
                    timeStamp = table.Column<long>(nullable: true),
                    to = table.Column<string>(nullable: true),
                    transactionType = table.Column<int>(nullable: false),
                    txId = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // id is the only key, and the Sqlite:Autoincrement annotation makes SQLite
                    // assign it on insert, matching ValueGeneratedOnAdd in the model snapshot.
                    table.PrimaryKey("PK_BlockchainTransactions", x => x.id);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every stored transaction row along with the schema.
            migrationBuilder.DropTable(
                name: "BlockchainTransactions");
        }
    }
}
