/*
 * Runs upgrades: a network update from an OMB list and a router list, or firmware for given
 * devices with an optional OM net downgrade.
 */
using System.Collections.Generic;
using EldaTor;

namespace Galvonia.DordaDex.GUI
{
    internal interface IUpgradeExecutor
    {
        void NetworkUpdate(IDeviceList ombList, IDeviceList routerList);
        void UpgradeFirmware(IList<Device> devices, bool omNetDowngrade);
    }
}
