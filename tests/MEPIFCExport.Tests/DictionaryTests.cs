/*
 * Checks the dictionary data set against XML files written into the host's temporary folder.
 * Loading builds one table per part id, and lookups expose the table's transformation rows as
 * flags and values. Merge mode replaces a part's table while keeping the others, and a saved file
 * reloads to the same tables. Row, Table and File assemble the XML from the inside out: rows go
 * into a table keyed by part id, and tables go into the data-set root that is written to disk. The
 * later tests cover malformed rows, row deletion and a file whose root is not a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MEPIFCCommon.Data;
using Xunit;

namespace MEPIFCExport.Tests
{
    public class DictionaryTests
    {
        /// <summary>
        /// Fixed part ids used as lookup keys; Other is the table that a merge must keep and a
        /// plain load must drop.
        /// </summary>
        static readonly Guid Part = new Guid("d0c7f177-0000-4000-8000-0000000000aa"), Other = new Guid("d0c7f177-0000-4000-8000-0000000000bb");

        /// <summary>
        /// One row element; valueType defaults to Label and index to 0, which numbered rows such as
        /// Port[1].Length override.
        /// </summary>
        static string Row(string name, string type, string value, string valueType = "Label", int index = 0)
        {
            return $"<row name=\"{name}\" index=\"{index}\" type=\"{type}\" weight=\"0\" value=\"{value}\" valuetype=\"{valueType}\"/>";
        }

        static string File(string name, params string[] tables)
        {
            return Host.File(name, "<IFCDictionaryDataSet>" + string.Concat(tables) + "</IFCDictionaryDataSet>");
        }

        static string Table(Guid part, params string[] rows)
        {
            // The id is written as upper-case Guid text, yet Lookup(Part) must still find the
            // table, so ids are matched regardless of that case.
            return $"<DictionaryDataTable partid=\"{part.ToString().ToUpper()}\">" + string.Concat(rows) + "</DictionaryDataTable>";
        }

        [Fact]
        public void Dictionaries_LoadMergeSaveAndLookUpTablesByPart()
        {
            string first = File("first.xml",
                Table(Part, Row("PropertySetName", "PropertySetName", "First"), Row("Width", "Property", "width", "LengthMeasure"),
                    Row("Translation", "Translation", "[1],[2],[width]"), Row("RotationX", "RotationAroundX", "45", "Real"),
                    Row("Port[1].Length", "Port", "10", "PositiveLengthMeasure", 1)),
                Table(Other, Row("PropertySetName", "PropertySetName", "Other")));
            string second = File("second.xml", Table(Part, Row("PropertySetName", "PropertySetName", "Second")));

            var dictionary = new IFCDictionaryDataSet();
            dictionary.Load(first);
            DictionaryDataTable table = dictionary.Lookup(Part);
            // One row per Row call in the Part table; the Other table's row is counted separately.
            Assert.Equal(5, table.Rows.Count);
            // The flags follow from the row types present: Translation, RotationAroundX and Port
            // rows set their flags, and HasTransformation is set as well.
            Assert.True(table.HasTransformation && table.HasTranslation && table.HasRotationAroundX && table.HasPorts);
            Assert.False(table.HasRotationAroundY || table.HasRotationAroundZ);
            // "[1],[2],[width]" splits into three strings with the brackets stripped; an
            // expression such as width stays as unevaluated text.
            Assert.Equal(new[] { "1", "2", "width" }, table.Translation);
            Assert.Equal("45", table.RotationX);
            // With no RotationAroundY row, RotationY reads "0".
            Assert.Equal("0", table.RotationY);
            Assert.Null(dictionary.Lookup(Guid.NewGuid()));

            // With MergeMode on, the second file's Part table replaces the first, so its first
            // value becomes Second, while Other, which the second file lacks, stays.
            dictionary.MergeMode = true;
            dictionary.Load(second);
            Assert.Equal("Second", dictionary.Lookup(Part).Rows[0][DictionaryDataTable.ColValue]);
            Assert.True(dictionary.HasTable(Other));

            // Writing empty text only creates the path; Save then fills the file.
            string saved = Host.File("saved.xml", "");
            dictionary.Save(saved);
            var reloaded = new IFCDictionaryDataSet();
            reloaded.Load(saved);
            // Both Part and Other come back, so Save writes every table, including the one kept by
            // the merge.
            Assert.Equal(2, reloaded.Tables.Count);
            Assert.Equal("Other", reloaded.Lookup(Other).Rows[0][DictionaryDataTable.ColValue]);

            // A new data set has MergeMode off, so this load replaces the whole contents and Other
            // is gone.
            reloaded.Load(second);
            Assert.False(reloaded.HasTable(Other));
            // With true as the second argument, Lookup still gives a non-null table for the
            // dropped part.
            Assert.NotNull(reloaded.Lookup(Other, true));
        }

        [Fact]
        public void DictionaryRows_BadTranslationGivesZeros_IncompleteRowsAreSkipped_UnknownValueTypeIsUntypedAndSaved_DeletionClearsFlags()
        {
            var dictionary = new IFCDictionaryDataSet();
            // The rows are a translation with only two components, a row with an unknown value
            // type, and a row with no valuetype attribute.
            dictionary.Load(File("rows.xml", Table(Part, Row("Translation", "Translation", "[1],[2]"),
                Row("Odd", "Property", "1", "NoSuchType"), "<row name=\"Partial\" index=\"0\" type=\"Property\" weight=\"0\" value=\"1\"/>")));
            DictionaryDataTable table = dictionary.Lookup(Part);

            // A translation without three components yields "0" for all three rather than a
            // partial result.
            Assert.Equal(new[] { "0", "0", "0" }, table.Translation);
            // The row without valuetype is skipped, so only two of the three rows load.
            Assert.Equal(2, table.Rows.Count);
            // The unknown value type loads as ValueType.Nt; rows keep file order, so Rows[1] is
            // Odd.
            Assert.Equal(IFCKernel.IfcValue.ValueType.Nt, (IFCKernel.IfcValue.ValueType)table.Rows[1][DictionaryDataTable.ColValueType]);
            string saved = Host.File("rows-saved.xml", "");
            dictionary.Save(saved);
            var reloaded = new IFCDictionaryDataSet();
            reloaded.Load(saved);
            // The untyped row survives a save and reload.
            Assert.Equal("Odd", reloaded.Lookup(Part).Rows[1][DictionaryDataTable.ColName]);
            // Deleting the translation row clears HasTranslation, so the flags track the rows as
            // they are now.
            table.Rows[0].Delete();
            Assert.False(table.HasTranslation);
        }

        [Fact]
        public void Dictionaries_AFileThatIsNotADictionaryLoadsNothing()
        {
            // The root is Other rather than IFCDictionaryDataSet, so the table element inside it
            // is not read.
            string file = Host.File("other.xml", "<Other><DictionaryDataTable partid=\"X\"/></Other>");
            var errors = new List<Exception>();
            // With a listener set, the load reports one exception to it instead of throwing, and
            // loads no tables; without a listener, the same file throws.
            var dictionary = new IFCDictionaryDataSet { ExceptionListener = errors.Add };
            dictionary.Load(file);
            Assert.Single(errors);
            Assert.Equal(0, dictionary.Tables.Count);
            Assert.ThrowsAny<Exception>(() => new IFCDictionaryDataSet().Load(file));
        }
    }
}
