// Stand-in for opening a drawing: AutoCAD reads .dwg files; the stand-in reads a small XML drawing instead:
//   <Drawing UnitType LinearUnit>  Profile(Name Shape Width Height)  Style(Name Profile)  System(Name)
//   Duct|DuctFlex|DuctFitting|Pipe|PipeFlex|PipeFitting|MultiViewPart(Handle Layer Style Domain PartType
//       Location XDir ZDir Length) holding Line(Start End), Arc(Center Normal Start End), Spline(Points),
//       Face(Points), Connector(NodeId Point Direction RotationDirection Profile FlowType Domain System
//       SystemType CurveConnector Connected), Field(Name Context Index Type Value)
// Points and vectors are "x,y,z"; point lists and handle lists are separated by blanks; handles are hex.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.Building.ApplicationServices;
using Autodesk.Aec.Building.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Modeler;
using Hvac = Autodesk.Aec.Building.Hvac.DatabaseServices;
using Piping = Autodesk.Aec.Building.Piping.DatabaseServices;
using PartType = Autodesk.Aec.Building.DatabaseServices.Type;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class DrawingReader
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static Database Read(string path)
        {
            var xml = new XmlDocument();
            xml.Load(path);
            XmlElement root = xml.DocumentElement;
            var db = new Database(Path.GetFullPath(path));
            List<XmlElement> elements = root.ChildNodes.OfType<XmlElement>().ToList();
            // Objects without a Handle attribute get handles counting up from one past the largest
            // listed handle, or from 1 when none is listed. This includes the setup variables,
            // profiles, systems and styles made below. Their handles therefore shift whenever the
            // listed handles change, whereas a .dwg stores a handle for each of these objects.
            long next = elements.Select(e => Hex(Attr(e, "Handle"))).DefaultIfEmpty(0).Max() + 1;
            Func<DBObject, ObjectId> add = obj => db.Add(obj, next++);

            db.setupVariablesId = add(new DrawingSetupVariables
            {
                UnitType = Enum(root, "UnitType", MeasurementValue.Metric),
                LinearUnit = Enum(root, "LinearUnit", BuiltInUnit.Millimeter)
            });
            var profiles = new Dictionary<string, ObjectId>();
            var systems = new Dictionary<string, ObjectId>();
            var styleProfiles = new Dictionary<string, string>();
            var styles = new Dictionary<string, ObjectId>();
            ObjectId Find(Dictionary<string, ObjectId> table, string name, string what)
            {
                if (name == null) return ObjectId.Null;
                if (table.TryGetValue(name, out ObjectId id)) return id;
                throw new FormatException(string.Format("{0}: unknown {1} \"{2}\"", path, what, name));
            }

            foreach (XmlElement e in elements)
            {
                string name = Attr(e, "Name");
                if (e.Name == "Profile")
                {
                    double width = Num(e, "Width", 0);
                    profiles[name] = add(new ProfileDefinition
                    {
                        Name = name,
                        ProfileShape = Enum(e, "Shape", BuiltInShape.Rectangular),
                        NominalWidth = width,
                        NominalHeight = Num(e, "Height", width)
                    });
                }
                else if (e.Name == "System") systems[name] = add(new SystemDefinition { Name = name });
                else if (e.Name == "Style") styleProfiles[name] = Attr(e, "Profile");
            }

            foreach (XmlElement e in elements)
            {
                Member m = NewMember(e.Name);
                if (m == null)
                {
                    if (e.Name == "Profile" || e.Name == "System" || e.Name == "Style") continue;
                    throw new FormatException(path + ": unknown element <" + e.Name + ">");
                }
                m.Layer = Attr(e, "Layer") ?? "0";
                m.Domain = Enum(e, "Domain", Domain.DomainUndefined);
                m.PartType = Enum(e, "PartType", PartType.Undefined);
                m.Location = Pt(Attr(e, "Location"), Point3d.Origin);
                m.XDir = (Pt(Attr(e, "XDir"), new Point3d(1, 0, 0)) - Point3d.Origin).GetNormal();
                m.ZDir = (Pt(Attr(e, "ZDir"), new Point3d(0, 0, 1)) - Point3d.Origin).GetNormal();

                string styleName = Attr(e, "Style");
                if (styleName != null)
                {
                    DictionaryRecord style = m.NewStyle();
                    string key = style.GetType().Name + "/" + styleName;
                    if (!styles.TryGetValue(key, out ObjectId styleId))
                    {
                        style.Name = styleName;
                        styleProfiles.TryGetValue(styleName, out string profileName);
                        ObjectId profileId = Find(profiles, profileName, "profile");
                        if (style is Hvac.DuctStyle ductStyle) ductStyle.ProfileId = profileId;
                        if (style is Piping.PipeStyle pipeStyle) pipeStyle.ProfileId = profileId;
                        styles[key] = styleId = add(style);
                    }
                    m.StyleId = styleId;
                }

                var curves = new List<Curve3d>();
                var faces = new List<Face>();
                var connectors = new List<ConnectionComponentMember>();
                var fields = new List<DataField>();
                foreach (XmlElement c in e.ChildNodes.OfType<XmlElement>())
                    switch (c.Name)
                    {
                        case "Line":
                            curves.Add(new LineSegment3d(Pt(Attr(c, "Start"), null), Pt(Attr(c, "End"), null)));
                            break;
                        case "Arc":
                            curves.Add(Arc(Pt(Attr(c, "Center"), null), Pt(Attr(c, "Normal"), new Point3d(0, 0, 1)) - Point3d.Origin,
                                Pt(Attr(c, "Start"), null), Pt(Attr(c, "End"), null)));
                            break;
                        case "Spline":
                            m.controlPoints = new Point3dCollection();
                            foreach (Point3d p in Pts(Attr(c, "Points"))) m.controlPoints.Add(p);
                            break;
                        case "Face":
                            faces.Add(new Face(Pts(Attr(c, "Points"))));
                            break;
                        case "Connector":
                            connectors.Add(new ConnectionComponentMember
                            {
                                NodeId = (int)Num(c, "NodeId", 0),
                                Point = Pt(Attr(c, "Point"), null),
                                Direction = Pt(Attr(c, "Direction"), Point3d.Origin + m.XDir) - Point3d.Origin,
                                rotationDirection = Pt(Attr(c, "RotationDirection"), Point3d.Origin + m.ZDir) - Point3d.Origin,
                                ProfileId = Find(profiles, Attr(c, "Profile"), "profile"),
                                FlowType = Enum(c, "FlowType", FlowType.Bidirectional),
                                Domain = Enum(c, "Domain", m.Domain),
                                SystemId = Find(systems, Attr(c, "System"), "system"),
                                SystemType = Enum(c, "SystemType", SystemType.Undefined),
                                IsCurveConnector = bool.Parse(Attr(c, "CurveConnector") ?? "false"),
                                connected = Words(Attr(c, "Connected")).Select(Hex).ToArray()
                            });
                            break;
                        case "Field":
                            fields.Add(new DataField
                            {
                                Name = Attr(c, "Name"),
                                Context = Enum(c, "Context", Context.Undefined),
                                Index = (int)Num(c, "Index", 0),
                                Type = Enum(c, "Type", CatalogDataType.TextString),
                                value = Attr(c, "Value") ?? ""
                            });
                            break;
                        default:
                            throw new FormatException(path + ": unknown element <" + c.Name + "> in <" + e.Name + ">");
                    }
                m.baseCurves = curves.Count > 0 ? curves.ToArray() : null;
                if (curves.Count > 0) m.segments = curves.ToArray();
                else if (m.controlPoints != null)
                    m.segments = m.controlPoints.Skip(1).Select((p, i) => (Curve3d)new LineSegment3d(m.controlPoints[i], p)).ToArray();
                m.length = Num(e, "Length", m.segments.Sum(s => s.GetLength(s.GetInterval().LowerBound, s.GetInterval().UpperBound, 0)));
                m.Body = new Body(faces);
                m.connectors = connectors.ToArray();
                m.partData = new DataRecord(fields);
                string handle = Attr(e, "Handle");
                if (handle == null) add(m);
                else db.Add(m, Hex(handle));
            }
            return db;
        }

        static Member NewMember(string element)
        {
            switch (element)
            {
                case "Duct": return new Hvac.Duct();
                case "DuctFlex": return new Hvac.DuctFlex();
                case "DuctFitting": return new Hvac.DuctFitting();
                case "Pipe": return new Piping.Pipe();
                case "PipeFlex": return new Piping.PipeFlex();
                case "PipeFitting": return new Piping.PipeFitting();
                case "MultiViewPart": return new MultiViewPart();
                default: return null;
            }
        }

        /// <summary>The arc about center and normal running counterclockwise from start to end (a full circle when they coincide).</summary>
        static CircularArc3d Arc(Point3d center, Vector3d normal, Point3d start, Point3d end)
        {
            Vector3d n = normal.GetNormal(), from = start - center, to = end - center;
            Vector3d reference = (from - n * n.DotProduct(from)).GetNormal();
            double angle = Math.Atan2(n.CrossProduct(reference).DotProduct(to), reference.DotProduct(to));
            if (angle <= 1e-12) angle += 2 * Math.PI;
            return new CircularArc3d(center, n, reference, from.Length, 0, angle);
        }

        static string Attr(XmlElement e, string name) => e.HasAttribute(name) ? e.GetAttribute(name) : null;

        static double Num(XmlElement e, string name, double fallback) =>
            e.HasAttribute(name) ? double.Parse(e.GetAttribute(name), Inv) : fallback;

        static T Enum<T>(XmlElement e, string name, T fallback) where T : struct =>
            e.HasAttribute(name) ? (T)System.Enum.Parse(typeof(T), e.GetAttribute(name), true) : fallback;

        static long Hex(string text) => text == null ? 0 : long.Parse(text, NumberStyles.HexNumber, Inv);

        static string[] Words(string text) =>
            (text ?? "").Split(new[] { ' ', '\t', '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries);

        static Point3d Pt(string text, Point3d? fallback)
        {
            if (text == null)
            {
                if (fallback == null) throw new FormatException("a point is missing");
                return fallback.Value;
            }
            double[] xyz = text.Split(',').Select(v => double.Parse(v, Inv)).ToArray();
            if (xyz.Length != 3) throw new FormatException("not a point: \"" + text + "\"");
            return new Point3d(xyz);
        }

        static IEnumerable<Point3d> Pts(string text) => Words(text).Select(w => Pt(w, null)).ToList();
    }
}
