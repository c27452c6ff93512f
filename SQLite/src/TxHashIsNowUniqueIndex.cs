/*
 * An Entity Framework Core migration for the SQLite store that adds a BlockchainTransaction table
 * and makes transaction hashes unique in both BlockchainTransaction and BetTransactions. Up
 * creates the table first and then the two unique indexes, because the txId index needs the table
 * to exist. Down undoes this by dropping the table and the BetTransactions index. BuildTargetModel
 * records the full entity model as it stands once Up has run, and the EF tooling compares against
 * that model when it scaffolds the next migration.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SQLite;

namespace SQLite.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to StorageContext. EF stores the Migration
    /// attribute's id in its history table and sorts migrations by that id to decide the order they
    /// apply in.
    /// </summary>
    [DbContext(typeof(StorageContext))]
    [Migration("20181022164023_TxHashIsNowUniqueIndex")]
    public class TxHashIsNowUniqueIndex : Migration
    {
        /// <summary>
        /// Runs when the database is migrated forward past this migration. If BetTransactions
        /// already holds two rows with the same non-null txid, creating the unique index fails and
        /// the migration stops, so such duplicates have to be gone before it runs.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each column's nullability follows its CLR type: value types such as amount,
            // confirmed and transactionType become NOT NULL, while strings and the long?/bool?
            // fields accept NULL. The Sqlite:Autoincrement annotation on id makes the provider
            // emit AUTOINCREMENT, so SQLite never hands out the id of a deleted row again.
            migrationBuilder.CreateTable(
                name: "BlockchainTransaction",
                columns: table => new
                {
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    crypto = table.Column<string>(nullable: true),
                    from = table.Column<string>(nullable: true),
                    network = table.Column<string>(nullable: true),
                    to = table.Column<string>(nullable: true),
                    amount = table.Column<decimal>(nullable: false),
                    amountInUSD = table.Column<decimal>(nullable: false),
                    networkFee = table.Column<decimal>(nullable: false),
                    networkFeeInUSD = table.Column<decimal>(nullable: false),
                    confirmed = table.Column<bool>(nullable: false),
                    requestTimeStamp = table.Column<long>(nullable: true),
                    timeStamp = table.Column<long>(nullable: true),
                    transactionType = table.Column<int>(nullable: false),
                    status = table.Column<bool>(nullable: true),
                    txId = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The key is the single id column, which is the form SQLite requires for an
                    // AUTOINCREMENT INTEGER PRIMARY KEY.
                    table.PrimaryKey("PK_BlockchainTransaction", x => x.id);
                });

            // Unique index on the existing BetTransactions table's txid column. SQLite treats
            // NULLs as distinct in a unique index, so any number of rows may have a NULL txid. A
            // second row with the same hash, say "abc", is rejected on insert or update.
            migrationBuilder.CreateIndex(
                name: "IX_BetTransactions_txid",
                table: "BetTransactions",
                column: "txid",
                unique: true);

            // The same rule applies to the new table's txId. The name follows EF's default
            // IX_Table_Column pattern, which is how the snapshot below, which gives no index
            // names, refers to this same index.
            migrationBuilder.CreateIndex(
                name: "IX_BlockchainTransaction_txId",
                table: "BlockchainTransaction",
                column: "txId",
                unique: true);
        }

        /// <summary>
        /// Runs when migrating back below this migration. In SQLite, dropping BlockchainTransaction
        /// also drops IX_BlockchainTransaction_txId, so only the BetTransactions index needs an
        /// explicit DropIndex.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes the table together with all its rows, so rolling back discards every stored
            // blockchain transaction.
            migrationBuilder.DropTable(
                name: "BlockchainTransaction");

            // Leaves the BetTransactions rows untouched and only lifts the uniqueness rule on
            // txid.
            migrationBuilder.DropIndex(
                name: "IX_BetTransactions_txid",
                table: "BetTransactions");
        }

        /// <summary>
        /// Describes the whole model as of this migration, including entities this migration does
        /// not touch, because EF keeps a complete snapshot with each migration rather than a diff.
        /// Entities are named by strings such as "Models.Bet" rather than by CLR type, so this
        /// snapshot does not depend on the model classes it describes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records which EF Core build produced this model; the tooling reads it, and it has no
            // effect on the schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.0-preview1-35029");

            // Each entity is first declared with its scalar properties, key, indexes and table.
            // Relationships are added in a second pass further down, once every entity type
            // exists.
            modelBuilder.Entity("Models.Bet", b =>
                {
                    // ValueGeneratedOnAdd lets the database assign id. EF treats the CLR default 0
                    // as unset, leaves it out of the INSERT and reads back the generated value.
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

                    // outputid is nullable, so a Bet can be stored without an OracleEventOutput.
                    // It backs the output relationship declared below.
                    b.Property<ulong?>("outputid");

                    b.Property<decimal>("payoutRate");

                    b.Property<uint>("remoteId");

                    b.HasKey("id");

                    // houseAddress and outputid get non-unique indexes because they serve as
                    // foreign key columns in the relationships below.
                    b.HasIndex("houseAddress");

                    b.HasIndex("outputid");

                    b.ToTable("Bets");
                });

            // Its txid index is marked IsUnique here to match the index Up creates, so the next
            // scaffolded migration does not try to create it again.
            modelBuilder.Entity("Models.BetTransaction", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedByNickname");

                    b.Property<string>("address");

                    b.Property<decimal>("amount");

                    b.Property<int>("betEvent");

                    // betid is nullable, so a transaction row can exist without a linked Bet.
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

                    b.HasIndex("txid")
                        .IsUnique();

                    b.ToTable("BetTransactions");
                });

            // Block has no index beyond its primary key.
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

            // Mirrors the table created in Up column for column. The snapshot lists properties in
            // sorted order after the key, so its order differs from CreateTable without any
            // effect.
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

                    // requestTimeStamp and timeStamp are long? and status is bool?, which is why
                    // these became nullable columns while amount and confirmed did not.
                    b.Property<long?>("requestTimeStamp");

                    b.Property<bool?>("status");

                    b.Property<long?>("timeStamp");

                    b.Property<string>("to");

                    b.Property<int>("transactionType");

                    b.Property<string>("txId");

                    b.HasKey("id");

                    b.HasIndex("txId")
                        .IsUnique();

                    b.ToTable("BlockchainTransaction");
                });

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

                    // The lowercase spelling oracleaddress is the property that the OracleData
                    // relationship further down refers to.
                    b.Property<string>("oracleaddress");

                    b.Property<string>("ownersAddressesInternal");

                    b.Property<string>("ownersPercentageInternal");

                    b.Property<string>("shortMessage");

                    b.Property<uint>("trackersNumber");

                    b.Property<uint>("upVotes");

                    b.Property<long>("version");

                    // HouseData is keyed by its string address rather than a numeric id, and the
                    // other tables refer to houses by that string.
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

                    // oracleSubcategoryid is the nullable foreign key for the oracleSubcategory
                    // relationship. subcategoryId below is a separate plain column that no
                    // relationship in this snapshot uses.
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

                    b.ToTable("OracleEvents");
                });

            modelBuilder.Entity("Models.OracleEventOutput", b =>
                {
                    b.Property<ulong>("id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("announcement");

                    b.Property<uint>("decimals");

                    // eventOutcome is a nullable uint, while isEventOutcomeSet is a separate
                    // non-null flag column.
                    b.Property<uint?>("eventOutcome");

                    b.Property<int>("eventOutputType");

                    b.Property<bool>("isEventOutcomeSet");

                    // numericOutcomeJson and possibleResultsJson are plain string columns, so the
                    // schema sees none of the structure inside them.
                    b.Property<string>("numericOutcomeJson");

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

                    b.HasIndex("oracleaddress");

                    b.ToTable("OracleSubcategories");
                });

            // Like HouseData and OracleData, TrackerData uses its string address as the primary
            // key.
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

            // TrackerHouse links a tracker to a house through trackerAddress and houseAddress.
            // Both are indexed for the relationships declared below.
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

            // In this second pass each HasOne/WithMany pair declares a one-to-many relationship
            // whose foreign key is the named property. Every foreign key here is nullable, either
            // a ulong? or a string, so each relationship is optional and a dependent row may have
            // no principal.
            modelBuilder.Entity("Models.Bet", b =>
                {
                    // Bet.houseAddress points at HouseData's string key address, and HouseData
                    // exposes the reverse collection as bets.
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("bets")
                        .HasForeignKey("houseAddress");

                    // WithMany() with no argument gives OracleEventOutput no collection back to
                    // its bets, so the link can be followed only from Bet.output.
                    b.HasOne("Models.OracleEventOutput", "output")
                        .WithMany()
                        .HasForeignKey("outputid");
                });

            // A BetTransaction optionally belongs to one Bet, and that Bet lists it in
            // transactions.
            modelBuilder.Entity("Models.BetTransaction", b =>
                {
                    b.HasOne("Models.Bet", "bet")
                        .WithMany("transactions")
                        .HasForeignKey("betid");
                });

            // oracleaddress is the lowercase property on HouseData, and it matches OracleData's
            // string key.
            modelBuilder.Entity("Models.HouseData", b =>
                {
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("houses")
                        .HasForeignKey("oracleaddress");
                });

            // An OracleEvent refers to its oracle by address, and optionally to a subcategory
            // through oracleSubcategoryid.
            modelBuilder.Entity("Models.OracleEvent", b =>
                {
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("events")
                        .HasForeignKey("oracleAddress");

                    // Like Bet.output, this link goes one way only: OracleSubcategory has no
                    // collection of events.
                    b.HasOne("Models.OracleSubcategory", "oracleSubcategory")
                        .WithMany()
                        .HasForeignKey("oracleSubcategoryid");
                });

            // An OracleEvent's eventOutputs holds the outputs whose oracleEventid equals that
            // event's id.
            modelBuilder.Entity("Models.OracleEventOutput", b =>
                {
                    b.HasOne("Models.OracleEvent", "oracleEvent")
                        .WithMany("eventOutputs")
                        .HasForeignKey("oracleEventid");
                });

            // With this block, OracleData is the principal of three collections in the snapshot,
            // houses, events and subcategories, each joined on its address.
            modelBuilder.Entity("Models.OracleSubcategory", b =>
                {
                    b.HasOne("Models.OracleData", "oracle")
                        .WithMany("subcategories")
                        .HasForeignKey("oracleaddress");
                });

            // TrackerHouse sits between TrackerData and HouseData. One tracker lists many
            // TrackerHouse rows in houses, and one house lists them in trackerData.
            modelBuilder.Entity("Models.TrackerHouse", b =>
                {
                    b.HasOne("Models.HouseData", "house")
                        .WithMany("trackerData")
                        .HasForeignKey("houseAddress");

                    // trackerAddress is compared with TrackerData's string key address, the same
                    // way houseAddress above is compared with HouseData's.
                    b.HasOne("Models.TrackerData", "tracker")
                        .WithMany("houses")
                        .HasForeignKey("trackerAddress");
                });
#pragma warning restore 612, 618
        }
    }
}
