/*
 * Holds the latest WalletContext model for EF Core's migration tooling, which compares the live
 * model against it when a new migration is scaffolded and rewrites it afterwards. It carries all
 * three tables with their current columns, including externalWalletAddress, and a unique index on
 * txId.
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
    class WalletContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024");

            modelBuilder.Entity("Models.BlockchainTransaction", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<decimal>("amount");

                    b.Property<decimal>("amountInUSD");

                    b.Property<bool>("confirmed");

                    b.Property<string>("crypto");

                    // Optional, matching the nullable column that AddexternalWalletAddress adds to
                    // existing rows.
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

                    // In the model txId is unique. A unique index in SQLite rejects a repeated
                    // non-null txId but allows many rows with NULL, because SQLite treats NULLs as
                    // distinct, and txId is not required.
                    b.HasIndex("txId")
                        .IsUnique();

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

            modelBuilder.Entity("Models.WalletData", b =>
                {
                    // Keying Wallets by the address string allows one row per address, and a
                    // second insert of the same address fails on the key.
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
