namespace MainData.Enums
{
    /// <summary>Severity of a log line.</summary>
    public enum LogErrorTypes
    {
        Critical,
        Error,
        Warning,
        Info,
        Information
    }

    /// <summary>Outcome of a call to the vendor's services.</summary>
    public enum ActionResult
    {
        Unspecified,
        Success,
        Fail,
        NeedRepeat
    }

    /// <summary>Kind of tray notice.</summary>
    public enum NotificationType
    {
        Upgrade,
        Update,
        Reminder
    }

    /// <summary>Languages of the updater's texts; the names are stored and turned into culture names.</summary>
    public enum Languages
    {
        EN,
        GR,
        FR,
        HU
    }

    /// <summary>Registry value names; only the names are used.</summary>
    public enum RegistryKeys
    {
        AutoUpdate,
        CheckDate,
        CheckInterval,
        CLSID,
        DisplayName,
        DisplayVersion,
        Enabled,
        GUID,
        InstallDate,
        Language,
        LastNotificationsShown,
        Publisher,
        Reinstalled,
        ReminderInterval,
        StartDelay
    }

    /// <summary>Command-line words that switch the updater on or off.</summary>
    public enum TaskEnablerValues
    {
        Enable,
        Disable
    }
}
