// Stand-in for the Sentinel RMS client library (SentinelRMSCore), the client of a licence server: it always
// refuses. Discovery finds no licence server. Only the members that FormLicenseManager calls.
using System;
using System.Text;

namespace SentinelRMSCore
{
    public class RMSDKCore
    {
        public int VLSsetContactServer(string serverName)
        {
            return 0;
        }

        public int VLSsetBroadcastInterval(int interval)
        {
            return 0;
        }

        public int VLSdiscover(string featureName, string version, int length, StringBuilder serverList, int broadcast, string hostName)
        {
            throw new RMSException.RMSLicenseCoreException("No licence server answered");
        }
    }

    public class RMSException
    {
        public class RMSLicenseCoreException : Exception
        {
            public RMSLicenseCoreException(string message)
                : base(message)
            {
            }
        }
    }
}
