/*
 * Stand-in for the Outlook access library: an address book entry (see RDOSession.cs).
 */
namespace Redemption
{
    public class RDOAddressEntry
    {
        public string Name { get; set; }
        public string SMTPAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
