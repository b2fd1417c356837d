namespace vCardWizard.Services
{
    public enum ELoginFlags
    {
        _FlagInit = 0x1,
        _FlagResetOnEdit = 0x2,
        _FlagIfEmpty = 0x4,
        _FlagShow = 0x8, //show window or show 2nd 'screen'

        Silent = _FlagInit, //another service have valid/working login data - not live exception handler, not complete windows path
        ShowIfEmpty = _FlagInit | _FlagIfEmpty | _FlagShow, //nonsilent nonverified - live exception handler, complete windows/xaml path
        Show = _FlagInit | _FlagShow,
        ShowEmpty = _FlagResetOnEdit | _FlagShow,
        None = 0,
        NoLoginIfItSaved = _FlagInit | _FlagIfEmpty, // with ImmediatelyAfterThat: the saved login, else the window
        ImmediatelyAfterThat = _FlagShow,
    }
}
