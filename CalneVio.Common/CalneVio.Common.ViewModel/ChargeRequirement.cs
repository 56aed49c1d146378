namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Whether the content's work may run on the device's battery.
    /// </summary>
    public enum ChargeRequirement
    {
        None,
        DoNotUseBattery
    }
}
