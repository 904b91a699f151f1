/*
 * Holds one DictionaryDataTable per part, named by the part's upper-case GUID, and saves or loads
 * the whole set as one XML file. Lookup and HasTable map a GUID to that table name. Load and Save
 * open the file and delegate to ReadXml and WriteXml, which handle the root and table elements and
 * pass each table's rows to the table's own ReadXml and WriteXml. MergeMode decides whether
 * loading replaces all tables or only those present in the file, and ExceptionListener receives
 * errors instead of having them thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using IFCKernel;

namespace MEPIFCCommon.Data
{
   public class IFCDictionaryDataSet : DataSet
   {
      public ExceptionListener ExceptionListener
      {
         get;
         set;
      }

      public bool MergeMode { get; set;}


      public IFCDictionaryDataSet()
      {
         CaseSensitive = false;
         DataSetName = "IFCDictionaryDataSet";
         MergeMode = false;
         ExceptionListener = null;
      }

      /// <summary>
      /// Builds a GUID with first field 1, the domain and type in the next two 16-bit fields, and
      /// zeros elsewhere; e.g. domain 2 and type 5 give 00000001-0002-0005-0000-000000000000. The
      /// casts keep only the low 16 bits.
      /// </summary>
      public static Guid GenerateProxyTableName(int domain, int type)
      {
         return new Guid(1, (short)domain, (short)type, 0, 0, 0, 0, 0, 0, 0, 0);
      }

      /// <summary>
      /// Search for an existing DataTable corresponding to a given guid
      /// </summary>
      /// <param name="partId">The PartID to look for</param>
      public DictionaryDataTable Lookup(Guid partId)
      {
         return Lookup(partId, false);
      }

      /// <summary>
      /// The table name is the hyphenated GUID in upper case; with createIfNotExists, an empty
      /// table under that name is added first.
      /// </summary>
      public DictionaryDataTable Lookup(Guid partId, bool createIfNotExists)
      {
         string name = partId.ToString("D").ToUpper();
         if (Tables.Contains(name) == false)
         {
            if (createIfNotExists)
            {
               Tables.Add (new DictionaryDataTable (name));
            }
            else
               return null;
         }

         return Tables[name] as DictionaryDataTable;
      }

      public bool HasTable(Guid partId)
      {
         string name = partId.ToString("D").ToUpper();
         return Tables.Contains(name);
      }

      public void Load(string fileName)
      {
         if (!MergeMode)
         {
            Tables.Clear ();
         }
         // The resolver is cleared so that external resources referenced by the file are not
         // fetched.
         XmlTextReader reader = new XmlTextReader (fileName);
         reader.XmlResolver = null;
         ReadXml(reader);
         reader.Close();
      }

      public void Save(string fileName)
      {
       XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
       writer.Formatting = Formatting.Indented;
       writer.IndentChar = '\t';
       writer.Indentation = 1;

       WriteXml (writer);
       writer.Close ();
      }

      /// <summary>
      /// The reader must sit on a root element named like this class, compared case-insensitively,
      /// or an exception is raised. Each DictionaryDataTable child whose first attribute is partid
      /// becomes a new table named by that value. The table is read in place from the current
      /// reader position, which leaves the reader after that table's close tag.
      /// </summary>
      public new XmlReadMode ReadXml (XmlReader reader) 
      {
         XmlReadMode mode = XmlReadMode.IgnoreSchema;
         try
         {
            reader.MoveToContent();

            // check if the IFCSchema element in the XML file is empty
            if (reader.NodeType != XmlNodeType.Element)
               throw new Exception (String.Empty);

            // check if the right element is there
            if (!reader.Name.Equals(this.GetType().Name, StringComparison.InvariantCultureIgnoreCase))
               throw new Exception (String.Empty);

            // parse our IFCSchema tree
            while (reader.Read()) // read child element
            {
               if (reader.NodeType == XmlNodeType.Element &&
                   reader.Name.Equals(typeof(DictionaryDataTable).Name, StringComparison.InvariantCultureIgnoreCase) &&
                   reader.HasAttributes && reader.MoveToFirstAttribute () && reader.Name.Equals("partid"))
               {
                  // In merge mode, a table already loaded under the same name is replaced by the
                  // one from the file.
                  if (MergeMode && Tables.Contains(reader.Value)) {
                     Tables.Remove(reader.Value);
                  }
                  DictionaryDataTable dataTable = new DictionaryDataTable (reader.Value);
                  dataTable.ReadXml (reader, ExceptionListener);
                  Tables.Add (dataTable);
               }
            } // while
         }
         catch (Exception exception)
         {
            if (ExceptionListener != null)
               ExceptionListener(exception);
            else
               throw;
         }

         return mode;
      }

      public new void WriteXml(XmlWriter writer)
      {
         try
         {
            // write root tag
            writer.WriteStartElement(this.GetType().Name);

            // for all tables
            foreach (DictionaryDataTable table in Tables)
            {
               writer.WriteStartElement(table.GetType().Name);
               writer.WriteAttributeString ("partid", table.TableName);
               table.WriteXml (writer, ExceptionListener);
               writer.WriteEndElement();
            }

            writer.WriteEndElement();
         }
         catch (Exception exception)
         {
            if (ExceptionListener != null)
               ExceptionListener(exception);
            else
               throw;
         }
      }
   }
}
