/*
 * Converts an AutoCAD MEP duct tee fitting into an IFC flow fitting. The fitting is added to the
 * current spatial structure and placed relative to that structure's placement, using the fitting's
 * coordinate system after applyTransformation adjusts it. A duct fitting type marked TEE carries a
 * common property set filled from the connection profiles and the data record. The type is linked
 * to the fitting, custom property sets are attached, and geometry is added.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.Building.ApplicationServices;
using Autodesk.Aec.Building.DatabaseServices;
using Autodesk.Aec.Building.Hvac.DatabaseServices;
using MEPIFCCommon.Data;
using IFCKernel;
using IFCKernel.IFCEnum;
using ProfileDef = Autodesk.Aec.Building.DatabaseServices.ProfileDefinition;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using IfcPipeSegmentTypeEnum = IFCKernel.IFCEnum.IfcPipeSegmentTypeEnum;


namespace IFCBridge.ZALRIMEX.MEP
{
    public sealed partial class MEPExportBridge : ExportBridge
    {
        /// <summary>
        /// Returns the new IfcFlowFitting as object; m_tr, ifcDesign and
        /// m_current_spatial_structure must already be set up.
        /// </summary>
        static object processDuctFittingTee(DuctFitting fitting, DataRecord drec, DictionaryDataTable ifcPsetDef, bool visualize)
        {
            // The style is read only for its name, which becomes the IFC type name.
            DuctFittingStyle acTee = (DuctFittingStyle)m_tr.GetObject(fitting.StyleId, OpenMode.ForRead);
            var ifcDuctFitting = ifcDesign.buyRoot<IfcFlowFitting>();
            ifcDuctFitting.Name = drec.FindByContext(Context.QTO).ValueString;
            m_current_spatial_structure.RelatedElements.Add(ifcDuctFitting);
            Matrix3d fitting_LCS = fitting.GeoEcs;
            // applyTransformation may change the matrix through ref, so the placement below uses
            // the adjusted origin and axes.
            applyTransformation(drec, ifcPsetDef, ref fitting_LCS);
            var ifcObjectPlacement = ifcDesign.buyEntity<IfcLocalPlacement>();
            ifcDuctFitting.ObjectPlacement = ifcObjectPlacement;

            var ifcLocalPlacement = (IfcLocalPlacement)ifcObjectPlacement;
            // Placement is relative, so the structure's ObjectPlacement must exist before this
            // runs.
            ifcLocalPlacement.PlacementRelTo = m_current_spatial_structure.RelatingStructure.ObjectPlacement;
            var ifcAxis2Placement = ifcDesign.buyEntity<IfcAxis2Placement3D>();
            ifcLocalPlacement.RelativePlacement = ifcAxis2Placement;
            
            
            IfcAxis2Placement3D r3d = (IfcAxis2Placement3D)ifcAxis2Placement; 
            r3d.Location = ifcDesign.buyEntity<IfcCartesianPoint>(new object[] { new IfcCartesianPoint(fitting_LCS.CoordinateSystem3d.Origin.ToArray()) });
            // Axis takes the fitting's X axis and RefDirection takes its Y axis.
            r3d.Axis = ifcDesign.buyEntity<IfcDirection>(new object[] { new IfcDirection(fitting_LCS.CoordinateSystem3d.Xaxis.ToArray()) });
            r3d.RefDirection = ifcDesign.buyEntity<IfcDirection>(new object[] { new IfcDirection(fitting_LCS.CoordinateSystem3d.Yaxis.ToArray()) });

            //create property
                IfcDuctFittingType ifcDuctFittingType = ifcDesign.buyRoot<IfcDuctFittingType>();
                ifcDuctFittingType.Name = acTee.Name;
                ifcDuctFittingType.PredefinedType = IfcDuctFittingTypeEnum.TEE;
                Pset_DuctFittingTypeCommon pset = ifcDesign.buyRoot<Pset_DuctFittingTypeCommon>();
                foreach (ConnectionComponentMember ccm in fitting.ConnectionComponentMembers)
                {
                    ObjectIdCollection oids = fitting.GetObjectsAtConnectionComponent(ccm);

                    // Connection members with NodeId zero or below are skipped, so their profiles
                    // add no sizes.
                    if (ccm.NodeId <= 0)
                        continue;
                    ProfileDef profile = (ProfileDef)m_tr.GetObject(ccm.ProfileId, OpenMode.ForRead);
                    
                    // Width and height are added once for each remaining connection member.
                    pset.addProperty(Pset_DuctFittingTypeCommon.Property.NominalWidth, profile.NominalWidth);
                    pset.addProperty(Pset_DuctFittingTypeCommon.Property.NominalHeight, profile.NominalHeight);
                }
                // Reference comes from the record field with the TextData context.
                pset.addProperty(Pset_DuctFittingTypeCommon.Property.Reference, (drec.DataFields.FindByContext(Context.TextData).ValueString));
                ifcDuctFittingType.HasPropertySets.Add(pset);

            IfcRelDefinesByType ifcRelType = ifcDesign.buyRoot<IfcRelDefinesByType>();
            ifcRelType.RelatingType = ifcDuctFittingType;
            ifcRelType.RelatedObjects.Add(ifcDuctFitting);
            addCustomIfcPropertySet(ifcPsetDef, drec, ifcDuctFitting);

            // Body geometry is optional, but the base curves below are always added.
            if (visualize)
                VisualizeProductFromBody(ifcDuctFitting, fitting.Body, "Body");

            VisualizebaseCurves(ifcDuctFitting, fitting);
            return ifcDuctFitting;
        }
    }
}
