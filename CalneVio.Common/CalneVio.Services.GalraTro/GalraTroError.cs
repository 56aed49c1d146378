/*
 * Failure kinds carried in GalraTroException.Error; Failed is the zero value.
 */
namespace CalneVio.Services.GalraTro
{
    public enum GalraTroError
    {
        Failed,
        NotAvailable,
        InvalidArgument,
        AlreadyLoggedIn,
        NotLoggedIn,
        CannotCreateSession,
        LoginFailed,
        AccountLocked
    }
}
