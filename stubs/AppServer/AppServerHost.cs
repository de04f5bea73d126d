// Stand-in for the remote application server: hosts KNmBranozaService at
// net.tcp://localhost:<port>/KNmBranozaWCF for the users given, with providers kept in memory.
using System.Collections.Generic;
using System.ServiceModel;
using KNmBranozaBD.ServiceReference;

namespace AppServer
{
    public class AppServerHost : ServiceHost
    {
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        /// <summary>Rows of each provider, shared by all sessions of this host.</summary>
        public readonly Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();

        /// <param name="users">Pairs written as user:password.</param>
        public AppServerHost(int port, IEnumerable<string> users) : base(typeof(KNmBranozaService))
        {
            foreach (string pair in users)
            {
                int colon = pair.IndexOf(':');
                Users[pair.Substring(0, colon)] = pair.Substring(colon + 1);
            }
            AddServiceEndpoint(typeof(IKNmBranozaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmBranozaWCF");
        }
    }
}
