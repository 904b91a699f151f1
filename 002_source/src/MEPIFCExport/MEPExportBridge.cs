/*
 * Turns AutoCAD MEP flexible pipes and offset or endcap duct fittings into IFC entities in the
 * shared ifcDesign model. Each method reads the object's style through the shared transaction m_tr
 * and creates the IFC product. It adds the product to m_current_spatial_structure and places it
 * relative to that structure's placement. It then links a type object and property sets to the
 * product through relationship entities. Last, it exports geometry: a body BRep only when
 * visualize is true, and base curves in every case. m_tr, ifcDesign and
 * m_current_spatial_structure, with its RelatingStructure placement, must be set before any of
 * these methods runs.
 */
using System;

//AutoCAD related
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Aec.ApplicationServices;

//MEP AEC related
using Autodesk.Aec.Building.ApplicationServices;
using Autodesk.Aec.Building.DatabaseServices;
using Autodesk.Aec.Building.Hvac.DatabaseServices;
using Autodesk.Aec.Building.Piping.DatabaseServices;

using IFCKernel;

using X = IFCKernel.IfcValue;

namespace IFCBridge.ZALRIMEX.MEP
{
    /// MEPExportBridge
    public sealed partial class MEPExportBridge : ExportBridge
    {
        /// <summary>
        /// Builds one IfcFlowSegment for a flexible pipe and returns it as object. Its placement
        /// comes straight from the pipe's Location, ZDir and XDir, with no extra transformation. It
        /// carries two property sets: the standard pipe segment set with the summed length, and a
        /// custom "MEPFlexibleSegment" set with layer and control points.
        /// </summary>
        private static object processPipe(PipeFlex pipeFlex, DataRecord drec, Boolean visualize)
        {
            // The style is opened read-only and used only for the type name below; the cast throws
            // if StyleId does not refer to a PipeFlexStyle.
            PipeFlexStyle pipeFlexStyle = (PipeFlexStyle)m_tr.GetObject(
                pipeFlex.StyleId,
                OpenMode.ForRead);

            IFCKernel.IfcFlowSegment ifcFlowSegment = ifcDesign.buyRoot<IfcFlowSegment>();

            // The segment joins the current spatial structure first, and its placement is then
            // made relative to that structure's ObjectPlacement, so the structure must already
            // have a placement.
            m_current_spatial_structure.RelatedElements.Add(ifcFlowSegment);
            ifcFlowSegment.ObjectPlacement = 
                ifcDesign.buyEntity<IFCKernel.IfcLocalPlacement>();
            ((IfcLocalPlacement)(ifcFlowSegment.ObjectPlacement)).PlacementRelTo =
                m_current_spatial_structure.RelatingStructure.ObjectPlacement;
            // The placement chain is IfcLocalPlacement, then IfcAxis2Placement3D, then a point and
            // two directions; each piece is bought from ifcDesign so it belongs to the model.
            IfcLocalPlacement localPlacement = 
                (IfcLocalPlacement)(ifcFlowSegment.ObjectPlacement);
            localPlacement.RelativePlacement =
                ifcDesign.buyEntity<IfcAxis2Placement3D>();
            IfcAxis2Placement3D placement =
                (IfcAxis2Placement3D)localPlacement.RelativePlacement;
            placement.Location = ifcDesign.buyEntity<IfcCartesianPoint>(
                new IfcCartesianPoint(pipeFlex.Location.ToArray()));
            placement.Axis = ifcDesign.buyEntity<IfcDirection>(
                new IfcDirection(pipeFlex.ZDir.ToArray()));
            placement.RefDirection =                       
                ifcDesign.buyEntity<IfcDirection>(
                new IfcDirection(pipeFlex.XDir.ToArray()));

            Pset_FlowSegmentPipeSegment pset_FlowSegmentPipeSegment = ifcDesign.buyRoot<Pset_FlowSegmentPipeSegment>();

            /////////////////////////////////////////
            double Length = 0;
            // Length is the sum of each base curve's length over its full parameter interval, with
            // 0.0 passed as the tolerance. Two segments of 2.0 and 3.5 give 5.5; with SegmentCount
            // 0 the loop is skipped and Length 0 is still written.
            for (int index = 0; index < pipeFlex.SegmentCount; index++)
            {
                Curve3d seg = pipeFlex.GetBaseCurve3d(index);
                Interval baseIntervall = seg.GetInterval();
                Length += seg.GetLength(baseIntervall.LowerBound, baseIntervall.UpperBound, 0.0);
            }

            pset_FlowSegmentPipeSegment.addProperty(
				Pset_FlowSegmentPipeSegment.Property.Length, Length);
            /////////////////////////////////////////

            IfcRelDefinesByProperties relDefinesByProperties = ifcDesign.buyRoot<IfcRelDefinesByProperties>();

            // This relation ties the length property set to this segment occurrence, not to its
            // type.
            relDefinesByProperties.RelatedObjects.Add(ifcFlowSegment);
            relDefinesByProperties.RelatingPropertyDefinition = pset_FlowSegmentPipeSegment;
            
            // A new type object is bought for every pipe, even when pipes share a style, and it is
            // named after the style with predefined type NOTKNOWN.
            IfcPipeSegmentType ifcPipeSegmentType = ifcDesign.buyRoot<IfcPipeSegmentType>();
            IfcRelDefinesByType relDefinesByType = 
				ifcDesign.buyRoot<IfcRelDefinesByType>();

            relDefinesByType.RelatingType = ifcPipeSegmentType;
            ifcPipeSegmentType.PredefinedType = IFCKernel.IFCEnum.IfcPipeSegmentTypeEnum.NOTKNOWN;
            ifcPipeSegmentType.Name = pipeFlexStyle.Name;

            relDefinesByType.RelatedObjects.Add(ifcFlowSegment);

            /////////////////////////////
            // Mapping the pipe segment style dictionary properties
            //
            Pset_PipeSegmentTypeCommon ifcPset = ifcDesign.buyRoot<Pset_PipeSegmentTypeCommon>();
            
            // Only connection members with a positive NodeId add diameters. Each such member calls
            // addProperty with the same two keys again.
            foreach (ConnectionComponentMember ccm in pipeFlex.ConnectionComponentMembers)
            {
                if (0 < ccm.NodeId)
                {
                    // Get the diameter
                    //
                    ProfileDefinition pd = (ProfileDefinition)m_tr.GetObject(
                    ccm.ProfileId, OpenMode.ForRead);

					ifcPset.addProperty(
						Pset_PipeSegmentTypeCommon.Property.DiameterNominal,
						pd.NominalWidth);

                    // The outer diameter is looked up in the data record by pipe-connector context
                    // and the member's node id. Only a Real field is used; otherwise the nominal
                    // width is reused. For node 1 with nominal width 50 and no Real field, both
                    // DiameterNominal and DiameterOuter become 50.
                    DataField df = drec.FindByContextAndIndex(
                        Context.kctxPipeConnnector, ccm.NodeId);

                    if (null != df && df.Type == CatalogDataType.Real)
                    {
						ifcPset.addProperty(
                            Pset_PipeSegmentTypeCommon.Property.DiameterOuter, 
                            df.ValueDouble);
                    }
                    else
                    {
                        // default to NominalWidth
                        //
						ifcPset.addProperty(
                            Pset_PipeSegmentTypeCommon.Property.DiameterOuter, 
                            pd.NominalWidth);
                    }

                    pipeFlex.GetObjectsAtConnectionComponent(ccm);
                }
            }

			// This set is attached to the type, so it describes the style rather than the single
			// segment.
			ifcPipeSegmentType.HasPropertySets.Add(ifcPset);
            /////////////////////////////

			/////////////////
            // Adding custom PropertySet
			//
			IfcProperty control_points_prop_value =
                    ifcDesign.buyEntity<IfcPropertyListValue>();    

			// ControlPoints is a flat list of X, Y and Z values, three IfcLengthMeasure entries
			// per point, so readers must regroup them in threes.
			control_points_prop_value.Name = "ControlPoints";

			// For spline-based segments the pipe's stored coordinates are copied as they are.
			if(pipeFlex.IsSegmentsSplineControlPoints)
			{   
				Point3dCollection pt_collection = pipeFlex.Coordinates;
				foreach(Point3d pt in pt_collection)
				{
					((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, pt.X));
					((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, pt.Y));
					((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, pt.Z));
				}
			}
			else
			{				
				// For line and arc segments, last_pt tracks the end reached so far, starting at
				// the pipe's start point. Each line adds its start point. Each arc adds its near
				// end and its midpoint. The final last_pt closes the list. A line A to B followed
				// by an arc B to C with midpoint M gives A, B, M, C.
				Point3d last_pt = pipeFlex.StartPoint;

				//Make a list with startingpoint for the polyline				
				foreach(Curve3d curve in pipeFlex.BaseCurves)
				{
					// The exact runtime type is compared, so any curve that is neither
					// LineSegment3d nor CircularArc3d adds no points and leaves last_pt unchanged.
					System.Type curveType = curve.GetType();

					if(curveType == typeof(LineSegment3d))
					{
						LineSegment3d lineSegment = (LineSegment3d)curve;
						((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, lineSegment.StartPoint.X));
						((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, lineSegment.StartPoint.Y));
						((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, lineSegment.StartPoint.Z));			
						
						// Moving last_pt to the line's end lets the next arc test which of its
						// ends joins the path.
						last_pt = lineSegment.EndPoint;
					}
					else if(curveType == typeof(CircularArc3d))
					{
						CircularArc3d circularArc = (CircularArc3d)curve;
                        Interval interval = circularArc.GetInterval();
						// The midpoint is taken at the middle of the arc's parameter interval,
						// which puts it halfway along the arc.
						Point3d newpt = circularArc.EvaluatePoint(interval.LowerBound + (interval.Length / 2));

                        // If the arc's start meets last_pt within the global point tolerance, the
                        // arc is walked start to end. Otherwise it is treated as reversed: its end
                        // point is added and the path continues from its start, without checking
                        // that the end actually meets last_pt.
                        if (circularArc.StartPoint.DistanceTo(last_pt) < Tolerance.Global.EqualPoint)
						{
							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, circularArc.StartPoint.X));
							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, circularArc.StartPoint.Y));
							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, circularArc.StartPoint.Z));

							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, newpt.X));
							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, newpt.Y));
							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, newpt.Z));
				
							last_pt = circularArc.EndPoint;
						}
						else
						{
							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, circularArc.EndPoint.X));
							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, circularArc.EndPoint.Y));
							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, circularArc.EndPoint.Z));

							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, newpt.X));
							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, newpt.Y));
							((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, newpt.Z));
				
							last_pt = circularArc.StartPoint;
						}
					}
				}

				//Adding the last point to the list.
				((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, last_pt.X));
				((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, last_pt.Y));
				((IfcPropertyListValue)control_points_prop_value).ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IfcLengthMeasure, last_pt.Z));	
			}
			
            // A second, custom property set holds values that have no place in the standard set.
            // It is linked to the occurrence through its own relation.
            IFCKernel.IfcPropertySet ifcPropertySet = ifcDesign.buyRoot<IFCKernel.IfcPropertySet>();

            ifcPropertySet.Name = "MEPFlexibleSegment";

            IFCKernel.IfcProperty layer_prop_value =
                ifcDesign.buyEntity<IfcPropertySingleValue>();
            // Layer is always written as an IfcLabel taken from the pipe's layer name.
            layer_prop_value.Name = "Layer";
            ((IfcPropertySingleValue)layer_prop_value).NominalValue =
                (new X(X.ValueType.IfcLabel, pipeFlex.Layer));

            ifcPropertySet.HasProperties.Add(layer_prop_value);
            
			// The line and arc branch always adds a final point, so the control points are left
			// out only when the spline branch found no coordinates.
			if(((IFCKernel.IfcPropertyListValue)control_points_prop_value).ListValues.Count > 0)
                ifcPropertySet.HasProperties.Add(control_points_prop_value);
                        
            IFCKernel.IfcRelDefinesByProperties relDefinesByProperties2 = 
                ifcDesign.buyRoot<IfcRelDefinesByProperties>();

            
			relDefinesByProperties2.RelatedObjects.Add(ifcFlowSegment);
            relDefinesByProperties2.RelatingPropertyDefinition = ifcPropertySet;
            /////////////////

            if (visualize)
            {
                // To check the validty of the plug-in visualize the product with a BRep---------
                VisualizeProductFromBody(ifcFlowSegment, pipeFlex.Body, "Body");
            }
            // Base curves are exported whether or not visualize is set; only the body BRep depends
            // on the flag.
            VisualizebaseCurves(ifcFlowSegment, pipeFlex);

            return ifcFlowSegment;
        }


        /// <summary>
        /// Builds an IfcFlowFitting for an offset duct fitting and returns it as object. Unlike the
        /// pipe, its placement comes from the fitting's GeoEcs matrix after applyTransformation.
        /// Its standard property set is attached to an IfcDuctFittingType with predefined type
        /// OFFSET.
        /// </summary>
        private static object processDuctFittingOffset(DuctFitting fitting, DataRecord drec, MEPIFCCommon.Data.DictionaryDataTable ifcPsetDef, Boolean visualize)
        {
            DuctFittingStyle ductFittingStyle = (DuctFittingStyle)m_tr.GetObject(
            fitting.StyleId, OpenMode.ForRead);

            IFCKernel.IfcFlowFitting ifcFlowFitting = ifcDesign.buyRoot<IfcFlowFitting>();

            m_current_spatial_structure.RelatedElements.Add(ifcFlowFitting);
            // The fitting's name is the string value of the ProgID field found in the data record.
            ifcFlowFitting.Name = drec.FindByContext(
                Context.kctxDuctFittingProgID).ValueString;

            // A local copy of the matrix is passed by ref so applyTransformation can adjust it.
            // Origin and axes must be read only after that call, or the placement ignores the
            // adjustment.
            Matrix3d fittingGeomMx = fitting.GeoEcs;
            applyTransformation(drec, ifcPsetDef, ref fittingGeomMx);

            ifcFlowFitting.ObjectPlacement = 
                ifcDesign.buyEntity<IFCKernel.IfcLocalPlacement>();
            ((IfcLocalPlacement)(ifcFlowFitting.ObjectPlacement)).PlacementRelTo =
                m_current_spatial_structure.RelatingStructure.ObjectPlacement;
            IfcLocalPlacement localPlacement = 
                (IfcLocalPlacement)(ifcFlowFitting.ObjectPlacement);
            localPlacement.RelativePlacement =
                ifcDesign.buyEntity<IfcAxis2Placement3D>();
            IfcAxis2Placement3D placement =
                (IfcAxis2Placement3D)localPlacement.RelativePlacement;
            // Location, Axis and RefDirection come from the matrix's origin, Z axis and X axis,
            // the same roles the pipe gives to Location, ZDir and XDir.
            placement.Location = ifcDesign.buyEntity<IfcCartesianPoint>(
                new IfcCartesianPoint(fittingGeomMx.CoordinateSystem3d.Origin.ToArray()));
            placement.Axis = ifcDesign.buyEntity<IfcDirection>(
                new IfcDirection(fittingGeomMx.CoordinateSystem3d.Zaxis.ToArray()));
            placement.RefDirection =                       
                ifcDesign.buyEntity<IfcDirection>(
                new IfcDirection(fittingGeomMx.CoordinateSystem3d.Xaxis.ToArray()));

            // As with pipes, a new type object is bought per fitting and named after its style.
            IfcDuctFittingType ifcDuctFittingType = ifcDesign.buyRoot<IfcDuctFittingType>();
            ifcDuctFittingType.Name = ductFittingStyle.Name;											
            //
            // Mapping Duct Fitting Type :: PredefinedType
            //-----------
            // Enum
            //-----------
            // OFFSET
            ifcDuctFittingType.PredefinedType = IFCKernel.IFCEnum.IfcDuctFittingTypeEnum.OFFSET;

            Pset_DuctFittingTypeCommon psetCommon = ifcDesign.buyRoot<Pset_DuctFittingTypeCommon>();

            // Each connection member with a positive NodeId reads its profile and writes nominal
            // width and nominal height again under the same two keys.
            foreach (ConnectionComponentMember ccm in fitting.ConnectionComponentMembers)
            {
                if (0 < ccm.NodeId)
                {
                    // Get the width and height
                    //
                    ProfileDefinition pd = (ProfileDefinition)m_tr.GetObject(
                        ccm.ProfileId, OpenMode.ForRead);

                    psetCommon.addProperty(
                        Pset_DuctFittingTypeCommon.Property.NominalDiameterOrWidth,
                        pd.NominalWidth);

                    psetCommon.addProperty(
                        Pset_DuctFittingTypeCommon.Property.NominalHeight,
                        pd.NominalHeight);

                    fitting.GetObjectsAtConnectionComponent(ccm);
                }
            }

            // Reference holds the part number string taken from the data record's field list.
            psetCommon.addProperty(
                Pset_DuctFittingTypeCommon.Property.Reference, 
                drec.DataFields.FindByContext(
                Context.kctxDuctFittingPartNumber).ValueString);

            ifcDuctFittingType.HasPropertySets.Add(psetCommon);

            IFCKernel.IfcRelDefinesByType relDefinesByType = 
                ifcDesign.buyRoot<IfcRelDefinesByType>();

            relDefinesByType.RelatingType = ifcDuctFittingType;
            // The type relation links the type, and through it the common property set, to this
            // fitting.
            relDefinesByType.RelatedObjects.Add(ifcFlowFitting);

            // Custom properties defined in ifcPsetDef are added from the data record directly onto
            // the fitting occurrence.
            addCustomIfcPropertySet(ifcPsetDef, drec, ifcFlowFitting);

            if (visualize)
            {
                // To check the validty of the plug-in visualize the product with a BRep---------
                VisualizeProductFromBody(ifcFlowFitting, fitting.Body, "Body");
            }
            // As in processPipe, base curves are exported whatever the visualize flag says.
            VisualizebaseCurves(ifcFlowFitting, fitting);

            return ifcFlowFitting;
        }

        /// <summary>
        /// Builds an endcap duct fitting the same way as processDuctFittingOffset: same naming,
        /// transformed placement, width, height and reference properties, and custom set. It
        /// differs only in the predefined type it gives the IfcDuctFittingType.
        /// </summary>
        private static object processDuctFittingEndcap(DuctFitting fitting, DataRecord drec, MEPIFCCommon.Data.DictionaryDataTable ifcPsetDef, Boolean visualize)
        {
            DuctFittingStyle ductFittingStyle = (DuctFittingStyle)m_tr.GetObject(
            fitting.StyleId, OpenMode.ForRead);

            IFCKernel.IfcFlowFitting ifcFlowFitting = ifcDesign.buyRoot<IfcFlowFitting>();

            m_current_spatial_structure.RelatedElements.Add(ifcFlowFitting);
            ifcFlowFitting.Name = drec.FindByContext(
                Context.kctxDuctFittingProgID).ValueString;

            Matrix3d fittingGeomMx = fitting.GeoEcs;
            // The transformation is applied before the placement is read, in the same order as for
            // offsets.
            applyTransformation(drec, ifcPsetDef, ref fittingGeomMx);

            ifcFlowFitting.ObjectPlacement = 
                ifcDesign.buyEntity<IFCKernel.IfcLocalPlacement>();
            ((IfcLocalPlacement)(ifcFlowFitting.ObjectPlacement)).PlacementRelTo =
                m_current_spatial_structure.RelatingStructure.ObjectPlacement;
            IfcLocalPlacement localPlacement = 
                (IfcLocalPlacement)(ifcFlowFitting.ObjectPlacement);
            localPlacement.RelativePlacement =
                ifcDesign.buyEntity<IfcAxis2Placement3D>();
            IfcAxis2Placement3D placement =
                (IfcAxis2Placement3D)localPlacement.RelativePlacement;
            placement.Location = ifcDesign.buyEntity<IfcCartesianPoint>(
                new IfcCartesianPoint(fittingGeomMx.CoordinateSystem3d.Origin.ToArray()));
            placement.Axis = ifcDesign.buyEntity<IfcDirection>(
                new IfcDirection(fittingGeomMx.CoordinateSystem3d.Zaxis.ToArray()));
            placement.RefDirection =                       
                ifcDesign.buyEntity<IfcDirection>(
                new IfcDirection(fittingGeomMx.CoordinateSystem3d.Xaxis.ToArray()));

            IfcDuctFittingType ifcDuctFittingType = ifcDesign.buyRoot<IfcDuctFittingType>();
            ifcDuctFittingType.Name = ductFittingStyle.Name;
            // USERDEFINED is paired with the ElementType string, which gives a name to the kind of
            // fitting that the enum value itself leaves open.
            ifcDuctFittingType.PredefinedType = IFCKernel.IFCEnum.IfcDuctFittingTypeEnum.USERDEFINED;
            ifcDuctFittingType.ElementType = "USERDEFINED";								
            //
            // Mapping Duct Fitting Type :: PredefinedType
            //-----------            
            Pset_DuctFittingTypeCommon psetCommon = ifcDesign.buyRoot<Pset_DuctFittingTypeCommon>();

            foreach (ConnectionComponentMember ccm in fitting.ConnectionComponentMembers)
            {
                // Width and height come from each connector with a positive NodeId, just as for
                // offsets.
                if (0 < ccm.NodeId)
                {
                    // Get the width and height
                    //
                    ProfileDefinition pd = (ProfileDefinition)m_tr.GetObject(
                        ccm.ProfileId, OpenMode.ForRead);

                    psetCommon.addProperty(
                        Pset_DuctFittingTypeCommon.Property.NominalDiameterOrWidth,
                        pd.NominalWidth);

                    psetCommon.addProperty(
                        Pset_DuctFittingTypeCommon.Property.NominalHeight,
                        pd.NominalHeight);

                    fitting.GetObjectsAtConnectionComponent(ccm);
                }
            }

            psetCommon.addProperty(
                Pset_DuctFittingTypeCommon.Property.Reference,
                drec.DataFields.FindByContext(
                Context.kctxDuctFittingPartNumber).ValueString);

            ifcDuctFittingType.HasPropertySets.Add(psetCommon);

            IFCKernel.IfcRelDefinesByType relDefinesByType = 
                ifcDesign.buyRoot<IfcRelDefinesByType>();

            relDefinesByType.RelatingType = ifcDuctFittingType;
            relDefinesByType.RelatedObjects.Add(ifcFlowFitting);
			
			// Custom properties are added to the occurrence after the type link, as in the offset
			// method.
			addCustomIfcPropertySet(ifcPsetDef, drec, ifcFlowFitting);

            if (visualize)
            {
                // To check the validty of the plug-in visualize the product with a BRep---------
                VisualizeProductFromBody(ifcFlowFitting, fitting.Body, "Body");
            }
            // Base curves are exported in every case; only the body BRep depends on visualize.
            VisualizebaseCurves(ifcFlowFitting, fitting);

            return ifcFlowFitting;
        }

    }
}
