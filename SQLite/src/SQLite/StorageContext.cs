/*
 * Maps tracker, oracle, block, house and bet entities onto one SQLite file whose path comes from a
 * framework constant. Connection settings are applied in OnConfiguring, and indexes and uniqueness
 * rules in OnModelCreating.
 */
using Microsoft.EntityFrameworkCore;
using Models;
using System;

namespace SQLite
{
    /// <summary>
    /// Holds trackers, oracles, events, blocks, houses and bets in the file at BrivaroStoragePath.
    /// </summary>
    public class StorageContext : DbContext
    {
        public DbSet<TrackerData> Trackers { get; set; }
        public DbSet<OracleData> Oracles { get; set; }
        public DbSet<Block> Blocks { get; set; }

        public DbSet<OracleSubcategory> OracleSubcategories { get; set; }
        public DbSet<OracleEvent> OracleEvents { get; set; }
        public DbSet<OracleEventOutput> OracleEventsOutputs { get; set; }

        public DbSet<TrackerHouse> TrackerHouses { get; set; }

        public DbSet<Bet> Bets { get; set; }
        public DbSet<BetTransaction> BetTransactions { get; set; }

        public DbSet<HouseData> Houses { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Data Source=" + Framework.Constants.BrivaroStoragePath, opts =>
            {
                // FromSeconds(5).TotalSeconds is 5.0, cast to the int 5 that CommandTimeout
                // expects.
                opts.CommandTimeout((int)TimeSpan.FromSeconds(5).TotalSeconds);
            });

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {

            // Non-unique indexes, so many events may share a timestamp.
            modelBuilder.Entity<OracleEvent>().HasIndex(b => b.startTimestamp);
            modelBuilder.Entity<OracleEvent>().HasIndex(b => b.closeTimestamp);
            modelBuilder.Entity<OracleEvent>().HasIndex(b => b.lastUpdatedTimestamp);

            // A second bet transaction with an existing txid fails on SaveChanges.
            modelBuilder.Entity<BetTransaction>().HasIndex(b => b.txid).IsUnique();

            // The same remoteId may repeat under another network or oracleAddress, but not under
            // both the same.
            modelBuilder.Entity<OracleEvent>().HasIndex(p => new { p.network, p.oracleAddress, p.remoteId }).IsUnique(true);
        }

    }
}
