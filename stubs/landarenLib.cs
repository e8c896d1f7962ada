/*
 * Stand-in for the tester maker's USB helper library: finds present Plug and Play devices by
 * USB vendor and product id through WMI (Win32_PnPEntity), as Command.ScanComNamesByPIDVID does.
 */
using System.Collections.Generic;
using System.Management;

namespace landarenLib
{
    public class PnPEntityInfo
    {
        /// <summary>The device's display name, such as "USB Serial Device (COM5)".</summary>
        public string Name;
    }

    public static class EZUSB
    {
        /// <summary>The present devices whose device id holds VID_vid and PID_pid, or null when there is none.</summary>
        public static PnPEntityInfo[] WhoUsbDevice(ushort vid, ushort pid)
        {
            string sVid = string.Format("VID_{0:X4}", vid);
            string sPid = string.Format("PID_{0:X4}", pid);
            List<PnPEntityInfo> devices = new List<PnPEntityInfo>();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_PnPEntity");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                string deviceId = (queryObj["DeviceID"] ?? "").ToString().ToUpperInvariant();
                if (deviceId.Contains(sVid) && deviceId.Contains(sPid))
                {
                    devices.Add(new PnPEntityInfo { Name = (queryObj["Name"] ?? "").ToString() });
                }
            }
            return devices.Count > 0 ? devices.ToArray() : null;
        }
    }
}
