/*
 * Builds the header of an IFC model for an MEP drawing and drains pending Windows messages on the
 * calling thread. prepareExport reads the drawing's setup variables through the shared m_db and
 * m_tr, so a database and an open transaction must be set before it runs. It then replaces
 * ifcDesign with a new design and fills in the owner history, user, organization, application,
 * units and a 3D model context. MessageLoop empties the thread's message queue through Win32 calls
 * that use the MSG structure and NullHandleRef. The port dictionary is static, so one instance is
 * shared by every member of the class.
 */
using System;
using System.Security;
using Autodesk.AutoCAD.DatabaseServices;
using System.ComponentModel;
using System.Drawing.Design;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;
using Autodesk.Aec;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.Project;
using System.Runtime.InteropServices;
using IFCKernel;
using MEPIFCLocalizer;
using IFCBridge.Enums;

namespace IFCBridge.ZALRIMEX.MEP
{
    public sealed partial class MEPExportBridge: ExportBridge
    {
        /// <summary>
        /// Maps a string key to an IFC port; the nested type only gives the dictionary a short
        /// name.
        /// </summary>
        private class ObjectIdObjectIdPortDict : Dictionary<string, IFCKernel.IfcPort>
        {
        }
        private static ObjectIdObjectIdPortDict m_port_connection_data = new ObjectIdObjectIdPortDict();

        /// <summary>
        /// Fields follow the Win32 MSG layout in order, with the POINT member split into pt_x and
        /// pt_y. A struct's default sequential layout keeps that order when it is passed by
        /// reference to the native calls.
        /// </summary>
        [Serializable]
        private struct MSG
        {
            public IntPtr hwnd;
            public int message;
            public IntPtr wParam;
            public IntPtr lParam;
            public int time;
            public int pt_x;
            public int pt_y;
        }

        /// <summary>
        /// A handle with a zero window tells the native calls to read messages for every window of
        /// the calling thread, not just one window.
        /// </summary>
        static HandleRef NullHandleRef = new HandleRef(null, IntPtr.Zero);

		/// <summary>
		/// Failure is reported by throwing, not by the return value; on success the result is
		/// always eNoError.
		/// </summary>
		private static ErrorCode prepareExport() {

			// Variables.
			ObjectId aec_vars_oid;

			// Prepare variables.
			aec_vars_oid = DrawingSetupVariables.GetInstance(m_db, false);
			m_aec_dwg_vars = (DrawingSetupVariables)m_tr.GetObject(aec_vars_oid, OpenMode.ForRead);
			if (m_aec_dwg_vars == null)
				throw new System.Exception("This drawing is not initialized by MEP !");

			// Create main Ifc Shared object.
			ifcDesign = new IfcDesign();

			// Get project object.
			ProjectManager proj_mgr = ProjectBaseServices.Service.ProjectManager;
			Project proj = null;

			// Initialise objects.
			ifcDesign.Project.OwnerHistory = ifcDesign.DefaultOwnerHistory = ifcDesign.buyEntity<IfcOwnerHistory>();
			ifcDesign.DefaultOwnerHistory.OwningUser = ifcDesign.buyEntity<IfcPersonAndOrganization>();
			ifcDesign.DefaultOwnerHistory.OwningApplication = ifcDesign.buyEntity<IfcApplication>();
			ifcDesign.DefaultOwnerHistory.State = IFCKernel.IFCEnum.IfcStateEnum.READWRITE;
			ifcDesign.DefaultOwnerHistory.ChangeAction = IFCKernel.IFCEnum.IfcChangeActionEnum.ADDED;
			{
				IfcOwnerHistory my_hist = ifcDesign.DefaultOwnerHistory;
				// DateTime.Today is midnight of the current local day, stored as a Windows file
				// time (100-nanosecond ticks since 1601).
				my_hist.CreationDate = DateTime.Today.ToFileTime();
				ifcDesign.DefaultOwnerHistory.OwningUser.Person = ifcDesign.buyEntity<IfcPerson>();
				ifcDesign.DefaultOwnerHistory.OwningUser.Person.FamilyName = "Family";
				ifcDesign.DefaultOwnerHistory.OwningUser.Person.GivenName = "Given";
				IfcPostalAddress my_address = ifcDesign.buyEntity<IfcPostalAddress>();
				my_address.Purpose = IFCKernel.IFCEnum.IfcAddressTypeEnum.OFFICE;
				my_address.Country = string.Empty;
				ifcDesign.DefaultOwnerHistory.OwningUser.Person.Addresses.Add(my_address);
				// Roles.Add returns the added role, which lets its Role be set in the same
				// statement.
				ifcDesign.DefaultOwnerHistory.OwningUser.Person.Roles.Add(ifcDesign.buyEntity<IfcActorRole>()).Role = IFCKernel.IFCEnum.IfcRoleEnum.SYSTEMUSER;
				ifcDesign.DefaultOwnerHistory.OwningUser.Organization = ifcDesign.buyEntity<IfcOrganization>();
				ifcDesign.DefaultOwnerHistory.OwningUser.Organization.Id = string.Empty;
				// The same postal address entity is attached to both the person and the
				// organization.
				ifcDesign.DefaultOwnerHistory.OwningUser.Organization.Addresses.Add(my_address);
				// The developing organization is the same entity as the owning user's
				// organization.
				ifcDesign.DefaultOwnerHistory.OwningApplication.ApplicationDeveloper = ifcDesign.DefaultOwnerHistory.OwningUser.Organization;
				ifcDesign.DefaultOwnerHistory.OwningApplication.Version = "1.0";
				ifcDesign.DefaultOwnerHistory.OwningApplication.ApplicationFullName = "MEP IFC Export";
				ifcDesign.DefaultOwnerHistory.OwningApplication.ApplicationIdentifier = "APPID";

				ifcDesign.Project.Name = (proj != null) ? proj.Configuration.Name : string.Empty;
				ifcDesign.Project.Description = (proj != null) ? proj.Configuration.Description : string.Empty;
				ifcDesign.Project.UnitsInContext = ifcDesign.buyEntity<IfcUnitAssignment>();
				// Metric drawings get an SI metre whose prefix follows the linear unit: Millimeter
				// gives a MILLI metre and Kilometer a KILO metre. Meter and any other metric unit
				// keep prefix NONE, meaning plain metres.
				if (m_aec_dwg_vars.UnitType == MeasurementValue.Metric) {
					IfcSIUnit my_linear = (IfcSIUnit)ifcDesign.Project.UnitsInContext.Units.Add(ifcDesign.buyEntity<IfcSIUnit>());
					my_linear.UnitType = IFCKernel.IFCEnum.IfcUnitEnum.LENGTHUNIT;
					my_linear.Prefix = IFCKernel.IFCEnum.IfcSIPrefixEnum.NONE;
					my_linear.Name = IFCKernel.IFCEnum.IfcSIUnitNameEnum.METRE;
					if (m_aec_dwg_vars.LinearUnit == BuiltInUnit.Millimeter)
						my_linear.Prefix = IFCKernel.IFCEnum.IfcSIPrefixEnum.MILLI;
					else if (m_aec_dwg_vars.LinearUnit == BuiltInUnit.Centimeter)
						my_linear.Prefix = IFCKernel.IFCEnum.IfcSIPrefixEnum.CENTI;
					else if (m_aec_dwg_vars.LinearUnit == BuiltInUnit.Decimeter)
						my_linear.Prefix = IFCKernel.IFCEnum.IfcSIPrefixEnum.DECI;
					else if (m_aec_dwg_vars.LinearUnit == BuiltInUnit.Kilometer)
						my_linear.Prefix = IFCKernel.IFCEnum.IfcSIPrefixEnum.KILO;
				}
				else {
					// Other drawings get a conversion-based length unit whose factor is given in
					// plain SI metres. For Foot the unit is named FOOT with factor 0.3048, so 10
					// drawing units equal 3.048 m.
					IfcConversionBasedUnit my_linear = (IfcConversionBasedUnit)ifcDesign.Project.UnitsInContext.Units.Add(ifcDesign.buyEntity<IfcConversionBasedUnit>());
					my_linear.ConversionFactor = my_linear.Design.buyEntity<IfcMeasureWithUnit>();
					my_linear.ConversionFactor.Value.Type = IfcValue.ValueType.DOUBLE;
					IfcUnit unit = my_linear.ConversionFactor.UnitComponent = my_linear.Design.buyEntity<IfcSIUnit>();
					IfcSIUnit unit_comp = (IfcSIUnit)unit;

					// LengthExponent 1, with the other exponents left as created, marks the unit
					// as a length.
					my_linear.Dimensions = my_linear.Design.buyEntity<IfcDimensionalExponents>();
					my_linear.Dimensions.LengthExponent = 1;
					my_linear.UnitType = IFCKernel.IFCEnum.IfcUnitEnum.LENGTHUNIT;
					unit_comp.UnitType = IFCKernel.IFCEnum.IfcUnitEnum.LENGTHUNIT;
					unit_comp.Prefix = IFCKernel.IFCEnum.IfcSIPrefixEnum.NONE;
					unit_comp.Name = IFCKernel.IFCEnum.IfcSIUnitNameEnum.METRE;
					switch (m_aec_dwg_vars.LinearUnit) {
						case BuiltInUnit.Inch: {
							my_linear.Name = "INCH";
							my_linear.ConversionFactor.Value.dblVal = 0.0254;
							unit_comp.Prefix = IFCKernel.IFCEnum.IfcSIPrefixEnum.NONE;
							break;
						}
						case BuiltInUnit.Foot: {
							my_linear.Name = "FOOT";
							my_linear.ConversionFactor.Value.dblVal = 0.3048;
							unit_comp.Prefix = IFCKernel.IFCEnum.IfcSIPrefixEnum.NONE;
							break;
						}
						default:
							break;
					}
				}
				// This runs after both branches, so plane angles are always declared in radians.
				IfcSIUnit symbol_unit = (IfcSIUnit)ifcDesign.Project.UnitsInContext.Units.Add(ifcDesign.buyEntity<IfcSIUnit>());
				symbol_unit.UnitType = IFCKernel.IFCEnum.IfcUnitEnum.PLANEANGLEUNIT;
				symbol_unit.Name = IFCKernel.IFCEnum.IfcSIUnitNameEnum.RADIAN;

				// A 3D model context whose world placement sits at the origin, with Z as its axis
				// and X as its reference direction. Each cast of WorldCoordinateSystem below
				// refers to the same placement object.
				IfcGeometricRepresentationContext geo_ctx = ifcDesign.buyEntity<IfcGeometricRepresentationContext>();
				geo_ctx.ContextType = "Model";
				geo_ctx.CoordinateSpaceDimension = 3;
				geo_ctx.WorldCoordinateSystem = ifcDesign.buyEntity<IfcAxis2Placement3D>();
				IfcAxis2Placement3D single_point = geo_ctx.WorldCoordinateSystem as IfcAxis2Placement3D;
				single_point.Location = ifcDesign.buyEntity<IfcCartesianPoint>(new Object[] { new IfcCartesianPoint(Point3d.Origin.ToArray()) });
				IfcAxis2Placement3D unit_z_axis = geo_ctx.WorldCoordinateSystem as IfcAxis2Placement3D;
				unit_z_axis.Axis = ifcDesign.buyEntity<IfcDirection>(new Object[] { new IfcDirection(Vector3d.ZAxis.ToArray()) });
				(geo_ctx.WorldCoordinateSystem as IfcAxis2Placement3D).RefDirection = ifcDesign.buyEntity<IfcDirection>(new Object[] { new IfcDirection(Vector3d.XAxis.ToArray()) });
				ifcDesign.Project.RepresentationContexts.Add(geo_ctx);
			}

			return ErrorCode.eNoError;
		}

		/// <summary>
		/// Returns as soon as PeekMessage finds the queue empty, so it never blocks waiting for new
		/// messages. The flag value 0 peeks without removing the message, and the GetMessage call
		/// then removes it.
		/// </summary>
		private static bool MessageLoop()
		{
            try
            {
                MSG msg = new MSG();
                bool isMsgWide = false;
                // Run message loop
                while (PeekMessage(ref msg, NullHandleRef, 0, 0, 0))
                {
                    // Messages for Unicode windows are fetched and dispatched with the wide
                    // functions, so text in their parameters is not converted through the ANSI
                    // code page. Messages with no window use the ANSI pair.
                    if (msg.hwnd != IntPtr.Zero && IsWindowUnicode(new HandleRef(null, msg.hwnd)))
                    {
                        isMsgWide = true;
                        // GetMessage returns false for WM_QUIT, which is then skipped rather than
                        // translated or dispatched.
                        if (!GetMessageW(ref msg, NullHandleRef, 0, 0))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        isMsgWide = false;
                        if (!GetMessageA(ref msg, NullHandleRef, 0, 0))
                        {
                            continue;
                        }
                    }
                    // TranslateMessage turns key presses into character messages before the
                    // message is dispatched to the window procedure.
                    TranslateMessage(ref msg);
                    if (isMsgWide)
                    {
                        DispatchMessageW(ref msg);
                    }
                    else
                    {
                        DispatchMessageA(ref msg);
                    }
                }
                return true;
            }
            // Catch all the exception, don't pass anything to Autocad
            catch
            {
                // Any exception is reported only as false.
                return false;
            }
        }
    }
}
