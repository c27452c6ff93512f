/*
 * Adds a unique composite index on the OracleEvents table over network, oracleAddress and
 * remoteId, as an Entity Framework Core migration against StorageContext. Up creates the index and
 * Down drops it by the same name, so the two must stay paired. BuildTargetModel runs no SQL. It
 * describes the whole entity model as it stands once this migration is applied, declaring every
 * entity's columns, keys and indexes first and then the relationships between them. That
 * description has to agree with what Up leaves in the database, including the new index.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

namespace SQLite.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to StorageContext, so only that context's
    /// migrations runner picks it up. The Migration attribute supplies the id that orders
    /// migrations and is written to the history table once the migration is applied.
    /// </summary>
    [DbContext(typeof(StorageContext))]
    [Migration("20181023164836_OravleEventnetworkoracleAddressremoteIdIndex")]
    public class OracleEventnetworkoracleAddressremoteIdIndex : Migration
    {
        /// <summary>
        /// Creating a unique index fails while existing rows already repeat a (network,
        /// oracleAddress, remoteId) triple, so duplicate OracleEvents rows must be removed before
        /// this runs. Rows whose network or oracleAddress is NULL are not treated as equal by a
        /// SQLite unique index, so such rows can still repeat.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // For example, rows ("net1", "X", 5) and ("net2", "X", 5) can coexist because network
            // differs, but a second ("net1", "X", 5) insert is rejected. The column order matches
            // the HasIndex call in BuildTargetModel.
            migrationBuilder.CreateIndex(
                name: "IX_OracleEvents_network_oracleAddress_remoteId",
                table: "OracleEvents",
                columns: new[] { "network", "oracleAddress", "remoteId" },
                unique: true);
        }

        /// <summary>
        /// Dropping needs only the index name and table, so the name here must match the one
        /// created in Up exactly, or rolling back fails.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_OracleEvents_network_oracleAddress_remoteId",
                table: "OracleEvents");
        }

        /// <summary>
        /// Describes the model after this migration, not the SQL to run. If the index or any column
        /// here disagreed with the real schema, later model comparisons would produce spurious add
        /// or drop operations.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records which EF Core tooling built this model description.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.0-preview1-35029");

            // Entities are referenced by string name, so this model needs no CLR types to be
            // loaded. Each property name becomes the column name, and the CLR type given decides
            // the column's type and nullability.
            modelBuilder.Entity("Models.Bet", b =>
                {
                    // The key value is produced by the database when a row is inserted, not
                    // supplied by the caller.
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("betType");

                    b.Property<long>("closeTime");

                    b.Property<string>("createdBy");

                    b.Property<ulong>("eventId");

                    b.Property<long>("freezeTime");

                    b.Property<string>("houseAddress");

                    b.Property<bool>("isCancelled");

                    b.Property<decimal>("maximumWager");

                    b.Property<decimal>("minimumWager");

                    b.Property<string>("network");

                    b.Property<string>("oracleAddress");

                    // Nullable foreign key column for the Bet-to-output relationship configured
                    // further down; the index at HasIndex("outputid") supports lookups on it.
                    b.Property<ulong?>("outputid");

                    b.Property<decimal>("payoutRate");

                    b.Property<uint>("remoteId");

                    // Primary key on id. The two indexes that follow are non-unique, so many bets
                    // may share a house or an output.
                    b.HasKey("id");

                    b.HasIndex("houseAddress");

                    b.HasIndex("outputid");

                    b.ToTable("Bets");
                });

            modelBuilder.Entity("Models.BetTransaction", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedByNickname");

                    b.Property<string>("address");

                    b.Property<decimal>("amount");

                    b.Property<int>("betEvent");

                    b.Property<ulong?>("betid");

                    b.Property<ulong>("block");

                    b.Property<ulong?>("blockUpdated");

                    b.Property<long>("createdTimestamp");

                    b.Property<uint>("forecast");

                    b.Property<string>("forecastValue");

                    b.Property<string>("houseAddress");

                    b.Property<long>("lastUpdatedTimestamp");

                    b.Property<string>("network");

                    b.Property<int>("transactionState");

                    b.Property<string>("txid");

                    b.HasKey("id");

                    b.HasIndex("betid");

                    // Unique, so two BetTransactions rows can never share a txid; an insert with a
                    // repeated txid fails at the database.
                    b.HasIndex("txid")
                        .IsUnique();

                    b.ToTable("BetTransactions");
                });

            modelBuilder.Entity("Models.Block", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<ulong>("block");

                    b.Property<string>("network");

                    b.Property<DateTime>("networkLastSync");

                    b.Property<int>("syncType");

                    b.HasKey("id");

                    b.ToTable("Blocks");
                });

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

                    // Same rule for BlockchainTransaction: txId must be unique across the table.
                    b.HasIndex("txId")
                        .IsUnique();

                    b.ToTable("BlockchainTransaction");
                });

            // HouseData is keyed by its address string rather than a numeric id, and oracleaddress
            // is indexed for the relationship to OracleData.
            modelBuilder.Entity("Models.HouseData", b =>
                {
                    b.Property<string>("address")
                        .ValueGeneratedOnAdd();

                    b.Property<ulong>("block");

                    b.Property<ulong?>("blockUpdated");

                    b.Property<string>("countryISO");

                    b.Property<long>("createdTimestamp");

                    b.Property<string>("creatorName");

                    b.Property<uint>("downVotes");

                    b.Property<uint>("housePercentage");

                    b.Property<bool>("isSelected");

                    b.Property<long>("lastUpdatedTimestamp");

                    b.Property<bool>("managed");

                    b.Property<string>("name");

                    b.Property<string>("network");

                    b.Property<bool>("newBetsPaused");

                    b.Property<string>("newHouseAddress");

                    b.Property<string>("oldOracleAddress");

                    b.Property<uint>("oraclePercentage");

                    b.Property<string>("oracleaddress");

                    b.Property<string>("ownersAddressesInternal");

                    b.Property<string>("ownersPercentageInternal");

                    b.Property<string>("shortMessage");

                    b.Property<uint>("trackersNumber");

                    b.Property<uint>("upVotes");

                    b.Property<long>("version");

                    b.HasKey("address");

                    b.HasIndex("oracleaddress");

                    b.ToTable("Houses");
                });

            // OracleData is keyed by address. Houses, events and subcategories point back to it
            // through their oracle address columns.
            modelBuilder.Entity("Models.OracleData", b =>
                {
                    b.Property<string>("address")
                        .ValueGeneratedOnAdd();

                    b.Property<ulong>("block");

                    b.Property<ulong?>("blockUpdated");

                    b.Property<int>("closeBeforeStartTime");

                    b.Property<int>("closeEventOutcomeTime");

                    b.Property<long>("createdTimestamp");

                    b.Property<string>("creatorName");

                    b.Property<long>("lastUpdatedTimestamp");

                    b.Property<string>("name");

                    b.Property<string>("network");

                    b.Property<long>("version");

                    b.HasKey("address");

                    b.ToTable("Oracles");
                });

            // OracleEvent carries five single-column indexes plus the composite unique index that
            // this migration's Up creates.
            modelBuilder.Entity("Models.OracleEvent", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("announcement");

                    b.Property<ulong>("block");

                    b.Property<ulong?>("blockUpdated");

                    b.Property<long>("closeTimestamp");

                    b.Property<long>("createdTimestamp");

                    b.Property<long>("endTimestamp");

                    b.Property<long>("freezeTimestamp");

                    b.Property<bool>("isCancelled");

                    b.Property<long>("lastUpdatedTimestamp");

                    b.Property<string>("network");

                    b.Property<string>("oracleAddress");

                    b.Property<int>("oracleCategory");

                    // Only oracleSubcategoryid is wired to OracleSubcategory, in the relationship
                    // section. subcategoryId is a plain column with no foreign key or index.
                    b.Property<ulong?>("oracleSubcategoryid");

                    b.Property<uint>("remoteId");

                    b.Property<long>("startTimestamp");

                    b.Property<ulong>("subcategoryId");

                    b.Property<string>("title");

                    b.HasKey("id");

                    b.HasIndex("closeTimestamp");

                    b.HasIndex("lastUpdatedTimestamp");

                    b.HasIndex("oracleAddress");

                    b.HasIndex("oracleSubcategoryid");

                    b.HasIndex("startTimestamp");

                    // This is the model-side twin of the CreateIndex call in Up. Its columns,
                    // their order and the unique flag must all match, or the next comparison would
                    // try to rebuild the index.
                    b.HasIndex("network", "oracleAddress", "remoteId")
                        .IsUnique();

                    b.ToTable("OracleEvents");
                });

            // OracleEventOutput links to its event through the nullable oracleEventid. remoteId
            // here is not part of any unique index.
            modelBuilder.Entity("Models.OracleEventOutput", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("announcement");

                    b.Property<uint>("decimals");

                    b.Property<uint?>("eventOutcome");

                    b.Property<int>("eventOutputType");

                    b.Property<bool>("isEventOutcomeSet");

                    b.Property<string>("numericOutcomeJson");

                    b.Property<ulong?>("oracleEventid");

                    b.Property<string>("possibleResultsJson");

                    b.Property<uint>("remoteId");

                    b.Property<string>("title");

                    b.HasKey("id");

                    b.HasIndex("oracleEventid");

                    b.ToTable("OracleEventsOutputs");
                });

            // OracleSubcategory is indexed on oracleaddress for its relationship to OracleData.
            // Nothing here makes remoteId unique.
            modelBuilder.Entity("Models.OracleSubcategory", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<ulong>("block");

                    b.Property<ulong?>("blockUpdated");

                    b.Property<string>("country");

                    b.Property<long>("createdTimestamp");

                    b.Property<bool>("hidden");

                    b.Property<long>("lastUpdatedTimestamp");

                    b.Property<string>("name");

                    b.Property<string>("network");

                    b.Property<int>("oracleCategory");

                    b.Property<string>("oracleaddress");

                    b.Property<uint>("remoteId");

                    b.HasKey("id");

                    b.HasIndex("oracleaddress");

                    b.ToTable("OracleSubcategories");
                });

            // TrackerData is keyed by address, like HouseData and OracleData.
            modelBuilder.Entity("Models.TrackerData", b =>
                {
                    b.Property<string>("address")
                        .ValueGeneratedOnAdd();

                    b.Property<ulong>("block");

                    b.Property<ulong?>("blockUpdated");

                    b.Property<long>("createdTimestamp");

                    b.Property<string>("creatorName");

                    b.Property<bool>("killed");

                    b.Property<long>("lastUpdatedTimestamp");

                    b.Property<bool>("managed");

                    b.Property<string>("name");

                    b.Property<string>("network");

                    b.Property<long>("version");

                    b.HasKey("address");

                    b.ToTable("Trackers");
                });

            // TrackerHouse uses a generated numeric id and indexes both houseAddress and
            // trackerAddress, linking houses to trackers.
            modelBuilder.Entity("Models.TrackerHouse", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<ulong>("block");

                    b.Property<ulong?>("blockUpdated");

                    b.Property<long>("createdTimestamp");

                    b.Property<uint>("downVotes");

                    b.Property<string>("houseAddress");

                    b.Property<bool>("isActive");

                    b.Property<long>("lastUpdatedTimestamp");

                    b.Property<string>("network");

                    b.Property<string>("oldHouseAddress");

                    b.Property<string>("owner");

                    b.Property<string>("trackerAddress");

                    b.Property<uint>("upVotes");

                    b.HasKey("id");

                    b.HasIndex("houseAddress");

                    b.HasIndex("trackerAddress");

                    b.ToTable("TrackerHouses");
                });

            // Relationships are configured in a second pass, after all entities exist. Each
            // foreign key property is nullable (ulong? or string), so every relationship below is
            // optional and a row may exist without its parent.
            modelBuilder.Entity("Models.Bet", b =>
                {
                    // Bet.houseAddress references HouseData's address key, and HouseData exposes
                    // the matching bets collection.
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("bets")
                        .HasForeignKey("houseAddress");

                    // WithMany() with no argument means OracleEventOutput has no navigation back
                    // to the bets that reference it.
                    b.HasOne("Models.OracleEventOutput", "output")
                        .WithMany()
                        .HasForeignKey("outputid");
                });

            modelBuilder.Entity("Models.BetTransaction", b =>
                {
                    // BetTransaction.betid points at Bet.id, and Bet exposes the matching
                    // transactions collection.
                    b.HasOne("Models.Bet", "bet")
                        .WithMany("transactions")
                        .HasForeignKey("betid");
                });

            modelBuilder.Entity("Models.HouseData", b =>
                {
                    // HouseData.oracleaddress references OracleData.address, giving each oracle a
                    // houses collection.
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("houses")
                        .HasForeignKey("oracleaddress");
                });

            modelBuilder.Entity("Models.OracleEvent", b =>
                {
                    // oracleAddress is both the foreign key to OracleData and the middle column of
                    // the new unique index, so events from different oracles may reuse the same
                    // remoteId.
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("events")
                        .HasForeignKey("oracleAddress");

                    // Optional link to a subcategory through oracleSubcategoryid, with no
                    // collection on the subcategory side.
                    b.HasOne("Models.OracleSubcategory", "oracleSubcategory")
                        .WithMany()
                        .HasForeignKey("oracleSubcategoryid");
                });

            modelBuilder.Entity("Models.OracleEventOutput", b =>
                {
                    // Each output belongs to at most one event through oracleEventid, and the
                    // event lists its outputs in eventOutputs.
                    b.HasOne("Models.OracleEvent", "oracleEvent")
                        .WithMany("eventOutputs")
                        .HasForeignKey("oracleEventid");
                });

            modelBuilder.Entity("Models.OracleSubcategory", b =>
                {
                    // Subcategories hang off an oracle through oracleaddress, the same column
                    // indexed in the OracleSubcategory definition.
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("subcategories")
                        .HasForeignKey("oracleaddress");
                });

            modelBuilder.Entity("Models.TrackerHouse", b =>
                {
                    // TrackerHouse joins a house and a tracker. This side links to the house,
                    // which lists its rows in trackerData.
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("trackerData")
                        .HasForeignKey("houseAddress");

                    // The tracker side of the join: trackerAddress references TrackerData.address,
                    // and TrackerData lists these rows in houses.
                    b.HasOne("Models.TrackerData", "tracker")
                        .WithMany("houses")
                        .HasForeignKey("trackerAddress");
                });
        }
    }
}
