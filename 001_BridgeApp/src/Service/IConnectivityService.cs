/*
 * Asynchronously reports whether internet access is available, as a Boolean result.
 */
using System;
using System.Threading.Tasks;

namespace BridgeApp.Service
{
    public interface IConnectivityService
    {
        Task<Boolean> InternetAvailable();
    }
}
