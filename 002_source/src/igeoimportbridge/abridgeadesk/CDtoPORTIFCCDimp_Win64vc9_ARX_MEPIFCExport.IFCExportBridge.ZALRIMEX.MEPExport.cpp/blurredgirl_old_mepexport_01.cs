/*
 * Converts one flexible duct from the drawing into an IFC flow segment, with its local placement,
 * total length, a flexible duct-segment type and a property set of layer and control-point data.
 * Every IFC object comes from ifcDesign through buyRoot or buyEntity, and drawing objects are
 * opened read-only through the shared m_tr transaction. The segment is added to
 * m_current_spatial_structure and placed relative to that structure's placement, so the caller
 * must set that structure up first. Geometry is attached at the end, and the finished segment is
 * returned to the caller.
 */
using System;
using System.Linq;

namespace IFCBridge.ZALRIMEX.MEP
{
    public sealed partial class MEPExportBridge : ExportBridge
    {
        /// <summary>
        /// Returns the new IfcFlowSegment typed as object; visualize only controls whether the
        /// solid body is attached, since base curves are always attached.
        /// </summary>
        private static object processDuct(Autodesk.Aec.Building.Hvac.DatabaseServices.DuctFlex ductFlex, bool visualize)
        {

            // The style is opened only to copy its Name onto the duct-segment type further down.
            var ductFlexStyle = (Autodesk.Aec.Building.Hvac.DatabaseServices.DuctFlexStyle)m_tr.GetObject(ductFlex.StyleId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
            var ductFlexSegment = ifcDesign.buyRoot<IFCKernel.IfcFlowSegment>();
            // Containment comes before placement because the placement below reads
            // RelatingStructure.ObjectPlacement from this same spatial structure.
            m_current_spatial_structure.RelatedElements.Add(ductFlexSegment);

            // begin: Placement
            ductFlexSegment.ObjectPlacement = ifcDesign.buyEntity<IFCKernel.IfcLocalPlacement>();
            var ductFlexSegmentPlacement = (IFCKernel.IfcLocalPlacement)ductFlexSegment.ObjectPlacement;
            // Chaining to the containing structure's placement means the duct's location and axes
            // are expressed in that structure's frame.
            ductFlexSegmentPlacement.PlacementRelTo = m_current_spatial_structure.RelatingStructure.ObjectPlacement;

            ductFlexSegmentPlacement.RelativePlacement = ifcDesign.buyEntity<IFCKernel.IfcAxis2Placement3D>();
            var ductFlexSegmentPlacementRelativePlacement = (IFCKernel.IfcAxis2Placement3D)ductFlexSegmentPlacement.RelativePlacement;
            // Location, ZDir and XDir are copied as arrays; the IFC axis placement then derives
            // the third axis from Axis and RefDirection.
            ductFlexSegmentPlacementRelativePlacement.Location = ifcDesign.buyEntity<IFCKernel.IfcCartesianPoint>(  new IFCKernel.IfcCartesianPoint(ductFlex.Location.ToArray()) );
            ductFlexSegmentPlacementRelativePlacement.Axis = ifcDesign.buyEntity<IFCKernel.IfcDirection>(  new IFCKernel.IfcDirection(ductFlex.ZDir.ToArray()) );
            ductFlexSegmentPlacementRelativePlacement.RefDirection = ifcDesign.buyEntity<IFCKernel.IfcDirection>( new IFCKernel.IfcDirection(ductFlex.XDir.ToArray()) );
            // end: Placement

            var pset_FlowSegmentDuctSegment = ifcDesign.buyRoot<IFCKernel.Pset_FlowSegmentDuctSegment>();
            // Length is the sum of the lengths of all SegmentCount base curves, each measured over
            // its full parameter interval, so a line of 2 and an arc of 3.14 give 5.14; with no
            // segments it stays 0.
            double totalLength = 0;
            for (int i=0; i<ductFlex.SegmentCount; ++i)
            {
                var baseCurve = ductFlex.GetBaseCurve3d(i);
                var baseCurveInterval = baseCurve.GetInterval();
                // The third argument is the tolerance passed to the curve length computation.
                totalLength += baseCurve.GetLength(baseCurveInterval.LowerBound, baseCurveInterval.UpperBound, 0);
            }
            pset_FlowSegmentDuctSegment.addProperty(IFCKernel.Pset_FlowSegmentDuctSegment.Property.Length, totalLength);
            // Relationship between product and IfcPropertySet (Pset_FlowSegmentDuctSegment)
            var pset_FlowSegmentDuctSegmentRelDefinesByProperties = ifcDesign.buyRoot<IFCKernel.IfcRelDefinesByProperties>();
            // The length property set reaches the segment only through this relationship object,
            // not through a direct reference.
            pset_FlowSegmentDuctSegmentRelDefinesByProperties.RelatedObjects.Add(ductFlexSegment);
            pset_FlowSegmentDuctSegmentRelDefinesByProperties.RelatingPropertyDefinition = pset_FlowSegmentDuctSegment;
            // Relationship between product and IfcProductType (IfcDuctSegmentType)
            var ifcDuctSegmentType = ifcDesign.buyRoot<IFCKernel.IfcDuctSegmentType>();
            // A new type object is created for each duct, rather than being shared between ducts
            // of the same style.
            var ductSegmentTypeRelDefinesByType = ifcDesign.buyRoot<IFCKernel.IfcRelDefinesByType>();
            ductSegmentTypeRelDefinesByType.RelatingType = ifcDuctSegmentType;
            ductSegmentTypeRelDefinesByType.RelatedObjects.Add(ductFlexSegment);
            ifcDuctSegmentType.PredefinedType = IFCKernel.IFCEnum.IfcDuctSegmentTypeEnum.FLEXIBLESEGMENT;
            ifcDuctSegmentType.Name = ductFlexStyle.Name;
            var pset_DuctSegmentTypeCommon = ifcDesign.buyRoot<IFCKernel.Pset_DuctSegmentTypeCommon>();
            // The shape is always written as Flat_Oval, whatever the profile of the duct is.
            pset_DuctSegmentTypeCommon.addProperty(IFCKernel.Pset_DuctSegmentTypeCommon.Property.Shape, IFCKernel.Pset_DuctSegmentTypeCommon.Shape.Flat_Oval);
            var connectionComponentMembers = ductFlex.ConnectionComponentMembers;
            foreach (Autodesk.Aec.Building.DatabaseServices.ConnectionComponentMember connectionComponentMember in connectionComponentMembers)
            {
                var foundObjects = ductFlex.GetObjectsAtConnectionComponent(connectionComponentMember);
                // Members with a NodeId of zero or less are skipped, so they add no nominal sizes.
                if (connectionComponentMember.NodeId <= 0)
                {
                    continue;
                }
                // Width and height are added once for each member that passes the check, so a duct
                // with two such members calls addProperty twice with the same keys.
                var profileDefinition = (Autodesk.Aec.Building.DatabaseServices.ProfileDefinition)m_tr.GetObject(connectionComponentMember.ProfileId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                pset_DuctSegmentTypeCommon.addProperty(IFCKernel.Pset_DuctSegmentTypeCommon.Property.NominalWidth, profileDefinition.NominalWidth);
                pset_DuctSegmentTypeCommon.addProperty(IFCKernel.Pset_DuctSegmentTypeCommon.Property.NominalHeight, profileDefinition.NominalHeight);
            }
            // Unlike the length set, this set is attached to the type rather than to the segment
            // itself.
            ifcDuctSegmentType.HasPropertySets.Add(pset_DuctSegmentTypeCommon); // Relationship between product type and IfcPropertySet (Pset_DuctSegmentTypeCommon)
            // begin: Exposure of Spline control points
            {
                // Points are flattened into one list of reals, three per point in X, Y, Z order.
                var ultimateControlpointsValue = ifcDesign.buyEntity<IFCKernel.IfcPropertyListValue>();
                ultimateControlpointsValue.Name = "ControlPoints";
                if (ductFlex.IsSegmentsSplineControlPoints)
                {
                    // For spline ducts the stored coordinates are exported as they are.
                    foreach (Autodesk.AutoCAD.Geometry.Point3d cp in ductFlex.Coordinates)
                    {
                        ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, cp.X));
                        ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, cp.Y));
                        ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, cp.Z));
                    }
                }
                else
                {
                    // Otherwise the path is rebuilt from the base curves, and
                    // previousCurveEndPoint tracks where the path has reached so that each arc's
                    // direction can be found.
                    var previousCurveEndPoint = ductFlex.StartPoint;
                    foreach (Autodesk.AutoCAD.Geometry.Curve3d baseCurve in ductFlex.BaseCurves)
                    {
                        var baseCurveType = baseCurve.GetType();
                        // The type test is exact, so only LineSegment3d and CircularArc3d add
                        // points; any other curve type is passed over without moving
                        // previousCurveEndPoint.
                        if (baseCurveType == typeof(Autodesk.AutoCAD.Geometry.LineSegment3d))
                        {
                            var lineSegment = (Autodesk.AutoCAD.Geometry.LineSegment3d)baseCurve;
                            ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, lineSegment.StartPoint.X));
                            ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, lineSegment.StartPoint.Y));
                            ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, lineSegment.StartPoint.Z));
                            // A line adds only its start; its end is added by the next curve or by
                            // the closing point after the loop.
                            previousCurveEndPoint = lineSegment.EndPoint;
                        }
                        else if (baseCurveType == typeof(Autodesk.AutoCAD.Geometry.CircularArc3d))
                        {
                            var arc = (Autodesk.AutoCAD.Geometry.CircularArc3d)baseCurve;
                            var arcInterval = arc.GetInterval();
                            // The middle point is found at half of the arc's parameter interval,
                            // which gives three points that fix the circle.
                            var arcMiddlePoint = arc.EvaluatePoint(arcInterval.LowerBound + (arcInterval.Length / 2));
                            // If the arc starts where the path has reached, it is written start
                            // then middle; otherwise it is treated as reversed and written end
                            // then middle, and its start becomes the new path end.
                            if (arc.StartPoint.DistanceTo(previousCurveEndPoint) < Autodesk.AutoCAD.Geometry.Tolerance.Global.EqualPoint)
                            {
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arc.StartPoint.X));
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arc.StartPoint.Y));
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arc.StartPoint.Z));
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arcMiddlePoint.X));
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arcMiddlePoint.Y));
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arcMiddlePoint.Z));
                                previousCurveEndPoint = arc.EndPoint;
                            }
                            else
                            {
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arc.EndPoint.X));
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arc.EndPoint.Y));
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arc.EndPoint.Z));
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arcMiddlePoint.X));
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arcMiddlePoint.Y));
                                ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, arcMiddlePoint.Z));
                                previousCurveEndPoint = arc.StartPoint;
                            }
                        }
                    }
                    // The closing point finishes the path. Line A to B followed by an arc from B
                    // through M to C gives A, B, M, C, which is 12 reals; with no base curves only
                    // StartPoint is written.
                    ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, previousCurveEndPoint.X));
                    ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, previousCurveEndPoint.Y));
                    ultimateControlpointsValue.ListValues.Add(new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCREAL, previousCurveEndPoint.Z));
                }
                // This extra property set always carries the layer and carries the control points
                // only when any exist.
                var extraPropertiesSet = ifcDesign.buyRoot<IFCKernel.IfcPropertySet>();
                extraPropertiesSet.Name = "MEPFlexibleSegment";
                // begin: Layer
                {
                    var layerValue = ifcDesign.buyEntity<IFCKernel.IfcPropertySingleValue>();
                    layerValue.Name = "Layer";
                    layerValue.NominalValue = new IFCKernel.IfcValue(IFCKernel.IfcValue.ValueType.IFCTEXT, ductFlex.Layer);
                    extraPropertiesSet.HasProperties.Add(layerValue);
                }
                // end: Layer
                if (ultimateControlpointsValue.ListValues.Count > 0)
                {
                    extraPropertiesSet.HasProperties.Add(ultimateControlpointsValue);
                }
                // Relationship between product and IfcPropertySet (Extra)
                {
                    // A second properties relationship ties the extra set to the same segment,
                    // separate from the one for the length set.
                    var extraPropertiesSetRelDefinesByProperties = ifcDesign.buyRoot<IFCKernel.IfcRelDefinesByProperties>();
                    extraPropertiesSetRelDefinesByProperties.RelatedObjects.Add(ductFlexSegment);
                    extraPropertiesSetRelDefinesByProperties.RelatingPropertyDefinition = extraPropertiesSet;
                }
                // end: Exposure of Spline control points
                if (visualize)
                {
                    // The body representation is labelled "Body" and added only on request.
                    VisualizeProductFromBody(ductFlexSegment, ductFlex.Body, "Body");
                }
                // Base curves are attached whether or not visualize is set, so even a call without
                // the body still gives the segment its path geometry.
                VisualizebaseCurves(ductFlexSegment, ductFlex);

            }

            // The segment is already contained and related to its sets and type, so the caller
            // gets a fully linked product.
            return ductFlexSegment;
        }
    }
}
