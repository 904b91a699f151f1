/*
 * Defines a DataTable whose rows each describe one named entry of a part: a property-set name, a
 * property, a translation, a rotation about X, Y or Z, or a port. It reads and writes those rows
 * as XML row elements. The constructor fixes the column layout and hooks two row events, whose
 * handlers keep per-table flags recording whether a translation, rotation or port row is present;
 * the Has* properties read those flags. ReadXml parses attributes into typed columns and assigns
 * each row a PropertyGroup from its PropertyType, and WriteXml emits the same attribute set, so a
 * written table can be read back.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Xml;
using System.Xml.Serialization;

using IFCKernel;

namespace MEPIFCCommon.Data
{
   /// <summary>
   /// Kind of entry a row holds; it is stored in the Type column as a short and written to XML by
   /// member name.
   /// </summary>
   public enum PropertyType : short
   {
      Uninitialized = 0,
      PropertySetName = 1,
      Property = 2,
      Translation = 3,
      RotationAroundX = 4,
      RotationAroundY = 5,
      RotationAroundZ = 6,
      Port = 7
   }

   /// <summary>
   /// Display grouping stored in the PropertyGroup column; ReadXml derives it from the PropertyType
   /// and never reads it from XML.
   /// </summary>
   public enum PropertyGroup : short
   {
      Uninitialized = 0,
      Common = 1,
      Properties = 2,
      Transformations = 3,
      Ports=4
   }

   /// <summary>
   /// Callback that receives exceptions which ReadXml and WriteXml would otherwise throw; when none
   /// is supplied the exception propagates to the caller.
   /// </summary>
   public delegate void ExceptionListener (Exception e);

   public class DictionaryDataTable : DataTable
   {
      #region Column names definitions
      /// <summary>
      /// These are public static fields, not constants, so assigning one at run time changes the
      /// column names of tables built afterwards and the keys every method here uses for row
      /// access.
      /// </summary>
      public static string ColCATALOGID = "catid";
      public static string ColPARTID = "partid";

      public static string ColName = "name";
      public static string ColType = "type";
      public static string ColWeight = "weight";
      public static string ColValue = "value";
      public static string ColValueType = "valuetype";
      public static string ColIndex = "index";
      public static string ColGroup = "PropertyGroup";

      public static string ColResult = "Result";
      public static string ColLabel = "Label";
      public static string ColStatus = "Status";
      public static string ColErrorMsg = "ErrMsg";

      #endregion
      #region Const
      public static string PropIFCPSetName = "PropertySetName";
      #endregion
		
      #region Internal variables
      /// <summary>
      /// Presence flags maintained only by the row event handlers; they start false and are never
      /// recomputed from the existing rows.
      /// </summary>
      private bool m_has_translation = false;
      private bool m_has_rotx = false;
      private bool m_has_roty = false;
      private bool m_has_rotz = false;
      private bool m_has_ports = false;
      #endregion

      public DictionaryDataTable(string name) : base (name)
      {
         BeginInit ();
		    // column CatalogId
		   DataColumn column = new DataColumn(ColCATALOGID, typeof(string));
		   // The Visible extended property is only stored here; nothing in this class reads it.
		   column.ExtendedProperties.Add("Visible", false);
		   Columns.Add(column);
			// column PartId
		   column = new DataColumn(ColPARTID, typeof(string));
		   column.ExtendedProperties.Add("Visible", false);
		   Columns.Add(column);
			// column Weight
			column = new DataColumn(ColWeight, typeof(short));
			column.ExtendedProperties.Add("Visible", false);
		   Columns.Add(column);
         // column PropertyGroup
         column = new DataColumn(ColGroup, typeof(short));
         column.ExtendedProperties.Add("Visible", true);
         Columns.Add(column);
         // column Name
			column = new DataColumn(ColName, typeof(string));
			column.ExtendedProperties.Add("Visible", true);
		   // Name must be unique and non-null within the table, so two rows with the same name
		   // cannot coexist.
		   column.Unique = true;
		   column.AllowDBNull = false;
		   Columns.Add(column);
         // column Index
         column = new DataColumn(ColIndex, typeof (int));
         column.ExtendedProperties.Add("Visible", false);
         // Index is required; ReadXml always supplies one, falling back to 0.
         column.AllowDBNull = false;
         Columns.Add(column);
			// column Type
			column = new DataColumn(ColType, typeof(short));
			column.ExtendedProperties.Add("Visible", false);
		   Columns.Add(column);
			// column Value
			column = new DataColumn(ColValue, typeof(object));
			column.ExtendedProperties.Add("Visible", true);
		   Columns.Add(column);
         // column ValueType
         column = new DataColumn(ColValueType, typeof(IfcValue.ValueType));
         column.ExtendedProperties.Add("Visible", true);
         Columns.Add(column);
         // column Result
			column = new DataColumn(ColResult, typeof(object));
			column.ExtendedProperties.Add("Visible", true);
		   Columns.Add(column);
			// column Label
			column = new DataColumn(ColLabel, typeof(string));
			column.ExtendedProperties.Add("Visible", true);
		   Columns.Add(column);
			// column Status
			column = new DataColumn(ColStatus, typeof(int));
			column.ExtendedProperties.Add("Visible", false);
			Columns.Add(column);
			// column Error Message
			column = new DataColumn(ColErrorMsg, typeof(string));
			column.ExtendedProperties.Add("Visible", false);
		   Columns.Add(column);

         // These handlers keep the presence flags in step: adding or changing a row of a tracked
         // type sets its flag, and deleting such a row clears it.
         RowChanged += new DataRowChangeEventHandler (PartIFCBindingDataTable_RowChanged);
         RowDeleting += new DataRowChangeEventHandler (IFCDictionaryDataTable_RowDeleting);

         EndInit ();
      }

      public bool HasPorts {get {return m_has_ports;}}
      public bool HasTranslation {
         get {return m_has_translation;}
      }
      
      /// <summary>
      /// Returns the three components of the first Translation row. If there is no such row, its
      /// value is not a string[], or the query fails, it returns three "0" strings.
      /// </summary>
      public string[] Translation {
         get {
            try {
               // The filter compares the short Type column with the enum's numeric value, e.g.
               // "type=3".
               string qry = string.Format("{0}={1}", DictionaryDataTable.ColType, (short)PropertyType.Translation);
               DataRow[] selRows = Select(qry);
               if (selRows.Length > 0) {
                  return (selRows[0][DictionaryDataTable.ColValue] as string[]) ?? new string[] { "0", "0", "0" };
               }
            } catch { }

           return new string[] { "0", "0", "0" };
         }
      }

      public bool HasRotationAroundX {
         get {return m_has_rotx;}
      }
      /// <summary>
      /// Same lookup as Translation, for the RotationAroundX row, except that the value is a single
      /// string; a missing row or a non-string value gives "0".
      /// </summary>
      public string RotationX {
         get {
            try {
               string qry = string.Format("{0}={1}", DictionaryDataTable.ColType, (short)PropertyType.RotationAroundX);
               DataRow[] selRows = Select(qry);
               if (selRows.Length > 0)
                  return (selRows[0][DictionaryDataTable.ColValue] as string) ?? "0";
            } catch {}
            return "0";
         }
      }

      /// <summary>
      /// As RotationX, for the RotationAroundY row.
      /// </summary>
      public string RotationY {
         get {
            try {
               string qry = string.Format("{0}={1}", DictionaryDataTable.ColType, (short)PropertyType.RotationAroundY);
               DataRow[] selRows = Select(qry);
               if (selRows.Length > 0)
                  return (selRows[0][DictionaryDataTable.ColValue] as string) ?? "0";
            }catch {}
            return "0";
         }
      }

      /// <summary>
      /// As RotationX, for the RotationAroundZ row.
      /// </summary>
      public string RotationZ {
         get {
            try {
               string qry = string.Format("{0}={1}", DictionaryDataTable.ColType, (short)PropertyType.RotationAroundZ);
               DataRow[] selRows = Select(qry);
               if (selRows.Length > 0)
                  return (selRows[0][DictionaryDataTable.ColValue] as string) ?? "0";
            } catch {}
            return "0";
         }
      }

      public bool HasRotationAroundY {get {return m_has_roty;}}
      public bool HasRotationAroundZ {get {return m_has_rotz;}}
      public bool HasTransformation {
         // Non-short-circuit OR of the four flags: true when any translation or rotation row is
         // present. Ports are not included.
         get { return (m_has_translation | m_has_rotx | m_has_roty | m_has_rotz); }
      }
 
      /// <summary>
      /// Clears the flag for the deleted row's type; the flag goes false even if another row of the
      /// same type remains.
      /// </summary>
      private void IFCDictionaryDataTable_RowDeleting (object sender, DataRowChangeEventArgs e)
      {
         DictionaryDataTable myTable = (DictionaryDataTable) e.Row.Table;
         PropertyType type = PropertyType.Uninitialized;
         // The cast unboxes the short column as PropertyType. A DBNull type makes it throw, which
         // leaves Uninitialized so no flag changes.
         try { type = (PropertyType) e.Row[DictionaryDataTable.ColType]; } catch { }

         if (type == PropertyType.Translation)
            myTable.m_has_translation = false;
         else if (type == PropertyType.RotationAroundX)            
            myTable.m_has_rotx = false;
         else if (type == PropertyType.RotationAroundY)         
            myTable.m_has_roty = false;
         else if (type == PropertyType.RotationAroundZ)         
            myTable.m_has_rotz = false;
         else if (type == PropertyType.Port)         
            myTable.m_has_ports = false;

      }

      /// <summary>
      /// This handler is static, unlike the deleting one, so it reaches the flags through the row's
      /// table.
      /// </summary>
      private static void PartIFCBindingDataTable_RowChanged (object sender, System.Data.DataRowChangeEventArgs e)
      {
         DictionaryDataTable myTable = (DictionaryDataTable) e.Row.Table;
         PropertyType type = PropertyType.Uninitialized;
         try  { type = (PropertyType) e.Row[DictionaryDataTable.ColType]; } catch { }

         if (type == PropertyType.Translation)
            myTable.m_has_translation = true;
         else if (type == PropertyType.RotationAroundX)
            myTable.m_has_rotx = true;
         else if (type == PropertyType.RotationAroundY)
            myTable.m_has_roty = true;
         else if (type == PropertyType.RotationAroundZ)
            myTable.m_has_rotz = true;
         else if (type == PropertyType.Port)
            myTable.m_has_ports = true;
      }

      /// <summary>
      /// Reads consecutive row elements from a reader positioned inside a table element and adds a
      /// row for each complete one. A row needs name, type, weight, value and valuetype attributes;
      /// index is optional, and rows lacking any other attribute are silently skipped. A row that
      /// fails conversion is reported to the listener and skipped, and the remaining rows still
      /// load. The method returns IgnoreSchema whatever the input.
      /// </summary>
      public XmlReadMode ReadXml(XmlReader reader, ExceptionListener exceptionListener)
      {
         XmlReadMode mode = XmlReadMode.IgnoreSchema;
         
         // BeginLoadData suspends notifications, index maintenance and constraints until
         // EndLoadData re-enables them.
         BeginLoadData();

         try
         {
            string name = string.Empty;
            string sPropType = string.Empty;
            string sWeight = string.Empty;
            string sValue = string.Empty;
            string sValueType = string.Empty;
            string sIndex = "0";

            bool hasName = false;
            bool hasPropType = false;
            bool hasWeight = false;
            bool hasValue = false;
            bool hasValueType = false;

            while (reader.Read())
            {
               // Only row elements with attributes are parsed; the per-row locals are reset first
               // so values from a previous row never carry over.
               if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("row") && reader.HasAttributes)
               {
                  // parse XML
                  name = string.Empty;
                  sIndex = "0";
                  sPropType = string.Empty;
                  sWeight = string.Empty;
                  sValue = string.Empty;
                  // This default is always replaced, since a row is added only when a valuetype
                  // attribute was read.
                  sValueType = System.Enum.GetName(typeof(IfcValue.ValueType), IfcValue.ValueType.Nt).ToLower();
      
                  hasName = false;
                  hasPropType = false;
                  hasWeight = false;
                  hasValue = false;
                  hasValueType = false;

                  // Walks every attribute of the element; unknown attribute names are ignored.
                  reader.MoveToFirstAttribute();
                  do
                  {
                     if (reader.Name.Equals("name"))
                     {
                         hasName = true;
                         name = reader.Value;
                     }
                     else if(reader.Name.Equals("index")) 
                     {
                         sIndex = reader.Value;
                     }
                     else if (reader.Name.Equals("type"))
                     {
                        hasPropType = true;
                        sPropType = reader.Value;
                     }
                     else if (reader.Name.Equals("weight"))
                     {
                        hasWeight = true;
                        sWeight = reader.Value;
                     }
                     else if (reader.Name.Equals("value"))
                     {
                        hasValue = true;
                        sValue = reader.Value;
                     }
                     else if (reader.Name.Equals("valuetype"))
                     {
                        hasValueType = true;
                        sValueType = reader.Value;
                     }
                  } while (reader.MoveToNextAttribute());
                  
                  // add DataRow if valid XMLAttributes are given
                  if (hasName && hasPropType && hasWeight && hasValue && hasValueType)
                  {
                     DataRow dataRow = null;
                     try
                     {
                        dataRow = NewRow();

                        // Case-insensitive parse of the type name; an unknown name throws, and the
                        // row goes to the listener.
                        PropertyType myType = (PropertyType)System.Enum.Parse(typeof(PropertyType), sPropType, true);

                        dataRow[DictionaryDataTable.ColCATALOGID] = string.Empty;
                        // PartId is filled with the table name, and CatalogId is left empty.
                        dataRow[DictionaryDataTable.ColPARTID] = this.TableName;
                        dataRow[DictionaryDataTable.ColType] = myType;
                        // The weight text must convert to a 16-bit integer, e.g. "5" becomes 5;
                        // non-numeric or out-of-range text fails the row.
                        dataRow[DictionaryDataTable.ColWeight] = Convert.ToInt16(sWeight);
                        // PropertySetName goes to Common, translation and the three rotations go
                        // to Transformations, Port goes to Ports, and everything else, including
                        // Property, goes to Properties.
                        switch (myType)
                        {
                           case PropertyType.PropertySetName :
                              dataRow[DictionaryDataTable.ColGroup] = PropertyGroup.Common;
                              break;
                           case PropertyType.Translation :
                           case PropertyType.RotationAroundX :
                           case PropertyType.RotationAroundY :
                           case PropertyType.RotationAroundZ :
                              dataRow[DictionaryDataTable.ColGroup] = PropertyGroup.Transformations;
                              break;
                           case PropertyType.Port :
                              dataRow[DictionaryDataTable.ColGroup] = PropertyGroup.Ports;
                              break;
                           default :
                              dataRow[DictionaryDataTable.ColGroup] = PropertyGroup.Properties;
                              break;
                        }
                        
                        dataRow[DictionaryDataTable.ColName] = name;
                        
                        // Negative indexes are made positive, e.g. "-4" gives 4. Text that does
                        // not parse becomes 0, as does int.MinValue, where Math.Abs overflows.
                        try {dataRow[DictionaryDataTable.ColIndex] = Math.Abs (Convert.ToInt32 (sIndex));}
                        catch {dataRow[DictionaryDataTable.ColIndex] = 0;}

                        dataRow[DictionaryDataTable.ColLabel] = string.Empty;
                        dataRow[DictionaryDataTable.ColResult] = string.Empty;

                        // Splitting "[1.5],[0],[2]" on the three separators yields
                        // {"1.5","0","2"}. Any other field count stores three "0" strings instead.
                        // WriteXml joins the array back into the same bracket form.
                        if (myType == PropertyType.Translation)
                        {
                           // Translation e.g.: [0.00],[0.00],[0.00]
                           string[] fields = sValue.Split(new string[] {"[","],[","]"}, StringSplitOptions.RemoveEmptyEntries);
                           if (fields != null && fields.Length == 3)
                           {
                              dataRow[ColValue] = fields;
                           }
                           else {
                              dataRow[ColValue] = new string[] {"0", "0", "0"};
                           }
                        }
                        else
                        {
                           dataRow[ColValue] = sValue;
                        }

                        // avoid exception: System.String and IFCKernel.IfcValue.ValueType are different types
                        object val = null;
                        // The file stores the type name without its Ifc prefix, so the prefix is
                        // added back before the case-insensitive parse; unparseable text becomes
                        // Nt.
                        try { val = Enum.Parse (typeof (IfcValue.ValueType), "Ifc" + sValueType, true); }
                        catch { val = IfcValue.ValueType.Nt; }
                        dataRow[DictionaryDataTable.ColValueType] = val;

                        dataRow[DictionaryDataTable.ColStatus] = 0;
                        dataRow[DictionaryDataTable.ColErrorMsg] = string.Empty;

                        Rows.Add(dataRow);
                     }
                     catch (Exception exception)
                     {
                        dataRow = null;
                        if (exceptionListener != null)
                           exceptionListener(exception);
                     }
                  } // comp row
               } // element reader
               
               // Reading stops at the first end tag not named row. That is the enclosing table
               // element's close tag, since WriteXml writes rows as empty elements.
               if (reader.NodeType == XmlNodeType.EndElement &&
                   reader.Name.Equals (("row")) == false)
                   break;
            } // while
         }
         catch (Exception exception)
         {
            if (exceptionListener != null)
               exceptionListener(exception);
            else 
               throw;
         }
        
         EndLoadData();

         return mode;
      }

      /// <summary>
      /// Writes one empty row element per row, with attributes in the form ReadXml expects. The
      /// casts of name, index, type and weight require non-null values. A failure is passed to the
      /// listener, or rethrown without one, and ends writing for this table.
      /// </summary>
      public void WriteXml(XmlWriter writer, ExceptionListener exceptionListener)
      {
         try
         {
            foreach (DataRow prop in Rows)
            {
               writer.WriteStartElement("row");

               string sName = (string) prop[DictionaryDataTable.ColName];
               int iIndex = (int) prop[DictionaryDataTable.ColIndex];
               PropertyType myType = (PropertyType) prop[DictionaryDataTable.ColType];
               short iWeight = (short) prop[DictionaryDataTable.ColWeight];
               object myValue = prop[DictionaryDataTable.ColValue];
               IfcValue.ValueType valueType = IfcValue.ValueType.Nt;
               try {
                  valueType = (IfcValue.ValueType) prop[DictionaryDataTable.ColValueType];
               } catch { }

               writer.WriteAttributeString("name", sName);
               writer.WriteAttributeString("index", iIndex.ToString());
               writer.WriteAttributeString("type", System.Enum.GetName(myType.GetType(), myType));
               writer.WriteAttributeString("weight", iWeight.ToString());
               // A string is written as itself and DBNull as an empty string. A string[] becomes
               // bracketed, e.g. {"1","2","3"} gives "[1],[2],[3]", and any other array is written
               // empty.
               if (!myValue.GetType().IsArray) {
                  writer.WriteAttributeString("value", myValue.ToString());
               }
               else if (myValue.GetType() == typeof(string[])){
                  writer.WriteAttributeString("value", "["+string.Join("],[", (string[])myValue)+"]");
               } else {
                  writer.WriteAttributeString("value", string.Empty);
               }
               // Member names other than Nt lose their first three characters, the Ifc prefix that
               // ReadXml restores; Nt is written whole.
               writer.WriteAttributeString("valuetype", System.Enum.GetName(typeof(IfcValue.ValueType), valueType).Substring(valueType == IfcValue.ValueType.Nt ? 0 : 3));
            
               writer.WriteEndElement();
            }
         }
         catch (Exception exception)
         {
            if (exceptionListener != null)
               exceptionListener(exception);
            else
               throw;
         }
      }
      /// <summary>
      /// Sets column captions from the dictionary. Keys that match no column are skipped, and any
      /// exception is swallowed.
      /// </summary>
      public void SetCaptions(StringDictionary caps)
      {
         try
         {
            foreach (string key in caps.Keys)
            {
               if (Columns.Contains(key))
               {
                  Columns[key].Caption = caps[key];
               }
            }
         }
         catch
         {
         }

      }
   }
}
