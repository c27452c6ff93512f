/*
 * Creates the StateStorage table, a key/value store of strings, and drops it on rollback, so Up
 * and Down must stay inverses. BuildTargetModel records the model once Up has run, mapping the
 * entity named Models.StateStorage onto that table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SQLite;

namespace SQLite.Migrations.State
{
    [DbContext(typeof(StateContext))]
    [Migration("20180429224858_Init")]
    public class Init : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both columns are NOT NULL, so a row needs a value as well as a key.
            migrationBuilder.CreateTable(
                name: "StateStorage",
                columns: table => new
                {
                    key = table.Column<string>(nullable: false),
                    value = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    // With key as the primary key, each key has at most one row, and inserting an
                    // existing key fails instead of adding another.
                    table.PrimaryKey("PK_StateStorage", x => x.key);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every stored key/value pair.
            migrationBuilder.DropTable(
                name: "StateStorage");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.2-rtm-10011");

            modelBuilder.Entity("Models.StateStorage", b =>
                {
                    b.Property<string>("key")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("value")
                        .IsRequired();

                    b.HasKey("key");

                    b.ToTable("StateStorage");
                });
        }
    }
}
