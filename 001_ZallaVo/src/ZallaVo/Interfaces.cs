/*
 * Progress callbacks for a long contact operation, with a cancel check, and a result code enum
 * whose COM-style names alias the same values.
 */
using Microsoft.Exchange.WebServices.Data;

namespace ZallaVo
{
  public interface ICardEwsProgressBase
  {
    bool IsCardEwsCancelled();
  }
  public interface ICardEwsProgress : ICardEwsProgressBase
  {
    /// <summary>
    /// Reports the current contact index against the total, with running success, skip and error
    /// counts.
    /// </summary>
    void OnCardEwsProgress( int iContact, int cContacts, int StatsSuccess, int StatsSkipped, int StatsErrors );
  }

  public enum HResult
  {
    errUnauthorized = -2,
    errUnknown = -1,
    OK = 0,
    Cancel = 1,
    Abort = 2,

    // COM-style names of the same values
    S_OK = OK,
    E_FAIL = errUnknown,
    E_UNAUTHORIZED = errUnauthorized,
  }
}
