using System.Management;

namespace Actualizador_Pie_Ticket
{
    /// <summary>
    /// Helpers for opening a WMI scope on a named machine; COMPortInfo opens its scope through them.
    /// </summary>
    class ProcessConnection
    {
        public static ConnectionOptions ProcessConnectionOptions()
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Authentication = AuthenticationLevel.Default;
            options.EnablePrivileges = true;

            return options;
        }
        /// <summary>
        /// The path is appended after the machine name, so it must begin with a backslash; Connect
        /// throws if the scope cannot be reached.
        /// </summary>
        public static ManagementScope ConnectionScope(string machineName, ConnectionOptions options, string path)
        {
            ManagementScope connectScope = new ManagementScope();
            connectScope.Path = new ManagementPath(@"\\" + machineName + path);
            connectScope.Options = options;
            connectScope.Connect();
            return connectScope;
        }
    }
}
