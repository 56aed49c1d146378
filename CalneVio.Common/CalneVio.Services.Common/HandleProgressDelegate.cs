namespace CalneVio.Services.Common
{
    /// <summary>Told of a transfer's progress; returns false to stop it.</summary>
    public delegate bool HandleProgressDelegate(IProgressInformation progress);
}
