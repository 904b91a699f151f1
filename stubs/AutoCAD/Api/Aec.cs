// Stand-in for AutoCAD Architecture / AutoCAD MEP's object model (Autodesk.Aec.*): drawing setup, the MEP
// members (ducts, pipes, flexible segments, fittings, multi-view parts) with their styles, profiles, systems,
// connectors, layout curves, bodies and part data, as DrawingReader loads them from the stand-in's XML drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Building.ApplicationServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Modeler;

namespace Autodesk.Aec
{
    public enum BuiltInUnit
    {
        Millimeter,
        Centimeter,
        Decimeter,
        Meter,
        Kilometer,
        Inch,
        Foot
    }
}

namespace Autodesk.Aec.ApplicationServices
{
    public enum MeasurementValue
    {
        Metric,
        Imperial
    }

    public class DrawingSetupVariables : DBObject
    {
        public MeasurementValue UnitType { get; internal set; }
        public BuiltInUnit LinearUnit { get; internal set; }
        /// <summary>
        /// In this stub createIfNotFound is ignored and the id stored when the drawing was read is
        /// returned, whereas in AutoCAD Architecture the flag decides whether a missing setup
        /// object is created.
        /// </summary>
        public static ObjectId GetInstance(Database database, bool createIfNotFound) => database.setupVariablesId;
    }
}

namespace Autodesk.Aec.Project
{
    public class ProjectBaseServices
    {
        public static ProjectBaseServices Service { get; } = new ProjectBaseServices();
        public ProjectManager ProjectManager { get; } = new ProjectManager();
    }

    /// <summary>Manages the projects of a project navigator; this host has no project.</summary>
    public class ProjectManager
    {
    }

    public class Project
    {
        public ProjectConfiguration Configuration { get; }
    }

    public class ProjectConfiguration
    {
        public string Name { get; }
        public string Description { get; }
    }
}

namespace Autodesk.Aec.Modeler
{
    /// <summary>A faceted body; with no faces it is a null body.</summary>
    public class Body
    {
        internal Body(IList<Face> faces) { Faces = faces; }
        public IList<Face> Faces { get; }
        public bool IsNull => Faces.Count == 0;
        public bool IsValid => true;
    }

    /// <summary>A planar face bounded by one loop; each edge holds the vertex it starts at.</summary>
    public class Face
    {
        internal Face(IEnumerable<Point3d> loop) { Edges = loop.Select(p => new Edge(p)).ToArray(); }
        public IList<Edge> Edges { get; }
    }

    public class Edge
    {
        internal Edge(Point3d point) { Point = point; }
        public Point3d Point { get; }
    }
}

namespace Autodesk.Aec.DatabaseServices
{
    /// <summary>A named style or definition object.</summary>
    public abstract class DictionaryRecord : DBObject
    {
        public string Name { get; internal set; }
    }

    /// <summary>An entity placed by an origin and its X and Z axes.</summary>
    public abstract class Geo : Entity
    {
        public Point3d Location { get; internal set; }
        public Vector3d XDir { get; internal set; }
        public Vector3d ZDir { get; internal set; }
        public Matrix3d GeoEcs => Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
            Location, XDir, ZDir.CrossProduct(XDir), ZDir);
    }
}

namespace Autodesk.Aec.Building.DatabaseServices
{
    public enum Domain
    {
        DomainUndefined,
        DomainHvac,
        DomainPiping
    }

    public enum FlowType
    {
        Bidirectional,
        Source,
        Sink
    }

    public enum BuiltInShape
    {
        Rectangular,
        Circular,
        Oval,
        Elliptical
    }

    public enum SystemType
    {
        Undefined,
        Supply,
        Return,
        Exhaust,
        HotWater,
        ColdWater,
        Waste
    }

    public enum CatalogDataType
    {
        TextString,
        Boolean,
        Integer,
        Decimal,
        Float,
        Real,
        Number,
        Distance
    }

    /// <summary>The meaning of a part data field.</summary>
    public enum Context
    {
        Undefined,
        PartAuid,
        PropertyRecordName,
        PropertyRecordMakerModelInCatalog,
        GbClass,
        QTO,
        TextData,
        Routing,
        ConnectionComponentFit,
        kRelevant3DComponentInformation,
        kGeneralTechnical,
        kDimensions,
        kctxPipeConnnector,
        kctxDuctFittingProgID,
        kctxDuctFittingPartNumber
    }

    /// <summary>The part type of a member.</summary>
    public enum Type
    {
        Undefined,
        // duct fittings
        BeEnd, ReducerConical, ReducingTransition, ReducerRectangular, OffsetReducerCylindric, OffsetReducerRectangular,
        SaddleTee, ThreeWayTee, RatheredCross, RatheredTeeSameSize,
        // pipe fittings
        PipeCoupling, PipeUnion, PipeTee, PipeWye, PipeCross, PipeElbow, PipeMiscellaneous, PipeTap, PipeValve, PipeCap, PipeTransition,
        // multi-view parts
        Additional_Coil, Ball_Check, Ball_Valve, Bathtub, Boiler, Boiler_Intact, Butterfly, Cartridge_Filter, Cartridge_Pump,
        Check_Valve, Chiller, Condenser, Condensing_Unit, Cooling_Tower, Damper, Diffuser, Dishwasher, Duct_Heater, Floor_Drain,
        Flush_Valve, Furnace, Growth_Cube, Hood, In_Tank_Element, Instantaneous_Water_Heater, Laundry_Tray, Mechanical_Valve, Motor,
        Non_Spring_Loaded_Damper, Pedestal_Water_Closet, Perimeter_Baseboard_Heater, Pipe_Urinal, Pipe_Water_Closet, Propeller_Fan,
        Pump, Pump_Controller, Radiant_Floor_Heater, Rooftop_Cooler, Rooftop_Heater, Shower_Floor, Shower_Stall, Sight_Glass,
        Sound_Attenuator, Spring_Loaded_Damper, Sprinkler, Sprinkler_Head, Steam_Humidifier, Steam_Trap, Supply,
        Three_Way_Mechanical, Toilet_Seat, Unit_Heater, Urinal, Wall_Water_Closet, Water_Filter, Water_Heater, Water_Softener
    }

    public class ProfileDefinition : DictionaryRecord
    {
        public BuiltInShape ProfileShape { get; internal set; }
        public double NominalWidth { get; internal set; }
        public double NominalHeight { get; internal set; }
    }

    public class SystemDefinition : DictionaryRecord
    {
    }

    public class MultiViewPartStyle : DictionaryRecord
    {
    }

    /// <summary>A connector of a member: where and how it joins other members.</summary>
    public class ConnectionComponentMember
    {
        internal long[] connected = new long[0];
        internal Vector3d rotationDirection;

        public int NodeId { get; internal set; }
        public Point3d Point { get; internal set; }
        public Vector3d Direction { get; internal set; }
        public FlowType FlowType { get; internal set; }
        public Domain Domain { get; internal set; }
        public ObjectId ProfileId { get; internal set; }
        public ObjectId SystemId { get; internal set; }
        public SystemType SystemType { get; internal set; }
        public bool IsCurveConnector { get; internal set; }
    }

    /// <summary>An MEP object: a placed entity with part data, connectors, layout curves and a body.</summary>
    public abstract class Member : Geo
    {
        internal ConnectionComponentMember[] connectors = new ConnectionComponentMember[0];
        internal Curve3d[] baseCurves;                   // null when the drawing lists none
        internal Curve3d[] segments = new Curve3d[0];    // the base curves, else lines through the spline control points
        internal Point3dCollection controlPoints;        // null unless the layout is a spline
        internal double length;
        internal DataRecord partData;

        public Domain Domain { get; internal set; }
        public Type PartType { get; internal set; }
        public ObjectId StyleId { get; internal set; }
        public Body Body { get; internal set; }
        public Vector3d Direction => XDir;
        public Curve3d[] BaseCurves => baseCurves;
        public ConnectionComponentMember[] ConnectionComponentMembers => connectors;
        public int SegmentCount => segments.Length;
        public Curve3d GetBaseCurve3d(int index) => segments[index];
        public Point3d StartPoint => segments.Length > 0 ? segments[0].StartPoint : Location;

        /// <summary>The objects joined at a connector (a new collection on each call).</summary>
        public ObjectIdCollection GetObjectsAtConnectionComponent(ConnectionComponentMember member)
        {
            var ids = new ObjectIdCollection();
            foreach (long handle in member.connected)
                if (Database.objects.TryGetValue(handle, out DBObject obj)) ids.Add(obj.ObjectId);
            return ids;
        }

        /// <summary>The direction of the connector nearest to the point.</summary>
        public Vector3d GetLayoutNodeDirectionAtPoint(Point3d point)
        {
            ConnectionComponentMember nearest = connectors.OrderBy(c => c.Point.DistanceTo(point)).FirstOrDefault();
            return nearest == null ? Direction : nearest.Direction;
        }

        public Vector3d GetLayoutNodeProfileDefinitionRotationDirection(int nodeId)
        {
            ConnectionComponentMember node = connectors.FirstOrDefault(c => c.NodeId == nodeId);
            if (node == null) throw new ArgumentOutOfRangeException(nameof(nodeId), "no connector with node id " + nodeId);
            return node.rotationDirection;
        }

        /// <summary>A new style object of the kind this member uses.</summary>
        internal abstract DictionaryRecord NewStyle();
    }

    public class MultiViewPart : Member
    {
        public Vector3d Normal => ZDir;
        internal override string DxfName => "AECB_MVPART";
        internal override DictionaryRecord NewStyle() => new MultiViewPartStyle();
    }
}

namespace Autodesk.Aec.Building.ApplicationServices
{
    using Autodesk.Aec.Building.DatabaseServices;

    public class DataField
    {
        internal string value;

        public string Name { get; internal set; }
        public Context Context { get; internal set; }
        public int Index { get; internal set; }
        public CatalogDataType Type { get; internal set; }
        public string ValueString => value;
        public double ValueDouble => double.Parse(value, CultureInfo.InvariantCulture);
        public int ValueInteger => int.Parse(value, CultureInfo.InvariantCulture);
        public bool ValueBoolean => value == "1" || (value != "0" && bool.Parse(value));
    }

    public class DataFieldCollection : ReadOnlyCollection<DataField>
    {
        internal DataFieldCollection(IList<DataField> fields) : base(fields) { }
        /// <summary>The first field with the context, or null.</summary>
        public DataField FindByContext(Context context) => this.FirstOrDefault(f => f.Context == context);
    }

    /// <summary>The part data of a member (its catalog fields).</summary>
    public class DataRecord
    {
        internal DataRecord(IList<DataField> fields) { DataFields = new DataFieldCollection(fields); }
        public DataFieldCollection DataFields { get; }
        public DataField FindByContext(Context context) => DataFields.FindByContext(context);
        public DataField FindByContextAndIndex(Context context, int index) => DataFields.FirstOrDefault(f => f.Context == context && f.Index == index);
    }

    public static class PartManager
    {
        public static DataRecord GetPartData(Member member) => member.partData ?? new DataRecord(new DataField[0]);
    }
}

namespace Autodesk.Aec.Building.Hvac.DatabaseServices
{
    using Autodesk.Aec.Building.DatabaseServices;

    public class Duct : Member
    {
        public double Length => length;
        internal override string DxfName => "AECB_DUCT";
        internal override DictionaryRecord NewStyle() => new DuctStyle();
    }

    public class DuctFlex : Member
    {
        public bool IsSegmentsSplineControlPoints => controlPoints != null;
        public Point3dCollection Coordinates => controlPoints;
        internal override string DxfName => "AECB_DUCTFLEX";
        internal override DictionaryRecord NewStyle() => new DuctFlexStyle();
    }

    public class DuctFitting : Member
    {
        internal override string DxfName => "AECB_DUCTFITTING";
        internal override DictionaryRecord NewStyle() => new DuctFittingStyle();
    }

    public class DuctStyle : DictionaryRecord
    {
        public ObjectId ProfileId { get; internal set; }
    }

    public class DuctFlexStyle : DictionaryRecord
    {
    }

    public class DuctFittingStyle : DictionaryRecord
    {
    }
}

namespace Autodesk.Aec.Building.Piping.DatabaseServices
{
    using Autodesk.Aec.Building.DatabaseServices;

    public class Pipe : Member
    {
        public double Length => length;
        internal override string DxfName => "AECB_PIPE";
        internal override DictionaryRecord NewStyle() => new PipeStyle();
    }

    public class PipeFlex : Member
    {
        public bool IsSegmentsSplineControlPoints => controlPoints != null;
        public Point3dCollection Coordinates => controlPoints;
        internal override string DxfName => "AECB_PIPEFLEX";
        internal override DictionaryRecord NewStyle() => new PipeFlexStyle();
    }

    public class PipeFitting : Member
    {
        /// <summary>The drawing gives one body, so this is the whole body and BodyConnectorsOnly is null.</summary>
        public Body BodyWithoutConnectors => Body;
        public Body BodyConnectorsOnly => new Body(new Face[0]);
        internal override string DxfName => "AECB_PIPEFITTING";
        internal override DictionaryRecord NewStyle() => new PipeFittingStyle();
    }

    public class PipeStyle : DictionaryRecord
    {
        public ObjectId ProfileId { get; internal set; }
    }

    public class PipeFlexStyle : DictionaryRecord
    {
    }

    public class PipeFittingStyle : DictionaryRecord
    {
    }
}
