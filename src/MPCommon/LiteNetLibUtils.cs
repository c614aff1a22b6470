using System;
using System.Net;
using LiteNetLib;

namespace MPCommon
{
    public static class LiteNetLibUtils
    {
        /// <summary>
        /// Returns null when the name cannot be resolved, so callers can retry later.
        /// </summary>
        public static IPAddress ResolveAddress(string host)
        {
            try
            {
                return NetUtils.ResolveAddress(host);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
