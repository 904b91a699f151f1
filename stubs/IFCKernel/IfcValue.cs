// Stand-in for IFCKernel's IfcValue (the IFC value select, written typed, e.g. IFCLABEL('x')) and
// IfcTrimmingSelect (a parameter value or a point).
using System;
using System.Globalization;
using System.Text;

namespace IFCKernel
{
    public class IfcValue
    {
        // Dictionaries name a type by the member's name less "Ifc"; Nt is untyped (written by the value's CLR type).
        public enum ValueType
        {
            Nt, IfcLabel, IfcText, IfcIdentifier, IfcReal, IfcInteger, IfcBoolean,
            IfcLengthMeasure, IfcPositiveLengthMeasure, IfcPlaneAngleMeasure, IfcAreaMeasure, IfcVolumeMeasure,
            IfcMassMeasure, IfcCountMeasure, IfcRatioMeasure, IfcPressureMeasure, IfcThermodynamicTemperatureMeasure,
            IfcVolumetricFlowRateMeasure, IfcPowerMeasure,
            IFCTEXT = IfcText, IFCREAL = IfcReal,
            DOUBLE = 100, Integer, Length, PositiveLength
        }

        public ValueType Type;
        object value;

        // Converts the value to the type's kind; throws if it does not convert.
        public IfcValue(ValueType type, object value)
        {
            Type = type;
            this.value = Convert(type, value);
        }

        public double dblVal { get => System.Convert.ToDouble(value, CultureInfo.InvariantCulture); set => this.value = value; }
        public int intVal { get => System.Convert.ToInt32(value, CultureInfo.InvariantCulture); set => this.value = value; }

        static char Kind(ValueType t)
        {
            switch (t)
            {
                case ValueType.Nt: return 'n';
                case ValueType.IfcLabel: case ValueType.IfcText: case ValueType.IfcIdentifier: return 's';
                case ValueType.IfcInteger: case ValueType.Integer: return 'i';
                case ValueType.IfcBoolean: return 'b';
                default: return 'd';
            }
        }

        static object Convert(ValueType t, object v)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            char kind = Kind(t);
            if (kind == 's' || (kind == 'n' && v == null)) return System.Convert.ToString(v, inv) ?? "";
            if (kind == 'n') return v;
            if (v == null) throw new ArgumentNullException(nameof(v), "no value for " + t);
            if (kind == 'i') return System.Convert.ToInt64(v, inv);
            if (kind == 'b') return System.Convert.ToBoolean(v, inv);
            return System.Convert.ToDouble(v, inv);
        }

        static string StepType(ValueType t)
        {
            switch (t)
            {
                case ValueType.DOUBLE: return "IFCREAL";
                case ValueType.Integer: return "IFCINTEGER";
                case ValueType.Length: return "IFCLENGTHMEASURE";
                case ValueType.PositiveLength: return "IFCPOSITIVELENGTHMEASURE";
                default: return t.ToString().ToUpperInvariant();
            }
        }

        internal void Write(StringBuilder sb)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            object v = Convert(Type, value);
            string type = Type != ValueType.Nt ? StepType(Type) : "IFCLABEL";
            if (Type == ValueType.Nt && !(v is Enum))
            {
                TypeCode code = System.Type.GetTypeCode(v.GetType());
                if (code == TypeCode.Boolean) type = "IFCBOOLEAN";
                else if (code >= TypeCode.Single && code <= TypeCode.Decimal) { type = "IFCREAL"; v = System.Convert.ToDouble(v, inv); }
                else if (code >= TypeCode.SByte && code <= TypeCode.UInt64) { type = "IFCINTEGER"; v = System.Convert.ToInt64(v, inv); }
            }
            sb.Append(type).Append('(');
            if (v is double d) sb.Append(StepText.Real(d));
            else if (v is bool b) sb.Append(b ? ".T." : ".F.");
            else if (v is long n) sb.Append(n.ToString(inv));
            else sb.Append(StepText.Str(System.Convert.ToString(v, inv)));
            sb.Append(')');
        }
    }

    public class IfcTrimmingSelect
    {
        internal readonly object Value;
        public IfcTrimmingSelect(double parameter) { Value = parameter; }
        public IfcTrimmingSelect(IfcCartesianPoint point) { Value = point; }
    }
}
