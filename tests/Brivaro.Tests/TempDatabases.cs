/*
 * Creates throwaway SQLite databases in a new temp folder, points the static Constants paths at
 * them, and migrates each context. Services builds a container with Startup's registrations and
 * sets EthLib to the test network. Add inserts rows into the storage database. Because the paths
 * are process-wide, each Migrate call redirects every later context to its new folder.
 */
using System;
using System.IO;
using Ethereum;
using Framework;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Repositories;
using SQLite;

namespace Brivaro.Tests
{
    /// <summary>
    /// Fresh temp databases migrated by the contexts' own Migrate(), and the repositories built as
    /// Startup registers them. Constants are process-wide: callers belong to the "constants" collection.
    /// </summary>
    static class TempDatabases
    {
        public const string Network = "test-net";

        public static void Migrate()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own folder
            // and databases.
            var dir = Path.Combine(Path.GetTempPath(), "brivaro-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // All three paths are set before any context in the lines below is created.
            Constants.BrivaroStoragePath = Path.Combine(dir, "storage.db");
            Constants.BrivaroWalletPath = Path.Combine(dir, "wallet.db");
            Constants.BrivaroStatePath = Path.Combine(dir, "state.db");
            using (var db = new StorageContext()) db.Database.Migrate();
            using (var db = new WalletContext()) db.Database.Migrate();
            using (var db = new StateContext()) db.Database.Migrate();
        }

        /// <summary>Migrates fresh databases and returns the services of Startup, EthLib on the stand-in chain.</summary>
        public static ServiceProvider Services()
        {
            // Migrate runs first, so the repositories resolved from the returned provider use the
            // new files.
            Migrate();
            var services = new ServiceCollection().AddMemoryCache().AddLogging();
            services.AddSingleton<EthLib>();
            services.AddSingleton<Ipfs.IpfsLib>();
            // The repositories are transient, so each resolution creates a new instance.
            services.AddTransient<IWalletsRepository, WalletsRepository>();
            services.AddTransient<IOraclesRepository, OraclesRepository>();
            services.AddTransient<IHousesRepository, HousesRepository>();
            services.AddTransient<IStateRepository, StateRepository>();
            var provider = services.BuildServiceProvider();
            // EthLib is a singleton, so this network choice holds for every service that resolves
            // it from this provider.
            provider.GetService<EthLib>().setNetwork(new BlockchainNetwork { network = Network, networkOpenNodeURL = ProgramFixture.ChainUrl, chainId = 1337, crypto = "ETH" });
            return provider;
        }

        /// <summary>
        /// Rows of any entity types the storage context maps are saved together in one SaveChanges
        /// call.
        /// </summary>
        public static void Add(params object[] rows)
        {
            using (var db = new StorageContext())
            {
                db.AddRange(rows);
                db.SaveChanges();
            }
        }
    }
}
