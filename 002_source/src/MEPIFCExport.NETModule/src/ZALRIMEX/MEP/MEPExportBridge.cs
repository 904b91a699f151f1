/*
 * Converts AutoCAD MEP pipes from a drawing database into IFC entities. The static fields hold the
 * open transaction, the target IFC design and the current spatial container, and processPipe reads
 * all three, so they must be set before it runs. processPipe creates an IfcFlowSegment placed
 * relative to that container, attaches property sets and a pipe segment type, then calls the
 * visualize helpers. Those helpers add faceted brep and curve representations whose points are
 * mapped into the product's local frame through the inverse of its resolved placement.
 */
using System;

using System.Runtime.InteropServices;

using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;

using ADN = Autodesk.AutoCAD.DatabaseServices;
using ADG = Autodesk.AutoCAD.Geometry;
using ADAEC = Autodesk.Aec;

using IFCKernel;
using IFCEnum = IFCKernel.IFCEnum;

using MEPIFCCommon;
using MEPIFCCommon.Data;
using MEPIFCIntegration;
using IFCBridge.ZALRIMEX;

namespace IFCBridge.ZALRIMEX.MEP
{
	public sealed partial class MEPExportBridge : ExportBridge
	{
		#region variables
		private static MEPExportOptions m_Options;
		// the database with all the AEC objects we want to export
		private static ADN.Database m_db;
		// the database transaction manager
		private static ADN.TransactionManager m_trman;
		// the actual database transaction
		private static ADN.Transaction m_tr;
		private static ADAEC.ApplicationServices.DrawingSetupVariables m_aec_dwg_vars;
		private static ObjectIdQueue m_mep_objects_to_write;
		private static ObjectIdQueue m_mep_objects_written;

		/// <summary>
		/// processPipe adds each new segment to this relation's RelatedElements and places it
		/// relative to its RelatingStructure, so it must point at the target container before any
		/// pipe is processed.
		/// </summary>
		private static IfcRelContainedInSpatialStructure m_current_spatial_structure;
		/// <summary>
		/// Target model in which processPipe creates every root and entity through buyRoot and
		/// buyEntity.
		/// </summary>
		private static IfcDesign ifcDesign;
		private static IFCDictionaryDataSet ifcDictionary;
		private static ExceptionListener m_exception_listener;
		#endregion
		#region winApi imports
		/// <summary>
		/// Win32 message functions, declared in ANSI and Unicode pairs; IsWindowUnicode reports
		/// which form a window uses, so the matching GetMessage and DispatchMessage variant can be
		/// chosen.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern bool PeekMessage([In, Out] ref MSG msg, HandleRef hwnd, int msgMin, int msgMax, int remove);

		[DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
		private static extern bool IsWindowUnicode(HandleRef hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern bool GetMessageW([In, Out] ref MSG msg, HandleRef hWnd, int uMsgFilterMin, int uMsgFilterMax);

		[DllImport("user32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern bool GetMessageA([In, Out] ref MSG msg, HandleRef hWnd, int uMsgFilterMin, int uMsgFilterMax);
		
		[DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
		private static extern bool TranslateMessage([In, Out] ref MSG msg);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern IntPtr DispatchMessageW([In] ref MSG msg);

		[DllImport("user32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern IntPtr DispatchMessageA([In] ref MSG msg);
		#endregion

		// <summary>
		// Create a new geometry for a specific IfcProduct according to a specific Zalrimex.Aec.Modeler.Body
		// </summary>
		// <param name="product">The IfcProduct we want to create a Brep for</param>
		// <param name="b">The body that represents the geometry of that product</param>
		// <param name="identifier">The representation identifier for the brep geometry element</param>
		//
		public static void VisualizeProductFromBody(IfcProduct product, Autodesk.Aec.Modeler.Body b, string identifier)
		{
			// A null body or one without faces returns before any entity is created, so the
			// product gets no empty representation.
			if (b.IsNull) {
				return;
			}
			
			if (b.Faces.Count == 0) {
				return;
			}
			
			// Uses the project's first representation context and the entry at index 7 of
			// RepresentationTypeEnumString.
			IfcShapeRepresentation ifcrep = product.Design.buyEntity<IfcShapeRepresentation>();
			ifcrep.ContextOfItems = product.Design.Project.RepresentationContexts[0];
			ifcrep.RepresentationIdentifier = identifier;
			ifcrep.RepresentationType = IfcShapeRepresentation.RepresentationTypeEnumString[7];
			product.Representation.Representations.Add(ifcrep);
			
			// One faceted brep whose single closed shell collects every exported face.
			IfcFacetedBrep ifcbrep = product.Design.buyEntity<IfcFacetedBrep>();
			ifcrep.Items.Add(ifcbrep);
			IfcClosedShell shell = product.Design.buyEntity<IfcClosedShell>();
			ifcbrep.Outer = shell;

			// Body points are in drawing coordinates; multiplying by the inverse of the product's
			// placement matrix makes them relative to that placement, so the placement offset is
			// not applied twice. The cast requires ObjectPlacement to already be an
			// IfcLocalPlacement.
			ADG.Matrix3d mx = ZALRIMEXBridgeUtilities.resolveTransformation((IfcLocalPlacement)product.ObjectPlacement);
			ADG.Matrix3d inverse = mx.Inverse();

			// A face with fewer than three edges cannot bound a polygon and is skipped.
			foreach (Autodesk.Aec.Modeler.Face f in b.Faces) {
				if (f.Edges.Count < 3)
					continue;
				IfcFace nface = product.Design.buyEntity<IfcFace>();
				shell.CfsFaces.Add(nface);
				IfcFaceOuterBound oBound = product.Design.buyEntity<IfcFaceOuterBound>();
				nface.Bounds.Add(oBound);
				oBound.Orientation = true;
				IfcPolyLoop pLoop = product.Design.buyEntity<IfcPolyLoop>();
				oBound.Bound = pLoop;

				// Each edge contributes one vertex, its Point, in enumeration order, so a face
				// with three edges becomes a three-point loop.
				foreach (Autodesk.Aec.Modeler.Edge e in f.Edges) {
					pLoop.Polygon.Add(product.Design.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(e.Point.TransformBy(inverse).ToArray())));
				}
			}
		}

		// <summary>
		// Create a new geometry for a specific IfcProduct according to an array of Zalrimex.Aec.Modeler.Body objects
		// </summary>
		// <param name="product">The IfcProduct we want to create a Brep for</param>
		// <param name="bodies">The bodies that represent the geometry of that product</param>
		// <param name="identifier">The representation identifier for the brep geometry element</param>
		//
		public static void VisualizeProductFromBodies(IfcProduct product, ADAEC.Modeler.Body[] bodies, string identifier)
		{
			// Unlike the single-body version there is no null or empty check, and all faces of all
			// bodies merge into one shell; an empty array still adds a representation with an
			// empty shell.
			IfcShapeRepresentation ifcrep = product.Design.buyEntity<IfcShapeRepresentation>();
			ifcrep.ContextOfItems = product.Design.Project.RepresentationContexts[0];
			ifcrep.RepresentationIdentifier = identifier;
			ifcrep.RepresentationType = IfcShapeRepresentation.RepresentationTypeEnumString[7];
			product.Representation.Representations.Add(ifcrep);
			IfcFacetedBrep ifcbrep = product.Design.buyEntity<IfcFacetedBrep>();
			ifcrep.Items.Add(ifcbrep);
			IfcClosedShell shell = product.Design.buyEntity<IfcClosedShell>();
			ifcbrep.Outer = shell;

			ADG.Matrix3d mx = ZALRIMEXBridgeUtilities.resolveTransformation((IfcLocalPlacement)product.ObjectPlacement);
			ADG.Matrix3d inverse = mx.Inverse();

			foreach (ADAEC.Modeler.Body bd in bodies) {
				foreach (Autodesk.Aec.Modeler.Face f in bd.Faces) {
					if (f.Edges.Count < 3)
						continue;
					IfcFace nface = product.Design.buyEntity<IfcFace>();
					shell.CfsFaces.Add(nface);
					IfcFaceOuterBound oBound = product.Design.buyEntity<IfcFaceOuterBound>();
					nface.Bounds.Add(oBound);
					oBound.Orientation = true;
					IfcPolyLoop pLoop = product.Design.buyEntity<IfcPolyLoop>();
					oBound.Bound = pLoop;

					foreach (Autodesk.Aec.Modeler.Edge e in f.Edges) {
						pLoop.Polygon.Add(product.Design.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(e.Point.TransformBy(inverse).ToArray())));
					}
				}
			}
		}

		// <summary>
		// Create a curve representation for a specific IfcProduct from the base curves of a member
		// </summary>
		// <param name="product">The IfcProduct we want to create the curves for</param>
		// <param name="m">The member whose base curves are exported</param>
		//
		public static void VisualizebaseCurves(IfcProduct product, Autodesk.Aec.Building.DatabaseServices.Member m)
		{
			// Without base curves no representation is added at all.
			if (null == m.BaseCurves) {
				return;
			}

			IfcShapeRepresentation ifcrep = product.Design.buyEntity<IfcShapeRepresentation>();
			ifcrep.ContextOfItems = product.Design.Project.RepresentationContexts[0];
			ifcrep.RepresentationIdentifier = "BaseCurves";
			ifcrep.RepresentationType = IfcShapeRepresentation.RepresentationTypeEnumString[2];
			product.Representation.Representations.Add(ifcrep);

			ADG.Matrix3d mx = ZALRIMEXBridgeUtilities.resolveTransformation((IfcLocalPlacement)product.ObjectPlacement);
			ADG.Matrix3d inv = mx.Inverse();

			// Types are compared exactly, so only LineSegment3d and CircularArc3d instances are
			// exported and any other curve type is skipped without notice.
			foreach (ADG.Curve3d crv in m.BaseCurves) {
				Type tp = crv.GetType();
				
				if (tp == typeof(ADG.LineSegment3d)) {
					ADG.LineSegment3d lSeg = (ADG.LineSegment3d)crv;
					// The line is stored as its start point plus a vector whose magnitude is the
					// segment length; for example, a segment from (0,0,0) to (3,4,0) gives
					// magnitude 5.
					IfcLine iLine = product.Design.buyEntity<IfcLine>();
					iLine.Pnt = product.Design.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(lSeg.StartPoint.TransformBy(inv).ToArray()));
					iLine.Dir = product.Design.buyEntity<IfcVector>();
					// Direction vectors pass through the same inverse matrix, which applies its
					// rotation and scale but no translation to a vector.
					iLine.Dir.Orientation = product.Design.buyEntity<IfcDirection>(new IfcDirection(lSeg.Direction.TransformBy(inv).ToArray()));
					iLine.Dir.Magnitude = lSeg.Length;
					ifcrep.Items.Add(iLine);
				} else if (tp == typeof(ADG.CircularArc3d)) {
					ADG.CircularArc3d cArc = (ADG.CircularArc3d)crv;
					IfcCircle iCircle = product.Design.buyEntity<IfcCircle>();
					iCircle.Radius = cArc.Radius;

					// The circle's placement uses the arc centre as origin, the arc normal as axis
					// and its reference vector as x direction, all in the product's local frame.
					iCircle.Position = product.Design.buyEntity<IfcAxis2Placement3D>();
					IfcAxis2Placement3D pl = (IfcAxis2Placement3D)iCircle.Position;
					pl.Location = product.Design.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(cArc.Center.TransformBy(inv).ToArray()));
					pl.Axis = product.Design.buyEntity<IfcDirection>(new IfcDirection(cArc.Normal.TransformBy(inv).ToArray()));
					pl.RefDirection = product.Design.buyEntity<IfcDirection>(new IfcDirection(cArc.ReferenceVector.TransformBy(inv).ToArray()));

					// A parameter interval shorter than 2π is a partial arc and becomes a trimmed
					// curve; a full turn is exported as the bare circle. For example, an arc
					// spanning 0 to π/2 has interval length about 1.571, below 6.283, so it is
					// trimmed.
					if (cArc.GetInterval().Length < (2 * Math.PI)) {
						IfcTrimmedCurve iTrimmedCrv = product.Design.buyEntity<IfcTrimmedCurve>();
						iTrimmedCrv.BasisCurve = iCircle;
						// Each trim carries both the angle and the matching point; PARAMETER marks
						// the angle as the value readers should prefer.
						iTrimmedCrv.MasterRepresentation = IFCEnum.IfcTrimmingPreferenceEnum.PARAMETER;
						iTrimmedCrv.SenseAgreement = true;
						iTrimmedCrv.Trim1.Add(new IfcTrimmingSelect(cArc.StartAngle));
						iTrimmedCrv.Trim1.Add(new IfcTrimmingSelect(product.Design.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(cArc.StartPoint.TransformBy(inv).ToArray()))));
						iTrimmedCrv.Trim2.Add(new IfcTrimmingSelect(cArc.EndAngle));
						iTrimmedCrv.Trim2.Add(new IfcTrimmingSelect(product.Design.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(cArc.EndPoint.TransformBy(inv).ToArray()))));
						ifcrep.Items.Add(iTrimmedCrv);
					} else {
						ifcrep.Items.Add(iCircle);
					}
				}
			}
		}

		private static object processPipe(ADAEC.Building.Piping.DatabaseServices.Pipe pipe, ADAEC.Building.ApplicationServices.DataRecord drec, bool visualize)
		{
			// Pipes shorter than 0.001 drawing units produce no IFC entities and return null,
			// which callers must handle.
			if (pipe.Length < 0.001) {
				return null;
			}

			// Style and profile are opened read-only through m_tr, which must be an active
			// transaction on the pipe's database.
			ADAEC.Building.Piping.DatabaseServices.PipeStyle pSt = (ADAEC.Building.Piping.DatabaseServices.PipeStyle)(m_tr.GetObject(pipe.StyleId, ADN.OpenMode.ForRead));
			ADAEC.Building.DatabaseServices.ProfileDefinition pPr = (ADAEC.Building.DatabaseServices.ProfileDefinition)(m_tr.GetObject(pSt.ProfileId, ADN.OpenMode.ForRead));

			IfcFlowSegment ifcFlowSegment = ifcDesign.buyRoot<IfcFlowSegment>();
			m_current_spatial_structure.RelatedElements.Add(ifcFlowSegment);

			ifcFlowSegment.ObjectPlacement = ifcDesign.buyEntity<IfcLocalPlacement>();
			IfcLocalPlacement lp = (IfcLocalPlacement)ifcFlowSegment.ObjectPlacement;
			// The segment's frame is expressed relative to the container's placement, taking
			// location from the pipe, the Z axis from ZDir and the reference direction from XDir.
			lp.PlacementRelTo = m_current_spatial_structure.RelatingStructure.ObjectPlacement;
			lp.RelativePlacement = ifcDesign.buyEntity<IfcAxis2Placement3D>();
			IfcAxis2Placement3D lrp = (IfcAxis2Placement3D)lp.RelativePlacement;
			lrp.Location = ifcDesign.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(pipe.Location.ToArray()));
			lrp.Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(pipe.ZDir.ToArray()));
			lrp.RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(pipe.XDir.ToArray()));

			// The pipe's length goes into a property set tied to the occurrence by its own
			// relation.
			Pset_FlowSegmentPipeSegment flowSegmentProps = ifcDesign.buyRoot<Pset_FlowSegmentPipeSegment>();
			flowSegmentProps.addProperty(Pset_FlowSegmentPipeSegment.Property.Length, pipe.Length);
			IfcRelDefinesByProperties ifc_flowSegProperties = ifcDesign.buyRoot<IfcRelDefinesByProperties>();
			ifc_flowSegProperties.RelatedObjects.Add(ifcFlowSegment);
			ifc_flowSegProperties.RelatingPropertyDefinition = flowSegmentProps;

			// A new type object is created per pipe and named after its style, so pipes sharing a
			// style each get a separate type.
			IfcPipeSegmentType pipeSegType = ifcDesign.buyRoot<IfcPipeSegmentType>();
			IfcRelDefinesByType rel_type = ifcDesign.buyRoot<IfcRelDefinesByType>();
			rel_type.RelatingType = pipeSegType;
			rel_type.RelatedObjects.Add(ifcFlowSegment);

			pipeSegType.PredefinedType = IFCEnum.IfcPipeSegmentTypeEnum.RIGIDSEGMENT;
			pipeSegType.Name = pSt.Name;

			Pset_PipeSegmentTypeCommon commonPropsInstance = ifcDesign.buyRoot<Pset_PipeSegmentTypeCommon>();

			foreach (ADAEC.Building.DatabaseServices.ConnectionComponentMember ccm in pipe.ConnectionComponentMembers) {
				// Only connection members with a positive NodeId contribute properties.
				if (ccm.NodeId > 0) {
					ADAEC.Building.DatabaseServices.ProfileDefinition ppr = (ADAEC.Building.DatabaseServices.ProfileDefinition)(m_tr.GetObject(ccm.ProfileId, ADN.OpenMode.ForRead));
					commonPropsInstance.addProperty(Pset_PipeSegmentTypeCommon.Property.NominalDiameter, ppr.NominalWidth);

					// Nominal length comes from the data record's ConnectionComponentFit field at
					// that node when it is a distance; otherwise the profile's nominal width is
					// used instead.
					ADAEC.Building.ApplicationServices.DataField record = drec.FindByContextAndIndex(ADAEC.Building.DatabaseServices.Context.ConnectionComponentFit, ccm.NodeId);
					if (null != record && record.Type == ADAEC.Building.DatabaseServices.CatalogDataType.Distance) {
						commonPropsInstance.addProperty(Pset_PipeSegmentTypeCommon.Property.NominalLength, record.ValueDouble);
					} else {
						commonPropsInstance.addProperty(Pset_PipeSegmentTypeCommon.Property.NominalLength, ppr.NominalWidth);
					}

					pipe.GetObjectsAtConnectionComponent(ccm);
				}
			}

			// These common properties are attached to the type, not to the segment occurrence.
			pipeSegType.HasPropertySets.Add(commonPropsInstance);

			// A separate property set records the pipe's layer as a label and is linked through a
			// second relation that reuses the variable.
			IfcPropertySet rigidSegment = ifcDesign.buyRoot<IfcPropertySet>();
			rigidSegment.Name = "MEPRigidSegment";
			IfcPropertySingleValue myp = ifcDesign.buyEntity<IfcPropertySingleValue>();
			myp.Name = "Layer";
			myp.NominalValue = new IfcValue(IfcValue.ValueType.IfcLabel, pipe.Layer);
			rigidSegment.HasProperties.Add(myp);
			ifc_flowSegProperties = ifcDesign.buyRoot<IfcRelDefinesByProperties>();
			ifc_flowSegProperties.RelatedObjects.Add(ifcFlowSegment);
			ifc_flowSegProperties.RelatingPropertyDefinition = rigidSegment;

			// The brep body is added only when visualize is set, while base curves are always
			// exported.
			if (visualize) {
				VisualizeProductFromBody(ifcFlowSegment, pipe.Body, "Body");
			}

			VisualizebaseCurves(ifcFlowSegment, pipe);

			return ifcFlowSegment;
		}
	}
}
