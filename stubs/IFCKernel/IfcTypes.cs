// Stand-in for IFCKernel's IFC2x3 element type classes (with their PredefinedType) and the Pset_* property
// set classes the export fills. Fields are IFC2x3 attributes in schema order (see IfcDesign.Write).
using System;
using IFCKernel.IFCEnum;

namespace IFCKernel
{
    // ---- type objects
    public abstract class IfcTypeObject : IfcObjectDefinition
    {
        string applicableOccurrence;
        public IfcList<IfcPropertySetDefinition> HasPropertySets = new IfcList<IfcPropertySetDefinition>(true);
    }
    public abstract class IfcTypeProduct : IfcTypeObject
    {
        IfcList<IfcEntity> representationMaps;
        string tag;
    }
    public abstract class IfcElementType : IfcTypeProduct
    {
        public string ElementType;

        // A PredefinedType that IFC2x3 lacks is written as USERDEFINED, with its name as ElementType.
        internal override void Prepare(IfcDesign design)
        {
            base.Prepare(design);
            ElementType = ElementType ?? StepText.Extension(GetType().GetField("PredefinedType")?.GetValue(this) as Enum);
        }
    }
    public abstract class IfcDistributionElementType : IfcElementType { }
    public abstract class IfcDistributionFlowElementType : IfcDistributionElementType { }
    public abstract class IfcDistributionControlElementType : IfcDistributionElementType { }
    public abstract class IfcFlowSegmentType : IfcDistributionFlowElementType { }
    public abstract class IfcFlowFittingType : IfcDistributionFlowElementType { }
    public abstract class IfcFlowTerminalType : IfcDistributionFlowElementType { }
    public abstract class IfcFlowControllerType : IfcDistributionFlowElementType { }
    public abstract class IfcFlowMovingDeviceType : IfcDistributionFlowElementType { }
    public abstract class IfcFlowStorageDeviceType : IfcDistributionFlowElementType { }
    public abstract class IfcFlowTreatmentDeviceType : IfcDistributionFlowElementType { }
    public abstract class IfcEnergyConversionDeviceType : IfcDistributionFlowElementType { }

    public class IfcDuctSegmentType : IfcFlowSegmentType { public IfcDuctSegmentTypeEnum PredefinedType; }
    public class IfcPipeSegmentType : IfcFlowSegmentType { public IfcPipeSegmentTypeEnum PredefinedType; }
    public class IfcDuctFittingType : IfcFlowFittingType { public IfcDuctFittingTypeEnum PredefinedType; }
    public class IfcPipeFittingType : IfcFlowFittingType { public IfcPipeFittingTypeEnum PredefinedType; }
    public class IfcAirTerminalType : IfcFlowTerminalType { public IfcAirTerminalTypeEnum PredefinedType; }
    public class IfcElectricApplianceType : IfcFlowTerminalType { public IfcElectricApplianceTypeEnum PredefinedType; }
    public class IfcSanitaryTerminalType : IfcFlowTerminalType { public IfcSanitaryTerminalTypeEnum PredefinedType; }
    public class IfcWasteTerminalType : IfcFlowTerminalType { public IfcWasteTerminalTypeEnum PredefinedType; }
    public class IfcFireSuppressionTerminalType : IfcFlowTerminalType { public IfcFireSuppressionTerminalTypeEnum PredefinedType; }
    public class IfcDamperType : IfcFlowControllerType { public IfcDamperTypeEnum PredefinedType; }
    public class IfcValveType : IfcFlowControllerType { public IfcValveTypeEnum PredefinedType; }
    public class IfcFanType : IfcFlowMovingDeviceType { public IfcFanTypeEnum PredefinedType; }
    public class IfcPumpType : IfcFlowMovingDeviceType { public IfcPumpTypeEnum PredefinedType; }
    public class IfcTankType : IfcFlowStorageDeviceType { public IfcTankTypeEnum PredefinedType; }
    public class IfcFilterType : IfcFlowTreatmentDeviceType { public IfcFilterTypeEnum PredefinedType; }
    public class IfcDuctSilencerType : IfcFlowTreatmentDeviceType { public IfcDuctSilencerTypeEnum PredefinedType; }
    public class IfcBoilerType : IfcEnergyConversionDeviceType { public IfcBoilerTypeEnum PredefinedType; }
    public class IfcChillerType : IfcEnergyConversionDeviceType { public IfcChillerTypeEnum PredefinedType; }
    public class IfcCoilType : IfcEnergyConversionDeviceType { public IfcCoilTypeEnum PredefinedType; }
    public class IfcCondenserType : IfcEnergyConversionDeviceType { public IfcCondenserTypeEnum PredefinedType; }
    public class IfcCoolingTowerType : IfcEnergyConversionDeviceType { public IfcCoolingTowerTypeEnum PredefinedType; }
    public class IfcElectricMotorType : IfcEnergyConversionDeviceType { public IfcElectricMotorTypeEnum PredefinedType; }
    public class IfcHeatExchangerType : IfcEnergyConversionDeviceType { public IfcHeatExchangerTypeEnum PredefinedType; }
    public class IfcHumidifierType : IfcEnergyConversionDeviceType { public IfcHumidifierTypeEnum PredefinedType; }
    public class IfcSpaceHeaterType : IfcEnergyConversionDeviceType { public IfcSpaceHeaterTypeEnum PredefinedType; }
    public class IfcUnitaryEquipmentType : IfcEnergyConversionDeviceType { public IfcUnitaryEquipmentTypeEnum PredefinedType; }
    public class IfcFlowInstrumentType : IfcDistributionControlElementType { public IfcFlowInstrumentTypeEnum PredefinedType; }

    // ---- property sets: named after the class; addProperty(Property, value) names the property after the member.
    public abstract class PsetOf<TProperty> : IfcPropertySet where TProperty : Enum
    {
        protected PsetOf() { Name = GetType().Name; }
        public IfcProperty addProperty(TProperty property, object value) => addProperty(property.ToString(), value);
    }
    public class Pset_FlowSegmentPipeSegment : PsetOf<Pset_FlowSegmentPipeSegment.Property>
    {
        public enum Property { Length }
    }
    public class Pset_FlowSegmentDuctSegment : PsetOf<Pset_FlowSegmentDuctSegment.Property>
    {
        public enum Property { Length, LENGTH }
    }
    public class Pset_PipeSegmentTypeCommon : PsetOf<Pset_PipeSegmentTypeCommon.Property>
    {
        public enum Property { NominalDiameter, NominalLength, DiameterNominal, DiameterOuter }
    }
    public class Pset_PipeFittingTypeCommon : PsetOf<Pset_PipeFittingTypeCommon.Property>
    {
        public enum Property { Length, NominalDiameter, Reference }
    }
    public class Pset_DuctFittingTypeCommon : PsetOf<Pset_DuctFittingTypeCommon.Property>
    {
        public enum Property { Reference, Width, Height, NominalWidth, NominalHeight, NominalDiameterOrWidth, NOMINALWIDTH, NOMINALHEIGHT, MODELNUMBER }
    }
    public class Pset_DuctSegmentTypeCommon : PsetOf<Pset_DuctSegmentTypeCommon.Property>
    {
        public enum Property { Shape, NominalWidth, NominalHeight, SHAPE, NOMINALWIDTH, NOMINALHEIGHT }
        public enum Shape { ROUND, OVAL, RECTANGULAR, Flat_Oval }
    }
    public class Pset_DistributionPortDuct : PsetOf<Pset_DistributionPortDuct.Property>
    {
        public enum Property { NodeIndex }
    }
    public class Pset_DistributionPortPipe : PsetOf<Pset_DistributionPortPipe.Property>
    {
        public enum Property { NodeIndex, PipeEndType }
        public enum PEnum_PipeEndStyleTreatment { BRAZED, COMPRESSION, FLANGED, GROOVED, OUTSIDESLEEVE, SOLDERED, SWEDGE, THREADED, WELDED, OTHER, NONE, UNSET }
    }
}
