/*
 * Checks the expression evaluator against a part's data. PartContext opens a drawing holding one
 * part with a decimal, an integer and a text field, then builds an EvalContext from that part's
 * data, read inside a transaction. Number rounds numeric results to nine decimals so that
 * trigonometric results compare exactly. The first test covers case-insensitive field names,
 * degree-based functions, constants and unknown names; the second covers errors and text that does
 * not parse.
 */
using System;
using Autodesk.Aec.Building.ApplicationServices;
using Autodesk.Aec.Building.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using MEPIFCCommon.Eval;
using Xunit;

namespace MEPIFCExport.Tests
{
    public class EvalTests
    {
        /// <summary>The evaluation context of a part, made from its part data as the export makes it.</summary>
        static EvalContext PartContext()
        {
            Host.Open("<MultiViewPart Handle=\"1\" Style=\"Part\" Domain=\"DomainHvac\" PartType=\"Diffuser\">" +
                "<Field Name=\"Width\" Type=\"Decimal\" Value=\"300\"/><Field Name=\"Count\" Type=\"Integer\" Value=\"3\"/>" +
                "<Field Name=\"Label\" Type=\"TextString\" Value=\"abc\"/></MultiViewPart>");
            // The drawing holds a single MEP object, so it is at index 0.
            ObjectId id = Host.MEPObjects()[0];
            using (Transaction transaction = id.Database.TransactionManager.StartTransaction())
                return new EvalContext(PartManager.GetPartData((Member)transaction.GetObject(id, OpenMode.ForRead)));
        }

        static double Number(EvalContext context, string expression)
        {
            // Rounding removes floating-point noise: SIN(30) gives 0.49999999999999994, which
            // rounds to 0.5.
            return Math.Round(Convert.ToDouble(Eval.Evaluate(context, expression)), 9);
        }

        [Fact]
        public void Evaluate_ComputesWithThePartsDataAndTheFunctions()
        {
            EvalContext context = PartContext();
            // WIDTH and count resolve to the fields Width and Count whatever their case: 300 * 3 +
            // 1 = 901.
            Assert.Equal(901, Number(context, "WIDTH * count + 1"));
            Assert.Equal("abc", Eval.Evaluate(context, "label"));
            Assert.Equal(Math.Round(Math.PI, 9), Number(context, "RAD(180)"));
            Assert.Equal(0.5, Number(context, "SIN(30) * COS(0)"));
            Assert.Equal(1, Number(context, "TAN(45)"));
            // ATAN returns degrees: ATAN(1) = 45, just as SIN(30) and TAN(45) take degrees.
            Assert.Equal(45, Number(context, "ATAN(1)"));
            Assert.Equal(2, Number(context, "ABS(-2)"));
            Assert.Equal(4, Number(context, "SQRT(16)"));
            Assert.Equal(Math.Round(Math.PI, 9), Number(context, "pi"));
            Assert.Equal(true, Eval.Evaluate(context, "yes"));
            // An unknown name evaluates to 0, so unknown + 1 = 1.
            Assert.Equal(1, Number(context, "unknown + 1"));
        }

        [Fact]
        public void Evaluate_UnknownFunctionsAndWrongArgumentsThrow_UnparsableTextComesBack()
        {
            EvalContext context = new EvalContext();
            Assert.Throws<EvalException>(() => Eval.Evaluate(context, "FOO(1)"));
            Assert.Throws<EvalException>(() => Eval.Evaluate(context, "SIN(1, 2)"));
            // Text that does not parse comes back unchanged, while an unknown function or a wrong
            // argument count throws EvalException.
            Assert.Equal("two words", Eval.Evaluate(context, "two words"));
        }
    }
}
