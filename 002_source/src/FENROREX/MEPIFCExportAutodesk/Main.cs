/*
 * Adds two modal commands to the host: one exports every MEP entity of the active drawing to an
 * IFC file, the other edits the list of property dictionaries the export uses. Both work on the
 * static m_Dictionaries table, which is loaded from and saved to an XML file located by
 * DictionariesDat. The export command selects entities, reloads the table, asks for a target file
 * and shows the options form when no dictionaries exist yet. It then passes the file name, the
 * selected dictionary files and the entity ids to MEPExportBridge.Export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Reflection;
using IFCBridge.ZALRIMEX.MEP;
using MEPIFCExport.Forms.Options;
using MEPIFCExport.Data;
using MEPIFCIntegration;

namespace MEPIFCExport
{
    /// <summary>
    /// Loaded by the host as an extension application; Initialize runs when the assembly loads.
    /// </summary>
    public class Main : IExtensionApplication
    {
        private Editor mEditor;
        private Database mDatabase;

        public void Initialize()
        {
            // Adds the export flag to the integrator's component set with a bitwise OR, keeping
            // any flags already set.
            MEPIFCIntegration.Integrator.Instance.Components |= MEPIFCIntegration.ComponentId.IFCExport;
            DevExpress.XtraGrid.Localization.GridLocalizer.Active = new MEPIFCLocalizer.ThisGridLocalizer();
            DevExpress.XtraEditors.Controls.Localizer.Active = new MEPIFCLocalizer.ThisGlobalLocalizer();
        }

        public void Terminate()
        {
        }

        [Autodesk.AutoCAD.Runtime.CommandMethod("BELRITRO_IFC", "IFCExportMEP", Autodesk.AutoCAD.Runtime.CommandFlags.Modal)]
        public void ExportCurrentDrawingMEPEntitiesToIFC()
        {
            mEditor = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            // Any status other than OK, including a drawing with no matching entity, ends the
            // command with a message before any dialog appears.
            PromptSelectionResult pr = collectMEPEntities();

            if(pr.Status != PromptStatus.OK) {
                mEditor.WriteMessage(MEPIFCLocalizer.Localizer.Instance.GetLocalizedString("NoMEPObjectToExport"));
                return;
            }

			// Load dictionaries settings
			LoadDictionariesSettings();

            // Any exception from here on, including one from Export, is written to the command
            // line instead of reaching the host.
            try {
                // Get current document's filename
                mDatabase = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
                FileInfo m_fi = new FileInfo(mDatabase.Filename);

                // Create save file dialog
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Title = MEPIFCLocalizer.Localizer.Instance.GetLocalizedString("Dialog.SaveIFCFile.Caption");
                // Suggests the drawing's own path with the extension changed; for example,
                // C:\work\plan.dwg becomes C:\work\plan.ifc.
                sfd.FileName = Path.ChangeExtension(mDatabase.Filename, ".ifc");
                sfd.Filter = MEPIFCLocalizer.Localizer.Instance.GetLocalizedString("Filter.IFCFiles");
                sfd.FilterIndex = 1;
                sfd.DefaultExt = "ifc";
                sfd.InitialDirectory = m_fi.DirectoryName;

                // Show save file dialog
                if(sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                    sfd.Dispose();
                    return;
                }

				// Initialize options for first use
				if (m_Dictionaries.Rows.Count == 0) {
					OptionsForm frm = new MEPIFCExport.Forms.Options.OptionsForm(m_Dictionaries);
					if (System.Windows.Forms.DialogResult.OK == frm.ShowDialog()) {
						SaveDictionariesSettings();
					}
					frm.Dispose();
					LoadDictionariesSettings();
				}

                // Create exporter
                IFCBridge.ZALRIMEX.MEP.MEPExportOptions opts = new IFCBridge.ZALRIMEX.MEP.MEPExportOptions();
                opts.FileName = sfd.FileName;
                sfd.Dispose();

				// Exit if no dictionaries are active
				if (m_Dictionaries.Rows.Count == 0)
					return;

				// Sort by order
				DataRow[] active_dictionaries = m_Dictionaries.Select(
						string.Format("{0}", "Selected"),
						string.Format("{0} DESC", "Order")
					);

				// Load active dictionaries
				if (active_dictionaries.Length > 0)
				{
					// Transfer dictionaries
					foreach (DataRow dict in active_dictionaries)
						opts.DictionaryFileNames.Add((string)dict["DictionaryFile"]);

					// Setting it by property value
					opts.ObjectsToWrite = pr.Value.GetObjectIds();
					// Export
					IFCBridge.ZALRIMEX.MEP.MEPExportBridge.Export(opts);
				}
            }
            catch(System.Exception ex) {
                mEditor.WriteMessage("\n** Exception: {0}\n** Source: {1}\n** Stack: {2}", ex.Message, ex.Source, ex.StackTrace);
            }
        }

		/// <summary>
		/// Loads the table before showing the form so the form edits the saved settings. It loads
		/// again afterwards, so when the file exists a cancelled edit is replaced by the file's
		/// contents.
		/// </summary>
		[Autodesk.AutoCAD.Runtime.CommandMethod("BELRITRO_IFC", "IFCExportOptions", Autodesk.AutoCAD.Runtime.CommandFlags.Modal)]
		public void ExportOptions()
		{
			// Load dictionaries settings
			LoadDictionariesSettings();

			OptionsForm frm = new MEPIFCExport.Forms.Options.OptionsForm(m_Dictionaries);
			if(System.Windows.Forms.DialogResult.OK == frm.ShowDialog()) {
				SaveDictionariesSettings();
			}

			// Load dictionaries settings
			LoadDictionariesSettings();
		}

        /// <summary>
        /// Group code 0 in a selection filter is the entity type name, and the wildcard keeps every
        /// type whose name starts with AECB_. SelectAll searches the whole drawing without asking
        /// the user to pick.
        /// </summary>
        private PromptSelectionResult collectMEPEntities()
        {
            // Get editor
            Editor m_editor = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

            // Show message
            m_editor.WriteMessage(MEPIFCLocalizer.Localizer.Instance.GetLocalizedString("CollectingMEPEntities"));

            // Create filter to filter out entities which stand for MEP parts
            SelectionFilter mepFilter =
                new SelectionFilter
                (
                    new TypedValue[]
                    {
                    new TypedValue(0, "AECB_*")
                    }
                );

            // Bulid selection and return it
            return m_editor.SelectAll(mepFilter);
        }

		public const string DictionariesDatFileName = "dictionaries.dat";
		public const string BelritroFolderName = @"Belritro";
		public const string ApplicationFolderName = @"Archicad Connection";

		/// <summary>
		/// Static, so both commands and the options form share one table for the session.
		/// </summary>
		public static DictionariesGridTable m_Dictionaries = new DictionariesGridTable();

		/// <summary>
		/// Prefers the per-user copy under the application data folder and falls back to the file
		/// next to the assembly. The template is copied only in the call that creates the per-user
		/// folder; if the folder already exists without the file, the path beside the assembly is
		/// returned.
		/// </summary>
		public static string DictionariesDat()
		{
			FileInfo fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
			string dictionaries_dat = Path.Combine(fi.DirectoryName, DictionariesDatFileName);
			string m_dat = dictionaries_dat;

			// Determine Local application directory and check if it's exist
			string application_data_dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string iac_dir = Path.Combine(application_data_dir, BelritroFolderName, ApplicationFolderName);
			string setup_dat = Path.Combine(iac_dir, DictionariesDatFileName);
			if (!Directory.Exists(iac_dir))
			{
				Directory.CreateDirectory(iac_dir);
				if (Directory.Exists(iac_dir) && !File.Exists(setup_dat) && File.Exists(dictionaries_dat))
				{
					// Copy template settings.
					File.Copy(dictionaries_dat, setup_dat);
				}
			}

			// Determine Setup path
			if (File.Exists(setup_dat))
				m_dat = setup_dat;

			return m_dat;
		}
		public static void LoadDictionariesSettings()
		{
			// Check for dictionaries data file's existence
			string dict_setup = DictionariesDat();
			// A missing file leaves the table unchanged. A read error is swallowed and may leave
			// the table empty or partly filled.
			if (File.Exists(dict_setup))
			{
				try
				{
					// Load from XML
					m_Dictionaries.Clear();
					m_Dictionaries.ReadXml(dict_setup);
				}
				catch { }
			}
		}
		public static void SaveDictionariesSettings()
		{
			// Writes to whichever path DictionariesDat returns, so without a per-user file the
			// settings go to the file beside the assembly. Write errors are swallowed.
			string dict_setup = DictionariesDat();
			try {
				// Save to XML
				m_Dictionaries.WriteXml(dict_setup);
			}
			catch { }
		}
	}
}
