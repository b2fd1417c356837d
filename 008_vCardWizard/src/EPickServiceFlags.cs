/*
 * Two flag bits, each reachable under several alias names with equal values.
 */
using System;

namespace vCardWizard
{
    [Flags]
    public enum EPickServiceFlags
    {
        None = 0x0,
        NoGoogleLoginIfItSaved = 0x1,
        ShowExchangeBasicLoginEmpty = 0x2,
        /// <summary>
        /// BlockGoogle equals 0x1 and AddSameExchange equals 0x2.
        /// </summary>
        _None = None, BlockGoogle = NoGoogleLoginIfItSaved, AddSameExchange = ShowExchangeBasicLoginEmpty,
        _FlagNoGoogle = NoGoogleLoginIfItSaved, _FlagNeedExchange = ShowExchangeBasicLoginEmpty,
    }
}
