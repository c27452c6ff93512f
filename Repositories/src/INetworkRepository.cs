/*
 * Declares network handling: listing the available BlockchainNetwork entries, switching by a name
 * string, reading the selected one, and an asynchronous forceResync.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Models;

namespace Repositories
{
    public interface INetworkRepository
    {
        BlockchainNetwork switchNetwork(string network);

        List<BlockchainNetwork> getNetworks();

        BlockchainNetwork getSelectedNetwork(); 

        Task forceResync();
    }
}
