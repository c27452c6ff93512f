/*
 * Adds a required 64-bit timestamp column to the OracleEvents table and an event timestamp column
 * to the Bets table, and gives every existing row the value 0. Rolling back removes both columns.
 * Up and Down are the two directions the Entity Framework Core migrator runs for this step.
 * BuildTargetModel describes the full entity model as it stands once Up has run. It first declares
 * each table's columns, keys and indexes, then makes a second pass over the same entities to wire
 * their foreign-key relationships.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations
{
    /// <summary>
    /// Binds the migration to StorageContext. The Migration attribute's ID string sets this step's
    /// place in the ordered migration history and is what gets recorded once it is applied.
    /// </summary>
    [DbContext(typeof(StorageContext))]
    [Migration("20190713225700_AddBetAndEventTimeStamps")]
    public class AddBetAndEventTimeStamps : Migration
    {
        /// <summary>
        /// Applies the schema change. The two columns do not depend on each other, so the order of
        /// the two AddColumn calls does not matter.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Declared non-nullable with a default of 0, so rows already in OracleEvents receive 0
            // and do not break the NOT NULL rule. The target model below maps this column to
            // OracleEvent.timeStamp.
            migrationBuilder.AddColumn<long>(
                name: "timeStamp",
                table: "OracleEvents",
                nullable: false,
                defaultValue: 0L);

            // Same pattern for Bets: each existing bet gets eventTimeStamp 0, matching the long
            // property Models.Bet.eventTimeStamp in the target model.
            migrationBuilder.AddColumn<long>(
                name: "eventTimeStamp",
                table: "Bets",
                nullable: false,
                defaultValue: 0L);
        }

        /// <summary>
        /// Reverses Up by dropping the same two columns, which discards any timestamps stored in
        /// them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "timeStamp",
                table: "OracleEvents");

            migrationBuilder.DropColumn(
                name: "eventTimeStamp",
                table: "Bets");
        }

        /// <summary>
        /// Entities are named by strings such as "Models.Bet" rather than by CLR types, so this
        /// description keeps the shape the schema has at this migration even if the classes change
        /// later.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            // id is a ulong key that the store generates on insert. outputid is nullable, so a bet
            // can exist with no linked event output. The relationship itself is configured in the
            // second pass below.
            modelBuilder.Entity("Models.Bet", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("betType");

                    b.Property<long>("closeTime");

                    b.Property<string>("createdBy");

                    b.Property<ulong>("eventId");

                    // The column added by Up; it is declared here so the model after this
                    // migration includes it.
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

                    // houseAddress and outputid are indexed because each is the foreign-key column
                    // of a relationship configured in the second pass.
                    b.HasIndex("houseAddress");

                    b.HasIndex("outputid");

                    b.ToTable("Bets");
                });

            // betid is nullable, so a transaction row can exist without being tied to a bet.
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

                    // The unique index rejects a second row with the same txid. SQLite treats
                    // NULLs as distinct, so several rows without a txid are still accepted.
                    b.HasIndex("txid")
                        .IsUnique();

                    b.ToTable("BetTransactions");
                });

            // Has no index beyond its key, so lookups by network or syncType scan the table.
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

            // requestTimeStamp, status and timeStamp are nullable, while the other value-type
            // columns are required. Table name is singular, unlike the other tables.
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

                    // Same unique rule as BetTransactions, applied to txId; rows with a NULL txId
                    // do not collide.
                    b.HasIndex("txId")
                        .IsUnique();

                    b.ToTable("BlockchainTransaction");
                });

            // Keyed by its string address rather than a generated number. closeBeforeStartTime and
            // closeEventOutcomeTime are nullable here but required on OracleData below.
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

                    // Indexed because oracleaddress is the foreign key to OracleData configured in
                    // the second pass.
                    b.HasIndex("oracleaddress");

                    b.ToTable("Houses");
                });

            // Keyed by address. Houses, events and subcategories point at it through their oracle
            // address columns.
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

            // Carries the timeStamp column added by Up. The single-column indexes on the
            // timestamps and oracleAddress let queries filter or sort by those columns without
            // scanning the table.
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

                    // Only oracleSubcategoryid takes part in the relationship configured below.
                    b.Property<ulong?>("oracleSubcategoryid");

                    b.Property<uint>("remoteId");

                    b.Property<long>("startTimestamp");

                    // A plain column with no foreign key or index, separate from
                    // oracleSubcategoryid.
                    b.Property<ulong>("subcategoryId");

                    b.Property<long>("timeStamp");

                    b.Property<string>("title");

                    b.HasKey("id");

                    b.HasIndex("closeTimestamp");

                    b.HasIndex("lastUpdatedTimestamp");

                    b.HasIndex("oracleAddress");

                    b.HasIndex("oracleSubcategoryid");

                    b.HasIndex("startTimestamp");

                    // Composite unique index: a remoteId may repeat across oracles or networks,
                    // but a second event whose network, oracleAddress and remoteId all equal an
                    // existing row's is rejected. A row with NULL in any of the three is not
                    // checked against the others.
                    b.HasIndex("network", "oracleAddress", "remoteId")
                        .IsUnique();

                    b.ToTable("OracleEvents");
                });

            // Outcome data is held in string columns. eventOutcome is nullable and sits beside the
            // separate isEventOutcomeSet flag.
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

            // Belongs to an oracle through oracleaddress, which is indexed for that relationship.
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

            // Keyed by address. It is the principal side for TrackerHouse rows through
            // trackerAddress.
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

            // Links a tracker address to a house address. Both are nullable strings, indexed, and
            // used as foreign keys in the second pass.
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

            // Second pass: relationships are configured only after all entities above are
            // declared. Every foreign-key column used here is nullable, so each relationship is
            // optional.
            modelBuilder.Entity("Models.Bet", b =>
                {
                    // Bet.house uses houseAddress as its key and appears on the house as the bets
                    // collection.
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("bets")
                        .HasForeignKey("houseAddress");

                    // WithMany() with no argument means OracleEventOutput has no collection
                    // navigation back to its bets.
                    b.HasOne("Models.OracleEventOutput", "output")
                        .WithMany()
                        .HasForeignKey("outputid");
                });

            modelBuilder.Entity("Models.BetTransaction", b =>
                {
                    // A transaction's bet is found through betid, and the bet lists its
                    // transactions in the transactions collection.
                    b.HasOne("Models.Bet", "bet")
                        .WithMany("transactions")
                        .HasForeignKey("betid");
                });

            modelBuilder.Entity("Models.HouseData", b =>
                {
                    // A house is tied to its oracle through oracleaddress; OracleData exposes
                    // these as houses.
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("houses")
                        .HasForeignKey("oracleaddress");
                });

            modelBuilder.Entity("Models.OracleEvent", b =>
                {
                    // Events hang off an oracle through oracleAddress, the same column used in the
                    // composite unique index above.
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("events")
                        .HasForeignKey("oracleAddress");

                    // Subcategory link with no inverse collection on OracleSubcategory.
                    b.HasOne("Models.OracleSubcategory", "oracleSubcategory")
                        .WithMany()
                        .HasForeignKey("oracleSubcategoryid");
                });

            modelBuilder.Entity("Models.OracleEventOutput", b =>
                {
                    // Outputs belong to an event through oracleEventid; OracleEvent lists them as
                    // eventOutputs.
                    b.HasOne("Models.OracleEvent", "oracleEvent")
                        .WithMany("eventOutputs")
                        .HasForeignKey("oracleEventid");
                });

            modelBuilder.Entity("Models.OracleSubcategory", b =>
                {
                    // Subcategories join OracleData through oracleaddress, listed on the oracle as
                    // subcategories.
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("subcategories")
                        .HasForeignKey("oracleaddress");
                });

            modelBuilder.Entity("Models.TrackerHouse", b =>
                {
                    // A TrackerHouse points at its house through houseAddress; the house lists
                    // these rows as trackerData.
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("trackerData")
                        .HasForeignKey("houseAddress");

                    // The same row points at its tracker through trackerAddress; the tracker lists
                    // them as houses.
                    b.HasOne("Models.TrackerData", "tracker")
                        .WithMany("houses")
                        .HasForeignKey("trackerAddress");
                });
#pragma warning restore 612, 618
        }
    }
}
