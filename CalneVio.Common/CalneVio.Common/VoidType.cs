namespace CalneVio.Common
{
    /// <summary>The payload of an event that carries none.</summary>
    public sealed class VoidType
    {
        public static readonly VoidType Instance = new VoidType();

        private VoidType()
        {
        }
    }
}
