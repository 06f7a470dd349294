using System;
using System.Linq;
using NetFwTypeLib;
using System.IO;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using System.Reflection;



namespace TEO
    {
    public class TEONet
        {
        private const string CLSID_FIREWALL_MANAGER = "{304CE942-6E39-40D8-943A-B913C40C9CD4}";

        // The prog ID of the client and ports objects.
        private const string PROGID_AUTHORIZED_APPLICATION = "HNetCfg.FwAuthorizedApplication";
        private const string PROGID_OPEN_PORT = "HNetCfg.FWOpenPort";
        #region Firewall
        
        /// <summary>
        /// Activates the firewall manager by CLSID; the "as" cast yields null instead of throwing
        /// if the created object does not expose INetFwMgr.
        /// </summary>
        private static NetFwTypeLib.INetFwMgr GetFirewallManager()
        {
            Type objectType = Type.GetTypeFromCLSID(new Guid(CLSID_FIREWALL_MANAGER));
            return Activator.CreateInstance(objectType) as NetFwTypeLib.INetFwMgr;
        }

        // Add an application to the list of authorized applications.
        public static bool AuthorizeApplication(string title, string applicationPath,
            NET_FW_SCOPE_ scope, NET_FW_IP_VERSION_ ipVersion)
        {
            // Get the type from the prog ID of the Windows Firewall client object.
            Type type = Type.GetTypeFromProgID(PROGID_AUTHORIZED_APPLICATION);

            // Create an instance of a client object.
            INetFwAuthorizedApplication objFwApp;
            objFwApp = Activator.CreateInstance(type) as INetFwAuthorizedApplication;

            // Set the properties of the new authorized application
            objFwApp.Name = title;
            objFwApp.ProcessImageFileName = applicationPath;
            objFwApp.Scope = scope;
            objFwApp.IpVersion = ipVersion;
            // The entry is enabled from the moment it is added to the profile.
            objFwApp.Enabled = true;

            // Get the firewall manager object from the CLSID
            NetFwTypeLib.INetFwMgr objFwMgr = GetFirewallManager();
            // Only the Add call is guarded, so errors while creating or configuring the COM object
            // propagate as exceptions; false means only that the current profile refused the
            // entry.
            try
            {
                // Add the application to the authorized applications collection
                objFwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(objFwApp);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }       

        // Open a port in the Windows firewall.
        public static bool GloballyOpenPort(string title, int portNo, NET_FW_SCOPE_ scope,
            NET_FW_IP_PROTOCOL_ protocol, NET_FW_IP_VERSION_ ipVersion)
        {
            // Get the type from the prog ID of the Windows Firewall client object.
            Type type = Type.GetTypeFromProgID(PROGID_OPEN_PORT);

            // Create an instance of a client object.
            INetFwOpenPort objFwPort;
            objFwPort = Activator.CreateInstance(type) as INetFwOpenPort;

            // Set the properties of the new port
            objFwPort.Name = title;
            objFwPort.Port = portNo;
            objFwPort.Scope = scope;
            objFwPort.Protocol = protocol;
            objFwPort.IpVersion = ipVersion;

            // Get the firewall manager object.
            NetFwTypeLib.INetFwMgr objFwMgr = GetFirewallManager();
            // The port is added to the current profile only, and as above only the Add call is
            // turned into a false result.
            try
            {
                // Add the port to the globally open ports collection
                objFwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts.Add(objFwPort);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Directory of the assembly holding this code, which can differ from the process working
        /// directory.
        /// </summary>
        public static string AppPath()
        { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }
    }
