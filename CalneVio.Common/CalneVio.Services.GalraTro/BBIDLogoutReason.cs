namespace CalneVio.Services.GalraTro
{
    /// <summary>Why the account was signed out.</summary>
    public enum BBIDLogoutReason
    {
        UNKNOWN,
        USER_REQUESTED
    }
}
