/*
 * Adds a required LastUpdated timestamp column to the Wallets table and removes it on rollback.
 * BuildTargetModel describes the wallet schema after this step: BlockchainTransactions keyed by
 * id, and Wallets keyed by address with LastUpdated and PK. Up and Down must stay inverses so the
 * migration history can be walked in either direction.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SQLite;

namespace SQLite.Migrations.Wallet
{
    [DbContext(typeof(WalletContext))]
    [Migration("20180820182645_WalletData.LastUpdated")]
    public class WalletDataLastUpdated : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite cannot add a NOT NULL column without a default, so every existing wallet row
            // is filled with DateTime(1,1,1,0,0,0,0), which equals DateTime.MinValue, and keeps
            // that value until the row is written again.
            migrationBuilder.AddColumn<DateTime>(
                name: "LastUpdated",
                table: "Wallets",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removing the column discards every stored LastUpdated value.
            migrationBuilder.DropColumn(
                name: "LastUpdated",
                table: "Wallets");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.3-rtm-10026");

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

                    // The nullable long timestamps and the nullable bool status may be absent on a
                    // row, unlike the non-nullable amount, fee and confirmed fields.
                    b.Property<long?>("requestTimeStamp");

                    b.Property<bool?>("status");

                    b.Property<long?>("timeStamp");

                    b.Property<string>("to");

                    b.Property<int>("transactionType");

                    b.Property<string>("txId");

                    b.HasKey("id");

                    b.ToTable("BlockchainTransactions");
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
