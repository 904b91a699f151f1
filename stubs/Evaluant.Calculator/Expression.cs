// Stand-in for the Evaluant.Calculator expression library, which is not served: it keeps the
// members that MEPIFCCommon calls and hands parsing and evaluation on to NCalc (CoreCLR-NCalc).
using System;
using Antlr.Runtime;

namespace Evaluant.Calculator
{
    public delegate void EvaluateParameterHandler(string name, ParameterArgs args);
    public delegate void EvaluateFunctionHandler(string name, FunctionArgs args);

    public class ParameterArgs : EventArgs
    {
        public object Result { get; set; }
    }

    public class FunctionArgs : EventArgs
    {
        /// <summary>The arguments, already evaluated.</summary>
        public object[] Parameters { get; set; }
        public object Result { get; set; }
    }

    public class EvaluationException : ApplicationException
    {
        public EvaluationException(string message) : base(message) { }
        public EvaluationException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class Expression
    {
        private readonly string m_expression;

        public event EvaluateParameterHandler EvaluateParameter;
        public event EvaluateFunctionHandler EvaluateFunction;

        public Expression(string expression)
        {
            m_expression = expression;
        }

        public object Evaluate()
        {
            NCalc.Expression parsed = new NCalc.Expression(m_expression, NCalc.EvaluateOptions.IgnoreCase);
            if (parsed.HasErrors())
                throw new NoViableAltException(parsed.Error, 0, 0, null);

            parsed.EvaluateParameter += (name, args) =>
            {
                ParameterArgs mine = new ParameterArgs();
                if (EvaluateParameter != null)
                    EvaluateParameter(name, mine);
                // Result is assigned even when no handler gave one, and assigning it marks it as
                // set for NCalc, so a name that no handler answers evaluates to null instead of
                // raising NCalc's undefined-parameter error.
                args.Result = mine.Result;
            };
            parsed.EvaluateFunction += (name, args) =>
            {
                FunctionArgs mine = new FunctionArgs { Parameters = args.EvaluateParameters() };
                if (EvaluateFunction != null)
                    EvaluateFunction(name, mine);
                args.Result = mine.Result;
            };
            try
            {
                return parsed.Evaluate();
            }
            catch (NCalc.EvaluationException e)
            {
                throw new EvaluationException(e.Message, e);
            }
        }
    }
}
