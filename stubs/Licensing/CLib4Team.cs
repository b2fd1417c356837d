/*
 * Stand-in for the vendor's licence service (JaldaRel.Licensing.Wrapper). There is no licence
 * server here, so this replacement always reports "not licensed": GetRest() never returns 0, and
 * Activate() refuses and changes nothing. BuyOnline() and ShowContextHelp() open the vendor's pages
 * in the browser.
 */
using System;
using System.Diagnostics;

namespace JaldaRel.Licensing.Wrapper
{
    public class CLib4Team
    {
        /// <summary> Days left of the free mode; 0 would mean licensed, which this stand-in never reports. </summary>
        public const int REST_NOT_LICENSED = -1;

        public string ProductCode { get; private set; }

        /// <summary> Base address of the help and shop pages. </summary>
        public string SiteUrl { get; set; }

        public CLib4Team(string sProductCode, string sSiteUrl = "http://contacts-tool.example/")
        {
            ProductCode = sProductCode;
            SiteUrl = sSiteUrl;
        }

        public int GetRest()
        {
            return REST_NOT_LICENSED;
        }

        /// <summary> No licence server: the activation is refused. </summary>
        public bool Activate()
        {
            return false;
        }

        public void BuyOnline()
        {
            OpenPage("buy.aspx?product=" + Uri.EscapeDataString(ProductCode ?? string.Empty));
        }

        public void ShowContextHelp(string sTopic)
        {
            OpenPage("help/" + (sTopic ?? string.Empty).Replace('\\', '/'));
        }

        private bool OpenPage(string sRelative)
        {
            try
            {
                Process.Start(SiteUrl.TrimEnd('/') + "/" + sRelative);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
