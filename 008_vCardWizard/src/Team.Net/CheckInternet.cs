/*
 * Whether the machine is connected to a network, asked after a failed request to tell a missing
 * connection from other errors.
 */
using System;
using System.Net.NetworkInformation;

namespace Team.Net
{
    static class CheckInternet
    {
        /// <summary> True when a network interface other than loopback or a tunnel is up. </summary>
        public static bool IsAvailable()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
