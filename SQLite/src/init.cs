/*
 * Builds the first StorageContext schema in SQLite: a Blocks table, then tables for oracles,
 * trackers, houses, subcategories, events, event outputs, bets and bet transactions, then
 * secondary indexes. Up creates each table only after every table its foreign keys name, and it
 * adds all indexes once every table exists. Oracles, Trackers and Houses are keyed by address
 * strings, and every other table uses an autoincrement integer id. All nine foreign keys are
 * nullable and use Restrict, so rows have to be deleted from the dependents upward. Its migration
 * id sorts before those of OracleEventnetworkoracleAddressremoteIdIndex and
 * DropBlockchainTransaction, so it runs before both.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SQLite.Migrations
{
    [DbContext(typeof(StorageContext))]
    [Migration("20181004205310_init")]
    public partial class init : Migration
    {
        /// <summary>
        /// Creation order matters: every principal table (Oracles, Trackers, Houses,
        /// OracleSubcategories, OracleEvents, OracleEventsOutputs, Bets) is created before any
        /// table whose foreign key points at it. With SQLite the foreign keys are declared inline
        /// in CREATE TABLE, so moving a dependent table above its principal breaks that ordering.
        /// Down, in init.Designer.cs, drops them again, each dependent before its principal.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Blocks comes first because it has no foreign keys and no table refers to it, so its
            // place in the order does not matter. With Autoincrement, SQLite never hands out a
            // used id again. For example, if rows 1 to 5 exist and row 5 is deleted, the next
            // insert gets 6, not 5. This Up puts no unique constraint on network or syncType, so
            // several rows can hold sync state for the same network.
            migrationBuilder.CreateTable(
                name: "Blocks",
                columns: table => new
                {
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    block = table.Column<ulong>(nullable: false),
                    network = table.Column<string>(nullable: true),
                    networkLastSync = table.Column<DateTime>(nullable: false),
                    syncType = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // AUTOINCREMENT is only allowed on an INTEGER PRIMARY KEY, so this id is
                    // SQLite's rowid alias. Lookups by id use the table's own B-tree and need no
                    // separate index.
                    table.PrimaryKey("PK_Blocks", x => x.id);
                });

            // Oracles must exist before Houses, OracleSubcategories and OracleEvents, because each
            // of them declares a foreign key to Oracles.address. address is NOT NULL and has no
            // Autoincrement, so every insert has to supply it. A second row with the same address
            // fails as a primary-key violation.
            migrationBuilder.CreateTable(
                name: "Oracles",
                columns: table => new
                {
                    address = table.Column<string>(nullable: false),
                    block = table.Column<ulong>(nullable: false),
                    blockUpdated = table.Column<ulong>(nullable: true),
                    closeBeforeStartTime = table.Column<int>(nullable: false),
                    closeEventOutcomeTime = table.Column<int>(nullable: false),
                    createdTimestamp = table.Column<long>(nullable: false),
                    creatorName = table.Column<string>(nullable: true),
                    lastUpdatedTimestamp = table.Column<long>(nullable: false),
                    name = table.Column<string>(nullable: true),
                    network = table.Column<string>(nullable: true),
                    version = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    // The address string is the natural key. Houses, OracleSubcategories and
                    // OracleEvents refer to it, so an oracle row cannot change its address or be
                    // deleted while any of them still refer to it.
                    table.PrimaryKey("PK_Oracles", x => x.address);
                });

            // Trackers has no foreign keys of its own, so it only has to come before
            // TrackerHouses. killed and managed are NOT NULL booleans, so every tracker row holds
            // an explicit true or false for each.
            migrationBuilder.CreateTable(
                name: "Trackers",
                columns: table => new
                {
                    address = table.Column<string>(nullable: false),
                    block = table.Column<ulong>(nullable: false),
                    blockUpdated = table.Column<ulong>(nullable: true),
                    createdTimestamp = table.Column<long>(nullable: false),
                    creatorName = table.Column<string>(nullable: true),
                    killed = table.Column<bool>(nullable: false),
                    lastUpdatedTimestamp = table.Column<long>(nullable: false),
                    managed = table.Column<bool>(nullable: false),
                    name = table.Column<string>(nullable: true),
                    network = table.Column<string>(nullable: true),
                    version = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    // Trackers are keyed by address, like Oracles and Houses. TrackerHouses refers
                    // to this key.
                    table.PrimaryKey("PK_Trackers", x => x.address);
                });

            // Houses has to follow Oracles, which its oracleaddress key points at, and come before
            // TrackerHouses and Bets. newHouseAddress and oldOracleAddress are plain text columns
            // with no foreign key, so the database accepts any value in them, including one that
            // matches no row. ownersAddressesInternal and ownersPercentageInternal are single text
            // columns, and the database does not check or parse what they hold.
            migrationBuilder.CreateTable(
                name: "Houses",
                columns: table => new
                {
                    address = table.Column<string>(nullable: false),
                    oracleaddress = table.Column<string>(nullable: true),
                    block = table.Column<ulong>(nullable: false),
                    blockUpdated = table.Column<ulong>(nullable: true),
                    countryISO = table.Column<string>(nullable: true),
                    createdTimestamp = table.Column<long>(nullable: false),
                    creatorName = table.Column<string>(nullable: true),
                    downVotes = table.Column<uint>(nullable: false),
                    housePercentage = table.Column<uint>(nullable: false),
                    isSelected = table.Column<bool>(nullable: false),
                    lastUpdatedTimestamp = table.Column<long>(nullable: false),
                    managed = table.Column<bool>(nullable: false),
                    name = table.Column<string>(nullable: true),
                    network = table.Column<string>(nullable: true),
                    newBetsPaused = table.Column<bool>(nullable: false),
                    newHouseAddress = table.Column<string>(nullable: true),
                    oldOracleAddress = table.Column<string>(nullable: true),
                    oraclePercentage = table.Column<uint>(nullable: false),
                    ownersAddressesInternal = table.Column<string>(nullable: true),
                    ownersPercentageInternal = table.Column<string>(nullable: true),
                    shortMessage = table.Column<string>(nullable: true),
                    trackersNumber = table.Column<uint>(nullable: false),
                    upVotes = table.Column<uint>(nullable: false),
                    version = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    // Houses.address is the key that TrackerHouses and Bets refer to.
                    table.PrimaryKey("PK_Houses", x => x.address);
                    // oracleaddress is nullable, so a house may exist without an oracle. Restrict
                    // blocks deleting an oracle that is still linked to a house, and the dependent
                    // rows must be removed first.
                    table.ForeignKey(
                        name: "FK_Houses_Oracles_oracleaddress",
                        column: x => x.oracleaddress,
                        principalTable: "Oracles",
                        principalColumn: "address",
                        onDelete: ReferentialAction.Restrict);
                });

            // OracleSubcategories follows Oracles and comes before OracleEvents, whose
            // oracleSubcategoryid points at this table's id. This Up adds no unique constraint on
            // network or remoteId, so the same remote subcategory can be stored in more than one
            // row.
            migrationBuilder.CreateTable(
                name: "OracleSubcategories",
                columns: table => new
                {
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    oracleaddress = table.Column<string>(nullable: true),
                    block = table.Column<ulong>(nullable: false),
                    blockUpdated = table.Column<ulong>(nullable: true),
                    country = table.Column<string>(nullable: true),
                    createdTimestamp = table.Column<long>(nullable: false),
                    hidden = table.Column<bool>(nullable: false),
                    lastUpdatedTimestamp = table.Column<long>(nullable: false),
                    name = table.Column<string>(nullable: true),
                    network = table.Column<string>(nullable: true),
                    oracleCategory = table.Column<int>(nullable: false),
                    remoteId = table.Column<uint>(nullable: false)
                },
                constraints: table =>
                {
                    // The key is the local id, not remoteId. Events therefore link to a
                    // subcategory through this id, and the remoteId value plays no part in that
                    // link.
                    table.PrimaryKey("PK_OracleSubcategories", x => x.id);
                    // A nullable link means a subcategory may have no oracle. Restrict means the
                    // subcategories must be removed before their oracle.
                    table.ForeignKey(
                        name: "FK_OracleSubcategories_Oracles_oracleaddress",
                        column: x => x.oracleaddress,
                        principalTable: "Oracles",
                        principalColumn: "address",
                        onDelete: ReferentialAction.Restrict);
                });

            // TrackerHouses is a join between Trackers and Houses with its own surrogate id. No
            // unique constraint is put on the (trackerAddress, houseAddress) pair, so duplicate
            // links are accepted.
            migrationBuilder.CreateTable(
                name: "TrackerHouses",
                columns: table => new
                {
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    houseAddress = table.Column<string>(nullable: true),
                    trackerAddress = table.Column<string>(nullable: true),
                    block = table.Column<ulong>(nullable: false),
                    blockUpdated = table.Column<ulong>(nullable: true),
                    createdTimestamp = table.Column<long>(nullable: false),
                    downVotes = table.Column<uint>(nullable: false),
                    isActive = table.Column<bool>(nullable: false),
                    lastUpdatedTimestamp = table.Column<long>(nullable: false),
                    network = table.Column<string>(nullable: true),
                    oldHouseAddress = table.Column<string>(nullable: true),
                    owner = table.Column<string>(nullable: true),
                    upVotes = table.Column<uint>(nullable: false)
                },
                constraints: table =>
                {
                    // Because the key is a surrogate id and duplicate pairs are allowed, a delete
                    // that matches on houseAddress and trackerAddress together may remove more
                    // than one row.
                    table.PrimaryKey("PK_TrackerHouses", x => x.id);
                    // Restrict: a house referenced here cannot be deleted until these rows are
                    // removed.
                    table.ForeignKey(
                        name: "FK_TrackerHouses_Houses_houseAddress",
                        column: x => x.houseAddress,
                        principalTable: "Houses",
                        principalColumn: "address",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict: a tracker referenced here cannot be deleted until these rows are
                    // removed.
                    table.ForeignKey(
                        name: "FK_TrackerHouses_Trackers_trackerAddress",
                        column: x => x.trackerAddress,
                        principalTable: "Trackers",
                        principalColumn: "address",
                        onDelete: ReferentialAction.Restrict);
                });

            // OracleEvents follows its two principals, Oracles and OracleSubcategories, and comes
            // before OracleEventsOutputs. Uniqueness of (network, oracleAddress, remoteId) is
            // added only later by OracleEventnetworkoracleAddressremoteIdIndex, so until then
            // repeated events are accepted. No constraint orders startTimestamp, freezeTimestamp,
            // closeTimestamp and endTimestamp against each other, so any combination of values is
            // stored as given.
            migrationBuilder.CreateTable(
                name: "OracleEvents",
                columns: table => new
                {
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    oracleAddress = table.Column<string>(nullable: true),
                    oracleSubcategoryid = table.Column<ulong>(nullable: true),
                    announcement = table.Column<string>(nullable: true),
                    block = table.Column<ulong>(nullable: false),
                    blockUpdated = table.Column<ulong>(nullable: true),
                    closeTimestamp = table.Column<long>(nullable: false),
                    createdTimestamp = table.Column<long>(nullable: false),
                    endTimestamp = table.Column<long>(nullable: false),
                    freezeTimestamp = table.Column<long>(nullable: false),
                    isCancelled = table.Column<bool>(nullable: false),
                    lastUpdatedTimestamp = table.Column<long>(nullable: false),
                    network = table.Column<string>(nullable: true),
                    oracleCategory = table.Column<int>(nullable: false),
                    remoteId = table.Column<uint>(nullable: false),
                    startTimestamp = table.Column<long>(nullable: false),
                    subcategoryId = table.Column<ulong>(nullable: false),
                    title = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // OracleEventsOutputs.oracleEventid refers to this id. Bets.eventId also holds
                    // an unsigned integer, but it has no foreign key, so it is never checked
                    // against this column.
                    table.PrimaryKey("PK_OracleEvents", x => x.id);
                    // An event can point at an oracle directly and also through its subcategory.
                    // The schema does not check that both point to the same oracle.
                    table.ForeignKey(
                        name: "FK_OracleEvents_Oracles_oracleAddress",
                        column: x => x.oracleAddress,
                        principalTable: "Oracles",
                        principalColumn: "address",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict means subcategories that are still referenced by events cannot be
                    // deleted. That makes the full delete order outputs, then events, then
                    // subcategories, then oracles.
                    table.ForeignKey(
                        name: "FK_OracleEvents_OracleSubcategories_oracleSubcategoryid",
                        column: x => x.oracleSubcategoryid,
                        principalTable: "OracleSubcategories",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Outputs must follow OracleEvents and come before Bets, which refers to them.
            // isEventOutcomeSet and the nullable eventOutcome are separate columns that the schema
            // does not tie together. A row can hold false with an outcome value, or true with a
            // null outcome. numericOutcomeJson and possibleResultsJson are plain text, and the
            // database stores any string in them without checking it.
            migrationBuilder.CreateTable(
                name: "OracleEventsOutputs",
                columns: table => new
                {
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    oracleEventid = table.Column<ulong>(nullable: true),
                    announcement = table.Column<string>(nullable: true),
                    decimals = table.Column<uint>(nullable: false),
                    eventOutcome = table.Column<uint>(nullable: true),
                    eventOutputType = table.Column<int>(nullable: false),
                    isEventOutcomeSet = table.Column<bool>(nullable: false),
                    numericOutcomeJson = table.Column<string>(nullable: true),
                    possibleResultsJson = table.Column<string>(nullable: true),
                    remoteId = table.Column<uint>(nullable: false),
                    title = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // remoteId is neither part of the key nor unique, so two outputs of the same
                    // event may share a remoteId.
                    table.PrimaryKey("PK_OracleEventsOutputs", x => x.id);
                    // A nullable link allows an output with no event. Restrict keeps an event from
                    // being deleted while it still has outputs.
                    table.ForeignKey(
                        name: "FK_OracleEventsOutputs_OracleEvents_oracleEventid",
                        column: x => x.oracleEventid,
                        principalTable: "OracleEvents",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Bets must follow Houses and OracleEventsOutputs and come before BetTransactions.
            // eventId and oracleAddress sit beside the real foreign keys but are plain columns.
            // eventId is NOT NULL yet refers to nothing, so the only checked path from a bet to an
            // event runs through outputid. minimumWager, maximumWager and payoutRate are NOT NULL
            // decimals, and no check keeps minimumWager at or below maximumWager.
            migrationBuilder.CreateTable(
                name: "Bets",
                columns: table => new
                {
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    houseAddress = table.Column<string>(nullable: true),
                    outputid = table.Column<ulong>(nullable: true),
                    betType = table.Column<int>(nullable: false),
                    closeTime = table.Column<long>(nullable: false),
                    createdBy = table.Column<string>(nullable: true),
                    eventId = table.Column<ulong>(nullable: false),
                    freezeTime = table.Column<long>(nullable: false),
                    isCancelled = table.Column<bool>(nullable: false),
                    maximumWager = table.Column<decimal>(nullable: false),
                    minimumWager = table.Column<decimal>(nullable: false),
                    network = table.Column<string>(nullable: true),
                    oracleAddress = table.Column<string>(nullable: true),
                    payoutRate = table.Column<decimal>(nullable: false),
                    remoteId = table.Column<uint>(nullable: false)
                },
                constraints: table =>
                {
                    // BetTransactions.betid refers to this id, which is why Bets has to exist
                    // before BetTransactions is created.
                    table.PrimaryKey("PK_Bets", x => x.id);
                    // Restrict: a house that still has bets cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Bets_Houses_houseAddress",
                        column: x => x.houseAddress,
                        principalTable: "Houses",
                        principalColumn: "address",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict: an output can be deleted only after the bets that refer to it are
                    // removed.
                    table.ForeignKey(
                        name: "FK_Bets_OracleEventsOutputs_outputid",
                        column: x => x.outputid,
                        principalTable: "OracleEventsOutputs",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            // BetTransactions is created last because it depends on Bets and nothing depends on
            // it. Its houseAddress is a plain column with no foreign key, unlike
            // Bets.houseAddress, so a transaction can name a house that does not exist. txid is
            // nullable and gets no index in this Up. The snapshot in
            // OracleEventnetworkoracleAddressremoteIdIndex declares it unique, so that index comes
            // from a migration applied after this one.
            migrationBuilder.CreateTable(
                name: "BetTransactions",
                columns: table => new
                {
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    betid = table.Column<ulong>(nullable: true),
                    CreatedByNickname = table.Column<string>(nullable: true),
                    address = table.Column<string>(nullable: true),
                    amount = table.Column<decimal>(nullable: false),
                    betEvent = table.Column<int>(nullable: false),
                    block = table.Column<ulong>(nullable: false),
                    blockUpdated = table.Column<ulong>(nullable: true),
                    createdTimestamp = table.Column<long>(nullable: false),
                    forecast = table.Column<uint>(nullable: false),
                    forecastValue = table.Column<string>(nullable: true),
                    houseAddress = table.Column<string>(nullable: true),
                    lastUpdatedTimestamp = table.Column<long>(nullable: false),
                    network = table.Column<string>(nullable: true),
                    transactionState = table.Column<int>(nullable: false),
                    txid = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The key is id, not txid, so a transaction row can be saved with a null txid
                    // before the hash is known.
                    table.PrimaryKey("PK_BetTransactions", x => x.id);
                    // Restrict: bet transactions must be deleted before their bet. The full chain
                    // is BetTransactions, then Bets, then OracleEventsOutputs.
                    table.ForeignKey(
                        name: "FK_BetTransactions_Bets_betid",
                        column: x => x.betid,
                        principalTable: "Bets",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            // SQLite does not index foreign key columns on its own. These IX_ indexes keep joins
            // and the foreign key checks that Restrict triggers on parent deletes from scanning
            // the whole child table.
            migrationBuilder.CreateIndex(
                name: "IX_Bets_houseAddress",
                table: "Bets",
                column: "houseAddress");

            // The index is not unique, so any number of bets may point at the same output. SQLite
            // indexes NULL values too, so bets with no output are also found by a seek.
            migrationBuilder.CreateIndex(
                name: "IX_Bets_outputid",
                table: "Bets",
                column: "outputid");

            // A non-unique index fits the one-to-many link from a bet to its transactions. Loading
            // a bet's transactions filters on betid and seeks here.
            migrationBuilder.CreateIndex(
                name: "IX_BetTransactions_betid",
                table: "BetTransactions",
                column: "betid");

            // Index names follow IX_<table>_<column>, the name EF Core derives from the model.
            // Renaming one here would leave the database out of step with the name that a later
            // DropIndex or the model snapshot uses.
            migrationBuilder.CreateIndex(
                name: "IX_Houses_oracleaddress",
                table: "Houses",
                column: "oracleaddress");

            // closeTimestamp, lastUpdatedTimestamp and startTimestamp are indexed for time-range
            // lookups on events, and they are not foreign keys. Each one is non-null, so every
            // event has an entry in each index.
            migrationBuilder.CreateIndex(
                name: "IX_OracleEvents_closeTimestamp",
                table: "OracleEvents",
                column: "closeTimestamp");

            // With this index, a query for events changed after a given lastUpdatedTimestamp can
            // seek to that value instead of reading every event.
            migrationBuilder.CreateIndex(
                name: "IX_OracleEvents_lastUpdatedTimestamp",
                table: "OracleEvents",
                column: "lastUpdatedTimestamp");

            // Events with a null oracleAddress are kept in the index under NULL, so a filter on
            // oracleAddress IS NULL can use this index as well.
            migrationBuilder.CreateIndex(
                name: "IX_OracleEvents_oracleAddress",
                table: "OracleEvents",
                column: "oracleAddress");

            // Only the foreign key column is indexed. The plain subcategoryId column gets no index
            // here, so a filter on subcategoryId reads the whole OracleEvents table.
            migrationBuilder.CreateIndex(
                name: "IX_OracleEvents_oracleSubcategoryid",
                table: "OracleEvents",
                column: "oracleSubcategoryid");

            // A range filter on startTimestamp, such as events starting between two values, can
            // seek within this index instead of scanning.
            migrationBuilder.CreateIndex(
                name: "IX_OracleEvents_startTimestamp",
                table: "OracleEvents",
                column: "startTimestamp");

            // Loading an event's outputs, the eventOutputs collection in the model snapshot,
            // filters on oracleEventid and seeks here.
            migrationBuilder.CreateIndex(
                name: "IX_OracleEventsOutputs_oracleEventid",
                table: "OracleEventsOutputs",
                column: "oracleEventid");

            // Together with IX_Houses_oracleaddress and IX_OracleEvents_oracleAddress, this index
            // covers all three tables that refer to Oracles. Each child table can then be checked
            // by index when an oracle is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_OracleSubcategories_oracleaddress",
                table: "OracleSubcategories",
                column: "oracleaddress");

            // This index and the next one cover both sides of the join, so finding a house's
            // trackers or a tracker's houses each needs a seek on a single column.
            migrationBuilder.CreateIndex(
                name: "IX_TrackerHouses_houseAddress",
                table: "TrackerHouses",
                column: "houseAddress");

            // The pair (trackerAddress, houseAddress) has no combined index. Checking whether a
            // given link already exists uses one of these single-column indexes and then filters
            // on the other column.
            migrationBuilder.CreateIndex(
                name: "IX_TrackerHouses_trackerAddress",
                table: "TrackerHouses",
                column: "trackerAddress");
        }
    }
}
