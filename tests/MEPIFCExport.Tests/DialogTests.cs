/*
 * Tests that drive the options dialog and the export command the way the host runs them. Run
 * starts a 50 ms WinForms timer, then runs the command. Each tick checks only the next step's
 * condition and posts that step's action to the last open form, so modal dialogs opened by a step
 * keep running their own message loops. The starting dictionary list is written and read back as
 * DictionariesGridTable XML at Main.DictionariesDat(). Private dialog controls are reached by
 * field name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HostApplication = Autodesk.AutoCAD.ApplicationServices.HostApplication;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Grid;
using MEPIFCExport.Data;
using MEPIFCExport.Forms.Options;
using Xunit;

namespace MEPIFCExport.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// A is the one dictionary file written for these tests. B and C are only paths placed in
        /// the saved list; this class writes no file for them.
        /// </summary>
        static readonly string A = Host.File("a.xml", "<IFCDictionaryDataSet><DictionaryDataTable partid=\"X\"/></IFCDictionaryDataSet>");
        const string B = "/dictionaries/b.xml", C = "/dictionaries/c.xml";

        static void SaveList(params string[] files)
        {
            var table = new DictionariesGridTable();
            for (int i = 0; i < files.Length; i++)
                table.Rows.Add(files[i], i, true);
            table.WriteXml(Main.DictionariesDat());
        }

        /// <summary>
        /// DataTable.Select with a null filter returns all rows, sorted here by the order column,
        /// so assertions on the result check order as well as content.
        /// </summary>
        static string[] SavedList()
        {
            var table = new DictionariesGridTable();
            table.ReadXml(Main.DictionariesDat());
            return table.Select(null, DictionariesGridTable.FieldOrder).Select(r => (string)r[DictionariesGridTable.FieldDictionaryPath]).ToArray();
        }

        static T Part<T>(Form form, string name)
        {
            // GetField with NonPublic finds private fields declared on the form's own runtime
            // type, not those of a base class. An unknown name makes GetField return null, and the
            // GetValue call then throws.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Null while no options dialog is open; DialogShown relies on this.
        /// </summary>
        static OptionsForm Options => Application.OpenForms.OfType<OptionsForm>().FirstOrDefault();

        /// <summary>
        /// Matches the caption by substring, so "Open" finds the file dialog and never the options
        /// dialog itself.
        /// </summary>
        static Form Other(string text) => Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is OptionsForm) && f.Text.Contains(text));

        /// <summary>
        /// Depth-first: each control comes before its children.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>Focuses a row of the dialog's grid (its position in the displayed order) and clicks a toolbar button.</summary>
        static void Click(string button, int row = int.MinValue)
        {
            // int.MinValue marks "no row" so that row 0 can still be focused. Without a row, the
            // focus stays where earlier clicks left it.
            if (row != int.MinValue)
                Part<GridView>(Options, "DictionariesGridView").FocusedRowHandle = row;
            Part<BarItem>(Options, button).PerformClick();
        }

        /// <summary>Answers Mono's file dialog, opened by the Add button, with the given file.</summary>
        static void ChooseFile(string file)
        {
            Form dialog = Other("Open");
            List<Control> controls = All(dialog).ToList();
            Label label = controls.OfType<Label>().First(l => l.Text.StartsWith("File name"));
            // The file-name box is found by layout: it is the combo box whose top edge is nearest
            // the label's.
            controls.OfType<ComboBox>().OrderBy(c => Math.Abs(c.Top - label.Top)).First().Text = file;
            Press(dialog, "Open");
        }

        /// <summary>Clicks the dialog's button that has the given text.</summary>
        static void Press(Form dialog, string button)
        {
            // Ampersands are stripped so that mnemonic captions such as "&Open" match plain text.
            All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
        }

        /// <summary>Runs the command as the host does; each step runs once its condition holds (dialogs it opens stay open meanwhile).</summary>
        static void Run(string command, params (Func<bool> ready, Action act)[] steps)
        {
            Host.OnSta(() =>
            {
                int next = 0;
                // Once past the deadline, every open form is closed so that the command can
                // return, and the assertion below fails instead of the test hanging.
                DateTime deadline = DateTime.Now.AddSeconds(30);
                using (var timer = new Timer { Interval = 50 })
                {
                    timer.Tick += (s, e) =>
                    {
                        if (DateTime.Now > deadline)
                            Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
                        else if (next < steps.Length && steps[next].ready())
                            Application.OpenForms.Cast<Form>().Last().BeginInvoke(steps[next++].act); // the tick returns while the step's dialogs are open
                    };
                    timer.Start();
                    // If the command shows a modal dialog, this call returns only after the dialog
                    // closes, so the timer must already be running for that dialog's loop to
                    // deliver ticks.
                    HostApplication.RunCommand(command);
                }
                // Equal only if every step's condition came true before the deadline.
                Assert.Equal(steps.Length, next);
            });
        }

        static readonly Func<bool> DialogShown = () => Options != null && Options.Visible;

        [Fact]
        public void Options_MovesRemovesAddsAndOkSavesTheList()
        {
            SaveList(B, C, "/dictionaries/d.xml");
            // The list starts as B, C, d. MoveUp on row 1 gives C, B, d. Removing row 2 gives C,
            // B. MoveDown on row 0 gives B, C. Adding A gives B, C, A.
            Run("IFCExportOptions",
                (DialogShown, () => { Click("MoveUpBtn", 1); Click("RemoveDictionaryBtn", 2); Click("MoveDownBtn", 0); Click("AddDictionaryBtn"); }),
                (() => Other("Open") != null, () => ChooseFile(A)),
                (() => Options.Visible && Other("Open") == null, () => Part<Button>(Options, "OkBtn").PerformClick()));
            Assert.Equal(new[] { B, C, A }, SavedList());
        }

        [Fact]
        public void Options_RefusesAFileThatIsNoDictionaryOrIsListed_AndCancelKeepsTheList()
        {
            // This file differs from A only in its root element and attributes.
            string notADictionary = Host.File("list.xml", "<DictionariesList><DictionaryDataTable/></DictionariesList>");
            SaveList(A, B);
            Run("IFCExportOptions",
                (DialogShown, () => Click("AddDictionaryBtn")),
                (() => Other("Open") != null, () => ChooseFile(notADictionary)),
                (() => Other("Warning") != null, () => Other("Warning").Close()),
                (() => Other("Warning") == null, () => Click("AddDictionaryBtn")),
                (() => Other("Open") != null, () => ChooseFile(A)),
                (() => Options.Visible && Other("Open") == null, () =>
                {
                    // Two rows here means that choosing A, which is already listed, added nothing.
                    Assert.Equal(2, ((DataTable)Part<DevExpress.XtraGrid.GridControl>(Options, "DictionariesGrid").DataSource).Rows.Count);
                    Click("RemoveDictionaryBtn", 0);
                    Part<Button>(Options, "CancelBtn").PerformClick();
                }));
            Assert.Equal(new[] { A, B }, SavedList());
            // The in-memory list also keeps both rows, so Cancel drops the removal there as well
            // as on disk.
            Assert.Equal(2, Main.m_Dictionaries.Rows.Count);
        }

        [Fact]
        public void ExportCommand_ProposesTheDrawingsPathWithTheIfcExtension_AndWritesThere()
        {
            SaveList(A);
            Directory.CreateDirectory(Path.Combine(Host.Folder, "Plans"));
            string drawing = Host.Open("<Duct Handle=\"10\" Style=\"Duct\" Domain=\"DomainHvac\" Length=\"1000\"><Line Start=\"0,0,0\" End=\"1000,0,0\"/></Duct>",
                name: Path.Combine("Plans", "plan.dwg")).Database.Filename;
            // The drawing is read before the export so that the check below shows the export left
            // it unchanged.
            string text = File.ReadAllText(drawing);
            // No name is typed, so Save accepts the path the dialog proposes.
            Run("IFCExportMEP", (() => Other("Export MEP objects to IFC") != null, () => Press(Other("Export MEP objects to IFC"), "Save")));
            Assert.Equal(text, File.ReadAllText(drawing));
            Assert.Contains("IFCFLOWSEGMENT(", File.ReadAllText(Path.Combine(Host.Folder, "Plans", "plan.ifc")));
        }
    }
}
