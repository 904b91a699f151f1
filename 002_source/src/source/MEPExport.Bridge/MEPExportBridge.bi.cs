/*
 * Turns a dictionary table of IFC definitions into geometry and data for one exported MEP part.
 * applyTransformation composes the table's translation and axis rotations into the caller's ECS
 * matrix, and addCustomIfcPropertySet builds an IfcPropertySet whose values come from evaluating
 * each row's expression against the part's DataRecord. Both wrap the DataRecord in an EvalContext
 * so expressions can read part data, and both keep going past rows that fail instead of stopping.
 * A null table makes either method do nothing.
 */
using System;
using System.Data;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using IFCKernel;
using MEPIFCCommon.Data;
using MEPIFCCommon.Eval;
using Vector3d = Autodesk.AutoCAD.Geometry.Vector3d;
using DataRecord = Autodesk.Aec.Building.ApplicationServices.DataRecord;
namespace IFCBridge.ZALRIMEX.MEP
{
    public sealed partial class MEPExportBridge : ExportBridge
    {
        // Apply ecs-transformation to the overall object, which is covered by the
        // part-styles.
        // Transformation on the primitives of the object level is processed HERE!
        private static void applyTransformation(DataRecord drec, DictionaryDataTable ifcPsetDef, ref Matrix3d ecs)
        {
            // A null table, or one without transformation entries, leaves ecs exactly as it was
            // passed in.
            if (null == ifcPsetDef)
                return;
            if (!ifcPsetDef.HasTransformation)
                return;
            try
            {
                EvalContext context = new EvalContext(drec);
                // Only rows typed as translation or as a rotation about X, Y or Z are selected, by
                // comparing the type column with those enum values cast to short. Whatever order
                // Select returns fixes the order in which the matrices are composed, and matrix
                // products do not commute.
                DataRow[] transformationRows = ((DataTable)ifcPsetDef).Select(
                    String.Format("{0} IN ({1},{2},{3},{4}) ",
                        DictionaryDataTable.ColType,
                        (short)MEPIFCCommon.Data.PropertyType.Translation,
                        (short)MEPIFCCommon.Data.PropertyType.RotationAroundX,
                        (short)MEPIFCCommon.Data.PropertyType.RotationAroundY,
                        (short)MEPIFCCommon.Data.PropertyType.RotationAroundZ));
                foreach (DataRow drow in transformationRows)
                {
                    PropertyType pt = (PropertyType)drow[DictionaryDataTable.ColType];
                    switch (pt)
                    {
                        case PropertyType.Translation:
                            try
                            {
                                // The three expressions come from the table's Translation
                                // property, not from this row. x, y and z are all evaluated before
                                // ecs changes, so a failure in any one of them skips the whole
                                // translation.
                                string[] exprlist = ifcPsetDef.Translation;
                                double x = System.Convert.ToDouble(Eval.Evaluate(context, exprlist[0]));
                                double y = System.Convert.ToDouble(Eval.Evaluate(context, exprlist[1]));
                                double z = System.Convert.ToDouble(Eval.Evaluate(context, exprlist[2]));
                                // Post-multiplying applies the offset in the object's own frame.
                                // For example, if ecs is a 90° rotation about Z, a displacement of
                                // (1,0,0) moves the result along world Y, because ecs maps (1,0,0)
                                // to (0,1,0).
                                ecs = ecs * Matrix3d.Displacement(new Vector3d(x, y, z));
                            }
                            catch
                            {
                            }
                            break;
                        case PropertyType.RotationAroundX:
                            try
                            {
                                // A blank expression means no rotation about this axis, and Trim
                                // makes a whitespace-only expression count as blank.
                                string expr = ifcPsetDef.RotationX.Trim();
                                if (expr.Length > 0)
                                {
                                    double angle = System.Convert.ToDouble(Eval.Evaluate(context, expr));
                                    // The expressions give degrees but Matrix3d.Rotation takes
                                    // radians, so 90 becomes π/2, about 1.5708.
                                    angle = angle * Math.PI / 180.0;
                                    // The rotation is about the origin of the object's frame and,
                                    // like the translation, is composed on the right of ecs.
                                    ecs = ecs * Matrix3d.Rotation(angle, Vector3d.XAxis, Point3d.Origin);
                                }
                            }
                            catch
                            {
                            }
                            break;
                        case PropertyType.RotationAroundY:
                            try
                            {
                                string expr = ifcPsetDef.RotationY.Trim();
                                if (expr.Length > 0)
                                {
                                    double angle = System.Convert.ToDouble(Eval.Evaluate(context, expr));
                                    angle = angle * Math.PI / 180.0;
                                    ecs = ecs * Matrix3d.Rotation(angle, Vector3d.YAxis, Point3d.Origin);
                                }
                            }
                            catch
                            {
                            }
                            break;
                        case PropertyType.RotationAroundZ:
                            try
                            {
                                string expr = ifcPsetDef.RotationZ.Trim();
                                if (expr.Length > 0)
                                {
                                    double angle = System.Convert.ToDouble(Eval.Evaluate(context, expr));
                                    angle = angle * Math.PI / 180.0;
                                    ecs = ecs * Matrix3d.Rotation(angle, Vector3d.ZAxis, Point3d.Origin);
                                }
                            }
                            catch
                            {
                            }
                            break;
                    }// end swtich
                }// end foreach
            }
            catch { }
        }
        /// <summary>
        /// Builds a property set from all rows of the table and attaches it to obj through a new
        /// IfcRelDefinesByProperties. It returns null when the table is null, when no property ends
        /// up in the set, or when an error escapes the row handling.
        /// </summary>
        private static IfcPropertySet addCustomIfcPropertySet(DictionaryDataTable ifcPsetDef, DataRecord drec, IfcObject obj)
        {
            if (null == ifcPsetDef) return null;
            IfcPropertySet pset = ifcDesign.buyRoot<IfcPropertySet>();
            try
            {
                EvalContext context = new EvalContext(drec);
                foreach (DataRow drow in ((DataTable)ifcPsetDef).Rows)
                {
                    PropertyType pType = (PropertyType)drow[DictionaryDataTable.ColType];
                    switch (pType)
                    {
                        case PropertyType.PropertySetName:
                            {
                                // If several name rows exist, the last one read sets the name.
                                pset.Name = drow[DictionaryDataTable.ColValue].ToString();
                            }
                            break;
                        case PropertyType.Property:
                            {
                                string expr = drow[DictionaryDataTable.ColValue].ToString();
                                // A row with an empty value adds no property.
                                if (expr.Length > 0)
                                {
                                    try
                                    {
                                        // These three names are matched case-insensitively and are
                                        // stored as their literal text, without evaluation.
                                        if (
                                            0 == String.Compare(drow[DictionaryDataTable.ColName].ToString(), "GDLObjectName", StringComparison.InvariantCultureIgnoreCase)
                                            || 0 == String.Compare(drow[DictionaryDataTable.ColName].ToString(), "GDLObjectGUID", StringComparison.InvariantCultureIgnoreCase)
                                            || 0 == String.Compare(drow[DictionaryDataTable.ColName].ToString(), "Adapter", StringComparison.InvariantCultureIgnoreCase)
                                            )
                                        {
                                            pset.addProperty(
                                                (string)drow[DictionaryDataTable.ColName],
                                                expr
                                            );
                                        }
                                        else
                                        {
                                            // Any other value is evaluated against the part data.
                                            // The row's value-type column picks the IFC type, and
                                            // IfcText is used when that column cannot be cast, for
                                            // example when it holds DBNull.
                                            object val = Eval.Evaluate(context, expr);
                                            IfcValue.ValueType eValueType = IfcValue.ValueType.IfcText;
                                            try
                                            {
                                                eValueType = (IfcValue.ValueType)drow[DictionaryDataTable.ColValueType];
                                            }
                                            catch { }
                                            pset.addProperty(
                                                (string)drow[DictionaryDataTable.ColName],
                                                val,
                                                eValueType
                                            );
                                        }
                                    }
                                    catch
                                    {
                                        // If evaluation or adding fails, the raw expression is
                                        // stored as text, so the property is kept rather than
                                        // dropped.
                                        pset.addProperty(
                                            (string)drow[DictionaryDataTable.ColName],
                                            expr
                                            );
                                    }
                                }
                            }
                            break;
                    }
                }// end foreach
                // The relation is created only when at least one property was added. An empty set
                // is returned as null.
                if (pset.PropertyCount > 0)
                {
                    IfcRelDefinesByProperties propRel = ifcDesign.buyRoot<IfcRelDefinesByProperties>();
                    propRel.RelatingPropertyDefinition = pset;
                    propRel.RelatedObjects.Add(obj);
                }
                else
                {
                    pset = null;
                }
            }
            catch
            {
                pset = null;
            }
            return pset;
        }
    }// end of MEPExportBridge
}
