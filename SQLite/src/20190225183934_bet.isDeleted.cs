/*
 * Moves the SQLite schema forward by adding a nullable column to the BlockchainTransaction table
 * and a non-null flag to the Bets table, and moves it back by dropping both. The Entity Framework
 * Core migrator runs Up when the database moves past this step and Down when it is rolled back
 * before it. BuildTargetModel records the whole entity model as it stands once Up has run, and the
 * next migration is compared against it. It names entities by string rather than by CLR type, so
 * later edits to the model classes leave this snapshot unchanged.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations
{
    /// <summary>
    /// Ties this migration to StorageContext, so the migrator only applies it for that context. The
    /// Migration attribute's ID is written to the migrations history table, and its string order
    /// decides where this step falls among the others.
    /// </summary>
    [DbContext(typeof(StorageContext))]
    [Migration("20190225183934_bet.isDeleted")]
    public class betisDeleted : Migration
    {
        /// <summary>
        /// The two column additions are independent, so their order here carries no meaning.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing BlockchainTransaction rows simply get NULL and
            // no default is needed.
            migrationBuilder.AddColumn<string>(
                name: "externalWalletAddress",
                table: "BlockchainTransaction",
                nullable: true);
            
            // SQLite will not add a NOT NULL column without a non-null default, because every
            // existing row needs a value. With defaultValue false, every current bet starts out as
            // not deleted. Without the default, this step would fail on any database whose Bets
            // table already exists.
            migrationBuilder.AddColumn<bool>(
                name: "isDeleted",
                table: "Bets",
                nullable: false,
                defaultValue: false);
        }

        /// <summary>
        /// Undoes Up by dropping the same two columns from the same tables. Any values stored in
        /// externalWalletAddress or isDeleted are lost once it runs.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The table and column names here must match Up exactly, or the rollback would target
            // a column that is not there.
            migrationBuilder.DropColumn(
                name: "externalWalletAddress",
                table: "BlockchainTransaction");

            migrationBuilder.DropColumn(
                name: "isDeleted",
                table: "Bets");
        }

        /// <summary>
        /// Describes every entity, key, index and relationship as the model stands after this
        /// migration, and never touches the database itself. All entities are declared first and
        /// the relationships in a second pass. That way every entity a foreign key points at is
        /// already defined when the link is configured.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records which EF Core tooling produced the snapshot; it has no effect on the schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.2-servicing-10034");

            modelBuilder.Entity("Models.Bet", b =>
                {
                    // ValueGeneratedOnAdd marks the key as filled in by the database on insert, so
                    // a new Bet can be saved without setting id.
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("betType");

                    b.Property<long>("closeTime");

                    b.Property<string>("createdBy");

                    b.Property<ulong>("eventId");

                    b.Property<long>("freezeTime");

                    b.Property<string>("houseAddress");

                    b.Property<bool>("isCancelled");

                    // Mirrors the column that Up adds. The snapshot and Up must agree, or the next
                    // comparison would try to add or drop this column again.
                    b.Property<bool>("isDeleted");

                    b.Property<decimal>("maximumWager");

                    b.Property<decimal>("minimumWager");

                    b.Property<string>("network");

                    b.Property<string>("oracleAddress");

                    // Nullable, so a bet can exist without an output. It is the foreign key that
                    // the relationship pass near the end wires to OracleEventOutput.
                    b.Property<ulong?>("outputid");

                    b.Property<decimal>("payoutRate");

                    b.Property<uint>("remoteId");

                    b.HasKey("id");

                    // A non-unique index on the foreign key to HouseData, since many bets can
                    // share one houseAddress.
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

                    // A nullable foreign key to Bets.id, which makes a transaction's link to a bet
                    // optional.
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

                    // Unique, so no two BetTransactions rows can share a txid. Because the column
                    // is a nullable string, SQLite still allows several rows where it is NULL.
                    b.HasIndex("txid")
                        .IsUnique();

                    b.ToTable("BetTransactions");
                });

            // Blocks has only its key: no indexes and no relationships to other entities.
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

            // This table's name is singular, unlike the others, and ToTable must match the table
            // name that Up and Down use.
            modelBuilder.Entity("Models.BlockchainTransaction", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<decimal>("amount");

                    b.Property<decimal>("amountInUSD");

                    b.Property<bool>("confirmed");

                    b.Property<string>("crypto");

                    // The same nullable string column that Up adds.
                    b.Property<string>("externalWalletAddress");

                    b.Property<string>("from");

                    b.Property<string>("network");

                    b.Property<decimal>("networkFee");

                    b.Property<decimal>("networkFeeInUSD");

                    b.Property<long?>("requestTimeStamp");

                    // A nullable bool, so status has three states: true, false and unset.
                    b.Property<bool?>("status");

                    b.Property<long?>("timeStamp");

                    b.Property<string>("to");

                    b.Property<int>("transactionType");

                    b.Property<string>("txId");

                    b.HasKey("id");

                    // Like txid on BetTransactions, txId here is unique but may be NULL on more
                    // than one row.
                    b.HasIndex("txId")
                        .IsUnique();

                    b.ToTable("BlockchainTransaction");
                });

            modelBuilder.Entity("Models.HouseData", b =>
                {
                    // HouseData is keyed by its address string rather than by a number, and the
                    // key is still marked ValueGeneratedOnAdd as the numeric ones are.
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

            // OracleData is also keyed by address, and the relationship pass makes it the
            // principal for houses, events and subcategories.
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

                    // This is the nullable foreign key to OracleSubcategory. The subcategoryId
                    // column below is a separate non-null value with no relationship configured on
                    // it.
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

                    // A composite unique index: remoteId may repeat across networks or oracles,
                    // but each network, oracleAddress and remoteId triple appears at most once.
                    // For example, remoteId 5 can exist for two different oracles on one network,
                    // but not twice for the same oracle on that network.
                    b.HasIndex("network", "oracleAddress", "remoteId")
                        .IsUnique();

                    b.ToTable("OracleEvents");
                });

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

                    // A nullable foreign key to OracleEvents.id, indexed below, which lets one
                    // event own many outputs.
                    b.Property<ulong?>("oracleEventid");

                    b.Property<string>("possibleResultsJson");

                    b.Property<uint>("remoteId");

                    b.Property<string>("title");

                    b.HasKey("id");

                    b.HasIndex("oracleEventid");

                    b.ToTable("OracleEventsOutputs");
                });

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

                    // oracleaddress with a lower-case a is the foreign key to OracleData here and
                    // on HouseData, whereas OracleEvent spells it oracleAddress.
                    b.HasIndex("oracleaddress");

                    b.ToTable("OracleSubcategories");
                });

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

                    // TrackerData is keyed by address, like HouseData and OracleData.
                    b.HasKey("address");

                    b.ToTable("Trackers");
                });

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

                    // Both foreign keys of this link table are indexed, so lookups from either the
                    // house side or the tracker side avoid a full table scan.
                    b.HasIndex("houseAddress");

                    b.HasIndex("trackerAddress");

                    b.ToTable("TrackerHouses");
                });

            // The second pass, which configures relationships. Every foreign key it names is
            // declared nullable above, so each link is optional on the dependent side.
            modelBuilder.Entity("Models.Bet", b =>
                {
                    // WithMany("bets") gives HouseData a bets collection. houseAddress on Bet
                    // refers to HouseData's address key.
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("bets")
                        .HasForeignKey("houseAddress");

                    // WithMany() with no name means OracleEventOutput has no navigation back to
                    // its bets, so this link can only be followed from Bet.
                    b.HasOne("Models.OracleEventOutput", "output")
                        .WithMany()
                        .HasForeignKey("outputid");
                });

            modelBuilder.Entity("Models.BetTransaction", b =>
                {
                    // Gives Bet a transactions collection, filled through the nullable betid
                    // column.
                    b.HasOne("Models.Bet", "bet")
                        .WithMany("transactions")
                        .HasForeignKey("betid");
                });

            modelBuilder.Entity("Models.HouseData", b =>
                {
                    // One of three collections on OracleData, alongside events and subcategories,
                    // each reached through a different dependent entity.
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("houses")
                        .HasForeignKey("oracleaddress");
                });

            modelBuilder.Entity("Models.OracleEvent", b =>
                {
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("events")
                        .HasForeignKey("oracleAddress");

                    // Another one-way link: OracleSubcategory has no collection of events, so it
                    // can only be followed from OracleEvent.
                    b.HasOne("Models.OracleSubcategory", "oracleSubcategory")
                        .WithMany()
                        .HasForeignKey("oracleSubcategoryid");
                });

            modelBuilder.Entity("Models.OracleEventOutput", b =>
                {
                    // Gives OracleEvent its eventOutputs collection through oracleEventid.
                    b.HasOne("Models.OracleEvent", "oracleEvent")
                        .WithMany("eventOutputs")
                        .HasForeignKey("oracleEventid");
                });

            modelBuilder.Entity("Models.OracleSubcategory", b =>
                {
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("subcategories")
                        .HasForeignKey("oracleaddress");
                });

            modelBuilder.Entity("Models.TrackerHouse", b =>
                {
                    // TrackerHouse joins two principals: a house reaches its rows through
                    // trackerData, and a tracker reaches its rows through houses.
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("trackerData")
                        .HasForeignKey("houseAddress");

                    // trackerAddress points at TrackerData's address key, matching the index
                    // declared on this column earlier.
                    b.HasOne("Models.TrackerData", "tracker")
                        .WithMany("houses")
                        .HasForeignKey("trackerAddress");
                });
#pragma warning restore 612, 618
        }
    }
}
