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
        /// Only Up is defined here, so this migration has no shown way to be reverted.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Blocks",
                columns: table => new
                {
                    Time = table.Column<ulong>(nullable: false),
                    Hash = table.Column<string>(nullable: true),
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Height = table.Column<int>(nullable: false),
                    Timestamp = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    // Blocks is keyed by a surrogate autoincrement id, not by Hash or Height. Two
                    // rows with the same Hash or Height are therefore not rejected, because no
                    // unique index is created on either column.
                    table.PrimaryKey("PK_Blocks", x => x.id);
                });

            // Oracles stores isPaid and isSettled as int, while Houses uses bool for isSettled.
            // Both end up as SQLite INTEGER, but the C# types differ between the two tables.
            migrationBuilder.CreateTable(
                name: "Oracles",
                columns: table => new
                {
                    blockIndex = table.Column<ulong>(nullable: false),
                    blockHash = table.Column<string>(nullable: true),
                    blockHeight = table.Column<long>(nullable: false),
                    blockTime = table.Column<long>(nullable: false),
                    createdTxId = table.Column<ulong>(nullable: true),
                    address = table.Column<string>(nullable: false),
                    disputeTxId = table.Column<string>(nullable: true),
                    graded = table.Column<string>(nullable: true),
                    isPaid = table.Column<int>(nullable: false),
                    isSettled = table.Column<int>(nullable: false),
                    timestamp = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    // The address string is the natural key. Houses, OracleSubcategories and
                    // OracleEvents refer to it, so an oracle row cannot change its address or be
                    // deleted while any of them still refer to it.
                    table.PrimaryKey("PK_Oracles", x => x.address);
                });

            migrationBuilder.CreateTable(
                name: "Trackers",
                columns: table => new
                {
                    blockIndex = table.Column<ulong>(nullable: false),
                    blockHash = table.Column<string>(nullable: true),
                    blockHeight = table.Column<long>(nullable: false),
                    blockTime = table.Column<long>(nullable: false),
                    createdTxId = table.Column<ulong>(nullable: true),
                    address = table.Column<string>(nullable: false),
                    disputeTxId = table.Column<string>(nullable: true),
                    graded = table.Column<string>(nullable: true),
                    timestamp = table.Column<long>(nullable: false),
                    trustedDispute = table.Column<bool>(nullable: false),
                    trustlessDispute = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    // Trackers are keyed by address, like Oracles and Houses. TrackerHouses refers
                    // to this key.
                    table.PrimaryKey("PK_Trackers", x => x.address);
                });

            migrationBuilder.CreateTable(
                name: "Houses",
                columns: table => new
                {
                    blockIndex = table.Column<ulong>(nullable: false),
                    blockHash = table.Column<string>(nullable: true),
                    blockHeight = table.Column<long>(nullable: false),
                    blockTime = table.Column<long>(nullable: false),
                    createTxId = table.Column<ulong>(nullable: true),
                    address = table.Column<string>(nullable: false),
                    creatorFeeAddress = table.Column<string>(nullable: true),
                    settlementHash = table.Column<string>(nullable: true),
                    disputeFee = table.Column<bool>(nullable: false),
                    timestamp = table.Column<long>(nullable: false),
                    nosAddress = table.Column<string>(nullable: true),
                    yesAddress = table.Column<string>(nullable: true),
                    name = table.Column<string>(nullable: true),
                    category = table.Column<string>(nullable: true),
                    isClosed = table.Column<bool>(nullable: false),
                    subcategory = table.Column<string>(nullable: true),
                    settledTxId = table.Column<string>(nullable: true),
                    fee = table.Column<uint>(nullable: false),
                    disputePercent = table.Column<uint>(nullable: false),
                    isSettled = table.Column<bool>(nullable: false),
                    maxFee = table.Column<uint>(nullable: false),
                    minBetAmount = table.Column<uint>(nullable: false),
                    maxBetAmount = table.Column<uint>(nullable: false),
                    oracleaddress = table.Column<string>(nullable: true)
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

            migrationBuilder.CreateTable(
                name: "OracleSubcategories",
                columns: table => new
                {
                    blockIndex = table.Column<ulong>(nullable: false),
                    blockHash = table.Column<string>(nullable: true),
                    blockHeight = table.Column<long>(nullable: false),
                    blockTime = table.Column<long>(nullable: false),
                    createdTxId = table.Column<ulong>(nullable: true),
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    maxtimeout = table.Column<uint>(nullable: false),
                    priority = table.Column<int>(nullable: false),
                    name = table.Column<string>(nullable: true),
                    subcategory = table.Column<string>(nullable: true),
                    stub = table.Column<bool>(nullable: false),
                    oracleaddress = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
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
                    blockIndex = table.Column<ulong>(nullable: false),
                    blockHash = table.Column<string>(nullable: true),
                    blockHeight = table.Column<long>(nullable: false),
                    blockTime = table.Column<long>(nullable: false),
                    createdTxId = table.Column<ulong>(nullable: true),
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    isPaid = table.Column<bool>(nullable: false),
                    amount = table.Column<uint>(nullable: false),
                    fee = table.Column<uint>(nullable: false),
                    disputeTxId = table.Column<string>(nullable: true),
                    graded = table.Column<string>(nullable: true),
                    houseAddress = table.Column<string>(nullable: true),
                    trackerAddress = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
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

            migrationBuilder.CreateTable(
                name: "OracleEvents",
                columns: table => new
                {
                    blockIndex = table.Column<ulong>(nullable: false),
                    blockHash = table.Column<string>(nullable: true),
                    blockHeight = table.Column<long>(nullable: false),
                    blockTime = table.Column<long>(nullable: false),
                    createdTxId = table.Column<ulong>(nullable: true),
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    order = table.Column<uint>(nullable: false),
                    header = table.Column<string>(nullable: true),
                    tournament = table.Column<string>(nullable: true),
                    bettingCutoffTimestamp = table.Column<long>(nullable: false),
                    closeTimestamp = table.Column<long>(nullable: false),
                    lastUpdatedTimestamp = table.Column<long>(nullable: false),
                    startTimestamp = table.Column<long>(nullable: false),
                    outcome = table.Column<int>(nullable: false),
                    graded = table.Column<bool>(nullable: false),
                    oracleAddress = table.Column<string>(nullable: true),
                    season = table.Column<ulong>(nullable: false),
                    oracleSubcategoryid = table.Column<ulong>(nullable: true)
                },
                constraints: table =>
                {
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

            // Several column types here do not match the same-named columns elsewhere: blockHeight
            // is uint rather than long, blockTime is bool, createdTxId is a non-null uint, and
            // time is a nullable uint. Code that copies values between this table and the
            // block-stamped tables has to convert, not assume a shared type.
            migrationBuilder.CreateTable(
                name: "OracleEventsOutputs",
                columns: table => new
                {
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    blockHeight = table.Column<uint>(nullable: false),
                    blockHeightFinalized = table.Column<string>(nullable: true),
                    blockParticipated = table.Column<int>(nullable: false),
                    blockTime = table.Column<bool>(nullable: false),
                    burnBlockHeight = table.Column<string>(nullable: true),
                    burnPattern = table.Column<string>(nullable: true),
                    createdTxId = table.Column<uint>(nullable: false),
                    patternPubKey = table.Column<string>(nullable: true),
                    time = table.Column<uint>(nullable: true),
                    oracleEventid = table.Column<ulong>(nullable: true)
                },
                constraints: table =>
                {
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

            // The Bets column types differ from their names and from other tables: address is
            // uint, friendlyName, givebackAddress and height are decimal, and disputeReferenceHash
            // is bool. The entity class must keep these exact CLR types, or the next migration
            // will alter the columns.
            migrationBuilder.CreateTable(
                name: "Bets",
                columns: table => new
                {
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    address = table.Column<uint>(nullable: false),
                    burnBlockHight = table.Column<string>(nullable: true),
                    createdTxId = table.Column<ulong>(nullable: false),
                    blockHeight = table.Column<long>(nullable: false),
                    blockTime = table.Column<long>(nullable: false),
                    disputeReferenceHash = table.Column<bool>(nullable: false),
                    friendlyName = table.Column<decimal>(nullable: false),
                    givebackAddress = table.Column<decimal>(nullable: false),
                    height = table.Column<decimal>(nullable: false),
                    optionalData = table.Column<string>(nullable: true),
                    desiredResult = table.Column<int>(nullable: false),
                    userAddress = table.Column<string>(nullable: true),
                    houseAddress = table.Column<string>(nullable: true),
                    outputid = table.Column<ulong>(nullable: true)
                },
                constraints: table =>
                {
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

            // BetTransactions keeps timestamp and burnBlockHeight as strings and isFinal as an
            // int, so ordering or comparing them in SQL follows text or integer rules and not time
            // or boolean rules.
            migrationBuilder.CreateTable(
                name: "BetTransactions",
                columns: table => new
                {
                    blockIndex = table.Column<ulong>(nullable: false),
                    blockHash = table.Column<string>(nullable: true),
                    blockHeight = table.Column<long>(nullable: false),
                    blockTime = table.Column<long>(nullable: false),
                    createdTxId = table.Column<ulong>(nullable: true),
                    id = table.Column<ulong>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    address = table.Column<string>(nullable: true),
                    burnBlockHeight = table.Column<string>(nullable: true),
                    timestamp = table.Column<string>(nullable: true),
                    isFinal = table.Column<int>(nullable: false),
                    value = table.Column<decimal>(nullable: false),
                    blockHeightFinalized = table.Column<uint>(nullable: false),
                    patternPubKey = table.Column<string>(nullable: true),
                    originPattern = table.Column<int>(nullable: false),
                    optionalMessage = table.Column<string>(nullable: true),
                    betid = table.Column<ulong>(nullable: true)
                },
                constraints: table =>
                {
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

            migrationBuilder.CreateIndex(
                name: "IX_Bets_outputid",
                table: "Bets",
                column: "outputid");

            migrationBuilder.CreateIndex(
                name: "IX_BetTransactions_betid",
                table: "BetTransactions",
                column: "betid");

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

            migrationBuilder.CreateIndex(
                name: "IX_OracleEvents_lastUpdatedTimestamp",
                table: "OracleEvents",
                column: "lastUpdatedTimestamp");

            migrationBuilder.CreateIndex(
                name: "IX_OracleEvents_oracleAddress",
                table: "OracleEvents",
                column: "oracleAddress");

            migrationBuilder.CreateIndex(
                name: "IX_OracleEvents_oracleSubcategoryid",
                table: "OracleEvents",
                column: "oracleSubcategoryid");

            migrationBuilder.CreateIndex(
                name: "IX_OracleEvents_startTimestamp",
                table: "OracleEvents",
                column: "startTimestamp");

            migrationBuilder.CreateIndex(
                name: "IX_OracleEventsOutputs_oracleEventid",
                table: "OracleEventsOutputs",
                column: "oracleEventid");

            migrationBuilder.CreateIndex(
                name: "IX_OracleSubcategories_oracleaddress",
                table: "OracleSubcategories",
                column: "oracleaddress");

            migrationBuilder.CreateIndex(
                name: "IX_TrackerHouses_houseAddress",
                table: "TrackerHouses",
                column: "houseAddress");

            migrationBuilder.CreateIndex(
                name: "IX_TrackerHouses_trackerAddress",
                table: "TrackerHouses",
                column: "trackerAddress");
        }
    }
}
