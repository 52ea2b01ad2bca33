/*
 * Loads settings through LoadFromArguments on construction; GetFixedIp fails when the "ip" entry
 * is absent or does not parse.
 */
using Selvinex.Common;
using System.Net;

namespace Melbevex
{
    public class StartOptions : AppSettings
    {
        public StartOptions()
        {
            LoadFromArguments();
        }

        public bool GetFixedIp(out IPAddress ip)
        {
            return IPAddress.TryParse(this["ip"]?.ToString(), out ip);
        }
    }
}
