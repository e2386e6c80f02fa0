/*
 * Holds integer constants that classify elements as all, floor, room, device or none, numbered 0
 * to 4 in that order.
 */
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;

using BridgeApp.Resources.Values;
using BridgeApp.Model;
using BridgeApp.Service;
using BridgeApp.PIMService;
using BridgeApp.View.Controls;
using BridgeApp.View.Pages;

namespace BridgeApp.View.Pages
{
    public class ElementType
    {
        public const int
            All = 0,
            Floor = 1,
            Room = 2,
            Device = 3,
            None = 4;
    }
}
