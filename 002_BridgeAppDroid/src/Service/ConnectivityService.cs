using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using BridgeApp.Droid.Service;
using BridgeApp.Service;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace BridgeApp.Droid.Service
{
	public class ConnectivityService : IConnectivityService
	{
		static readonly byte[] GOOGLE_DNS = { 8, 8, 8, 8 };

		public async Task<bool> InternetAvailable()
		{
			Ping pingSender = new Ping();
			IPAddress address = new IPAddress(GOOGLE_DNS);
			PingReply reply = await pingSender.SendPingAsync(address);
			if (reply.Status == IPStatus.Success)
				return true;
			else
				return false;
		}
	}
}
