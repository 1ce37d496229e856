// Replacement for Microsoft.PointOfService (POS for .NET), which NuGet does not serve here: only the
// members S1OposConnector calls. PosExplorer lists the stand-in devices in Devices.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.PointOfService
{
    public class DeviceInfo
    {
        internal readonly Func<PosCommon> Create;

        internal DeviceInfo(string type, string serviceObjectName, Func<PosCommon> create)
        {
            Type = type;
            ServiceObjectName = serviceObjectName;
            Create = create;
        }

        public string Type { get; private set; }

        public string ServiceObjectName { get; private set; }
    }

    public class DeviceCollection
    {
        readonly List<DeviceInfo> devices;

        internal DeviceCollection(IEnumerable<DeviceInfo> devices)
        {
            this.devices = devices.ToList();
        }

        public int Count { get { return devices.Count; } }

        public DeviceInfo this[int index] { get { return devices[index]; } }
    }

    public class PosExplorer
    {
        static readonly DeviceInfo[] devices =
        {
            new DeviceInfo("Scale", StandInScale.Name, () => new StandInScale()),
            new DeviceInfo("CashDrawer", StandInCashDrawer.Name, () => new StandInCashDrawer())
        };

        public DeviceCollection GetDevices(string type)
        {
            return new DeviceCollection(devices.Where(d => d.Type == type));
        }

        public PosCommon CreateInstance(DeviceInfo device)
        {
            return device.Create();
        }
    }

    /// <summary>
    /// A device is opened, then claimed for exclusive use, then enabled before it works.
    /// </summary>
    public abstract class PosCommon
    {
        bool opened, enabled;

        public bool Claimed { get; private set; }

        public void Open()
        {
            opened = true;
        }

        public void Close()
        {
            opened = enabled = Claimed = false;
        }

        public void Claim(int timeout)
        {
            if (!opened) throw new InvalidOperationException("The device is not open.");
            Claimed = true;
        }

        public bool DeviceEnabled
        {
            get { return enabled; }
            set
            {
                if (!Claimed) throw new InvalidOperationException("The device is not claimed.");
                enabled = value;
            }
        }

        protected void CheckEnabled()
        {
            if (!enabled) throw new InvalidOperationException("The device is not enabled.");
        }
    }

    public abstract class CashDrawer : PosCommon
    {
        public abstract void OpenDrawer();
    }

    public abstract class Scale : PosCommon
    {
        public abstract decimal ReadWeight(int timeout);
    }

    public abstract class PosPrinter : PosCommon { }

    public abstract class Scanner : PosCommon { }
}
