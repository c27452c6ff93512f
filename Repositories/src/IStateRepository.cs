/*
 * Declares key-based state storage using StateStorage records, plus typed accessors for a decimal
 * gas price multiplier and a hash stored per network.
 */
using System.Collections.Generic;
using System.Dynamic;
using Models;

namespace Repositories
{
    public interface IStateRepository
    {
        string getStateForKey(string key);

        void setState(StateStorage state);

        List<StateStorage> getAll();

        decimal getGasPriceMultiplier();

        /// <summary>
        /// Unlike setState, this setter returns a decimal value.
        /// </summary>
        decimal setGasPriceMultiplier(decimal newGasPriceMultiplier);

        string getSupportedSmartContractsStoredHash(string network);

        void setSupportedSmartContractsStoredHash(string supportedSmartContractsHash, string network);
    }
}
