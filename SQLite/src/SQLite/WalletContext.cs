using Microsoft.EntityFrameworkCore;
using Models;

namespace SQLite
{
    /// <summary>
    /// Wallets, blockchain transactions and settings, stored apart from StorageContext at
    /// BrivaroWalletPath.
    /// </summary>
    public class WalletContext : DbContext
    {
        public DbSet<WalletData> Wallets { get; set; }

        public DbSet<BlockchainTransaction> BlockchainTransactions { get; set; }
        
        public DbSet<Settings> Settings { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Data Source=" + Framework.Constants.BrivaroWalletPath);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Saving a second transaction with an existing txId fails on SaveChanges.
            modelBuilder.Entity<BlockchainTransaction>().HasIndex(b => b.txId).IsUnique();
        }
    }
}
