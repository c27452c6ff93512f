using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Models;

namespace SQLite.Migrations
{
    /// <summary>
    /// DbContext ties this migration to StorageContext, so the migration tools only pick it up for
    /// that context. The Migration id orders it among the other migrations by string sort, which is
    /// why it starts with a timestamp. It is also the key written to the migrations history table
    /// once Up has run.
    /// </summary>
    [DbContext(typeof(StorageContext))]
    [Migration("20190720104837_StoreOutputUpdateTimestamp")]
    public class StoreOutputUpdateTimestamp : Migration
    {
        /// <summary>
        /// The column is nullable with no default, so rows already in OracleEventsOutputs get NULL
        /// rather than a made-up value. A non-nullable long here would need an explicit
        /// defaultValue for existing rows.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<long>(
                name: "outputUpdateTimestamp",
                table: "OracleEventsOutputs",
                nullable: true);
        }

        /// <summary>
        /// Reverses Up by dropping the same column from the same table, so any timestamps stored in
        /// it are lost on rollback. The name and table strings must match Up exactly.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "outputUpdateTimestamp",
                table: "OracleEventsOutputs");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

            // Bet rows are keyed by a database-assigned ulong id. outputid is a nullable ulong, so
            // a bet may exist without an OracleEventOutput.
            modelBuilder.Entity("Models.Bet", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("betType");

                    b.Property<long>("closeTime");

                    b.Property<string>("createdBy");

                    b.Property<ulong>("eventId");

                    b.Property<long>("eventTimeStamp");

                    b.Property<long>("freezeTime");

                    b.Property<string>("houseAddress");

                    b.Property<bool>("isCancelled");

                    b.Property<bool>("isDeleted");

                    b.Property<decimal>("maximumWager");

                    b.Property<decimal>("minimumWager");

                    b.Property<string>("network");

                    b.Property<string>("oracleAddress");

                    b.Property<ulong?>("outputid");

                    b.Property<decimal>("payoutRate");

                    b.Property<uint>("remoteId");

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

                    // Unique index: inserting a second BetTransaction with a txid already in the
                    // table fails in the database. Lookups by txid use this index.
                    b.HasIndex("txid")
                        .IsUnique();

                    b.ToTable("BetTransactions");
                });

            // Block has no foreign keys or extra indexes; its rows are reached only by id or by
            // scanning.
            modelBuilder.Entity("Models.Block", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<ulong>("block");

                    b.Property<string>("network");

                    b.Property<System.DateTime>("networkLastSync");

                    b.Property<int>("syncType");

                    b.HasKey("id");

                    b.ToTable("Blocks");
                });

            // Maps to the singular table name BlockchainTransaction, unlike the plural names used
            // for the other tables.
            modelBuilder.Entity("Models.BlockchainTransaction", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<decimal>("amount");

                    b.Property<decimal>("amountInUSD");

                    b.Property<bool>("confirmed");

                    b.Property<string>("crypto");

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

                    // As with BetTransactions, txId is unique here, so each txId can appear in at
                    // most one BlockchainTransaction row.
                    b.HasIndex("txId")
                        .IsUnique();

                    b.ToTable("BlockchainTransaction");
                });

            // HouseData is keyed by its string address rather than a numeric id. Bet.houseAddress
            // and TrackerHouse.houseAddress point at this key.
            modelBuilder.Entity("Models.HouseData", b =>
                {
                    b.Property<string>("address")
                        .ValueGeneratedOnAdd();

                    b.Property<ulong>("block");

                    b.Property<ulong?>("blockUpdated");

                    b.Property<int?>("closeBeforeStartTime");

                    b.Property<int?>("closeEventOutcomeTime");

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

                    b.Property<ulong?>("oracleSubcategoryid");

                    b.Property<uint>("remoteId");

                    b.Property<long>("startTimestamp");

                    b.Property<ulong>("subcategoryId");

                    b.Property<long>("timeStamp");

                    b.Property<string>("title");

                    b.HasKey("id");

                    // The single-column indexes on the timestamp columns and oracleAddress speed
                    // filtering and sorting by those columns. They do not enforce uniqueness.
                    b.HasIndex("closeTimestamp");

                    b.HasIndex("lastUpdatedTimestamp");

                    b.HasIndex("oracleAddress");

                    b.HasIndex("oracleSubcategoryid");

                    b.HasIndex("startTimestamp");

                    // Composite unique index: the same remoteId may repeat across oracles or
                    // networks, but not for one network and oracle. For example, remoteId 5 may
                    // appear once for oracle A and once for oracle B on the same network, but a
                    // second row with that network, oracle A and remoteId 5 is rejected.
                    b.HasIndex("network", "oracleAddress", "remoteId")
                        .IsUnique();

                    b.ToTable("OracleEvents");
                });

            // OracleEventOutput is the table this migration changes. Each output hangs optionally
            // off an OracleEvent through oracleEventid.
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

                    // The property added by Up. It is long? to match the nullable column, so the
                    // snapshot and the schema agree on nullability.
                    b.Property<long?>("outputUpdateTimestamp");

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

                    b.HasIndex("oracleaddress");

                    b.ToTable("OracleSubcategories");
                });

            // TrackerData uses its string address as key, like HouseData and OracleData.
            // TrackerHouse.trackerAddress points to it.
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

            // TrackerHouse is an explicit join row between a tracker and a house, with its own id
            // and vote counts. A tracker–house pair is therefore not unique by schema: only id is.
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

            // Relationship pass. Every foreign key configured below is a nullable column, so each
            // relationship is optional: a dependent row can exist with no principal.
            modelBuilder.Entity("Models.Bet", b =>
                {
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("bets")
                        .HasForeignKey("houseAddress");

                    // WithMany() with no argument gives OracleEventOutput no collection of bets.
                    // The link is navigable only from Bet.output.
                    b.HasOne("Models.OracleEventOutput", "output")
                        .WithMany()
                        .HasForeignKey("outputid");
                });

            modelBuilder.Entity("Models.BetTransaction", b =>
                {
                    // Pairs Bet.transactions with BetTransaction.bet over betid.
                    b.HasOne("Models.Bet", "bet")
                        .WithMany("transactions")
                        .HasForeignKey("betid");
                });

            // Lets OracleData.houses list every house whose oracleaddress equals the oracle's
            // address.
            modelBuilder.Entity("Models.HouseData", b =>
                {
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("houses")
                        .HasForeignKey("oracleaddress");
                });

            modelBuilder.Entity("Models.OracleEvent", b =>
                {
                    // OracleEvent.oracleAddress is matched against OracleData.address, the string
                    // key, so it must hold an existing oracle address or null.
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("events")
                        .HasForeignKey("oracleAddress");

                    b.HasOne("Models.OracleSubcategory", "oracleSubcategory")
                        .WithMany()
                        .HasForeignKey("oracleSubcategoryid");
                });

            modelBuilder.Entity("Models.OracleEventOutput", b =>
                {
                    // Gives OracleEvent.eventOutputs the outputs whose oracleEventid equals the
                    // event's id.
                    b.HasOne("Models.OracleEvent", "oracleEvent")
                        .WithMany("eventOutputs")
                        .HasForeignKey("oracleEventid");
                });

            modelBuilder.Entity("Models.OracleSubcategory", b =>
                {
                    // Gives OracleData.subcategories the subcategories whose oracleaddress
                    // matches.
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("subcategories")
                        .HasForeignKey("oracleaddress");
                });

            modelBuilder.Entity("Models.TrackerHouse", b =>
                {
                    // TrackerHouse holds two foreign keys, to HouseData and to TrackerData.
                    // Together they join houses and trackers, exposed as HouseData.trackerData and
                    // TrackerData.houses.
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("trackerData")
                        .HasForeignKey("houseAddress");

                    b.HasOne("Models.TrackerData", "tracker")
                        .WithMany("houses")
                        .HasForeignKey("trackerAddress");
                });
#pragma warning restore 612, 618
        }
    }
}
