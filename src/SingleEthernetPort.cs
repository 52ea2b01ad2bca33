using Selvinex.Common;
using Selvinex.IO;
using System.Net;

namespace Melbevex
{
    /// <summary>
    /// An Ethernet port bound to one IP host, with a text form that round-trips. ToString appends
    /// the host to the base text, and TryParse accepts only four words: type Ethernet, vendor
    /// Generic, the interface channel and a valid IP address.
    /// </summary>
    class SingleEthernetPort : GenericEthernet
    {
        public IPAddress Host { get; private set; }

        public SingleEthernetPort(IPAddress host)
        {
            Host = host;
        }

        public override string ToString()
        {
            return Strings.WordSequence(base.ToString(), this.Host);
        }

        /// <summary>
        /// Any other word count or mismatching word leaves result null and returns false.
        /// </summary>
        public static bool TryParse(string s, out SingleEthernetPort result)
        {
            result = null;
            string[] words = Strings.GetWords(s);
            if (words.Length == 4)
            {
                IPAddress address;
                if (words[0] == CommunicationPortInterfaceType.Ethernet.ToString())
                {
                    if (words[1] == CommunicationPortInterfaceVendor.Generic.ToString() && words[2] == CommunicationPort.INTERFACE_CHANNEL.ToString() && IPAddress.TryParse(words[3], out address))
                        result = new SingleEthernetPort(address);
                }
            }
            return result != null;
        }
    }
}
