/*
 * Stand-in for the vendor's request server, where users vote for services the wizard does not
 * support yet. That server can't be had, so a request is only counted here; nothing is sent.
 */
using System.Collections.Generic;

public static class JaldaRelRequestsManager
{
    private static readonly Dictionary<string, int> m_mapRequests = new Dictionary<string, int>();

    public static int RequestService(string sService)
    {
        string sKey = (sService ?? string.Empty).ToUpperInvariant();
        int c;
        m_mapRequests.TryGetValue(sKey, out c);
        m_mapRequests[sKey] = ++c;
        return c;
    }
}
