/*
 * Both Up and Down are empty, so applying or reverting this migration leaves the schema unchanged
 * and only the recorded migration history changes.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace SQLite.Migrations.Wallet
{
    public partial class Betting : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {

        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
