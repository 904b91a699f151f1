using System.Data;

namespace MEPIFCExport.Data
{
    /// <summary>
    /// A data table that holds information about the dictionaries
    /// </summary>
    public class DictionariesGridTable : DataTable
    {
        public const string FieldOrder = "Order";
        public const string FieldSelected = "Selected";
        public const string FieldDictionaryPath = "DictionaryFile";

        public DictionariesGridTable() : base("MEPIfcExportDictionaries")
        {
            // a unique path for this dictionary file
            DataColumn dicFile = new DataColumn(FieldDictionaryPath, typeof(string));
            dicFile.Unique = true;
            Columns.Add(dicFile);

            // a unique ordering number for the dictionaries, starting from 0
            DataColumn order = new DataColumn(FieldOrder, typeof(int));
            order.Unique = true;
            Columns.Add(order);

            // should this dictionary be applied
            DataColumn selected = new DataColumn(FieldSelected, typeof(bool));
            Columns.Add(selected);
        }
    }
}
