/*
 * Converts one AutoCAD MEP multi-view part into IFC entities. The part's PartType selects an IFC
 * occurrence class and a matching type class, and for a few part types a classification string
 * from the part's data record refines the choice. The element and its type are then linked, placed
 * in the current spatial structure, positioned from the part's own coordinate frame, and given a
 * property set and optional body geometry. The method reads the shared transaction m_tr, the IFC
 * model ifcDesign and m_current_spatial_structure, so all three must be ready before it is called.
 * It returns the element on success or a boxed false when the part type has no mapping.
 */
using System;
// == Autodesk
using AcApplication = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Building.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Building.ApplicationServices;
// == IfcEngine
using IFCKernel;
using IFCKernel.IFCEnum;
// == Data
using MEPIFCCommon.Data;
// == Localization
using MEPIFCLocalizer;

namespace IFCBridge.ZALRIMEX.MEP
{
    public sealed partial class MEPExportBridge : ExportBridge
    {
        /// <summary>
        /// Returns object rather than a typed entity because there are two kinds of result: a boxed
        /// false when PartType matches no case below, or the new IfcDistributionElement. Callers
        /// must check the runtime type of the result. drec supplies both the classification string
        /// used for refinement and the values for the custom property set described by ifcPsetDef.
        /// When visualize is false, no body geometry is written.
        /// </summary>
        private static object processMVPart(MultiViewPart mvpart, DataRecord drec, DictionaryDataTable ifcPsetDef, bool visualize)
        {
            // Both locals start as null, and the switch assigns them only in its listed cases. An
            // unlisted part type therefore leaves both null, and the check after the switch turns
            // that into the false return.
            IfcDistributionElement pElement = null;
            // Declared as the common base type so that every case can store its own concrete type
            // class here. Each case then casts back with "as" to set the class-specific
            // PredefinedType.
            IfcDistributionElementType pElementType = null;

            // Opening the style needs the active transaction held in m_tr. The style itself is
            // used only for its Name, which later becomes the IFC type name. The data-record field
            // read on the next line is not used for that name.
            MultiViewPartStyle pStyle = (MultiViewPartStyle)m_tr.GetObject(mvpart.StyleId, OpenMode.ForRead);
            // The value comes from the record field whose context is GbClass, not from the style
            // object, even though the variable is called pStyleName. It is read for every part but
            // only tested in the Damper, Dishwasher and Pump_Controller cases. Those tests
            // lower-case it first, so "Ceiling DIFFUSER" still matches "diffuser".
            string pStyleName = drec.DataFields.FindByContext(Context.GbClass).ValueString;

            // Every listed case assigns both pElement and pElementType. Wherever the chosen
            // PredefinedType is USERDEFINED, the case also sets ElementType, because IFC expects a
            // user-defined type to name itself through ElementType. Cases with a specific enum
            // value leave ElementType untouched.
            switch (mvpart.PartType)
            {
                // A boiler gets no specific boiler kind here, so it is exported as a user-defined
                // boiler type.
                case Autodesk.Aec.Building.DatabaseServices.Type.Boiler:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcBoilerType>();
                    (pElementType as IfcBoilerType).PredefinedType = IfcBoilerTypeEnum.USERDEFINED;
                    // The literal "USERDEFINED" is written as the ElementType text. The type is
                    // therefore not named after the style or the classification.
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // A condensing unit is mapped to unitary equipment with the specific AIRHANDLER
                // value, so no ElementType is set. Duct_Heater below produces the same pairing.
                case Autodesk.Aec.Building.DatabaseServices.Type.Condensing_Unit:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcUnitaryEquipmentType>();
                    (pElementType as IfcUnitaryEquipmentType).PredefinedType = IfcUnitaryEquipmentTypeEnum.AIRHANDLER;
                    break;
                // A part of type Damper is exported as an air terminal, not as a damper. Its
                // terminal kind comes from the classification string.
                case Autodesk.Aec.Building.DatabaseServices.Type.Damper:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcAirTerminalType>();
                    // The tests run in order and the first match wins. A classification such as
                    // "Diffuser with grille" becomes DIFFUSER, "Wall Register" becomes REGISTER,
                    // and a string containing none of the three words falls through to
                    // USERDEFINED.
                    if (pStyleName.ToLower().Contains("diffuser"))
                    {
                        (pElementType as IfcAirTerminalType).PredefinedType = IfcAirTerminalTypeEnum.DIFFUSER;
                    }
                    else if (pStyleName.ToLower().Contains("register"))
                    {
                        (pElementType as IfcAirTerminalType).PredefinedType = IfcAirTerminalTypeEnum.REGISTER;
                    }
                    else if (pStyleName.ToLower().Contains("grille"))
                    {
                        (pElementType as IfcAirTerminalType).PredefinedType = IfcAirTerminalTypeEnum.GRILLE;
                    }
                    else
                    {
                        (pElementType as IfcAirTerminalType).PredefinedType = IfcAirTerminalTypeEnum.USERDEFINED;
                        // ElementType is set only in the fallback branch, because only that branch
                        // leaves PredefinedType as USERDEFINED.
                        pElementType.ElementType = "USERDEFINED";
                    }
                    // Leaving the switch here means both locals are set whichever of the four
                    // branches ran.
                    break;
                // The Dishwasher part type covers several fixtures. The element is always a flow
                // terminal, but the type class itself changes with the classification string, so
                // pElementType is created inside each branch rather than before them.
                case Autodesk.Aec.Building.DatabaseServices.Type.Dishwasher:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    // "dishwasher" is tested before "sink". A classification like "Dishwasher Sink
                    // Combo" therefore yields an electric appliance of kind DISHWASHER, not a
                    // sanitary sink.
                    if (pStyleName.ToLower().Contains("dishwasher"))
                    {
                        // Two of the branches produce IfcElectricApplianceType and two produce
                        // IfcSanitaryTerminalType. Code after the switch therefore sees only the
                        // base type.
                        pElementType = ifcDesign.buyRoot<IfcElectricApplianceType>();
                        (pElementType as IfcElectricApplianceType).PredefinedType = IfcElectricApplianceTypeEnum.DISHWASHER;
                    }
                    else if (pStyleName.ToLower().Contains("sink"))
                    {
                        // A sink classification switches the type class to a sanitary terminal
                        // with the specific SINK value, so no ElementType is needed.
                        pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                        (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.SINK;
                    }
                    else if (pStyleName.ToLower().Contains("clotheswasher"))
                    {
                        // The match is on the single word "clotheswasher". A spaced form like
                        // "clothes washer" does not match and falls to the sanitary USERDEFINED
                        // fallback.
                        pElementType = ifcDesign.buyRoot<IfcElectricApplianceType>();
                        (pElementType as IfcElectricApplianceType).PredefinedType = IfcElectricApplianceTypeEnum.WASHINGMACHINE;
                    }
                    else
                    {
                        // The fallback uses a sanitary terminal type, not an electric appliance,
                        // for any Dishwasher-typed part whose classification matches none of the
                        // three words.
                        pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                        (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.USERDEFINED;
                        // Required here because this fallback is the one Dishwasher branch whose
                        // PredefinedType is USERDEFINED.
                        pElementType.ElementType = "USERDEFINED";
                    }
                    // After this break the element is a flow terminal and the type is whichever of
                    // the two classes the branch chose.
                    break;

                // A furnace is exported as a boiler of kind WATER. Instantaneous_Water_Heater and
                // Water_Heater map to exactly the same pair further down.
                case Autodesk.Aec.Building.DatabaseServices.Type.Furnace:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcBoilerType>();
                    (pElementType as IfcBoilerType).PredefinedType = IfcBoilerTypeEnum.WATER;
                    break;
                // Chiller, coil, filter, pump, condenser and cooling tower cases all follow one
                // pattern: a fixed class pair with a user-defined type.
                case Autodesk.Aec.Building.DatabaseServices.Type.Chiller:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcChillerType>();
                    (pElementType as IfcChillerType).PredefinedType = IfcChillerTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Additional_Coil becomes an energy conversion device typed as a user-defined
                // coil.
                case Autodesk.Aec.Building.DatabaseServices.Type.Additional_Coil:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcCoilType>();
                    (pElementType as IfcCoilType).PredefinedType = IfcCoilTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Cartridge_Filter uses a treatment device with a user-defined filter type.
                // Water_Softener below is mapped the same way.
                case Autodesk.Aec.Building.DatabaseServices.Type.Cartridge_Filter:
                    pElement = ifcDesign.buyRoot<IfcFlowTreatmentDevice>();
                    pElementType = ifcDesign.buyRoot<IfcFilterType>();
                    (pElementType as IfcFilterType).PredefinedType = IfcFilterTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Cartridge_Pump and Pump produce identical output: a moving device typed as a
                // user-defined pump.
                case Autodesk.Aec.Building.DatabaseServices.Type.Cartridge_Pump:
                    pElement = ifcDesign.buyRoot<IfcFlowMovingDevice>();
                    pElementType = ifcDesign.buyRoot<IfcPumpType>();
                    (pElementType as IfcPumpType).PredefinedType = IfcPumpTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // A condenser becomes an energy conversion device with a user-defined condenser
                // type.
                case Autodesk.Aec.Building.DatabaseServices.Type.Condenser:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcCondenserType>();
                    (pElementType as IfcCondenserType).PredefinedType = IfcCondenserTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // A cooling tower becomes an energy conversion device with a user-defined cooling
                // tower type.
                case Autodesk.Aec.Building.DatabaseServices.Type.Cooling_Tower:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcCoolingTowerType>();
                    (pElementType as IfcCoolingTowerType).PredefinedType = IfcCoolingTowerTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Spring-loaded and non-spring-loaded dampers both become flow controllers with a
                // user-defined damper type. The spring distinction is not carried into the IFC
                // output.
                case Autodesk.Aec.Building.DatabaseServices.Type.Spring_Loaded_Damper:
                    pElement = ifcDesign.buyRoot<IfcFlowController>();
                    pElementType = ifcDesign.buyRoot<IfcDamperType>();
                    (pElementType as IfcDamperType).PredefinedType = IfcDamperTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // A flush valve is exported as a waste terminal, not as a valve, and its kind is
                // user-defined.
                case Autodesk.Aec.Building.DatabaseServices.Type.Flush_Valve:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcWasteTerminalType>();
                    (pElementType as IfcWasteTerminalType).PredefinedType = IfcWasteTerminalTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // A floor drain gets the specific FLOORWASTE value, so no ElementType is set.
                case Autodesk.Aec.Building.DatabaseServices.Type.Floor_Drain:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcWasteTerminalType>();
                    (pElementType as IfcWasteTerminalType).PredefinedType = IfcWasteTerminalTypeEnum.FLOORWASTE;
                    break;
                // Growth_Cube becomes unitary equipment of a user-defined kind.
                case Autodesk.Aec.Building.DatabaseServices.Type.Growth_Cube:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcUnitaryEquipmentType>();
                    (pElementType as IfcUnitaryEquipmentType).PredefinedType = IfcUnitaryEquipmentTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // A hood is exported as a fan on a flow-moving device, with a user-defined fan
                // kind.
                case Autodesk.Aec.Building.DatabaseServices.Type.Hood:
                    pElement = ifcDesign.buyRoot<IfcFlowMovingDevice>();
                    pElementType = ifcDesign.buyRoot<IfcFanType>();
                    (pElementType as IfcFanType).PredefinedType = IfcFanTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // A laundry tray is treated as a sanitary SINK, the same value the Dishwasher case
                // gives to sink classifications.
                case Autodesk.Aec.Building.DatabaseServices.Type.Laundry_Tray:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                    (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.SINK;
                    break;
                // Mechanical_Valve is mapped to a valve with the specific FAUCET value.
                case Autodesk.Aec.Building.DatabaseServices.Type.Mechanical_Valve:
                    pElement = ifcDesign.buyRoot<IfcFlowController>();
                    pElementType = ifcDesign.buyRoot<IfcValveType>();
                    (pElementType as IfcValveType).PredefinedType = IfcValveTypeEnum.FAUCET;
                    break;
                // A motor becomes an energy conversion device typed as a user-defined electric
                // motor.
                case Autodesk.Aec.Building.DatabaseServices.Type.Motor:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcElectricMotorType>();
                    (pElementType as IfcElectricMotorType).PredefinedType = IfcElectricMotorTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Produces the same output as Spring_Loaded_Damper above.
                case Autodesk.Aec.Building.DatabaseServices.Type.Non_Spring_Loaded_Damper:
                    pElement = ifcDesign.buyRoot<IfcFlowController>();
                    pElementType = ifcDesign.buyRoot<IfcDamperType>();
                    (pElementType as IfcDamperType).PredefinedType = IfcDamperTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Pedestal, pipe and wall water closets all map to the same TOILETPAN type. Their
                // mounting style is not kept in the type.
                case Autodesk.Aec.Building.DatabaseServices.Type.Pedestal_Water_Closet:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                    (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.TOILETPAN;
                    break;
                // Produces the same output as Pedestal_Water_Closet.
                case Autodesk.Aec.Building.DatabaseServices.Type.Pipe_Water_Closet:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                    (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.TOILETPAN;
                    break;
                // Produces the same output as Pedestal_Water_Closet.
                case Autodesk.Aec.Building.DatabaseServices.Type.Wall_Water_Closet:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                    (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.TOILETPAN;
                    break;
                // A propeller fan gets the specific PROPELLORAXIAL value, unlike Hood, which stays
                // user-defined.
                case Autodesk.Aec.Building.DatabaseServices.Type.Propeller_Fan:
                    pElement = ifcDesign.buyRoot<IfcFlowMovingDevice>();
                    pElementType = ifcDesign.buyRoot<IfcFanType>();
                    (pElementType as IfcFanType).PredefinedType = IfcFanTypeEnum.PROPELLORAXIAL;
                    break;
                // Produces the same output as Cartridge_Pump.
                case Autodesk.Aec.Building.DatabaseServices.Type.Pump:
                    pElement = ifcDesign.buyRoot<IfcFlowMovingDevice>();
                    pElementType = ifcDesign.buyRoot<IfcPumpType>();
                    (pElementType as IfcPumpType).PredefinedType = IfcPumpTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // The Pump_Controller case creates a control element rather than a flow element.
                // It is typed as a flow instrument whose kind comes from the classification
                // string.
                case Autodesk.Aec.Building.DatabaseServices.Type.Pump_Controller:
                    // IfcDistributionControlElement is the one element class in this switch that
                    // is not a flow-related subtype.
                    pElement = ifcDesign.buyRoot<IfcDistributionControlElement>();
                    pElementType = ifcDesign.buyRoot<IfcFlowInstrumentType>();
                    // "pressure" is tested before "temperature". A classification that mentions
                    // both, such as "Pressure/Temperature Gauge", becomes PRESSUREGAUGE.
                    if (pStyleName.ToLower().Contains("pressure"))
                        (pElementType as IfcFlowInstrumentType).PredefinedType = IfcFlowInstrumentTypeEnum.PRESSUREGAUGE;
                    else if (pStyleName.ToLower().Contains("temperature"))
                        (pElementType as IfcFlowInstrumentType).PredefinedType = IfcFlowInstrumentTypeEnum.THERMOMETER;
                    else
                    {
                        (pElementType as IfcFlowInstrumentType).PredefinedType = IfcFlowInstrumentTypeEnum.USERDEFINED;
                        // Only the unmatched branch carries the USERDEFINED ElementType.
                        pElementType.ElementType = "USERDEFINED";
                    }
                    // Both locals are set on every path through this case.
                    break;
                // Radiant floor heaters and perimeter baseboard heaters both become user-defined
                // space heaters. Unit_Heater alone gets the specific UNITHEATER value.
                case Autodesk.Aec.Building.DatabaseServices.Type.Radiant_Floor_Heater:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcSpaceHeaterType>();
                    (pElementType as IfcSpaceHeaterType).PredefinedType = IfcSpaceHeaterTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Rooftop cooler and rooftop heater produce identical heat-exchanger output, so
                // cooling and heating units cannot be told apart by type.
                case Autodesk.Aec.Building.DatabaseServices.Type.Rooftop_Cooler:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcHeatExchangerType>();
                    (pElementType as IfcHeatExchangerType).PredefinedType = IfcHeatExchangerTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Produces the same output as Rooftop_Cooler.
                case Autodesk.Aec.Building.DatabaseServices.Type.Rooftop_Heater:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcHeatExchangerType>();
                    (pElementType as IfcHeatExchangerType).PredefinedType = IfcHeatExchangerTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Sprinkler and Sprinkler_Head both map to a fire suppression terminal of kind
                // SPRINKLER.
                case Autodesk.Aec.Building.DatabaseServices.Type.Sprinkler:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcFireSuppressionTerminalType>();
                    (pElementType as IfcFireSuppressionTerminalType).PredefinedType = IfcFireSuppressionTerminalTypeEnum.SPRINKLER;
                    break;
                // A steam humidifier becomes an energy conversion device typed as a user-defined
                // humidifier.
                case Autodesk.Aec.Building.DatabaseServices.Type.Steam_Humidifier:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcHumidifierType>();
                    (pElementType as IfcHumidifierType).PredefinedType = IfcHumidifierTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Unlike Damper, Supply ignores the classification string and always yields a
                // user-defined air terminal.
                case Autodesk.Aec.Building.DatabaseServices.Type.Supply:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcAirTerminalType>();
                    (pElementType as IfcAirTerminalType).PredefinedType = IfcAirTerminalTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Produces the same output as Cartridge_Filter.
                case Autodesk.Aec.Building.DatabaseServices.Type.Water_Softener:
                    pElement = ifcDesign.buyRoot<IfcFlowTreatmentDevice>();
                    pElementType = ifcDesign.buyRoot<IfcFilterType>();
                    (pElementType as IfcFilterType).PredefinedType = IfcFilterTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // A three-way mechanical part is mapped to a PRESSUREREDUCING valve.
                case Autodesk.Aec.Building.DatabaseServices.Type.Three_Way_Mechanical:
                    pElement = ifcDesign.buyRoot<IfcFlowController>();
                    pElementType = ifcDesign.buyRoot<IfcValveType>();
                    (pElementType as IfcValveType).PredefinedType = IfcValveTypeEnum.PRESSUREREDUCING;
                    break;
                // Butterfly and Ball_Check both map to a SAFETYCUTOFF valve.
                case Autodesk.Aec.Building.DatabaseServices.Type.Butterfly:
                    pElement = ifcDesign.buyRoot<IfcFlowController>();
                    pElementType = ifcDesign.buyRoot<IfcValveType>();
                    (pElementType as IfcValveType).PredefinedType = IfcValveTypeEnum.SAFETYCUTOFF;
                    break;
                // Produces the same output as Furnace.
                case Autodesk.Aec.Building.DatabaseServices.Type.Instantaneous_Water_Heater:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcBoilerType>();
                    (pElementType as IfcBoilerType).PredefinedType = IfcBoilerTypeEnum.WATER;
                    break;
                // Produces the same output as Radiant_Floor_Heater.
                case Autodesk.Aec.Building.DatabaseServices.Type.Perimeter_Baseboard_Heater:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcSpaceHeaterType>();
                    (pElementType as IfcSpaceHeaterType).PredefinedType = IfcSpaceHeaterTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Shower_Floor and Shower_Stall both become sanitary terminals of kind SHOWER.
                case Autodesk.Aec.Building.DatabaseServices.Type.Shower_Floor:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                    (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.SHOWER;
                    break;
                // Produces the same output as Shower_Floor.
                case Autodesk.Aec.Building.DatabaseServices.Type.Shower_Stall:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                    (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.SHOWER;
                    break;
                // A sound attenuator becomes a treatment device typed as a user-defined duct
                // silencer.
                case Autodesk.Aec.Building.DatabaseServices.Type.Sound_Attenuator:
                    pElement = ifcDesign.buyRoot<IfcFlowTreatmentDevice>();
                    pElementType = ifcDesign.buyRoot<IfcDuctSilencerType>();
                    (pElementType as IfcDuctSilencerType).PredefinedType = IfcDuctSilencerTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Urinal and Pipe_Urinal both become sanitary terminals of kind URINAL.
                case Autodesk.Aec.Building.DatabaseServices.Type.Urinal:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                    (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.URINAL;
                    break;
                // Produces the same output as Sprinkler.
                case Autodesk.Aec.Building.DatabaseServices.Type.Sprinkler_Head:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcFireSuppressionTerminalType>();
                    (pElementType as IfcFireSuppressionTerminalType).PredefinedType = IfcFireSuppressionTerminalTypeEnum.SPRINKLER;
                    break;
                // A steam trap becomes a flow controller typed as a STEAMTRAP valve.
                case Autodesk.Aec.Building.DatabaseServices.Type.Steam_Trap:
                    pElement = ifcDesign.buyRoot<IfcFlowController>();
                    pElementType = ifcDesign.buyRoot<IfcValveType>();
                    (pElementType as IfcValveType).PredefinedType = IfcValveTypeEnum.STEAMTRAP;
                    break;
                // A sight glass is exported as a filter of kind STRAINER.
                case Autodesk.Aec.Building.DatabaseServices.Type.Sight_Glass:
                    pElement = ifcDesign.buyRoot<IfcFlowTreatmentDevice>();
                    pElementType = ifcDesign.buyRoot<IfcFilterType>();
                    (pElementType as IfcFilterType).PredefinedType = IfcFilterTypeEnum.STRAINER;
                    break;
                // The Diffuser part type always gives DIFFUSER, without consulting the
                // classification string as the Damper case does.
                case Autodesk.Aec.Building.DatabaseServices.Type.Diffuser:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcAirTerminalType>();
                    (pElementType as IfcAirTerminalType).PredefinedType = IfcAirTerminalTypeEnum.DIFFUSER;
                    break;
                // In_Tank_Element is the only case that uses a storage device, paired with a
                // user-defined tank type.
                case Autodesk.Aec.Building.DatabaseServices.Type.In_Tank_Element:
                    pElement = ifcDesign.buyRoot<IfcFlowStorageDevice>();
                    pElementType = ifcDesign.buyRoot<IfcTankType>();
                    (pElementType as IfcTankType).PredefinedType = IfcTankTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // Boiler_Intact becomes a flow controller with a user-defined valve type, not a
                // boiler.
                case Autodesk.Aec.Building.DatabaseServices.Type.Boiler_Intact:
                    pElement = ifcDesign.buyRoot<IfcFlowController>();
                    pElementType = ifcDesign.buyRoot<IfcValveType>();
                    (pElementType as IfcValveType).PredefinedType = IfcValveTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // A bathtub becomes a sanitary terminal of kind BATH.
                case Autodesk.Aec.Building.DatabaseServices.Type.Bathtub:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                    (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.BATH;
                    break;
                // Unit_Heater is the one space-heater case with a specific value, so it needs no
                // ElementType.
                case Autodesk.Aec.Building.DatabaseServices.Type.Unit_Heater:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcSpaceHeaterType>();
                    (pElementType as IfcSpaceHeaterType).PredefinedType = IfcSpaceHeaterTypeEnum.UNITHEATER;
                    break;
                // Produces the same output as Urinal.
                case Autodesk.Aec.Building.DatabaseServices.Type.Pipe_Urinal:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                    (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.URINAL;
                    break;
                // A ball valve gets a user-defined valve kind, while Check_Valve below gets CHECK.
                case Autodesk.Aec.Building.DatabaseServices.Type.Ball_Valve:
                    pElement = ifcDesign.buyRoot<IfcFlowController>();
                    pElementType = ifcDesign.buyRoot<IfcValveType>();
                    (pElementType as IfcValveType).PredefinedType = IfcValveTypeEnum.USERDEFINED;
                    pElementType.ElementType = "USERDEFINED";
                    break;
                // A check valve becomes a flow controller typed as a CHECK valve.
                case Autodesk.Aec.Building.DatabaseServices.Type.Check_Valve:
                    pElement = ifcDesign.buyRoot<IfcFlowController>();
                    pElementType = ifcDesign.buyRoot<IfcValveType>();
                    (pElementType as IfcValveType).PredefinedType = IfcValveTypeEnum.CHECK;
                    break;
                // Produces the same output as Butterfly.
                case Autodesk.Aec.Building.DatabaseServices.Type.Ball_Check:
                    pElement = ifcDesign.buyRoot<IfcFlowController>();
                    pElementType = ifcDesign.buyRoot<IfcValveType>();
                    (pElementType as IfcValveType).PredefinedType = IfcValveTypeEnum.SAFETYCUTOFF;
                    break;
                // Produces the same output as Condensing_Unit.
                case Autodesk.Aec.Building.DatabaseServices.Type.Duct_Heater:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcUnitaryEquipmentType>();
                    (pElementType as IfcUnitaryEquipmentType).PredefinedType = IfcUnitaryEquipmentTypeEnum.AIRHANDLER;
                    break;
                // A toilet seat becomes a sanitary terminal of kind WCSEAT.
                case Autodesk.Aec.Building.DatabaseServices.Type.Toilet_Seat:
                    pElement = ifcDesign.buyRoot<IfcFlowTerminal>();
                    pElementType = ifcDesign.buyRoot<IfcSanitaryTerminalType>();
                    (pElementType as IfcSanitaryTerminalType).PredefinedType = IfcSanitaryTerminalTypeEnum.WCSEAT;
                    break;
                // Produces the same output as Furnace.
                case Autodesk.Aec.Building.DatabaseServices.Type.Water_Heater:
                    pElement = ifcDesign.buyRoot<IfcEnergyConversionDevice>();
                    pElementType = ifcDesign.buyRoot<IfcBoilerType>();
                    (pElementType as IfcBoilerType).PredefinedType = IfcBoilerTypeEnum.WATER;
                    break;
                // Water_Filter gets the specific WATERFILTER value, unlike Cartridge_Filter and
                // Water_Softener.
                case Autodesk.Aec.Building.DatabaseServices.Type.Water_Filter:
                    pElement = ifcDesign.buyRoot<IfcFlowTreatmentDevice>();
                    pElementType = ifcDesign.buyRoot<IfcFilterType>();
                    (pElementType as IfcFilterType).PredefinedType = IfcFilterTypeEnum.WATERFILTER;
                    break;
            }

            // Both locals are assigned together in every case, so this test is true only when
            // PartType matched no case. In that situation nothing has yet been added to the
            // spatial structure or linked by type.
            if (pElement == null || pElementType == null)
                return false;

            // The element joins the containment relation that m_current_spatial_structure holds,
            // so the caller must have set that relation for the current storey or site first.
            m_current_spatial_structure.RelatedElements.Add(pElement);

            // A separate IfcRelDefinesByType is requested for every exported part. Each part's
            // type object is therefore linked only to this one element.
            var pDefinesByType = ifcDesign.buyRoot<IfcRelDefinesByType>();
            // Every branch of the switch ends with a non-null type here, because of the check
            // above.
            pDefinesByType.RelatingType = pElementType;
            pDefinesByType.RelatedObjects.Add(pElement);

            //-- type name from part style
            pElementType.Name = pStyle.Name;

            /*** LOCAL PLACEMENT ***/
            {
                // The element's placement must exist before its relative parts are filled in,
                // because the following lines read it back through the ObjectPlacement property.
                pElement.ObjectPlacement = ifcDesign.buyEntity<IfcLocalPlacement>();
                //-- localPlacement.PlacementRelTo
                IfcLocalPlacement localPlacement = (IfcLocalPlacement)pElement.ObjectPlacement;
                // Chaining to the spatial structure's placement means the coordinates written
                // below are interpreted in that structure's frame. This needs RelatingStructure to
                // already have an ObjectPlacement.
                localPlacement.PlacementRelTo = m_current_spatial_structure.RelatingStructure.ObjectPlacement;

                //-- localPlacement.RelativePlacement
                localPlacement.RelativePlacement = ifcDesign.buyEntity<IfcAxis2Placement3D>();
                // The cast is valid because the previous line stored an IfcAxis2Placement3D in
                // RelativePlacement.
                IfcAxis2Placement3D axis2Place3D = (IfcAxis2Placement3D)localPlacement.RelativePlacement;
                // Point3d.ToArray yields the three coordinates in drawing units, and they are
                // written unchanged. A part at (1200, 3400, 0) gets exactly that location,
                // relative to the parent placement.
                axis2Place3D.Location = ifcDesign.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(mvpart.Location.ToArray()));
                // IFC uses Axis as the local Z direction, so the part's Normal becomes the
                // element's up direction.
                axis2Place3D.Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(mvpart.Normal.ToArray()));
                // RefDirection fixes the local X axis. Taking it from the part's Direction keeps
                // the part's rotation in plan.
                axis2Place3D.RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(mvpart.Direction.ToArray()));
            }

            // The property set is built from the definition table and the record values and is
            // attached to the element. When the helper returns null, no Layer property is recorded
            // either.
            IfcPropertySet pSet = addCustomIfcPropertySet(ifcPsetDef, drec, pElement);
            if (pSet != null)
            {
                // The layer name is added beside the record-driven properties, in the same set.
                pSet.addProperty("Layer", mvpart.Layer);
            }

            // Geometry is optional and comes last, so an element exported without visualization
            // still carries its type, placement and properties.
            if (visualize)
                VisualizeProductFromBody(pElement, mvpart.Body, "Body");

            // The element is returned as object, which matches the boxed-bool failure result
            // above.
            return pElement;
        }
    }
}
