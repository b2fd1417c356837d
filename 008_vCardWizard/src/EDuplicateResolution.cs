namespace vCardWizard
{
    public enum EDuplicateResolution
    {
        KeepNewest = 0, //default, .ResolveConflict (False) default stated flag for Modify()
        TransferAll = 1, //ResolveConflict(True) to force save
        DoNotImport = 2, //skip
        Default = KeepNewest,
    }
}
