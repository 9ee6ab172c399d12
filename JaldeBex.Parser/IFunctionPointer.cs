namespace JaldeBex.Parser
{
    /// <summary>
    /// The function type that a function pointer typedef names; exported as a delegate.
    /// </summary>
    public interface IFunctionPointer : IFunction
    {
    }
}
