namespace CalneVio.Common.Constants
{
    /// <summary>The help topics the program links to.</summary>
    public enum HelpType
    {
        AddData,
        CreateBackups,
        TransferData,
        TransferDataUsingNFC,
        LoadApps
    }
}
