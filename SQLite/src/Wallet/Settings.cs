/*
 * Creates the Settings table, which holds an auto-incremented id plus optional nickname and
 * timeZone text, and drops it on rollback. Up and Down touch only Settings. BlockchainTransactions
 * and Wallets appear in BuildTargetModel solely because that method records the full WalletContext
 * model after this step.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations.Wallet
{
    [DbContext(typeof(WalletContext))]
    [Migration("20180915124049_Settings")]
    public class Settings : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Settings",
                columns: table => new
                                  {
                                      id = table.Column<ulong>(nullable: false)
                                                .Annotation("Sqlite:Autoincrement", true),
                                      nickname = table.Column<string>(nullable: true),
                                      timeZone = table.Column<string>(nullable: true)
                                  },
                constraints: table =>
                             {
                                 // Making id the primary key is required for AUTOINCREMENT, which
                                 // SQLite accepts only on an INTEGER PRIMARY KEY column.
                                 table.PrimaryKey("PK_Settings", x => x.id);
                             });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table removes every stored settings row.
            migrationBuilder.DropTable(
                name: "Settings");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932");

            modelBuilder.Entity("Models.BlockchainTransaction", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<decimal>("amount");

                    b.Property<decimal>("amountInUSD");

                    b.Property<bool>("confirmed");

                    b.Property<string>("crypto");

                    b.Property<string>("from");

                    b.Property<string>("network");

                    b.Property<decimal>("networkFee");

                    b.Property<decimal>("networkFeeInUSD");

                    b.Property<long?>("requestTimeStamp");

                    b.Property<bool?>("status");

                    b.Property<long?>("timeStamp");

                    b.Property<string>("to");

                    b.Property<int>("transactionType");

                    b.Property<string>("txId");

                    b.HasKey("id");

                    b.ToTable("BlockchainTransactions");
                });

            modelBuilder.Entity("Models.Settings", b =>
                {
                    // ValueGeneratedOnAdd mirrors the autoincrement column, so EF Core reads the
                    // id back from the database after an insert instead of sending one.
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("nickname");

                    b.Property<string>("timeZone");

                    b.HasKey("id");

                    b.ToTable("Settings");
                });

            modelBuilder.Entity("Models.WalletData", b =>
                {
                    b.Property<string>("address")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("LastUpdated");

                    b.Property<string>("PK");

                    b.HasKey("address");

                    b.ToTable("Wallets");
                });
        }
    }
}
