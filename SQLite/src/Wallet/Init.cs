/*
 * Creates the Wallets table on upgrade and drops it on downgrade. The table has address as its
 * required primary key and a nullable PK column.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

namespace SQLite.Migrations.Wallet
{
    public partial class Init : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Wallets",
                columns: table => new
                {
                    address = table.Column<string>(nullable: false),
                    PK = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The key constraint is named PK_Wallets, so each address must be unique and
                    // non-null.
                    table.PrimaryKey("PK_Wallets", x => x.address);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored wallet row.
            migrationBuilder.DropTable(
                name: "Wallets");
        }
    }
}
