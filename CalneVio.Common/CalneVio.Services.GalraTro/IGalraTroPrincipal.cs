/*
 * Read-only identity and name details of the signed-in account.
 */
namespace CalneVio.Services.GalraTro
{
    /// <summary>A signed-in account.</summary>
    public interface IGalraTroPrincipal
    {
        string EmailAddress { get; }
        string EcoIdHash { get; }
        string FirstName { get; }
        string LastName { get; }
        string FullName { get; }
    }
}
