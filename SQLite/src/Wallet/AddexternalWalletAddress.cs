/*
 * Adds an optional externalWalletAddress text column to BlockchainTransactions and drops it on
 * rollback. BuildTargetModel snapshots all three wallet tables, BlockchainTransactions, Settings
 * and Wallets, as they look once Up has run, with the new property among the transaction fields.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations.Wallet
{
    [DbContext(typeof(WalletContext))]
    [Migration("20190123095204_AddexternalWalletAddress")]
    public class AddexternalWalletAddress : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, no default is needed: every transaction row that
            // already exists holds NULL here, and code reading the column must handle that.
            migrationBuilder.AddColumn<string>(
                name: "externalWalletAddress",
                table: "BlockchainTransactions",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column loses any addresses stored since Up ran.
            migrationBuilder.DropColumn(
                name: "externalWalletAddress",
                table: "BlockchainTransactions");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024");

            modelBuilder.Entity("Models.BlockchainTransaction", b =>
                {
                    // id is a ulong key generated on insert, so a new transaction is added without
                    // setting it.
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<decimal>("amount");

                    b.Property<decimal>("amountInUSD");

                    b.Property<bool>("confirmed");

                    b.Property<string>("crypto");

                    // Declared as a plain string without IsRequired, matching the nullable column
                    // added in Up.
                    b.Property<string>("externalWalletAddress");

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

            // Settings is unchanged by this migration; it appears because the target model
            // describes the whole context, not only this step's change.
            modelBuilder.Entity("Models.Settings", b =>
                {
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
