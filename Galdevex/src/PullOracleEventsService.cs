/*
 * Runs a background loop that checks once a minute whether an hourly results sync or a twelve-hour
 * event sync is due. When one is due, it pushes data from the enabled external sports sources to
 * the selected house's oracle through the admin repository. Before either sync it loads the
 * selected house and the wallet, and requires the oracle's on-chain owner to match the wallet
 * address, ignoring case. The two timestamps held in ExecuteAsync are the only state, and each
 * advances only after its sync finishes, so a failed or skipped sync is retried on a later pass.
 */
using Ethereum;
using Framework;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Hosting;
using Repositories;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdevex
{
    public class PullOracleEventsService : BackgroundService
    {
        private readonly ILogger<PullOracleEventsService> _logger;
        private readonly IHousesRepository _housesRepository;
        private readonly IAdminRepository _adminRepository;
        private readonly IWalletsRepository _walletRepository;
        private EthLib _ethLib;

        public PullOracleEventsService(
            ILogger<PullOracleEventsService> logger, 
            IHousesRepository housesRepository, 
            IAdminRepository adminRepository, 
            IWalletsRepository walletRepository, 
            EthLib ethLib
            )
        {
            _logger = logger;
            _housesRepository = housesRepository;
            _adminRepository = adminRepository;
            _walletRepository = walletRepository;
            _ethLib = ethLib;
        }

        /// <summary>
        /// Every wait uses ContinueWith with an empty body, so cancellation ends the delay without
        /// throwing; the loop then exits through the while condition.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Starting one minute short of the 720-minute interval puts the first event sync about
            // a minute after startup instead of twelve hours later; the results timestamp below
            // does the same with 60 minutes.
            DateTime lastEventsSync = DateTime.UtcNow.AddMinutes(-720 + 1);
            DateTime lastEventsResultsSync = DateTime.UtcNow.AddMinutes(-60 + 1);
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    if(lastEventsResultsSync.AddMinutes(60)< DateTime.UtcNow)
                    {
                        var selectedHouse = _housesRepository.getSelectedHouse();
                        var walletData = _walletRepository.getWallet(null, true);

                        // A missing house or wallet, or an oracle owned by another address, logs
                        // an error, waits a minute and restarts the loop, which also skips the
                        // event sync for that pass.
                        if (selectedHouse == null || walletData == null || _ethLib.getOracleOwner(selectedHouse.oracle.address).ToLower() != walletData.address.ToLower())
                        {
                            _logger.LogError(4000, "Wallet address isn't the owner of Oracle smart contract");
                            await Task.Delay(TimeSpan.FromSeconds(60), stoppingToken).ContinueWith(tsk => { });
                            continue;
                        }
                        if (Constants.syncFootballDataOrg)
                        {
                            _logger.LogWarning(4000, "Event results sync started from https://www.football-data.org/");
                            await _adminRepository.syncEventResultsFromfootball_datadotorg(selectedHouse.oracle, walletData);
                            _logger.LogWarning(4000, "Event results sync ended from https://www.football-data.org/");
                        }

                        if (Constants.syncSofascore)
                        {
                            _logger.LogWarning(4000, "Event results sync started from https://www.sofascore.com/");
                            await _adminRepository.syncEventResultsFromsofascore(selectedHouse.oracle, walletData);
                            _logger.LogWarning(4000, "Event results sync ended from https://www.sofascore.com/");
                        }

                        // Set only after both enabled result syncs finish; an exception jumps to
                        // the catch and leaves the timestamp unchanged, so the sync retries a
                        // minute later.
                        lastEventsResultsSync = DateTime.UtcNow;
                    }
                    if (lastEventsSync.AddMinutes(720) < DateTime.UtcNow)
                    {
                        var selectedHouse = _housesRepository.getSelectedHouse();
                        var walletData = _walletRepository.getWallet(null, true);
                        
                        if (selectedHouse == null || walletData == null || _ethLib.getOracleOwner(selectedHouse.oracle.address).ToLower() != walletData.address.ToLower())
                        {
                            _logger.LogError(4000, "Wallet address isn't the owner of Oracle smart contract");
                            await Task.Delay(TimeSpan.FromSeconds(60), stoppingToken).ContinueWith(tsk => { });
                            continue;
                        }

                        // With no limit configured the sync always runs. Otherwise the current gas
                        // price must not exceed the limit after DecimalToGWei conversion, and a
                        // higher price leaves lastEventsSync unchanged, so the check repeats each
                        // minute.
                        if (Constants.syncOracleGasPriceLimit == null || _ethLib.GetGasPrice() <= _ethLib.DecimalToGWei(Constants.syncOracleGasPriceLimit.Value))
                        {
                            if (Constants.syncFootballDataOrg)
                            {
                                _logger.LogWarning(4000, "Events sync started from https://www.football-data.org/");
                                await _adminRepository.syncEventsFromfootball_datadotorg(selectedHouse.oracle, walletData);
                                _logger.LogWarning(4000, "Events sync ended from https://www.football-data.org/");
                            }
                            
                            if (Constants.syncSofascore)
                            {
                                _logger.LogWarning(4000, "Events sync started from https://www.sofascore.com//");
                                await _adminRepository.syncEventsFromsofascore(selectedHouse.oracle, walletData);
                                _logger.LogWarning(4000, "Events sync ended from https://www.sofascore.com//");
                            }
                            
                            lastEventsSync = DateTime.UtcNow;
                        }
                    }
                    // This one-minute wait sets how often the due checks run.
                    await Task.Delay(TimeSpan.FromSeconds(60), stoppingToken).ContinueWith(tsk => { });
                }
                catch (Exception ex)
                {
                    // Any failure from the repositories or EthLib lands here, and the loop keeps
                    // running after a minute's pause.
                    _logger.LogError(4000, "Exception {Exception}", ex.ToString());
                    await Task.Delay(TimeSpan.FromSeconds(60), stoppingToken).ContinueWith(tsk => { });
                    continue;
                }
            }
        }
    }
}
