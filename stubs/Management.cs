// Stand-in for WMI (System.Management), which Mono does not implement. A query
// "SELECT * FROM <Class>" answers one object per line of the file named <Class> in the working
// directory, each line holding Name=Value pairs separated by ';'. No file: no objects.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public enum ImpersonationLevel { Impersonate }

    public enum AuthenticationLevel { Default }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementPath
    {
        public ManagementPath(string path) { }
    }

    /// <summary>The local machine is the only one, so it is always reachable.</summary>
    public class ManagementScope
    {
        public ManagementPath Path { get; set; }
        public ConnectionOptions Options { get; set; }

        public void Connect() { }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString) { QueryString = queryString; }

        public string QueryString { get; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public ManagementObject(string line)
        {
            foreach (string pair in line.Split(';'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                    properties[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1);
            }
        }

        /// <summary>Null for a property the object lacks.</summary>
        public object this[string propertyName]
        {
            get { properties.TryGetValue(propertyName, out string value); return value; }
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) { this.query = query; }

        public List<ManagementObject> Get()
        {
            string className = query.QueryString.Substring(query.QueryString.LastIndexOf(' ') + 1);
            List<ManagementObject> objects = new List<ManagementObject>();
            if (File.Exists(className))
                foreach (string line in File.ReadAllLines(className))
                    if (line.Trim().Length > 0)
                        objects.Add(new ManagementObject(line));
            return objects;
        }
    }
}
