using System;
using Redemption;

namespace LORVETRO.Messaging.Redemption
{
    /// <summary>A logged-on session to the user's mailbox for the lifetime of the object.</summary>
    public class RedemptionObjects : IDisposable
    {
        public IRDOSession Session { get; private set; }

        public RedemptionObjects()
        {
            var session = new RDOSession();
            session.Logon();
            Session = session;
        }

        public void Dispose()
        {
            if (Session == null)
            {
                return;
            }
            if (Session.LoggedOn)
            {
                Session.Logoff();
            }
            ComAutoreleasePool.ReleaseComObject(Session);
            Session = null;
        }
    }
}
