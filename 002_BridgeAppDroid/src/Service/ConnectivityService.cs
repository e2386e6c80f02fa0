using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using BridgeApp.Droid.Service;
using BridgeApp.Service;
using Xamarin.Essentials;
using Xamarin.Forms;


[assembly: Dependency(typeof(BridgeApp.Droid.Service.ConnectivityService))]

namespace BridgeApp.Droid.Service
{
	public class ConnectivityService : IConnectivityService
	{
		static readonly byte[] GOOGLE_DNS = { 8, 8, 8, 8 };
		// The address to ping can be set (BRIDGEAPP_PING_ADDRESS); the phone stand-in sets 127.0.0.1.
		static readonly string PING_ADDRESS_SETTING = "BRIDGEAPP_PING_ADDRESS";

		public async Task<bool> InternetAvailable()
		{
			Ping pingSender = new Ping();
			string setting = System.Environment.GetEnvironmentVariable(PING_ADDRESS_SETTING);
			IPAddress address = setting != null ? IPAddress.Parse(setting) : new IPAddress(GOOGLE_DNS);
			PingReply reply = await pingSender.SendPingAsync(address);
			if (reply.Status == IPStatus.Success)
				return true;
			else
				return false;
		}
	}
}
