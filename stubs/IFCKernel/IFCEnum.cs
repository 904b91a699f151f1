// Stand-in for IFCKernel's IFC2x3 enumerations (the members the export uses). A member IFC2x3 lacks carries
// [Step]: the IFC2x3 value it is written as ($ for none; USERDEFINED also fills the user-defined attribute).
namespace IFCKernel.IFCEnum
{
    public enum IfcStateEnum { READWRITE }
    public enum IfcChangeActionEnum { ADDED }
    public enum IfcAddressTypeEnum { OFFICE }
    public enum IfcRoleEnum { [Step("USERDEFINED")] SYSTEMUSER }
    public enum IfcUnitEnum { LENGTHUNIT, PLANEANGLEUNIT }
    public enum IfcSIUnitNameEnum { METRE, RADIAN }
    public enum IfcSIPrefixEnum { [Step(null)] NONE, KILO, DECI, CENTI, MILLI }
    public enum IfcElementCompositionEnum { ELEMENT }
    public enum IfcTrimmingPreferenceEnum { PARAMETER }
    public enum IfcFlowDirectionEnum { SOURCE, SINK, [Step("SOURCEANDSINK")] BIDIRECTIONAL }

    public enum IfcDuctSegmentTypeEnum { RIGIDSEGMENT, FLEXIBLESEGMENT }
    public enum IfcPipeSegmentTypeEnum { RIGIDSEGMENT, [Step("NOTDEFINED")] NOTKNOWN }
    public enum IfcDuctFittingTypeEnum { BEND, EXIT, JUNCTION, OBSTRUCTION, TRANSITION, USERDEFINED, [Step("USERDEFINED")] TEE, [Step("USERDEFINED")] OFFSET }
    public enum IfcPipeFittingTypeEnum { BEND, CONNECTOR, EXIT, JUNCTION, OBSTRUCTION, TRANSITION, USERDEFINED }
    public enum IfcAirTerminalTypeEnum { GRILLE, REGISTER, DIFFUSER, USERDEFINED }
    public enum IfcElectricApplianceTypeEnum { DISHWASHER, WASHINGMACHINE }
    public enum IfcSanitaryTerminalTypeEnum { BATH, SHOWER, SINK, SANITARYFOUNTAIN, TOILETPAN, URINAL, WCSEAT, USERDEFINED }
    public enum IfcWasteTerminalTypeEnum { FLOORWASTE, ROOFDRAIN, USERDEFINED }
    public enum IfcFireSuppressionTerminalTypeEnum { SPRINKLER }
    public enum IfcDamperTypeEnum { USERDEFINED }
    public enum IfcValveTypeEnum { CHECK, FAUCET, PRESSUREREDUCING, SAFETYCUTOFF, STEAMTRAP, USERDEFINED }
    public enum IfcFanTypeEnum { PROPELLORAXIAL, USERDEFINED }
    public enum IfcPumpTypeEnum { USERDEFINED }
    public enum IfcTankTypeEnum { USERDEFINED }
    public enum IfcFilterTypeEnum { STRAINER, WATERFILTER, USERDEFINED }
    public enum IfcDuctSilencerTypeEnum { USERDEFINED }
    public enum IfcBoilerTypeEnum { WATER, USERDEFINED }
    public enum IfcChillerTypeEnum { USERDEFINED }
    public enum IfcCoilTypeEnum { USERDEFINED }
    public enum IfcCondenserTypeEnum { USERDEFINED }
    public enum IfcCoolingTowerTypeEnum { USERDEFINED }
    public enum IfcElectricMotorTypeEnum { USERDEFINED }
    public enum IfcHeatExchangerTypeEnum { USERDEFINED }
    public enum IfcHumidifierTypeEnum { USERDEFINED }
    public enum IfcSpaceHeaterTypeEnum { UNITHEATER, USERDEFINED }
    public enum IfcUnitaryEquipmentTypeEnum { AIRHANDLER, USERDEFINED }
    public enum IfcFlowInstrumentTypeEnum { PRESSUREGAUGE, THERMOMETER, USERDEFINED }
}
