/*
 * Stores and reads string key/value settings in the StateStorage table, opening a fresh
 * StateContext for each call. On top of that it builds two kinds of keys: a per-network smart
 * contract hash and a per-network gas price multiplier. getStateForKey returns an empty string for
 * a missing key, and setState inserts a new row or overwrites the existing one for that key. The
 * gas multiplier methods also write through to the static Constants.gasPriceMultiplier, so reading
 * or setting the multiplier changes the value other code sees.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ethereum;
using Framework;
using Models;
using SQLite;

namespace Repositories
{
    public class StateRepository : IStateRepository
    {
        private EthLib _ethLib { get; set; }

        public StateRepository(EthLib ethLib)
        {
            _ethLib = ethLib;
        }

        public string getSupportedSmartContractsStoredHash(string network)
        {
            return getStateForKey("SupportedSmartContractsHash" + network);
        }

        public void setSupportedSmartContractsStoredHash(string supportedSmartContractsHash, string network)
        {
            setState(new StateStorage
            {
                key = "SupportedSmartContractsHash" + network,
                value = supportedSmartContractsHash
            });
        }

        public decimal getGasPriceMultiplier()
        {
            var multiplier = getStateForKey("GasPriceMultiplier_" + _ethLib.blockchainNetwork.network);
            // If nothing is stored, the empty string leaves Constants.gasPriceMultiplier at
            // whatever value it already holds. A stored "1.5" parses to 1.5m under the invariant
            // culture on any machine locale.
            if (!string.IsNullOrEmpty(multiplier))
                Constants.gasPriceMultiplier =
                    decimal.Parse(multiplier, CultureInfo.InvariantCulture);
            return Constants.gasPriceMultiplier;
        }

        public decimal setGasPriceMultiplier(decimal newGasPriceMultiplier)
        {
            setState(new StateStorage
            {
                key = "GasPriceMultiplier_" + _ethLib.blockchainNetwork.network,
                value = newGasPriceMultiplier.ToString(CultureInfo.InvariantCulture)
            });
            Constants.gasPriceMultiplier = newGasPriceMultiplier;

            return Constants.gasPriceMultiplier;
        }

        public string getStateForKey(string key)
        {
            using (var _db = new StateContext())
            {
                return _db.StateStorage
                    .Where(u => u.key == key)
                    .Select(v => v.value)
                    .AsEnumerable().DefaultIfEmpty("")
                    .FirstOrDefault();
            }
        }

        public void setState(StateStorage state)
        {
            using (var _db = new StateContext())
            {
                var savedState = _db.StateStorage
                    .Where(u => u.key == state.key)
                    .FirstOrDefault();

                // Looking up by key first keeps one row per key. An existing row is tracked by the
                // context, so changing its value is enough for SaveChanges to write it.
                if (savedState == null)
                    _db.StateStorage.Add(state);
                else
                    savedState.value = state.value;

                _db.SaveChanges();
            }
        }

        public List<StateStorage> getAll()
        {
            using (var _db = new StateContext())
            {
                return _db.StateStorage.ToList();
            }
        }
    }
}
