/*
 * Adds two nullable integer columns to the Houses table and drops them again on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations
{
    public partial class HouseCloseAndFreezeTime : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The columns are nullable, so existing Houses rows need no default. This matches the
            // int? properties in the target model.
            migrationBuilder.AddColumn<int>(
                name: "closeBeforeStartTime",
                table: "Houses",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "closeEventOutcomeTime",
                table: "Houses",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops the same two columns that Up adds.
            migrationBuilder.DropColumn(
                name: "closeBeforeStartTime",
                table: "Houses");

            migrationBuilder.DropColumn(
                name: "closeEventOutcomeTime",
                table: "Houses");
        }
    }
}
