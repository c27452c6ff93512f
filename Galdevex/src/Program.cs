/*
 * Reads command-line options into the shared Constants, then places the data files, reads
 * config.json for API URLs and finally starts the web host. The order matters: Startup reads these
 * Constants, for example to decide whether the event-pull service is registered, so every
 * assignment has to happen before BuildWebHost runs.
 */
using Framework;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.CommandLineUtils;
using Microsoft.Extensions.Configuration;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Galdevex
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // An unrecognised option makes parsing throw, so a mistyped flag stops startup.
            var app = new CommandLineApplication(throwOnUnexpectedArg: true)
            {
                Name = "Brivaro"
            };

            app.HelpOption("-?|-h|--help");
            CommandOption optSyncFootballDataOrg = app.Option("--footballdataorg", "Pull events & results from Football data org", CommandOptionType.NoValue);
            CommandOption optSyncOracleGasPriceLimit = app.Option("--oracleGasPriceLimit", "Sync events when network gas price is below the given value(Value in GWei)", CommandOptionType.SingleValue);
            CommandOption optSyncSofascore = app.Option("--sofascore", "Pull events & results from Sofa score", CommandOptionType.NoValue);
            CommandOption optUrls = app.Option("--urls", "Bind to schema://host:port", CommandOptionType.SingleValue);
            CommandOption optHideBrowsers = app.Option("--hideBrowsers", "Don't open home page on default browser", CommandOptionType.NoValue);
            CommandOption optUsePrefix = app.Option("--usePrefix", "Differentiate data and log file names using the given prefix", CommandOptionType.SingleValue);
            CommandOption optFullSync = app.Option("--fullSync", "Sync all historical transactions on initial sync", CommandOptionType.NoValue);
            CommandOption optAppDataPath = app.Option("--setAppDataPath", "set AppData path", CommandOptionType.SingleValue);

            app.OnExecute(() =>
            {
                if (optHideBrowsers.HasValue())
                {
                    Constants.openBrowsers = false;
                }
                if (optUrls.HasValue())
                {
                    Constants.homePageUrl = optUrls.Value();
                }
                if (optSyncOracleGasPriceLimit.HasValue())
                {
                    // The invariant culture means a value like "0.5" parses the same on every
                    // locale. A value that is not a number throws here.
                    Constants.syncOracleGasPriceLimit = Convert.ToDecimal(optSyncOracleGasPriceLimit.Value(), System.Globalization.CultureInfo.InvariantCulture);
                }
                // The path override only takes effect on macOS. On other platforms the option is
                // accepted but ignored.
                if (optAppDataPath.HasValue() && RuntimeInformation.IsOSPlatform(OSPlatform.OSX)){
                    Constants.appDataPath = optAppDataPath.Value();
                }
                if (optUsePrefix.HasValue())
                {
                    Constants.dataPrefix = optUsePrefix.Value();
                }

                if (optSyncFootballDataOrg.HasValue())
                {
                    Constants.syncFootballDataOrg = true;
                }

                if (optSyncSofascore.HasValue())
                {
                    Constants.syncSofascore = true;
                }


                if (optFullSync.HasValue())
                {
                    Constants.syncAllOnInitialSync = true;
                }

                return 0;
            });

            // Execute runs the OnExecute callback above, which copies the options into Constants.
            // Its return code is not used.
            app.Execute(args);

            // The data folder is appDataPath/Brivaro/data. CreateDirectory also creates any
            // missing parent folders.
            string datapath = Path.Combine(Path.Combine(Constants.appDataPath, "Brivaro"), "data");
            if (!Directory.Exists(datapath))
            {
                Directory.CreateDirectory(datapath);
            }
            // The prefix is put directly in front of each file name, with no separator. These
            // lines overwrite the constants with full paths, so they must run only once.
            Constants.BrivaroStoragePath = Path.Combine(datapath, Constants.dataPrefix + Constants.BrivaroStoragePath);
            Constants.BrivaroWalletPath = Path.Combine(datapath, Constants.dataPrefix + Constants.BrivaroWalletPath);
            Constants.BrivaroStatePath = Path.Combine(datapath, Constants.dataPrefix + Constants.BrivaroStatePath);

            // Sources added later override earlier ones, so a key in config.json wins over the
            // same key given on the command line. A missing config.json throws at startup.
            var config = new ConfigurationBuilder()
                .AddCommandLine(args)
                .AddJsonFile("config.json", optional: false, reloadOnChange: true)
                .Build();
            // If a key is absent, the URL keeps the default already held in Constants.
            Constants.cmcApiUrl = config["cmcApiUrl"] ?? Constants.cmcApiUrl;
            Constants.footballDataApiUrl = config["footballDataApiUrl"] ?? Constants.footballDataApiUrl;
            Constants.sofascoreApiUrl = config["sofascoreApiUrl"] ?? Constants.sofascoreApiUrl;
            Constants.ipfsApiUrl = config["ipfsApiUrl"] ?? Constants.ipfsApiUrl;
            Constants.ipfsGatewayUrl = config["ipfsGatewayUrl"] ?? Constants.ipfsGatewayUrl;

            // Run blocks until the host shuts down.
            BuildWebHost(args, config).Run();
        }

        public static IWebHost BuildWebHost(string[] args, IConfiguration configuration) =>
            WebHost.CreateDefaultBuilder(args)
            .UseConfiguration(configuration)
            .UseStartup<Startup>()
            .Build();
    }
}
