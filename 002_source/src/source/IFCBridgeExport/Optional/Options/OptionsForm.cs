using System;
using System.Windows.Forms;
using System.IO;
using System.Data;
using MEPIFCExport.Data;
using MEPIFCLocalizer;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;

namespace MEPIFCExport.Forms.Options
{
    public partial class OptionsForm : DevExpress.XtraEditors.XtraForm
    {
        private string m_lastUsedPath = string.Empty;

        public OptionsForm(DictionariesGridTable dictionaries)
        {
            InitializeComponent();

            // provide the dictionaries table as the grid's datasource
            DictionariesGrid.BeginUpdate();
            DictionariesGrid.DataSource = dictionaries;

            // init the grid
            DictionariesGridView.Columns[DictionariesGridTable.FieldSelected].Caption = "";
            DictionariesGridView.Columns[DictionariesGridTable.FieldSelected].Width = 32;
            DictionariesGridView.Columns[DictionariesGridTable.FieldSelected].VisibleIndex = 0;
            DictionariesGridView.Columns[DictionariesGridTable.FieldSelected].OptionsColumn.AllowEdit = true;
            DictionariesGridView.Columns[DictionariesGridTable.FieldSelected].OptionsColumn.AllowSize = false;

            DictionariesGridView.Columns[DictionariesGridTable.FieldDictionaryPath].Caption = Localizer.Instance.GetLocalizedString("Dialog.ExportOptions.DictionariesTab.DictionariesGrid.Column0.Caption");
            DictionariesGridView.Columns[DictionariesGridTable.FieldDictionaryPath].VisibleIndex = 1;
            DictionariesGridView.Columns[DictionariesGridTable.FieldDictionaryPath].OptionsColumn.AllowEdit = false;

            DictionariesGridView.Columns[DictionariesGridTable.FieldOrder].Visible = false;
            DictionariesGridView.Columns[DictionariesGridTable.FieldOrder].SortIndex = 0;
            DictionariesGridView.Columns[DictionariesGridTable.FieldOrder].SortOrder = ColumnSortOrder.Ascending;
            DictionariesGrid.EndUpdate();


            // localization
            this.Text = Localizer.Instance.GetLocalizedString("Dialog.ExportOptions.Caption");
            OkBtn.Text = Localizer.Instance.GetLocalizedString("Dialog.ExportOptions.Button.Ok.Caption");
            CancelBtn.Text = Localizer.Instance.GetLocalizedString("Dialog.ExportOptions.Button.Cancel.Caption");
            AddDictionaryBtn.Hint = Localizer.Instance.GetLocalizedString("Dialog.ExportOptions.DictionariesTab.AddDictionary.Hint");
            AddDictionaryBtn.Caption = "";
            RemoveDictionaryBtn.Hint = Localizer.Instance.GetLocalizedString("Dialog.ExportOptions.DictionariesTab.RemoveDictionary.Hint");
            RemoveDictionaryBtn.Caption = "";
            MoveUpBtn.Hint = Localizer.Instance.GetLocalizedString("Dialog.ExportOptions.DictionariesTab.MoveUp.Hint");
            MoveUpBtn.Caption = "";
            MoveDownBtn.Hint = Localizer.Instance.GetLocalizedString("Dialog.ExportOptions.DictionariesTab.MoveDown.Hint");
            MoveDownBtn.Caption = "";

            // disable some buttons
            RemoveDictionaryBtn.Enabled = false;
            MoveUpBtn.Enabled = false;
            MoveDownBtn.Enabled = false;

            // connect some event handlers
            DictionariesGridView.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(DictionariesGridView_FocusedRowChanged);
            DictionariesGridView_FocusedRowChanged(DictionariesGridView, new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs(int.MinValue, DictionariesGridView.FocusedRowHandle));
            this.SizeChanged += new EventHandler(OptionsForm_SizeChanged);
            OptionsForm_SizeChanged(this, new EventArgs());

            // remember the folder of this assembly so
            // the open dictionary dialog starts there by default
            FileInfo info = new FileInfo(this.GetType().Assembly.Location);
            m_lastUsedPath = info.DirectoryName;

            // try and load the assemby version number
            string version = string.Empty;
            try
            {
                foreach (object o in this.GetType().Assembly.GetCustomAttributes(true))
                {
                    if (o.GetType() == typeof(System.Reflection.AssemblyFileVersionAttribute))
                    {
                        System.Reflection.AssemblyFileVersionAttribute a = o as System.Reflection.AssemblyFileVersionAttribute;
                        version = string.Format(Localizer.Instance.GetLocalizedString("Dialog.ExportOptions.Version"), a.Version);
                        break;
                    }
                }
            }
            catch { }

            if (version.Length > 0)
            {
                VersionText.Text = version;
            }
            else
            {
                VersionText.Visible = false;
            }
        }

        /// <summary>
        /// Override so we can resize the grid column when
        /// the dialog is resized.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OptionsForm_SizeChanged(object sender, EventArgs e)
        {
            DictionariesGridView.Columns[DictionariesGridTable.FieldDictionaryPath].Width =
                DictionariesGrid.Width - 34;
        }

        /// <summary>
        /// Show a filepicker dialog and allow the user to choose
        /// a new dictionary to add to the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddDictionaryBtn_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {

                dlg.InitialDirectory = m_lastUsedPath;


                if (DialogResult.OK != dlg.ShowDialog()) return;

                string newFile = dlg.FileName;


                try
                {
                    // check we don't already have a dictionary with this filename in the grid
                    DictionariesGridTable store = DictionariesGrid.DataSource as DictionariesGridTable;
                    DataRow[] exists = store.Select(string.Format("{0}='{1}'", DictionariesGridTable.FieldDictionaryPath, newFile.Replace("'", "''")));
                    if (exists.Length == 0)
                    {
                        // check that this is a valid dictionary
                        System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                        settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                        settings.XmlResolver = null;
                        System.Xml.XPath.XPathDocument document;
                        using (FileStream stream = File.OpenRead(newFile))
                        using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, settings))
                        {
                            document = new System.Xml.XPath.XPathDocument(reader);
                        }
                        System.Xml.XPath.XPathNodeIterator files = document.CreateNavigator().Select("/IFCDictionaryDataSet/DictionaryDataTable");
                        if (files.Count > 0)
                        {
                            // work out the highest order value
                            exists = store.Select();
                            int highest = -1;
                            foreach (DataRow row in exists)
                            {
                                if ((int)row["Order"] > highest)
                                {
                                    highest = (int)row["Order"];
                                }
                            }

                            // insert row
                            DataRow row2 = store.NewRow();
                            row2[DictionariesGridTable.FieldDictionaryPath] = newFile;
                            row2[DictionariesGridTable.FieldSelected] = true;
                            row2[DictionariesGridTable.FieldOrder] = highest + 1;
                            store.Rows.Add(row2);

                            DictionariesGridView_FocusedRowChanged(DictionariesGridView, new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs(int.MinValue, DictionariesGridView.FocusedRowHandle));

                            // remember the path of the last successfully added dictionary so
                            // the open dictionary dialog starts there by default
                            FileInfo info = new FileInfo(newFile);
                            m_lastUsedPath = info.DirectoryName;

                        }
                        else
                        {
                            MessageBox.Show(this, "This is not a dictionary file!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Update the enabled state of buttons as the focused
        /// row changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DictionariesGridView_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            RemoveDictionaryBtn.Enabled = (e.FocusedRowHandle != int.MinValue);
            UpdateMoveButtonsStates();
        }

        /// <summary>
        /// Remove the dictionary from the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveDictionaryBtn_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (DictionariesGridView.FocusedRowHandle == int.MinValue)
            {
                return;
            }

            try
            {
                // remove the row
                DictionariesGridView.DeleteRow(DictionariesGridView.FocusedRowHandle);

                // fix the 'order' numbers
                DataTable store = DictionariesGrid.DataSource as DataTable;
                DataRow[] rows = store.Select(null, DictionariesGridTable.FieldOrder + " ASC");
                int order = 0;
                foreach (DataRow row in rows)
                {
                    row[DictionariesGridTable.FieldOrder] = order++;
                }

                // redo the enabled state of the buttons as the focused row close to the removed one
                // might now have a different 'order' value
                UpdateMoveButtonsStates();
            }
            catch { }
        }

        /// <summary>
        /// Update the state of the Move Up and Move Down buttons based on the value of 
        /// the selected row order number.
        /// If only one dictionary exists then they are both disabled.
        /// If row order number is 0 then the Move Up button is disabled.
        /// If row order number is number of rows-1 then the Move Down button is disabled.
        /// </summary>
        private void UpdateMoveButtonsStates()
        {
            if (DictionariesGridView.FocusedRowHandle != int.MinValue)
            {
                try
                {
                    // get number of rows
                    DataTable store = DictionariesGrid.DataSource as DataTable;

                    // get the selected row, find its 'order' value and enable buttons based on it
                    DataRowView view = DictionariesGridView.GetRow(DictionariesGridView.FocusedRowHandle) as DataRowView;
                    int order = (int)view.Row[DictionariesGridTable.FieldOrder];

                    MoveUpBtn.Enabled = (order > 0);
                    MoveDownBtn.Enabled = (order < store.Rows.Count - 1);
                }
                catch
                {
                    MoveUpBtn.Enabled = false;
                    MoveDownBtn.Enabled = false;
                }
            }
            else
            {
                MoveUpBtn.Enabled = false;
                MoveDownBtn.Enabled = false;
            }
        }

        /// <summary>
        /// Move the focused row upwards on the order number,
        /// swapping order numbers with the preceding row in 
        /// the process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveUpBtn_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            try
            {
                DataTable store = DictionariesGrid.DataSource as DataTable;

                // get the id of the selected row
                DataRowView view = DictionariesGridView.GetRow(DictionariesGridView.FocusedRowHandle) as DataRowView;
                int order = (int)view.Row[DictionariesGridTable.FieldOrder];
                if (order > 0)
                {
                    // swap the two order values in the table
                    // a) find row with previous order value
                    DataRow[] rows = store.Select(string.Format("{0}={1}", DictionariesGridTable.FieldOrder, order - 1));
                    if (rows.Length == 1)
                    {
                        DictionariesGridView.BeginDataUpdate();
                        store.BeginLoadData();
                        // b) set it to ours, and ours to it's
                        rows[0][DictionariesGridTable.FieldOrder] = order;
                        view.Row[DictionariesGridTable.FieldOrder] = order - 1;
                        store.EndLoadData();
                        DictionariesGridView.EndDataUpdate();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// move the focused row down on the order number,
        /// swapping order numbers with the following row in
        /// the process.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveDownBtn_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            try
            {
                DataTable store = DictionariesGrid.DataSource as DataTable;

                // get the id of the selected row
                DataRowView view = DictionariesGridView.GetRow(DictionariesGridView.FocusedRowHandle) as DataRowView;
                int order = (int)view.Row[DictionariesGridTable.FieldOrder];
                if (order < store.Rows.Count - 1)
                {
                    // swap the two order values in the table
                    // a) find row with the next order value
                    DataRow[] rows = store.Select(string.Format("{0}={1}", DictionariesGridTable.FieldOrder, order + 1));
                    if (rows.Length == 1)
                    {
                        DictionariesGridView.BeginDataUpdate();
                        store.BeginLoadData();
                        // b) set it to ours, and ours to it's
                        rows[0][DictionariesGridTable.FieldOrder] = order;
                        view.Row[DictionariesGridTable.FieldOrder] = order + 1;
                        store.EndLoadData();
                        DictionariesGridView.EndDataUpdate();
                    }
                }
            }
            catch { }
        }
    }
}
