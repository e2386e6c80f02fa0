/*
 * Works out which remote-control class from BLE.IR belongs to a device. A type already stored on
 * the device is returned unchanged. Otherwise, the value of the attribute whose identifier is
 * "artikelnummer" is offered to each candidate class's static IsSupported in a fixed order, and
 * the first class that accepts it is chosen. When none accepts, the result is null.
 */
using BridgeApp.BLE.IR;
using BridgeApp.Model;
using System;
using System.Linq;

namespace BridgeApp.Utils
{
    internal class RemoteHelper
    {
        public static Type GetRemoteType(Device device)
        {
            Type remoteType = device.remoteType;

            // Detection runs only when the device has no stored type. The detected type goes only
            // into the local variable and is never written back to the device, so every call with
            // such a device repeats the checks.
            if (remoteType == null)
            {
                // Each branch looks up the same attribute again and passes its value on. Because
                // the branches are an else-if chain, the order of the tests decides the result
                // whenever more than one class would accept the same value.
                if (PDiDali.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.PDiDali);
                }
                else if (PDiDaliC.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.PDiDaliC);
                }
                else if (PDiMDi.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.PDiMDi);
                }
                else if (PDiMDiMic.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.PDiMDiMic);
                }
                else if (PDiMDiFlat.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.PDiMDiFlat);
                }
                else if (PDiPlus.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.PDiPlus);
                }
                else if (PDiUser.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.PDiUser);
                }
                else if (DaliPlus.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.DaliPlus);
                }
                else if (MobilRci.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.MobilRci);
                }
                else if (MobilRciM.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.MobilRciM);
                }
                else if (MobilIsabelle.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.MobilIsabelle);
                }
                else if (XLightControlTW.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    // XLightControlTW is tested before XLightControl. If both accepted an article
                    // number, the TW type would win.
                    remoteType = typeof(BLE.IR.XLightControlTW);
                }
                else if (XLightControl.IsSupported(device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault<ResultSV>().value))
                {
                    remoteType = typeof(BLE.IR.XLightControl);
                }
            }

            // A null result means neither a stored type nor any IsSupported match, and callers
            // have to allow for it.
            return remoteType;
        }
    }
}
