/*
 * Evaluates arithmetic expressions with the Evaluant.Calculator Expression class, supplying
 * variable values and a few math functions through its callbacks. EvalContext maps lower-cased
 * names to values copied from a DataRecord's fields, plus fixed constants. Eval.Evaluate stores
 * the context in a static field, then subscribes ResolveParserParam, which reads variables from
 * that field, and EvaluateFunction, which implements the functions, before evaluating. Failures
 * come back as EvalException, except that an expression the parser cannot handle is returned as
 * its own text.
 */
using Autodesk.Aec.Building.ApplicationServices;
using Antlr.Runtime;
using Evaluant.Calculator;

namespace MEPIFCCommon.Eval
{
   public class EvalContext
   {
      /// <summary>
      /// Keys are always stored in lower case, which makes lookups through the indexer
      /// case-insensitive.
      /// </summary>
      private System.Collections.Hashtable variables =
                new System.Collections.Hashtable();

      public EvalContext()
      {
         InitConstants();
      }

      /// <summary>
      /// Copies Boolean, Integer, Decimal and TextString fields and skips fields of other types.
      /// Hashtable.Add throws on a repeated key, so field names that match case-insensitively, or a
      /// field named pi, true, false, yes or no, make construction fail.
      /// </summary>
      public EvalContext(DataRecord vars)
      {
         foreach (DataField field in vars.DataFields)
         {
            switch (field.Type)
            {
               case Autodesk.Aec.Building.DatabaseServices.CatalogDataType.Boolean:
                  variables.Add(field.Name.ToLower(), field.ValueBoolean);
                  break;
               case Autodesk.Aec.Building.DatabaseServices.CatalogDataType.Integer:
                  variables.Add(field.Name.ToLower(), field.ValueInteger);
                  break;
               case Autodesk.Aec.Building.DatabaseServices.CatalogDataType.Decimal:
                  variables.Add(field.Name.ToLower(), field.ValueDouble);
                  break;
               case Autodesk.Aec.Building.DatabaseServices.CatalogDataType.TextString:
                  variables.Add(field.Name.ToLower(), field.ValueString);
                  break;
            }
         }
         InitConstants();
      }

      private void InitConstants()
      {
         variables.Add("pi", System.Math.PI);
         variables.Add("true", true);
         variables.Add("false", false);
         variables.Add("yes", true);
         variables.Add("no", false);
      }

      /// <summary>
      /// Unknown names read as integer 0 rather than failing, so an expression with a misspelt
      /// variable still evaluates.
      /// </summary>
      public object this[string index]
      {
         get
         {
            if (variables.ContainsKey(index.ToLower()))
               return variables[index.ToLower()];
            else
               return 0;
         }
      }

      public bool VariableExists(string name)
      {
         return variables.ContainsKey(name.ToLower());
      }
   }

   public class Eval
   {
      /// <summary>
      /// Shared by every call; the parameter callback reads whatever context the most recent
      /// Evaluate stored.
      /// </summary>
      private static EvalContext currentContext;

      public static object Evaluate(EvalContext ctx, string expression)
      {
         try
         {
            currentContext = ctx;
            Expression parserExpr =
               new Expression(expression);
            // Listener used to retrieve variables from the input expression
            parserExpr.EvaluateParameter +=
               new EvaluateParameterHandler(ResolveParserParam);
            parserExpr.EvaluateFunction +=
               new EvaluateFunctionHandler(EvaluateFunction);
            // Any exception escaping evaluation other than NoViableAltException, including those
            // thrown by the callbacks below, reaches the caller as EvalException with the original
            // as its inner exception.
            return parserExpr.Evaluate();
         }
         catch (NoViableAltException)
         {
            // could not resolve this expression, we just return the
            // string for now
            return expression;
         }
         catch (EvaluationException e)
         {
            throw new EvalException(e.Message, e);
         }
         catch (System.Exception e)
         {
            throw new EvalException(e.Message, e);
         }
      }

      private static void ResolveParserParam(string name,
                                             ParameterArgs args)
      {
         try
         {
            // Missing variables give 0 through the indexer; an exception from the lookup, such as
            // one caused by a null name, also gives 0.
            args.Result = currentContext[name];
         }
         catch
         {
            args.Result = 0;
         }
      }

      /// <summary>
      /// Implements RAD, SIN, COS, TAN, ATAN, ABS and SQRT, matched case-insensitively, each taking
      /// exactly one argument. A wrong argument count throws EvaluationException. An argument that
      /// cannot convert to double throws EvalExceptionUnknownFunction, as does any other function
      /// name.
      /// </summary>
      private static void EvaluateFunction(string name,
                                           FunctionArgs args)
      {
         if (name.Equals("RAD", System.StringComparison.InvariantCultureIgnoreCase))
         {
            if (args.Parameters.Length != 1)
               throw new EvaluationException(string.Empty);
            try
            {
               double angle = System.Convert.ToDouble(args.Parameters[0]);
               // Converts degrees to radians, e.g. RAD(180) gives pi.
               args.Result = angle * System.Math.PI / 180.0;
            }
            catch
            {
               throw new EvalExceptionUnknownFunction(name);
            }
         }
         else if (name.Equals("SIN", System.StringComparison.InvariantCultureIgnoreCase))
         {
            if (args.Parameters.Length != 1)
               throw new EvaluationException(string.Empty);
            try
            {
               double angle = System.Convert.ToDouble(args.Parameters[0]);
               // The trigonometric functions take degrees, e.g. SIN(90) converts 90 to pi/2 and
               // returns 1.
               args.Result = System.Math.Sin(angle * System.Math.PI / 180.0);
            }
            catch
            {
               throw new EvalExceptionUnknownFunction(name);
            }
         }
         else if (name.Equals("COS", System.StringComparison.InvariantCultureIgnoreCase))
         {
            if (args.Parameters.Length != 1)
               throw new EvaluationException(string.Empty);
            try
            {
               double angle = System.Convert.ToDouble(args.Parameters[0]);
               args.Result = System.Math.Cos(angle * System.Math.PI / 180.0);
            }
            catch
            {
               throw new EvalExceptionUnknownFunction(name);
            }
         }
         else if (name.Equals("TAN", System.StringComparison.InvariantCultureIgnoreCase))
         {
            if (args.Parameters.Length != 1)
               throw new EvaluationException(string.Empty);
            try
            {
               double angle = System.Convert.ToDouble(args.Parameters[0]);
               args.Result = System.Math.Tan(angle * System.Math.PI / 180.0);
            }
            catch
            {
               throw new EvalExceptionUnknownFunction(name);
            }
         }
         else if (name.Equals("ATAN", System.StringComparison.InvariantCultureIgnoreCase))
         {
            if (args.Parameters.Length != 1)
               throw new EvaluationException(string.Empty);
            try
            {
               double value = System.Convert.ToDouble(args.Parameters[0]);
               // ATAN returns degrees, matching the degree input of TAN, e.g. ATAN(1) gives 45.
               args.Result = System.Math.Atan(value) * 180.0 / System.Math.PI;
            }
            catch
            {
               throw new EvalExceptionUnknownFunction(name);
            }
         }
         else if (name.Equals("ABS", System.StringComparison.InvariantCultureIgnoreCase))
         {
            if (args.Parameters.Length != 1)
               throw new EvaluationException(string.Empty);
            try
            {
               double value = System.Convert.ToDouble(args.Parameters[0]);
               args.Result = System.Math.Abs(value);
            }
            catch
            {
               throw new EvalExceptionUnknownFunction(name);
            }
         }
         else if (name.Equals("SQRT", System.StringComparison.InvariantCultureIgnoreCase))
         {
            if (args.Parameters.Length != 1)
               throw new EvaluationException(string.Empty);
            try
            {
               double angle = System.Convert.ToDouble(args.Parameters[0]);
               // A negative argument yields NaN from Math.Sqrt rather than an exception.
               args.Result = System.Math.Sqrt(angle);
            }
            catch
            {
               throw new EvalExceptionUnknownFunction(name);
            }
         }
         else
            throw new EvalExceptionUnknownFunction(name);
      }
   }
}
