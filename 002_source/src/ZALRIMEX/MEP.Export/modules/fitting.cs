/*
 * Converts AutoCAD MEP duct and pipe fittings into IFC flow fittings. Each worker method does the
 * same things in order. It reads the fitting's style through the shared transaction m_tr and
 * creates an IfcFlowFitting inside m_current_spatial_structure. It places the fitting from its
 * GeoEcs matrix after applyTransformation, then builds a fitting type whose common property set is
 * filled from the connection profiles. It links type and fitting with IfcRelDefinesByType and
 * finally adds a custom property set and geometry. The two-argument pipe overload maps AutoCAD
 * part types to IFC predefined types and delegates to the worker, returning boxed false for any
 * unmapped type.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Bim = Autodesk.Aec.Building;
using Pnp = Autodesk.Aec.Building.Piping;
using Htg = Autodesk.Aec.Building.Hvac;
using MepInt = MEPIFCCommon;
using AOd = IFCBridge.ZALRIMEX;
using AOdDbs = Autodesk.Aec.Building.DatabaseServices;
using AOdSet = Autodesk.Aec.Building.ApplicationServices;
using Modeler = Autodesk.Aec.Modeler;
using Aec = Autodesk.Aec;
using IFCKernel;
using IFCEnum = IFCKernel.IFCEnum;

namespace IFCBridge.ZALRIMEX.MEP {
    ///======================================================
    public sealed partial class MEPExportBridge : ExportBridge {

        ///======================================================

        private static object processDuctFittingCross(Htg.DatabaseServices.DuctFitting fitting, AOdSet.DataRecord drec, MEPIFCCommon.Data.DictionaryDataTable ifcPsetDef, bool visualize) {
            // The style is opened for read only to take its name for the IFC type, so this must
            // run while the shared transaction m_tr is open.
            Htg.DatabaseServices.DuctFittingStyle st = (Htg.DatabaseServices.DuctFittingStyle)m_tr.GetObject(fitting.StyleId, OpenMode.ForRead);
            IfcFlowFitting ifcFitting = ifcDesign.buyRoot<IfcFlowFitting>();
            // The fitting joins the current spatial structure's contained elements first, and its
            // placement below is made relative to that same structure's placement.
            m_current_spatial_structure.RelatedElements.Add(ifcFitting);
            // The IFC name is the value of the data record field whose context is
            // kRelevant3DComponentInformation.
            ifcFitting.Name = drec.FindByContext(Bim.DatabaseServices.Context.kRelevant3DComponentInformation).ValueString;
            Matrix3d mtx1 = fitting.GeoEcs;
            // The matrix is passed by ref so applyTransformation can adjust it from the record and
            // property set definition. Location and axes below are taken from the adjusted matrix,
            // not the raw GeoEcs.
            applyTransformation(drec, ifcPsetDef, ref mtx1);
            ifcFitting.ObjectPlacement = ifcDesign.buyEntity<IfcLocalPlacement>();
            IfcLocalPlacement localPlacement = (IfcLocalPlacement)ifcFitting.ObjectPlacement;
            localPlacement.PlacementRelTo = m_current_spatial_structure.RelatingStructure.ObjectPlacement;
            IfcAxis2Placement3D axis = ifcDesign.buyEntity<IfcAxis2Placement3D>();
            localPlacement.RelativePlacement = axis;
            // Origin, Z axis and X axis of the matrix become Location, Axis and RefDirection; the
            // Y axis is implied by the other two. An identity ECS gives location (0,0,0), axis
            // (0,0,1) and ref direction (1,0,0).
            axis.Location = ifcDesign.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(mtx1.CoordinateSystem3d.Origin.ToArray()));
            axis.Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(mtx1.CoordinateSystem3d.Zaxis.ToArray()));
            axis.RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(mtx1.CoordinateSystem3d.Xaxis.ToArray()));
            IfcDuctFittingType type = ifcDesign.buyRoot<IfcDuctFittingType>();
            type.Name = st.Name;
            // Every duct fitting handled by this method is typed JUNCTION, whatever its style
            // says.
            type.PredefinedType = IFCEnum.IfcDuctFittingTypeEnum.JUNCTION;
            Pset_DuctFittingTypeCommon ductFittingCommon = ifcDesign.buyRoot<Pset_DuctFittingTypeCommon>();
            // Only connection members with NodeId greater than zero contribute. Each one adds its
            // own Height and Width to the single property set, so a fitting with several such
            // members yields several Height/Width pairs.
            foreach (Bim.DatabaseServices.ConnectionComponentMember part in fitting.ConnectionComponentMembers)
                if (part.NodeId > 0) {
                    Bim.DatabaseServices.ProfileDefinition profile = (Bim.DatabaseServices.ProfileDefinition)m_tr.GetObject(part.ProfileId, OpenMode.ForRead);
                    ductFittingCommon.addProperty(Pset_DuctFittingTypeCommon.Property.Height, profile.NominalHeight);
                    ductFittingCommon.addProperty(Pset_DuctFittingTypeCommon.Property.Width, profile.NominalWidth);
                    fitting.GetObjectsAtConnectionComponent(part);
              }
            // Reference comes from the kGeneralTechnical field, looked up through drec.DataFields
            // rather than drec directly as the name lookup does.
            ductFittingCommon.addProperty(Pset_DuctFittingTypeCommon.Property.Reference, drec.DataFields.FindByContext(Bim.DatabaseServices.Context.kGeneralTechnical).ValueString);
            // The property set hangs on the type, not the occurrence, so every object related to
            // this type shares these values.
            type.HasPropertySets.Add(ductFittingCommon);
            IfcRelDefinesByType typeAssign = ifcDesign.buyRoot<IfcRelDefinesByType>();
            typeAssign.RelatingType = type;
            typeAssign.RelatedObjects.Add(ifcFitting);
            // Custom properties are built from the ifcPsetDef definition and the record and
            // attached to the fitting occurrence.
            addCustomIfcPropertySet(ifcPsetDef, drec, ifcFitting);
            // Body geometry is produced only on request, while base curves are added on every
            // call.
            if (visualize)
                VisualizeProductFromBody(ifcFitting, fitting.Body, "Body");
            VisualizebaseCurves(ifcFitting, fitting);
            return ifcFitting;
        }

        /// <summary>
        /// Chooses the IFC predefined type from the fitting's PartType and delegates to the worker
        /// overload. For example, PipeElbow becomes BEND and PipeTap becomes OBSTRUCTION.
        /// </summary>
        private static object processPipeFitting(Pnp.DatabaseServices.PipeFitting fitting, AOdSet.DataRecord drec, MEPIFCCommon.Data.DictionaryDataTable ifcPsetDef, bool visualize) {
            switch (fitting.PartType) {
                case Bim.DatabaseServices.Type.PipeCoupling:
                case Bim.DatabaseServices.Type.PipeUnion:
                    return processPipeFitting(fitting, IFCEnum.IfcPipeFittingTypeEnum.CONNECTOR, drec, ifcPsetDef, visualize);
                case Bim.DatabaseServices.Type.PipeTee:
                case Bim.DatabaseServices.Type.PipeWye:
                case Bim.DatabaseServices.Type.PipeCross:
                    return processPipeFitting(fitting,IFCEnum.IfcPipeFittingTypeEnum.JUNCTION, drec, ifcPsetDef, visualize);
                case Bim.DatabaseServices.Type.PipeElbow:
                    return processPipeFitting(fitting, IFCEnum.IfcPipeFittingTypeEnum.BEND, drec, ifcPsetDef, visualize);
                case Bim.DatabaseServices.Type.PipeMiscellaneous:
                    return processPipeFitting(fitting, IFCEnum.IfcPipeFittingTypeEnum.USERDEFINED, drec, ifcPsetDef, visualize);
                case Bim.DatabaseServices.Type.PipeTap:
                case Bim.DatabaseServices.Type.PipeValve:
                    return processPipeFitting(fitting, IFCEnum.IfcPipeFittingTypeEnum.OBSTRUCTION, drec, ifcPsetDef, visualize);
                case Bim.DatabaseServices.Type.PipeCap:
                    return processPipeFitting(fitting, IFCEnum.IfcPipeFittingTypeEnum.EXIT, drec, ifcPsetDef, visualize);
                case Bim.DatabaseServices.Type.PipeTransition:
                    return processPipeFitting(fitting, IFCEnum.IfcPipeFittingTypeEnum.TRANSITION, drec, ifcPsetDef, visualize);
                // Part types without a mapping produce no IFC entities at all. The boxed false
                // returned here is not an IfcFlowFitting, so callers must test the result's type.
                default:
                    bool exported = false;
                    return exported;
            }
        }

        /// <summary>
        /// Builds the pipe fitting with the predefined type chosen by the dispatcher. The steps
        /// match the duct methods, adding per-node diameters, a Layer property and a multi-body
        /// representation.
        /// </summary>
        private static object processPipeFitting(Pnp.DatabaseServices.PipeFitting fitting, IFCEnum.IfcPipeFittingTypeEnum ifcType, AOdSet.DataRecord drec, MEPIFCCommon.Data.DictionaryDataTable ifcPsetDef, bool visualize) {
            Pnp.DatabaseServices.PipeFittingStyle st = (Pnp.DatabaseServices.PipeFittingStyle)m_tr.GetObject(fitting.StyleId, OpenMode.ForRead);
            IfcFlowFitting ifcFitting = ifcDesign.buyRoot<IfcFlowFitting>();
            m_current_spatial_structure.RelatedElements.Add(ifcFitting);
            ifcFitting.Name = drec.FindByContext(Bim.DatabaseServices.Context.kRelevant3DComponentInformation).ValueString;
            Matrix3d mtx1 = fitting.GeoEcs;
            applyTransformation(drec, ifcPsetDef, ref mtx1);
            ifcFitting.ObjectPlacement = ifcDesign.buyEntity<IfcLocalPlacement>();
            IfcLocalPlacement localPlacement = (IfcLocalPlacement)ifcFitting.ObjectPlacement;
            localPlacement.PlacementRelTo = m_current_spatial_structure.RelatingStructure.ObjectPlacement;
            IfcAxis2Placement3D axis = ifcDesign.buyEntity<IfcAxis2Placement3D>();
            localPlacement.RelativePlacement = axis;
            axis.Location = ifcDesign.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(mtx1.CoordinateSystem3d.Origin.ToArray()));
            axis.Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(mtx1.CoordinateSystem3d.Zaxis.ToArray()));
            axis.RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(mtx1.CoordinateSystem3d.Xaxis.ToArray()));
            // A new type entity is created on each call, so two fittings of the same style get
            // separate types.
            IfcPipeFittingType type = ifcDesign.buyRoot<IfcPipeFittingType>();
            type.Name = st.Name;
            type.PredefinedType = ifcType;
            // IFC expects ElementType to carry a descriptive label when PredefinedType is
            // USERDEFINED, so the literal label is set only in that case.
            if (type.PredefinedType == IFCEnum.IfcPipeFittingTypeEnum.USERDEFINED)
                type.ElementType = "USERDEFINED";
            Pset_PipeFittingTypeCommon pipeFittingCommon = ifcDesign.buyRoot<Pset_PipeFittingTypeCommon>();
            foreach (Bim.DatabaseServices.ConnectionComponentMember part in fitting.ConnectionComponentMembers)
                if (part.NodeId > 0) {
                    Bim.DatabaseServices.ProfileDefinition profile = (Bim.DatabaseServices.ProfileDefinition)m_tr.GetObject(part.ProfileId, OpenMode.ForRead);
                    pipeFittingCommon.addProperty(Pset_PipeFittingTypeCommon.Property.Length, profile.NominalWidth);// Write the diameter as Length
                    
                    // The diameter is looked up per node: the field with context kDimensions whose
                    // index equals this member's NodeId.
                    Bim.ApplicationServices.DataField diameterField = drec.FindByContextAndIndex(Bim.DatabaseServices.Context.kDimensions, part.NodeId);
                    // The record value is used only when the field exists and is typed Float. For
                    // example, a float field 50.0 for node 2 writes 50.0, while a missing or
                    // string field falls back to the profile width.
                    if (null != diameterField && Bim.DatabaseServices.CatalogDataType.Float == diameterField.Type) {
                        pipeFittingCommon.addProperty(Pset_PipeFittingTypeCommon.Property.NominalDiameter, diameterField.ValueDouble);
                    }
                    else {
                        // if we can't find it in dimensions use profile value as a fallback
                        pipeFittingCommon.addProperty(Pset_PipeFittingTypeCommon.Property.NominalDiameter, profile.NominalWidth);
                    }
                    fitting.GetObjectsAtConnectionComponent(part);
                }
            // Reference is added once after the loop, so it appears a single time however many
            // nodes were written.
            pipeFittingCommon.addProperty(Pset_PipeFittingTypeCommon.Property.Reference, drec.DataFields.FindByContext(Bim.DatabaseServices.Context.kGeneralTechnical).ValueString);
            type.HasPropertySets.Add(pipeFittingCommon);
            IfcRelDefinesByType typeAssign = ifcDesign.buyRoot<IfcRelDefinesByType>();
            typeAssign.RelatingType = type;
            typeAssign.RelatedObjects.Add(ifcFitting);
            
            // Unlike the duct methods, this keeps the returned custom set so the fitting's Layer
            // can be appended; when no set is returned, Layer is not written.
            var autodeskPset = addCustomIfcPropertySet(ifcPsetDef, drec, ifcFitting);
            if(null != autodeskPset)
                autodeskPset.addProperty("Layer", fitting.Layer);

            if (visualize) {
                // Collects up to two bodies: the main shape and, separately, the connector shape.
                List<Modeler.Body> bodyList = new List<Modeler.Body>();
                try {
                    // BodyWithoutConnectors is preferred, with the full Body as fallback. A body
                    // must be non-null, valid and not null-geometry to be used, and any exception
                    // while probing it is swallowed so the fitting is still exported.
                    if (null != fitting.BodyWithoutConnectors && fitting.BodyWithoutConnectors.IsValid && !fitting.BodyWithoutConnectors.IsNull)
                        bodyList.Add(fitting.BodyWithoutConnectors);
                    else if (null != fitting.Body && fitting.Body.IsValid && !fitting.Body.IsNull)
                        bodyList.Add(fitting.Body);
                }
                catch { }
                try {
                    // The exact-type test admits only an object whose runtime type is Modeler.Body
                    // itself, not a subclass. A failure here likewise skips only the connector
                    // body.
                    if (null != fitting.BodyConnectorsOnly && typeof(Modeler.Body) == fitting.BodyConnectorsOnly.GetType() && fitting.BodyConnectorsOnly.IsValid && !fitting.BodyConnectorsOnly.IsNull) {
                        bodyList.Add(fitting.BodyConnectorsOnly);
                    }
                }
                catch { }

                // When neither probe yields a body, no body representation is written, though base
                // curves still are.
                if (bodyList.Count > 0)
                    VisualizeProductFromBodies(ifcFitting, bodyList.ToArray(), "Body");
            }
            VisualizebaseCurves(ifcFitting, fitting);
            return ifcFitting;
        }

        ///====================================================== Elbow fitting
        private static object processDuctFittingElbow(Htg.DatabaseServices.DuctFitting fitting, AOdSet.DataRecord drec, MEPIFCCommon.Data.DictionaryDataTable ifcPsetDef, bool visualize) {
            // Builds an elbow duct fitting in the same steps as the cross method, differing only
            // in the BEND predefined type.
            Htg.DatabaseServices.DuctFittingStyle st = (Htg.DatabaseServices.DuctFittingStyle)m_tr.GetObject(fitting.StyleId, OpenMode.ForRead);
            IfcFlowFitting ifcFitting = ifcDesign.buyRoot<IfcFlowFitting>();
            m_current_spatial_structure.RelatedElements.Add(ifcFitting);
            ifcFitting.Name = drec.FindByContext(Bim.DatabaseServices.Context.kRelevant3DComponentInformation).ValueString;
            Matrix3d mtx1 = fitting.GeoEcs;
            applyTransformation(drec, ifcPsetDef, ref mtx1);
            ifcFitting.ObjectPlacement = ifcDesign.buyEntity<IfcLocalPlacement>();
            IfcLocalPlacement localPlacement = (IfcLocalPlacement)ifcFitting.ObjectPlacement;
            localPlacement.PlacementRelTo = m_current_spatial_structure.RelatingStructure.ObjectPlacement;
            IfcAxis2Placement3D axis = ifcDesign.buyEntity<IfcAxis2Placement3D>();
            localPlacement.RelativePlacement = axis;
            axis.Location = ifcDesign.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(mtx1.CoordinateSystem3d.Origin.ToArray()));
            axis.Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(mtx1.CoordinateSystem3d.Zaxis.ToArray()));
            axis.RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(mtx1.CoordinateSystem3d.Xaxis.ToArray()));
            IfcDuctFittingType type = ifcDesign.buyRoot<IfcDuctFittingType>();
            type.Name = st.Name;
            // Elbows are always typed BEND.
            type.PredefinedType = IFCEnum.IfcDuctFittingTypeEnum.BEND;
            Pset_DuctFittingTypeCommon ductFittingCommon = ifcDesign.buyRoot<Pset_DuctFittingTypeCommon>();
            // As in the cross method, only members with NodeId above zero add Height and Width
            // pairs.
            foreach (Bim.DatabaseServices.ConnectionComponentMember part in fitting.ConnectionComponentMembers)
                if (part.NodeId > 0) {
                    Bim.DatabaseServices.ProfileDefinition profile = (Bim.DatabaseServices.ProfileDefinition)m_tr.GetObject(part.ProfileId, OpenMode.ForRead);
                    ductFittingCommon.addProperty(Pset_DuctFittingTypeCommon.Property.Height, profile.NominalHeight);
                    ductFittingCommon.addProperty(Pset_DuctFittingTypeCommon.Property.Width, profile.NominalWidth);
                    fitting.GetObjectsAtConnectionComponent(part);
                }
            ductFittingCommon.addProperty(Pset_DuctFittingTypeCommon.Property.Reference, drec.DataFields.FindByContext(Bim.DatabaseServices.Context.kGeneralTechnical).ValueString);
            type.HasPropertySets.Add(ductFittingCommon);
            IfcRelDefinesByType typeAssign = ifcDesign.buyRoot<IfcRelDefinesByType>();
            typeAssign.RelatingType = type;
            typeAssign.RelatedObjects.Add(ifcFitting);
            addCustomIfcPropertySet(ifcPsetDef, drec, ifcFitting);
            if (visualize)
                VisualizeProductFromBody(ifcFitting, fitting.Body, "Body");
            VisualizebaseCurves(ifcFitting, fitting);
            return ifcFitting;
        }

        ///====================================================== switching fitting

        private static object processDuctFittingTransition(Htg.DatabaseServices.DuctFitting fitting, AOdSet.DataRecord drec, MEPIFCCommon.Data.DictionaryDataTable ifcPsetDef, bool visualize) {
            // Builds a transition duct fitting like the other duct methods, typed TRANSITION. Its
            // loop calls GetObjectsAtConnectionComponent for every member before filtering.
            Htg.DatabaseServices.DuctFittingStyle st = (Htg.DatabaseServices.DuctFittingStyle)m_tr.GetObject(fitting.StyleId, OpenMode.ForRead);
            IfcFlowFitting ifcFitting = ifcDesign.buyRoot<IfcFlowFitting>();
            m_current_spatial_structure.RelatedElements.Add(ifcFitting);
            ifcFitting.Name = drec.FindByContext(Bim.DatabaseServices.Context.kRelevant3DComponentInformation).ValueString;
            Matrix3d mtx1 = fitting.GeoEcs;
            applyTransformation(drec, ifcPsetDef, ref mtx1);
            ifcFitting.ObjectPlacement = ifcDesign.buyEntity<IfcLocalPlacement>();
            IfcLocalPlacement localPlacement = (IfcLocalPlacement)ifcFitting.ObjectPlacement;
            localPlacement.PlacementRelTo = m_current_spatial_structure.RelatingStructure.ObjectPlacement;
            IfcAxis2Placement3D axis = ifcDesign.buyEntity<IfcAxis2Placement3D>();
            localPlacement.RelativePlacement = axis;
            axis.Location = ifcDesign.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(mtx1.CoordinateSystem3d.Origin.ToArray()));
            axis.Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(mtx1.CoordinateSystem3d.Zaxis.ToArray()));
            axis.RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(mtx1.CoordinateSystem3d.Xaxis.ToArray()));
            IfcDuctFittingType type = ifcDesign.buyRoot<IfcDuctFittingType>();
            type.Name = st.Name;
            // Transitions are always typed TRANSITION, whatever their profiles.
            type.PredefinedType = IFCEnum.IfcDuctFittingTypeEnum.TRANSITION;
            Pset_DuctFittingTypeCommon ductFittingCommon = ifcDesign.buyRoot<Pset_DuctFittingTypeCommon>();
            // Here GetObjectsAtConnectionComponent runs for each member, including those with
            // NodeId zero or below. Only positive-node members add their profile's Height and
            // Width.
            foreach (Bim.DatabaseServices.ConnectionComponentMember part in fitting.ConnectionComponentMembers) {
                fitting.GetObjectsAtConnectionComponent(part);
                if (part.NodeId > 0) {
                    Bim.DatabaseServices.ProfileDefinition profile = (Bim.DatabaseServices.ProfileDefinition)m_tr.GetObject(part.ProfileId, OpenMode.ForRead);
                    ductFittingCommon.addProperty(Pset_DuctFittingTypeCommon.Property.Height, profile.NominalHeight);
                    ductFittingCommon.addProperty(Pset_DuctFittingTypeCommon.Property.Width, profile.NominalWidth);
                }
            }
            // The Reference value is read from the kGeneralTechnical field, as in the other duct
            // methods.
            ductFittingCommon.addProperty(Pset_DuctFittingTypeCommon.Property.Reference, drec.DataFields.FindByContext(Bim.DatabaseServices.Context.kGeneralTechnical).ValueString);
            type.HasPropertySets.Add(ductFittingCommon);
            IfcRelDefinesByType typeAssign = ifcDesign.buyRoot<IfcRelDefinesByType>();
            typeAssign.RelatingType = type;
            typeAssign.RelatedObjects.Add(ifcFitting);
            // The custom property set's return value is not used here, so no Layer property is
            // added for duct transitions.
            addCustomIfcPropertySet(ifcPsetDef, drec, ifcFitting);
            if (visualize)
                VisualizeProductFromBody(ifcFitting, fitting.Body, "Body");
            // Base curves are always added, independent of the visualize flag; the fitting itself
            // is returned as the result.
            VisualizebaseCurves(ifcFitting, fitting);
            return ifcFitting;
        }

        ///====================================================== end class
    }
    ///======================================================
}
