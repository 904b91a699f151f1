/*
 * Converts AutoCAD MEP duct fittings and straight ducts into IFC 2x3 flow entities. Each one gets
 * a local placement, a type object with a common property set, custom or layer properties, and
 * optionally a solid body. It adds every new entity to m_current_spatial_structure. It reads
 * objects through the shared transaction m_tr and creates entities through ifcDesign, so that
 * transaction and the current spatial structure must be set before any of these methods run. The
 * first processDuctFitting overload only chooses an IFC fitting type from the part type and passes
 * the work to the second overload.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlTypes;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Building;
using Autodesk.Aec.Building.ApplicationServices;
using Autodesk.Aec.Building.DatabaseServices;

using Autodesk.Aec.Building.Hvac.DatabaseServices;



using Autodesk.Aec.Modeler;

using IFCBridge;
using IFCBridge.ZALRIMEX;

using IFCKernel;
using IFCKernel.IFCEnum;
using MEPIFCCommon.Data;

namespace IFCBridge.ZALRIMEX.MEP
{
    public sealed partial class MEPExportBridge : ExportBridge
    {
        /// <summary>
        /// Maps the fitting's part type to an IFC duct fitting type and delegates to the builder
        /// overload. For example, a ThreeWayTee, RatheredCross or RatheredTeeSameSize becomes
        /// JUNCTION, and all five reducer and transition kinds become TRANSITION. Any unlisted part
        /// type creates nothing and returns a boxed false, so callers receive either an
        /// IfcFlowFitting or false through the Object return type.
        /// </summary>
        static Object processDuctFitting(DuctFitting fitting, DataRecord drec, DictionaryDataTable ifcPsetDef, Boolean visualize)
        {
            switch(fitting.PartType)
            {
                case Autodesk.Aec.Building.DatabaseServices.Type.ReducerConical:
                case Autodesk.Aec.Building.DatabaseServices.Type.ReducingTransition:
                case Autodesk.Aec.Building.DatabaseServices.Type.ReducerRectangular:
                case Autodesk.Aec.Building.DatabaseServices.Type.OffsetReducerCylindric:
                case Autodesk.Aec.Building.DatabaseServices.Type.OffsetReducerRectangular:
                    return processDuctFitting(
                        fitting
                        , IfcDuctFittingTypeEnum.TRANSITION
                        , drec
                        , ifcPsetDef
                        , visualize);
                case Autodesk.Aec.Building.DatabaseServices.Type.BeEnd:
                    return processDuctFitting(
                        fitting
                        , IfcDuctFittingTypeEnum.BEND
                        , drec
                        , ifcPsetDef
                        , visualize);
                // A saddle tee has no matching IFC enum value, so it is sent as USERDEFINED, which
                // makes the builder fill in ElementType below.
                case Autodesk.Aec.Building.DatabaseServices.Type.SaddleTee:
                    return processDuctFitting(
                        fitting
                        , IfcDuctFittingTypeEnum.USERDEFINED
                        , drec
                        , ifcPsetDef
                        , visualize);
                case Autodesk.Aec.Building.DatabaseServices.Type.ThreeWayTee:
                    return processDuctFitting(
                        fitting
                        , IfcDuctFittingTypeEnum.JUNCTION
                        , drec
                        , ifcPsetDef
                        , visualize);
                case Autodesk.Aec.Building.DatabaseServices.Type.RatheredCross:
                    return processDuctFitting(
                        fitting
                        , IfcDuctFittingTypeEnum.JUNCTION
                        , drec
                        , ifcPsetDef
                        , visualize);
                case Autodesk.Aec.Building.DatabaseServices.Type.RatheredTeeSameSize:
                    return processDuctFitting(
                        fitting
                        , IfcDuctFittingTypeEnum.JUNCTION
                        , drec
                        , ifcPsetDef
                        , visualize);
            }
            return false;
        }
        /// <summary>
        /// Builds one IfcFlowFitting for the given fitting and IFC type. It registers the fitting
        /// in the current spatial structure and places it from the fitting's transformed coordinate
        /// system. It attaches a type object carrying connection sizes and the catalog model
        /// number, adds custom properties, and then adds geometry.
        /// </summary>
        static Object processDuctFitting(DuctFitting fitting
            , IfcDuctFittingTypeEnum ifcType
            , DataRecord drec, DictionaryDataTable ifcPsetDef
            , Boolean visualize)
        {
            // The style's Name becomes the IFC type name further down.
            DuctFittingStyle ductFittingStyle =
                (m_tr.GetObject(fitting.StyleId,OpenMode.ForRead) as DuctFittingStyle);
            IfcFlowFitting ifcDuctFitting = ifcDesign.buyRoot<IfcFlowFitting>();
            // The fitting is added to the containment relation at once, so it is part of the
            // spatial structure even before its attributes are filled.
            m_current_spatial_structure.RelatedElements.Add(ifcDuctFitting);
            ifcDuctFitting.Name =
                drec.FindByContext(Context.PropertyRecordName).ValueString;

            // The matrix is a local variable passed by ref, so applyTransformation can adjust it
            // using drec and ifcPsetDef. The adjusted matrix, not GeoEcs itself, supplies the
            // placement below.
            Matrix3d matrix = fitting.GeoEcs;

            applyTransformation(drec, ifcPsetDef, ref matrix);

            ifcDuctFitting.ObjectPlacement = ifcDesign.buyEntity<IfcLocalPlacement>();
            IfcLocalPlacement ifcDuctFittingPlacement =
                (IfcLocalPlacement)ifcDuctFitting.ObjectPlacement;
            // Placement is relative to the containing structure's placement, so the location and
            // axes below are read in that structure's frame.
            ifcDuctFittingPlacement.PlacementRelTo =
                m_current_spatial_structure.RelatingStructure.ObjectPlacement;

            IfcAxis2Placement3D axis2placement = ifcDesign.buyEntity<IfcAxis2Placement3D>();
            ifcDuctFittingPlacement.RelativePlacement = axis2placement;
            IfcAxis2Placement3D axis3d = (IfcAxis2Placement3D)axis2placement;
            // The matrix origin becomes Location, its Z axis becomes Axis and its X axis becomes
            // RefDirection. IFC derives the Y direction from these two axes.
            axis3d.Location = ifcDesign.buyEntity<IfcCartesianPoint>(
                new IfcCartesianPoint(matrix.CoordinateSystem3d.Origin.ToArray()));
            axis3d.Axis = ifcDesign.buyEntity<IfcDirection>(
                new IfcDirection(matrix.CoordinateSystem3d.Zaxis.ToArray()));
            axis3d.RefDirection = ifcDesign.buyEntity<IfcDirection>(
                new IfcDirection(matrix.CoordinateSystem3d.Xaxis.ToArray()));

            IfcDuctFittingType ifcDuctFittingType = ifcDesign.buyRoot<IfcDuctFittingType>();
            ifcDuctFittingType.Name = ductFittingStyle.Name;
            ifcDuctFittingType.PredefinedType = ifcType;
            // In IFC a USERDEFINED predefined type is described by the ElementType text, so that
            // text is only set for this case.
            if (ifcDuctFittingType.PredefinedType == IfcDuctFittingTypeEnum.USERDEFINED)
            {
                ifcDuctFittingType.ElementType = @"USERDEFINED";
            }

            Pset_DuctFittingTypeCommon ifcDuctFittingType_DuctFittingTypeCommon =
                ifcDesign.buyRoot<Pset_DuctFittingTypeCommon>();


            // Only connection components with NodeId > 0 and a valid profile add sizes. Each such
            // connection adds NOMINALWIDTH and NOMINALHEIGHT again, so a fitting with two sized
            // ends makes two addProperty calls per property. How those repeats are kept depends on
            // addProperty.
            foreach (ConnectionComponentMember fittingConnectionComponent in fitting.ConnectionComponentMembers)
            {
                if (fittingConnectionComponent.NodeId > 0)
                {
                    if (fittingConnectionComponent.ProfileId.IsValid)
                    {
                        ProfileDefinition profile = (ProfileDefinition)m_tr.GetObject(fittingConnectionComponent.ProfileId, OpenMode.ForRead);
                        ifcDuctFittingType_DuctFittingTypeCommon.addProperty(Pset_DuctFittingTypeCommon.Property.NOMINALWIDTH, profile.NominalWidth);
                        ifcDuctFittingType_DuctFittingTypeCommon.addProperty(Pset_DuctFittingTypeCommon.Property.NOMINALHEIGHT, profile.NominalHeight);
                        ObjectIdCollection componentIDs = fitting.GetObjectsAtConnectionComponent(fittingConnectionComponent);
                    }
                }
            }

            // The model number is read from drec's catalog field, not from the fitting object.
            ifcDuctFittingType_DuctFittingTypeCommon.addProperty(
                Pset_DuctFittingTypeCommon.Property.MODELNUMBER,
                drec.DataFields.FindByContext(Context.PropertyRecordMakerModelInCatalog).ValueString);

            ifcDuctFittingType.HasPropertySets.Add(ifcDuctFittingType_DuctFittingTypeCommon);

            // This relation links the type object to this single fitting occurrence. Each call
            // creates its own type, even for fittings that share a style.
            IfcRelDefinesByType ifcRelDefinesByType = ifcDesign.buyRoot<IfcRelDefinesByType>();
            ifcRelDefinesByType.RelatingType = ifcDuctFittingType;
            ifcRelDefinesByType.RelatedObjects.Add(ifcDuctFitting);

            // addCustomIfcPropertySet may return null. The Layer property is only added when a
            // custom set was created.
            IfcPropertySet ifcPset = addCustomIfcPropertySet(ifcPsetDef, drec, ifcDuctFitting);
            if (ifcPset != null)
            {
                ifcPset.addProperty("Layer", (String)fitting.Layer);
            }

            if (visualize)
            {
                Body body = null;
                // Any exception while reading Body leaves body null, so that fitting is exported
                // without a solid body instead of stopping the export.
                try
                {
                    if ((null != fitting.Body) && (fitting.Body.IsValid) && (!fitting.Body.IsNull))
                    {
                        body = fitting.Body;
                    }
                }
                catch
                {
                }

                if (null != body)
                {
                    VisualizeProductFromBody(ifcDuctFitting, body, "Body");
                }
            }

            // Base curves are added whether or not visualize is set.
            VisualizebaseCurves(ifcDuctFitting, fitting);
            return ifcDuctFitting;
        }


        /// <summary>
        /// Builds one IfcFlowSegment for a straight duct. It returns null, creating nothing, when
        /// the length is below 0.001 drawing units or the style has no valid profile. Both checks
        /// come before any entity is created or added to the spatial structure.
        /// </summary>
        static Object processDuct(Duct duct, Boolean visualize)
        {
            if (duct.Length < 0.001)
                return null;

            DuctStyle ductStyle =
                (m_tr.GetObject(duct.StyleId, OpenMode.ForRead) as DuctStyle);
            if (!ductStyle.ProfileId.IsValid)
                return null;
            ProfileDefinition ductProfile =
                (ProfileDefinition)m_tr.GetObject(ductStyle.ProfileId, OpenMode.ForRead);
            IfcFlowSegment ifcDuctSegment = ifcDesign.buyRoot<IfcFlowSegment>();
            m_current_spatial_structure.RelatedElements.Add(ifcDuctSegment);

            ifcDuctSegment.ObjectPlacement = ifcDesign.buyEntity<IfcLocalPlacement>();
            IfcLocalPlacement ifcDuctSegmentPlacement =
                (IfcLocalPlacement)ifcDuctSegment.ObjectPlacement;
            ifcDuctSegmentPlacement.PlacementRelTo =
                m_current_spatial_structure.RelatingStructure.ObjectPlacement;

            IfcAxis2Placement3D axis2placement = ifcDesign.buyEntity<IfcAxis2Placement3D>();
            ifcDuctSegmentPlacement.RelativePlacement = axis2placement;
            IfcAxis2Placement3D axis3d = (IfcAxis2Placement3D)axis2placement;
            // Unlike fittings, placement comes straight from the duct's Geo location, Z and X
            // directions, with no applyTransformation step.
            axis3d.Location = ifcDesign.buyEntity<IfcCartesianPoint>(
                new IfcCartesianPoint((duct as Geo).Location.ToArray()));
            axis3d.Axis = ifcDesign.buyEntity<IfcDirection>(
                new IfcDirection((duct as Geo).ZDir.ToArray()));
            axis3d.RefDirection = ifcDesign.buyEntity<IfcDirection>(
                new IfcDirection((duct as Geo).XDir.ToArray()));

            // The LENGTH set is tied to the occurrence through IfcRelDefinesByProperties. The
            // common set below is instead attached to the type through HasPropertySets.
            Pset_FlowSegmentDuctSegment ifcPset_FlowSegmentDuctSegment =
                ifcDesign.buyRoot<Pset_FlowSegmentDuctSegment>();
            ifcPset_FlowSegmentDuctSegment.addProperty(Pset_FlowSegmentDuctSegment.Property.LENGTH, duct.Length);
            IfcRelDefinesByProperties ifcRelDefinesByProperties = ifcDesign.buyRoot<IfcRelDefinesByProperties>();
            ifcRelDefinesByProperties.RelatedObjects.Add(ifcDuctSegment);
            ifcRelDefinesByProperties.RelatingPropertyDefinition = ifcPset_FlowSegmentDuctSegment;

            IfcDuctSegmentType ifcDuctSegmentType = ifcDesign.buyRoot<IfcDuctSegmentType>();
            IfcRelDefinesByType ifcRelDefinesByType = ifcDesign.buyRoot<IfcRelDefinesByType>();
            ifcRelDefinesByType.RelatingType = ifcDuctSegmentType;
            ifcRelDefinesByType.RelatedObjects.Add(ifcDuctSegment);

            ifcDuctSegmentType.PredefinedType = IfcDuctSegmentTypeEnum.RIGIDSEGMENT;
            ifcDuctSegmentType.Name = ductStyle.Name;
            Pset_DuctSegmentTypeCommon ifcDuctSegmentType_DuctSegmentTypeCommon =
                ifcDesign.buyRoot<Pset_DuctSegmentTypeCommon>();
            // Only circular, elliptical and rectangular profiles set SHAPE, as ROUND, OVAL and
            // RECTANGULAR. Any other profile shape leaves SHAPE unset.
            switch (ductProfile.ProfileShape)
            {
                case BuiltInShape.Circular:
                    ifcDuctSegmentType_DuctSegmentTypeCommon.addProperty(
                        Pset_DuctSegmentTypeCommon.Property.SHAPE,
                        Pset_DuctSegmentTypeCommon.Shape.ROUND);
                    break;
                case BuiltInShape.Elliptical:
                    ifcDuctSegmentType_DuctSegmentTypeCommon.addProperty(
                        Pset_DuctSegmentTypeCommon.Property.SHAPE,
                        Pset_DuctSegmentTypeCommon.Shape.OVAL);
                    break;
                case BuiltInShape.Rectangular:
                    ifcDuctSegmentType_DuctSegmentTypeCommon.addProperty(
                        Pset_DuctSegmentTypeCommon.Property.SHAPE,
                        Pset_DuctSegmentTypeCommon.Shape.RECTANGULAR);
                    break;
            }
            // Each connection with NodeId > 0 adds its profile's nominal width and height. A
            // straight duct with two connected ends therefore adds each of these properties twice.
            foreach (ConnectionComponentMember segmentConnectionComponent in duct.ConnectionComponentMembers)
            {
                ObjectIdCollection objectsAtComponent =
                    duct.GetObjectsAtConnectionComponent(segmentConnectionComponent);
                if (segmentConnectionComponent.NodeId > 0)
                {
                    ProfileDefinition connectionComponentProfile =
                        (ProfileDefinition)m_tr.GetObject(segmentConnectionComponent.ProfileId, OpenMode.ForRead);
                    ifcDuctSegmentType_DuctSegmentTypeCommon.addProperty(
                        Pset_DuctSegmentTypeCommon.Property.NOMINALWIDTH,
                        connectionComponentProfile.NominalWidth);
                    ifcDuctSegmentType_DuctSegmentTypeCommon.addProperty(
                        Pset_DuctSegmentTypeCommon.Property.NOMINALHEIGHT,
                        connectionComponentProfile.NominalHeight);
                }
            }
            ifcDuctSegmentType.HasPropertySets.Add(ifcDuctSegmentType_DuctSegmentTypeCommon);

            IfcPropertySet ifcPset_MEPInstallationFlowSegment = ifcDesign.buyRoot<IfcPropertySet>();
            ifcPset_MEPInstallationFlowSegment.Name = "MEPRigidSegment";
            // Builds the MEPRigidSegment set by hand rather than through addCustomIfcPropertySet,
            // so it always exists for a duct and always carries Layer.
            IfcPropertySingleValue ifcPsetProfile_Layer =
                ifcDesign.buyEntity<IfcPropertySingleValue>();
            ifcPsetProfile_Layer.Name = "Layer";
            // The layer name is stored as an IfcIdentifier.
            ifcPsetProfile_Layer.NominalValue = new IfcValue(
                IfcValue.ValueType.IfcIdentifier,
                (String)duct.Layer);
            ifcPset_MEPInstallationFlowSegment.HasProperties.Add(ifcPsetProfile_Layer);
            // The local variable is reused for a second relation. The first relation keeps its own
            // property set, because reassigning the variable does not change the entity already
            // created.
            ifcRelDefinesByProperties = ifcDesign.buyRoot<IfcRelDefinesByProperties>();
            ifcRelDefinesByProperties.RelatedObjects.Add(ifcDuctSegment);
            ifcRelDefinesByProperties.RelatingPropertyDefinition = ifcPset_MEPInstallationFlowSegment;

            if (visualize)
            {
                // Only when visualize is set is duct.Body passed straight to
                // VisualizeProductFromBody, without the checks that fittings go through.
                VisualizeProductFromBody(ifcDuctSegment, duct.Body, "Body");
            }
            VisualizebaseCurves(ifcDuctSegment, duct);
            return ifcDuctSegment;
        }
    }
}
