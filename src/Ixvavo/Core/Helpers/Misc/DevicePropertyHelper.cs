using System;
using System.Net.NetworkInformation;

namespace Ixvavo.Core.Helpers.Misc
{
    public class DevicePropertyHelper
    {
        public enum OS_TYPE
        {
            IOS,
            ANDROID,
            OTHER
        }

        /// <summary>
        /// MAC address ("AA:BB:CC:DD:EE:FF") of the first interface that is up and not loopback;
        /// the first interface's address when none is.
        /// </summary>
        public static string getPhisicalNetworkInterfaceAddress()
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in interfaces)
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    networkInterface.GetPhysicalAddress().GetAddressBytes().Length > 0)
                {
                    return formatAddress(networkInterface.GetPhysicalAddress().GetAddressBytes());
                }
            }
            if (interfaces.Length > 0)
            {
                return formatAddress(interfaces[0].GetPhysicalAddress().GetAddressBytes());
            }
            return formatAddress(new byte[6]);
        }

        private static string formatAddress(byte[] bytes)
        {
            if (bytes.Length == 0) bytes = new byte[6];
            string[] parts = new string[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                parts[i] = bytes[i].ToString("X2");
            }
            return string.Join(":", parts);
        }

        public static string getDeviceInfo()
        {
            return Environment.MachineName;
        }

        public static OS_TYPE getPlatformOS()
        {
#if UNITY_IOS
            return OS_TYPE.IOS;
#elif UNITY_ANDROID
            return OS_TYPE.ANDROID;
#else
            return OS_TYPE.OTHER;
#endif
        }
    }
}
