using System;
using System.Collections.Generic;
using System.Management;

namespace Actualizador_Pie_Ticket
{
    /// <summary>
    /// A COM port of this machine as WMI lists it: Name is the port ("COM3"), Description the
    /// caption of the device behind it.
    /// </summary>
    class COMPortInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public static List<COMPortInfo> GetCOMPortsInfo()
        {
            List<COMPortInfo> comPortInfoList = new List<COMPortInfo>();

            ConnectionOptions options = ProcessConnection.ProcessConnectionOptions();
            ManagementScope connectionScope = ProcessConnection.ConnectionScope(Environment.MachineName, options, @"\root\CIMV2");

            ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM Win32_PnPEntity");
            ManagementObjectSearcher comPortSearcher = new ManagementObjectSearcher(connectionScope, objectQuery);

            foreach (ManagementObject obj in comPortSearcher.Get())
            {
                // The port name is the COMn inside the caption's last parentheses.
                string caption = Convert.ToString(obj["Caption"]);
                if (caption.Contains("(COM"))
                {
                    int start = caption.LastIndexOf('(') + 1;
                    comPortInfoList.Add(new COMPortInfo
                    {
                        Name = caption.Substring(start, caption.LastIndexOf(')') - start),
                        Description = caption
                    });
                }
            }
            return comPortInfoList;
        }
    }
}
