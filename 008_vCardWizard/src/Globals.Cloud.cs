/*
 * The CardDAV engine shared by the iCloud and Google services: one session, set up on first use.
 * Stored sign-in details are encrypted with the user's GUID from the options.
 */
using CardDav4Team;

namespace vCardWizard
{
    static partial class Globals
    {
        private static Session s_cardDav;

        public static Session CardDav
        {
            get
            {
                if (s_cardDav == null)
                {
                    var session = new SessionClass();
                    session.Init("vCardWizard", "EN", string.Empty, string.Empty, Options.UserGUID, 256, "vCardWizard", System.Type.Missing, System.Type.Missing, false);
                    s_cardDav = session;
                }
                return s_cardDav;
            }
        }
    }
}
