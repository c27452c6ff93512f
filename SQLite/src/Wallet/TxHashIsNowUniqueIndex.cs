/*
 * Records a step in the wallet migration history whose Up and Down make no schema change, so
 * applying or reverting it only adds or removes its entry in EF Core's migrations history table.
 * Its BuildTargetModel lists BlockchainTransactions, Settings and Wallets with the same columns
 * and keys as the Settings migration's target model.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations.Wallet
{
    [DbContext(typeof(WalletContext))]
    [Migration("20181022164039_TxHashIsNowUniqueIndex")]
    public class TxHashIsNowUniqueIndex : Migration
    {
        /// <summary>
        /// Empty: no table, column or index is created, so an existing database keeps its schema
        /// when this step is applied.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Also empty, so rolling back past this step leaves the schema as it was.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.0-preview1-35029");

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

                    // Each transaction row is identified by its generated ulong id, while txId,
                    // from and to are declared as optional strings.
                    b.HasKey("id");

                    b.ToTable("BlockchainTransactions");
                });

            modelBuilder.Entity("Models.Settings", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("nickname");

                    b.Property<string>("timeZone");

                    b.HasKey("id");

                    b.ToTable("Settings");
                });

            // Wallets are keyed by their address string, LastUpdated is a required timestamp, and
            // PK is optional text.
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
