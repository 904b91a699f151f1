/*
 * Exceptions raised by expression evaluation: EvalException wraps evaluator failures, and the
 * subclass signals an unknown function name or a function argument that cannot be converted to a
 * number.
 */
using System;

namespace MEPIFCCommon.Eval
{
   public class EvalException : ApplicationException
   {
      public EvalException (string message)
         : base(message)
      { }

      public EvalException (string message, Exception innerException)
         : base(message, innerException)
      { }
   }

   public class EvalExceptionUnknownFunction : EvalException
   {
      public EvalExceptionUnknownFunction(string message)
         : base(message)
      { }

      public EvalExceptionUnknownFunction(string message,
                                  Exception innerException)
         : base(message, innerException)
      { }
   }
}
