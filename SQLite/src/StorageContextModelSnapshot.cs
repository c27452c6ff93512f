/*
 * Describes the full database schema for the storage context as an Entity Framework Core model:
 * ten entity types with their columns, keys, indexes, table names and relationships. EF Core
 * compares this model with the current entity classes when a new migration is added, so it has to
 * match the schema that the latest migration leaves behind. The body runs in two passes. First it
 * declares every entity's scalar properties, key, indexes and table. Then a second block per
 * entity wires up foreign keys and navigation collections. Entities and properties are matched by
 * string, so each string here must equal the model's class or member name exactly, including case.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SQLite;

namespace SQLite.Migrations
{
    [DbContext(typeof(StorageContext))]
    partial class StorageContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

            // Bet rows go to the Bets table. houseAddress and outputid each get an index, so
            // finding the bets of a house or of an output does not scan the whole table.
            modelBuilder.Entity("Models.Bet", b =>
                {
                    // The database assigns the ulong id on insert. EF Core treats a default id of
                    // 0 as unset, so new bets are added with id left at 0.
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

                    // SQLite has no native decimal type, so the EF Core SQLite provider stores
                    // these decimal columns as TEXT.
                    b.Property<decimal>("maximumWager");

                    b.Property<decimal>("minimumWager");

                    b.Property<string>("network");

                    b.Property<string>("oracleAddress");

                    // Nullable, so a bet may exist with no linked output. This is the foreign key
                    // used by the output relationship in the second pass.
                    b.Property<ulong?>("outputid");

                    b.Property<decimal>("payoutRate");

                    b.Property<uint>("remoteId");

                    // id is the sole primary key. houseAddress is indexed but not unique, so one
                    // house can own many bets.
                    b.HasKey("id");

                    b.HasIndex("houseAddress");

                    b.HasIndex("outputid");

                    b.ToTable("Bets");
                });

            // BetTransaction rows point optionally at a Bet through betid. txid carries the only
            // unique constraint among the single-column indexes in this model.
            modelBuilder.Entity("Models.BetTransaction", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedByNickname");

                    b.Property<string>("address");

                    b.Property<decimal>("amount");

                    b.Property<int>("betEvent");

                    // Nullable foreign key, so a transaction row can be stored without being tied
                    // to any bet.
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

                    // The unique index rejects a second row with the same txid, so saving a
                    // duplicate transaction fails instead of storing it twice. SQLite still allows
                    // several rows whose txid is NULL.
                    b.HasIndex("txid")
                        .IsUnique();

                    b.ToTable("BetTransactions");
                });

            // Block has only its key and no other indexes, and no relationship refers to it.
            modelBuilder.Entity("Models.Block", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<ulong>("block");

                    b.Property<string>("network");

                    // This column is a DateTime, while the other entities in this model hold their
                    // times in long columns.
                    b.Property<DateTime>("networkLastSync");

                    b.Property<int>("syncType");

                    b.HasKey("id");

                    b.ToTable("Blocks");
                });

            // HouseData is keyed by its address string rather than a numeric id, so every foreign
            // key to a house (Bet.houseAddress, TrackerHouse.houseAddress) holds that string.
            modelBuilder.Entity("Models.HouseData", b =>
                {
                    b.Property<string>("address")
                        .ValueGeneratedOnAdd();

                    b.Property<ulong>("block");

                    b.Property<ulong?>("blockUpdated");

                    // These two columns are nullable ints here, while the same-named columns on
                    // OracleData are required.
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

                    // Lower-case oracleaddress is the foreign key to OracleData.address and is
                    // indexed below. Its spelling must match the model member exactly.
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

            // OracleData has no foreign keys of its own. It is the principal for houses, events
            // and subcategories, and each of those refers to it through its address string.
            modelBuilder.Entity("Models.OracleData", b =>
                {
                    b.Property<string>("address")
                        .ValueGeneratedOnAdd();

                    b.Property<ulong>("block");

                    b.Property<ulong?>("blockUpdated");

                    // Required ints. A row cannot be saved with these columns empty, unlike the
                    // nullable columns on HouseData.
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

            // OracleEvent has five single-column indexes for lookups by time, oracle and
            // subcategory, plus a composite unique index that identifies an event by where it came
            // from.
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

                    // Nullable foreign key used by the oracleSubcategory relationship in the
                    // second pass.
                    b.Property<ulong?>("oracleSubcategoryid");

                    b.Property<uint>("remoteId");

                    b.Property<long>("startTimestamp");

                    // A plain required column. The subcategory relationship does not use it; it
                    // uses oracleSubcategoryid instead.
                    b.Property<ulong>("subcategoryId");

                    b.Property<long>("timeStamp");

                    b.Property<string>("title");

                    b.HasKey("id");

                    b.HasIndex("closeTimestamp");

                    b.HasIndex("lastUpdatedTimestamp");

                    b.HasIndex("oracleAddress");

                    b.HasIndex("oracleSubcategoryid");

                    b.HasIndex("startTimestamp");

                    // remoteId only has to be unique within one network and oracle. For example,
                    // rows (net A, oracle X, 5) and (net A, oracle Y, 5) can both exist, but a
                    // second (net A, oracle X, 5) is rejected.
                    b.HasIndex("network", "oracleAddress", "remoteId")
                        .IsUnique();

                    b.ToTable("OracleEvents");
                });

            // Each output optionally belongs to one OracleEvent through oracleEventid. Bets can
            // also point at an output, through Bet.outputid.
            modelBuilder.Entity("Models.OracleEventOutput", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("announcement");

                    b.Property<uint>("decimals");

                    // Nullable and stored separately from the isEventOutcomeSet flag. The two
                    // columns are not tied together by any constraint.
                    b.Property<uint?>("eventOutcome");

                    b.Property<int>("eventOutputType");

                    b.Property<bool>("isEventOutcomeSet");

                    b.Property<string>("numericOutcomeJson");

                    b.Property<ulong?>("oracleEventid");

                    b.Property<long?>("outputUpdateTimestamp");

                    b.Property<string>("possibleResultsJson");

                    b.Property<uint>("remoteId");

                    b.Property<string>("title");

                    b.HasKey("id");

                    b.HasIndex("oracleEventid");

                    b.ToTable("OracleEventsOutputs");
                });

            // Subcategories belong optionally to an oracle through the indexed oracleaddress
            // column. OracleEvent refers to them one-way, with no collection on this side.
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

            // TrackerData is keyed by address, like HouseData and OracleData. It is linked to
            // houses only through TrackerHouse rows, never directly.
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

            // TrackerHouse is a join entity between a tracker and a house, each linked by an
            // indexed address string. It has its own id, so the same pair may appear in more than
            // one row.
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

            // Second pass: the Bet entity is reopened by name, and EF Core merges this
            // relationship configuration into the entity declared above.
            modelBuilder.Entity("Models.Bet", b =>
                {
                    // Gives HouseData a bets collection filled through Bet.houseAddress. The
                    // string foreign key is nullable, so a bet need not have a house.
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("bets")
                        .HasForeignKey("houseAddress");

                    // WithMany() without a name means OracleEventOutput has no collection of bets;
                    // the link is navigable only from Bet.output.
                    b.HasOne("Models.OracleEventOutput", "output")
                        .WithMany()
                        .HasForeignKey("outputid");
                });

            // Through betid, each transaction can reach its bet, and Bet.transactions collects all
            // rows with that betid.
            modelBuilder.Entity("Models.BetTransaction", b =>
                {
                    b.HasOne("Models.Bet", "bet")
                        .WithMany("transactions")
                        .HasForeignKey("betid");
                });

            // Links a house to its oracle through oracleaddress, which refers to OracleData's
            // address key, and fills OracleData.houses.
            modelBuilder.Entity("Models.HouseData", b =>
                {
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("houses")
                        .HasForeignKey("oracleaddress");
                });

            // Events are reached from an oracle through OracleData.events, keyed on the event's
            // oracleAddress column.
            modelBuilder.Entity("Models.OracleEvent", b =>
                {
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("events")
                        .HasForeignKey("oracleAddress");

                    // One-way link: OracleSubcategory has no collection of events, so queries must
                    // start from the event side.
                    b.HasOne("Models.OracleSubcategory", "oracleSubcategory")
                        .WithMany()
                        .HasForeignKey("oracleSubcategoryid");
                });

            // Fills OracleEvent.eventOutputs with every output whose oracleEventid equals the
            // event's id.
            modelBuilder.Entity("Models.OracleEventOutput", b =>
                {
                    b.HasOne("Models.OracleEvent", "oracleEvent")
                        .WithMany("eventOutputs")
                        .HasForeignKey("oracleEventid");
                });

            // Fills OracleData.subcategories through the subcategory's oracleaddress column.
            modelBuilder.Entity("Models.OracleSubcategory", b =>
                {
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("subcategories")
                        .HasForeignKey("oracleaddress");
                });

            // TrackerHouse rows appear in HouseData.trackerData and in TrackerData.houses, one
            // collection on each side of the join.
            modelBuilder.Entity("Models.TrackerHouse", b =>
                {
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("trackerData")
                        .HasForeignKey("houseAddress");

                    // Fills TrackerData.houses from trackerAddress. Together with the house link
                    // above, this gives a many-to-many link between trackers and houses through
                    // TrackerHouse rows.
                    b.HasOne("Models.TrackerData", "tracker")
                        .WithMany("houses")
                        .HasForeignKey("trackerAddress");
                });
#pragma warning restore 612, 618
        }
    }
}
