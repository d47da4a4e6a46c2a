/*
 * Packs a dotted four-part IPv4 string into a 32-bit int with the first part in the top byte,
 * returning 0 for a wrong part count, and unpacks it again by shifting and masking.
 */
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera {
    /// <summary>
    /// Ip address converter.
    /// <para>
    /// e.g. "192.168.1.111" &lt;=&gt; [INT|0xC0A8016F]
    /// </para>
    /// </summary>
    public static class IpAddressConverter {
        /// <summary>
        /// Convert to int.
        /// </summary>
        /// <returns></returns>
        public static int ToInt(string ipAddress) {
            string[] items = ipAddress.Split('.');
            if(items.Length != 4) {
                LogManager.Logger.Warning("Length item is not four.", null);
                return 0;
            }

            int intAddress = 0;
            for(int index = 0; index < items.Length; index++) {
                int value = int.Parse(items[index]);
                intAddress |= value << (3 - index) * 8;
            }

            return intAddress;
        }

        /// <summary>
        /// Convert to string.
        /// </summary>
        /// <returns></returns>
        public static string ToString(int ipInt) {
            // Masking after the shift is needed because >> on a negative int fills with sign bits,
            // so 0xC0A8016F >> 24 is -64, and masking turns it into 192.
            return string.Format("{0}.{1}.{2}.{3}",
                (ipInt >> 24) & 0xff,
                (ipInt >> 16) & 0xff,
                (ipInt >> 8) & 0xff,
                (ipInt >> 0) & 0xff);
        }
    }
}
