/*
 * Handles taps, optionally with a Func from string to object passed in.
 */
using System;

namespace BridgeApp.View.Controls
{
    interface IOnTapListener
    {
        void OnTap();

        void OnTap(Func<string, object> method);
    }
}
