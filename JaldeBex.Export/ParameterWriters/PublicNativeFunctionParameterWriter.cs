/*
 * Keeps the P/Invoke attribute and marshalling rules but resolves types with a
 * ConstReferenceToByValueTypeFinder.
 */
using JaldeBex.Export.TypeFinders;
using JaldeBex.Parser;

namespace JaldeBex.Export.ParameterWriters
{
    internal class PublicNativeFunctionParameterWriter : PInvokeFunctionParameterWriter
    {
        protected override ITypeFinder CreateTypeFinder(IFunctionParameter parameter)
        {
            return new ConstReferenceToByValueTypeFinder();
        }
    }
}
