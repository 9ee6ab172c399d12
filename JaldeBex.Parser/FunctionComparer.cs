/*
 * FunctionComparer treats two functions as equal when their return types match and every parameter
 * matches position by position, all judged by VariableTypeComparer.AreTypesEqual. Names, IsConst,
 * IsVirtual, the calling convention and the other flags play no part.
 */
namespace JaldeBex.Parser
{
   public static class FunctionComparer
   {
       public static bool AreEqual(IFunction function1, IFunction function2)
       {
           if (!VariableTypeComparer.AreTypesEqual(function1.ReturnType, function2.ReturnType))
               return false;
       
           System.Collections.Generic.IList<IFunctionParameter> parameters1 = function1.Parameters;
           System.Collections.Generic.IList<IFunctionParameter> parameters2 = function2.Parameters;
           // Differing counts return false before the loop, so indexing never passes the end of
           // the shorter list.
           if (parameters1.Count != parameters2.Count)
               return false;
    
           if (!VariableTypeComparer.AreTypesEqual(function1.ReturnType, function2.ReturnType))
               return false;
    
           int count = parameters1.Count;
           for (int iLoop = 0; iLoop < count; iLoop++)
           {
               if (!VariableTypeComparer.AreTypesEqual(parameters1[iLoop], parameters2[iLoop]))
				   return false;
           }
           return true;
       }
   }
}
