namespace JaldeBex.Parser
{
    /// <summary>
    /// An interface: a class-like definition that the exporter does not write.
    /// </summary>
    public interface IInterface : IClassStructBase
    {
    }
}
