// Stand-in for IFCKernel's design and STEP writer: an IfcDesign owns the entities it "buys", numbers them
// and writes them as an ISO-10303-21 (IFC2x3) file. Entity classes declare their fields in IFC2x3
// attribute order (unused attributes as private fields), and the writer walks them by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace IFCKernel
{
    public class IfcDesign
    {
        public readonly IfcProject Project;
        public IfcOwnerHistory DefaultOwnerHistory;
        int lastId;
        List<IfcEntity> pending = new List<IfcEntity>();
        readonly List<IfcEntity> delayed = new List<IfcEntity>();
        static readonly Dictionary<Type, FieldInfo[]> attributeCache = new Dictionary<Type, FieldInfo[]>();

        public IfcDesign() { Project = buyRoot<IfcProject>(); }

        public T buyEntity<T>() where T : IfcEntity, new() { return Adopt(new T(), false); }

        // Adopts an entity made with its own constructor, given directly or as the first item of an object[].
        public T buyEntity<T>(params object[] args) where T : IfcEntity, new()
        {
            if (args == null || args.Length == 0) return buyEntity<T>();
            if (!(args[0] is T entity)) throw new ArgumentException("buyEntity<" + typeof(T).Name + "> expects an instance of that type");
            return Adopt(entity, false);
        }

        // A rooted entity gets a new GlobalId and the default owner history; a delayed one is written by FlushDelayedWriteQueue.
        public T buyRoot<T>(bool delayed = false) where T : IfcRoot, new()
        {
            T root = new T { GlobalId = NewGlobalId(), OwnerHistory = DefaultOwnerHistory };
            return Adopt(root, delayed);
        }

        public void AddEntityToWriteQueue(IfcEntity entity)
        {
            if (entity != null) Adopt(entity, false);
        }

        public void WriteHeader(TextWriter w)
        {
            string file = ((w as StreamWriter)?.BaseStream as FileStream)?.Name;
            string app = DefaultOwnerHistory?.OwningApplication?.ApplicationFullName ?? "IFCKernel";
            w.WriteLine("ISO-10303-21;");
            w.WriteLine("HEADER;");
            w.WriteLine("FILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');");
            w.WriteLine("FILE_NAME({0},{1},(''),(''),{2},{2},'');", StepText.Str(file == null ? "" : Path.GetFileName(file)),
                StepText.Str(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)), StepText.Str(app));
            w.WriteLine("FILE_SCHEMA(('IFC2X3'));");
            w.WriteLine("ENDSEC;");
        }

        public void WriteDataStart(TextWriter w) { w.WriteLine("DATA;"); }

        // Writes every entity bought and not written yet, except the delayed ones.
        public void FlushEntityQueue(TextWriter w)
        {
            while (pending.Count > 0)
            {
                List<IfcEntity> batch = pending;
                pending = new List<IfcEntity>();
                foreach (IfcEntity e in batch) Write(w, e);
            }
        }

        // Writes whatever is still pending, then the delayed entities, so that every reference resolves.
        public void FlushDelayedWriteQueue(TextWriter w)
        {
            FlushEntityQueue(w);
            IfcEntity[] batch = delayed.ToArray();
            delayed.Clear();
            foreach (IfcEntity e in batch) Write(w, e);
            FlushEntityQueue(w);
        }

        public void WriteDataEnd(TextWriter w)
        {
            FlushDelayedWriteQueue(w);
            w.WriteLine("ENDSEC;");
            w.WriteLine("END-ISO-10303-21;");
            w.Flush();
        }

        T Adopt<T>(T e, bool delay) where T : IfcEntity
        {
            if (e.ID != 0) return e;
            e.ID = ++lastId;
            e.Design = this;
            (delay ? delayed : pending).Add(e);
            return e;
        }

        void Write(TextWriter w, IfcEntity e)
        {
            e.Prepare(this);
            Type t = e.GetType();
            while (!t.Name.StartsWith("Ifc")) t = t.BaseType;
            StringBuilder sb = new StringBuilder();
            sb.Append('#').Append(e.ID).Append('=').Append(t.Name.ToUpperInvariant()).Append('(');
            FieldInfo[] fields = Attributes(e.GetType());
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0) sb.Append(',');
                if (fields[i].Name == e.Derived) sb.Append('*');
                else Value(sb, fields[i].GetValue(e));
            }
            w.WriteLine(sb.Append(");").ToString());
        }

        // The instance fields of every class below IfcEntity, base class first, each in declaration order.
        static FieldInfo[] Attributes(Type type)
        {
            lock (attributeCache)
            {
                if (attributeCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != typeof(IfcEntity); t = t.BaseType)
                    list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken));
                return attributeCache[type] = list.ToArray();
            }
        }

        void Value(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append('$'); break;
                case IfcEntity e: sb.Append('#').Append(Adopt(e, false).ID); break;
                case string s: sb.Append(StepText.Str(s)); break;
                case bool b: sb.Append(b ? ".T." : ".F."); break;
                case Enum en:
                    string name = StepText.EnumName(en);
                    sb.Append(name == null ? "$" : "." + name + ".");
                    break;
                case double d: sb.Append(StepText.Real(d)); break;
                case IfcValue iv: iv.Write(sb); break;
                case IfcTrimmingSelect ts:
                    if (ts.Value is double p) sb.Append("IFCPARAMETERVALUE(").Append(StepText.Real(p)).Append(')');
                    else Value(sb, ts.Value);
                    break;
                case IList list:
                    if (list.Count == 0 && list is IStepList sl && sl.Optional) { sb.Append('$'); break; }
                    sb.Append('(');
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        Value(sb, list[i]);
                    }
                    sb.Append(')');
                    break;
                default: sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); break;
            }
        }

        // IFC GlobalId: the GUID's 128 bits in 22 characters of IFC's base64 alphabet (2 bits, then 21 x 6 bits).
        internal static string NewGlobalId()
        {
            const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
            string hex = Guid.NewGuid().ToString("N");
            byte[] b = new byte[16];
            for (int i = 0; i < 16; i++) b[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            StringBuilder sb = new StringBuilder();
            sb.Append(digits[b[0] >> 6]).Append(digits[b[0] & 63]);
            for (int i = 1; i < 16; i += 3)
            {
                int n = (b[i] << 16) | (b[i + 1] << 8) | b[i + 2];
                for (int k = 18; k >= 0; k -= 6) sb.Append(digits[(n >> k) & 63]);
            }
            return sb.ToString();
        }
    }

    public abstract class IfcEntity
    {
        public int ID { get; internal set; }
        public IfcDesign Design { get; internal set; }
        internal virtual string Derived => null;   // attribute IFC2x3 redeclares as DERIVE, written as *
        internal virtual void Prepare(IfcDesign design) { }
    }

    internal interface IStepList { bool Optional { get; } }

    // An IFC aggregate; Add returns the item added. An empty optional list is written as $.
    public class IfcList<T> : List<T>, IStepList
    {
        readonly bool optional;
        public IfcList() { }
        internal IfcList(bool optional) { this.optional = optional; }
        bool IStepList.Optional => optional;
        public new T Add(T item) { base.Add(item); return item; }
    }

    // Marks an enum member that is not an IFC2x3 value: it is written as the given IFC2x3 value ($ if null).
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class StepAttribute : Attribute
    {
        public readonly string Name;
        public StepAttribute(string name) { Name = name; }
    }

    internal static class StepText
    {
        internal static string Str(string s)
        {
            StringBuilder sb = new StringBuilder("'");
            foreach (char c in s)
            {
                if (c == '\'') sb.Append("''");
                else if (c == '\\') sb.Append("\\\\");
                else if (c >= 32 && c < 127) sb.Append(c);
                else sb.Append("\\X2\\").Append(((int)c).ToString("X4")).Append("\\X0\\");
            }
            return sb.Append('\'').ToString();
        }

        internal static string Real(double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d)) d = 0;
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            if (s.IndexOf('.') >= 0) return s;
            int e = s.IndexOf('E');
            return e < 0 ? s + "." : s.Insert(e, ".");
        }

        internal static string EnumName(Enum en)
        {
            FieldInfo f = en.GetType().GetField(en.ToString());
            if (f == null) return null;
            StepAttribute a = f.GetCustomAttribute<StepAttribute>();
            return a != null ? a.Name : f.Name;
        }

        // The name of a member that is written as USERDEFINED (to go into the user-defined attribute), else null.
        internal static string Extension(Enum en)
        {
            return en != null && EnumName(en) == "USERDEFINED" && en.ToString() != "USERDEFINED" ? en.ToString() : null;
        }
    }
}
