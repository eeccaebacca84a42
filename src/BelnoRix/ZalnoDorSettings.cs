/*
 * Holds process-wide client settings as static properties: stream-only mode, client type and
 * client status. Setting ClientType to WebBrowserAX also turns stream-only on. The logger then
 * skips heartbeats and leaves the ad log file in place. Choosing another type later doesn't clear
 * it.
 */
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;

namespace BelnoRix
{
    public static class ZalnoDorSettings
    {
        private static bool _IsStreamOnly = false;
        public static bool IsStreamOnly { get { return _IsStreamOnly; } set { _IsStreamOnly = value; } }

        private static GlobalEnums.eClientType _ClientType;

        public static GlobalEnums.eClientType ClientType
        {
            get { return _ClientType; }
            set
            {
                _ClientType = value;

                if (_ClientType == GlobalEnums.eClientType.WebBrowserAX)
                {
                    IsStreamOnly = true;
                }
            }
        }

        private static GlobalEnums.eClientStatus _ClientStatus = GlobalEnums.eClientStatus.None;
        public static GlobalEnums.eClientStatus ClientStatus { get { return _ClientStatus; } set { _ClientStatus = value; } }
    }
}
