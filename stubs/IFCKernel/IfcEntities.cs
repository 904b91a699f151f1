// Stand-in for IFCKernel's IFC2x3 entity classes: kernel, actors, units, representation, geometry,
// products, relations and properties. Fields are IFC2x3 attributes in schema order (see IfcDesign.Write);
// attributes the export never sets are private and written as $ (or their default).
using System;
using IFCKernel.IFCEnum;

namespace IFCKernel
{
    // ---- selects
    public interface IfcUnit { }
    public interface IfcAxis2Placement { }

    // ---- actors, owner history
    public class IfcOwnerHistory : IfcEntity
    {
        public IfcPersonAndOrganization OwningUser;
        public IfcApplication OwningApplication;
        public IfcStateEnum? State;
        public IfcChangeActionEnum ChangeAction;
        long? lastModifiedDate;
        IfcPersonAndOrganization lastModifyingUser;
        IfcApplication lastModifyingApplication;
        long creationDate;   // IfcTimeStamp: seconds since 1970-01-01 UTC
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Given and returned as a Windows file time (DateTime.ToFileTime()).
        public long CreationDate
        {
            get => epoch.AddSeconds(creationDate).ToFileTimeUtc();
            set => creationDate = (long)(DateTime.FromFileTimeUtc(value) - epoch).TotalSeconds;
        }
    }
    public class IfcPersonAndOrganization : IfcEntity
    {
        public IfcPerson Person;
        public IfcOrganization Organization;
        IfcList<IfcActorRole> roles;
    }
    public class IfcPerson : IfcEntity
    {
        string id;
        public string FamilyName, GivenName;
        IfcList<string> middleNames, prefixTitles, suffixTitles;
        public IfcList<IfcActorRole> Roles = new IfcList<IfcActorRole>(true);
        public IfcList<IfcAddress> Addresses = new IfcList<IfcAddress>(true);
    }
    public class IfcActorRole : IfcEntity
    {
        public IfcRoleEnum Role;
        string userDefinedRole, description;
        internal override void Prepare(IfcDesign design) { userDefinedRole = userDefinedRole ?? StepText.Extension(Role); }
    }
    public abstract class IfcAddress : IfcEntity
    {
        public IfcAddressTypeEnum? Purpose;
        string description, userDefinedPurpose;
    }
    public class IfcPostalAddress : IfcAddress
    {
        string internalLocation;
        IfcList<string> addressLines;
        string postalBox, town, region, postalCode;
        public string Country;
    }
    public class IfcOrganization : IfcEntity
    {
        public string Id;
        string name, description;
        IfcList<IfcActorRole> roles;
        public IfcList<IfcAddress> Addresses = new IfcList<IfcAddress>(true);
    }
    public class IfcApplication : IfcEntity
    {
        public IfcOrganization ApplicationDeveloper;
        public string Version, ApplicationFullName, ApplicationIdentifier;
    }

    // ---- units
    public class IfcUnitAssignment : IfcEntity { public IfcList<IfcUnit> Units = new IfcList<IfcUnit>(); }
    public class IfcDimensionalExponents : IfcEntity
    {
        public int LengthExponent;
        int mass, time, electricCurrent, thermodynamicTemperature, amountOfSubstance, luminousIntensity;
    }
    public abstract class IfcNamedUnit : IfcEntity, IfcUnit
    {
        public IfcDimensionalExponents Dimensions;
        public IfcUnitEnum UnitType;
    }
    public class IfcSIUnit : IfcNamedUnit
    {
        public IfcSIPrefixEnum? Prefix;
        public IfcSIUnitNameEnum Name;
        internal override string Derived => "Dimensions";
    }
    public class IfcConversionBasedUnit : IfcNamedUnit
    {
        public string Name;
        public IfcMeasureWithUnit ConversionFactor;
    }
    public class IfcMeasureWithUnit : IfcEntity
    {
        public IfcValue Value = new IfcValue(IfcValue.ValueType.Nt, 0.0);
        public IfcUnit UnitComponent;
    }

    // ---- representation
    public abstract class IfcRepresentationContext : IfcEntity
    {
        string contextIdentifier;
        public string ContextType;
    }
    public class IfcGeometricRepresentationContext : IfcRepresentationContext
    {
        public int CoordinateSpaceDimension;
        double? precision;
        public IfcAxis2Placement WorldCoordinateSystem;
        IfcDirection trueNorth;
    }
    public abstract class IfcRepresentation : IfcEntity
    {
        public IfcRepresentationContext ContextOfItems;
        public string RepresentationIdentifier, RepresentationType;
        public IfcList<IfcRepresentationItem> Items = new IfcList<IfcRepresentationItem>();
    }
    public abstract class IfcShapeModel : IfcRepresentation { }
    public class IfcShapeRepresentation : IfcShapeModel
    {
        public static readonly string[] RepresentationTypeEnumString =
        {
            "Curve2D", "GeometricSet", "GeometricCurveSet", "SurfaceModel", "SolidModel", "SweptSolid",
            "AdvancedSweptSolid", "Brep", "CSG", "Clipping", "BoundingBox", "SectionedSpine", "MappedRepresentation"
        };
    }
    public abstract class IfcProductRepresentation : IfcEntity
    {
        string name, description;
        public IfcList<IfcRepresentation> Representations = new IfcList<IfcRepresentation>();
    }
    public class IfcProductDefinitionShape : IfcProductRepresentation { }

    // ---- geometry and topology
    public abstract class IfcRepresentationItem : IfcEntity { }
    public abstract class IfcGeometricRepresentationItem : IfcRepresentationItem { }
    public abstract class IfcPoint : IfcGeometricRepresentationItem { }
    public class IfcCartesianPoint : IfcPoint
    {
        double[] coordinates;
        public IfcCartesianPoint() { }
        public IfcCartesianPoint(double[] coordinates) { this.coordinates = (double[])coordinates.Clone(); }
        public double[] ToArray() => (double[])coordinates.Clone();
    }
    public class IfcDirection : IfcGeometricRepresentationItem
    {
        double[] directionRatios;
        public IfcDirection() { }
        public IfcDirection(double[] ratios) { directionRatios = (double[])ratios.Clone(); }
        public double[] ToArray() => (double[])directionRatios.Clone();
    }
    public class IfcVector : IfcGeometricRepresentationItem
    {
        public IfcDirection Orientation;
        public double Magnitude;
    }
    public abstract class IfcPlacement : IfcGeometricRepresentationItem { public IfcCartesianPoint Location; }
    public class IfcAxis2Placement3D : IfcPlacement, IfcAxis2Placement { public IfcDirection Axis, RefDirection; }
    public abstract class IfcCurve : IfcGeometricRepresentationItem { }
    public class IfcLine : IfcCurve
    {
        public IfcCartesianPoint Pnt;
        public IfcVector Dir;
    }
    public abstract class IfcConic : IfcCurve { public IfcAxis2Placement Position; }
    public class IfcCircle : IfcConic { public double Radius; }
    public abstract class IfcBoundedCurve : IfcCurve { }
    public class IfcTrimmedCurve : IfcBoundedCurve
    {
        public IfcCurve BasisCurve;
        public IfcList<IfcTrimmingSelect> Trim1 = new IfcList<IfcTrimmingSelect>(), Trim2 = new IfcList<IfcTrimmingSelect>();
        public bool SenseAgreement;
        public IfcTrimmingPreferenceEnum MasterRepresentation;
    }
    public abstract class IfcSolidModel : IfcGeometricRepresentationItem { }
    public abstract class IfcManifoldSolidBrep : IfcSolidModel { public IfcClosedShell Outer; }
    public class IfcFacetedBrep : IfcManifoldSolidBrep { }
    public abstract class IfcTopologicalRepresentationItem : IfcRepresentationItem { }
    public class IfcConnectedFaceSet : IfcTopologicalRepresentationItem { public IfcList<IfcFace> CfsFaces = new IfcList<IfcFace>(); }
    public class IfcClosedShell : IfcConnectedFaceSet { }
    public class IfcFace : IfcTopologicalRepresentationItem { public IfcList<IfcFaceBound> Bounds = new IfcList<IfcFaceBound>(); }
    public class IfcFaceBound : IfcTopologicalRepresentationItem
    {
        public IfcLoop Bound;
        public bool Orientation;
    }
    public class IfcFaceOuterBound : IfcFaceBound { }
    public abstract class IfcLoop : IfcTopologicalRepresentationItem { }
    public class IfcPolyLoop : IfcLoop { public IfcList<IfcCartesianPoint> Polygon = new IfcList<IfcCartesianPoint>(); }
    public abstract class IfcObjectPlacement : IfcEntity { }
    public class IfcLocalPlacement : IfcObjectPlacement
    {
        public IfcObjectPlacement PlacementRelTo;
        public IfcAxis2Placement RelativePlacement;
    }

    // ---- rooted kernel and products
    public abstract class IfcRoot : IfcEntity
    {
        public string GlobalId;
        public IfcOwnerHistory OwnerHistory;
        public string Name, Description;
        internal override void Prepare(IfcDesign design)
        {
            GlobalId = GlobalId ?? IfcDesign.NewGlobalId();
            OwnerHistory = OwnerHistory ?? design.DefaultOwnerHistory;
        }
    }
    public abstract class IfcObjectDefinition : IfcRoot { }
    public abstract class IfcObject : IfcObjectDefinition { string objectType; }
    public class IfcProject : IfcObject
    {
        string longName, phase;
        public IfcList<IfcRepresentationContext> RepresentationContexts = new IfcList<IfcRepresentationContext>();
        public IfcUnitAssignment UnitsInContext;
    }
    public abstract class IfcProduct : IfcObject
    {
        public IfcObjectPlacement ObjectPlacement;
        IfcProductDefinitionShape representation;
        public IfcProductDefinitionShape Representation => representation ?? (representation = Design.buyEntity<IfcProductDefinitionShape>());
    }
    public abstract class IfcSpatialStructureElement : IfcProduct
    {
        public string LongName;
        public IfcElementCompositionEnum CompositionType;
    }
    public class IfcBuilding : IfcSpatialStructureElement
    {
        double? elevationOfRefHeight, elevationOfTerrain;
        IfcPostalAddress buildingAddress;
    }
    public class IfcBuildingStorey : IfcSpatialStructureElement { public double? Elevation; }
    public abstract class IfcElement : IfcProduct { string tag; }
    public class IfcDistributionElement : IfcElement { }
    public class IfcDistributionFlowElement : IfcDistributionElement { }
    public class IfcFlowSegment : IfcDistributionFlowElement { }
    public class IfcFlowFitting : IfcDistributionFlowElement { }
    public class IfcFlowTerminal : IfcDistributionFlowElement { }
    public class IfcFlowController : IfcDistributionFlowElement { }
    public class IfcFlowMovingDevice : IfcDistributionFlowElement { }
    public class IfcFlowStorageDevice : IfcDistributionFlowElement { }
    public class IfcFlowTreatmentDevice : IfcDistributionFlowElement { }
    public class IfcEnergyConversionDevice : IfcDistributionFlowElement { }
    public class IfcDistributionControlElement : IfcDistributionElement { string controlElementId; }
    public abstract class IfcPort : IfcProduct { }
    public class IfcDistributionPort : IfcPort { public IfcFlowDirectionEnum? FlowDirection; }

    // ---- relations
    public abstract class IfcRelationship : IfcRoot { }
    public abstract class IfcRelDecomposes : IfcRelationship
    {
        public IfcObjectDefinition RelatingObject;
        public IfcList<IfcObjectDefinition> RelatedObjects = new IfcList<IfcObjectDefinition>();
    }
    public class IfcRelAggregates : IfcRelDecomposes { }
    public abstract class IfcRelDefines : IfcRelationship { public IfcList<IfcObject> RelatedObjects = new IfcList<IfcObject>(); }
    public class IfcRelDefinesByProperties : IfcRelDefines { public IfcPropertySetDefinition RelatingPropertyDefinition; }
    public class IfcRelDefinesByType : IfcRelDefines { public IfcTypeObject RelatingType; }
    public abstract class IfcRelConnects : IfcRelationship { }
    public class IfcRelContainedInSpatialStructure : IfcRelConnects
    {
        public IfcList<IfcProduct> RelatedElements = new IfcList<IfcProduct>();
        public IfcSpatialStructureElement RelatingStructure;
    }
    public class IfcRelConnectsPortToElement : IfcRelConnects
    {
        public IfcPort RelatingPort;
        public IfcElement RelatedElement;
    }
    public class IfcRelConnectsPorts : IfcRelConnects
    {
        public IfcPort RelatingPort, RelatedPort;
        IfcElement realizingElement;
    }

    // ---- properties
    public abstract class IfcPropertyDefinition : IfcRoot { }
    public abstract class IfcPropertySetDefinition : IfcPropertyDefinition { }
    public class IfcPropertySet : IfcPropertySetDefinition
    {
        public IfcList<IfcProperty> HasProperties = new IfcList<IfcProperty>();
        public int PropertyCount => HasProperties.Count;

        public IfcProperty addProperty(string name, object value) => addProperty(name, value, IfcValue.ValueType.Nt);

        // Adds (or, for a name already in the set, replaces) a single value; the value converts to its type first.
        public IfcProperty addProperty(string name, object value, IfcValue.ValueType type)
        {
            IfcValue nominal = new IfcValue(type, value);
            int i = HasProperties.FindIndex(p => p.Name == name);
            IfcPropertySingleValue single = i >= 0 ? HasProperties[i] as IfcPropertySingleValue : null;
            if (single == null)
            {
                single = Design.buyEntity<IfcPropertySingleValue>();
                single.Name = name;
                if (i >= 0) HasProperties[i] = single;
                else HasProperties.Add(single);
            }
            single.NominalValue = nominal;
            return single;
        }
    }
    public abstract class IfcProperty : IfcEntity
    {
        public string Name;
        string description;
    }
    public abstract class IfcSimpleProperty : IfcProperty { }
    public class IfcPropertySingleValue : IfcSimpleProperty
    {
        public IfcValue NominalValue;
        IfcUnit unit;
    }
    public class IfcPropertyListValue : IfcSimpleProperty
    {
        public IfcList<IfcValue> ListValues = new IfcList<IfcValue>();
        IfcUnit unit;
    }
}
