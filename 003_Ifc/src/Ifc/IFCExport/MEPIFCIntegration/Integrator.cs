/*
 * Adds a panel with IFC export, export options and dictionary editor buttons to the first matching
 * AutoCAD or MEP home ribbon tab, and enables those buttons from a set of component flags.
 * Initialize creates the panel at once if the ribbon exists; otherwise it waits for the ribbon's
 * item-initialized event. A later ribbon reload runs creation again. Every creation path is
 * followed by UpdateRibbonState, which finds the panel again by its UID and applies the current
 * flags. The buttons run their commands by handing their command strings to
 * RibbonButtonCommandHandler.
 */
using System;
using System.IO;


using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

using Autodesk.Windows;
using Autodesk.AutoCAD.Ribbon;

using System.Windows.Media.Imaging;

using RibbonTab = Autodesk.Windows.RibbonTab;

using System.Windows.Controls;
using System.Windows;

using MEPIFCLocalizer;

namespace MEPIFCIntegration
{
	/// <summary>
	/// Bit flags that can be combined: 3 makes both components available, and 0 disables every
	/// button.
	/// </summary>
	[Flags]
    public enum ComponentId {
		DictionaryEditor	= 1,
		IFCExport			= 2
	}

	/// <summary>
	/// Instance returns whichever object last ran Initialize, and stays null until then.
	/// </summary>
	public class Integrator : IExtensionApplication {
		#region			UIDs
		/// <summary>
		/// These UIDs let later code recognise the panel and find each button in it, so
		/// CreateRibbonPanel and UpdateRibbonState must use the same values.
		/// </summary>
		private	const	string	GPanelUID						= "BELRITRO.ArchiCADConnectionPanel";
		private	const	string	GExportButtonUID				= "BELRITRO.Export";
        private	const	string	GRowSeparator1UID				= "BELRITRO.Sep1";
        private	const	string	GAuxiliaryPanelUID				= "BELRITRO.AuciliaryCommandsPanel";

		private	const	string	GDictEditButtonUID				= "BELRITRO.DictEdit";
        private	const	string	GAuxPanelRowBreak1UID			= "BELRITRO.RowBreak1";
		private	const	string	GExportOptionsButtonUID			= "BELRITRO.ExportOptions";
 
        private	const	string	GEndPanelBreakUID				= "BELRITRO.EndPanelBreak";

		#endregion

		#region Integrator members

		/// <summary>
		/// Starts with no flags set, so all three buttons are disabled until Components is
		/// assigned.
		/// </summary>
		private ComponentId		m_components = 0;

		public ComponentId Components {
			get		{
				return m_components;
			}
			set	{
				// Assigning an unchanged value skips the ribbon lookup. Any change re-applies
				// enabled states at once, which does nothing if the panel is not on a tab yet.
				if (value == m_components)
					return;
				m_components = value;
				UpdateRibbonState ();
			}
		}

		private static Integrator m_instance = null;

		public static Integrator Instance {
			get { return m_instance; }
		}

		/// <summary>
		/// Searched in this order, and the first tab found gets the panel, so the plain AutoCAD
		/// home tab wins when it is present.
		/// </summary>
		private	string[]		m_possibleTabNames	= { "ACAD.ID_TabHome", "MEP.AECBID_Tab_HomeHvac", "MEP.AECBID_Tab_HomeElec", "MEP.AECBID_Tab_HomePiping", "MEP.AECBID_Tab_HomePlumbing", "MEP.AECBID_Tab_HomeSchematic", "MEP.AECID_TabHomeACA" };

		public void Initialize() {
			m_instance = this;
			if (ComponentManager.Ribbon == null) {
				// The ribbon may not be loaded at this time. Thus, the code
				// waits until the ribbon is initialized:
				ComponentManager.ItemInitialized += new EventHandler<RibbonItemEventArgs> (ComponentManager_ItemInitialized);
			} else {
				CreateRibbonPanel ();
				UpdateRibbonState ();
			}
			Application.BeginQuit							+= new EventHandler (OnAutoCADBeginQuit);
			RibbonServices.RibbonPaletteSet.Unloading		+= new EventHandler (OnRibbonUnloading);
			// Loaded runs panel creation again; the UID check in CreateRibbonPanel keeps it from
			// adding a second panel.
			RibbonServices.RibbonPaletteSet.Loaded			+= new EventHandler (OnRibbonLoaded);
		}
		/// <summary>
		/// Detaches the three handlers added in Initialize. Removing a newly built delegate works
		/// because delegates to the same method on the same instance compare equal.
		/// </summary>
		public void Terminate() {
			RibbonServices.RibbonPaletteSet.Unloading		-= new EventHandler (OnRibbonUnloading);
			RibbonServices.RibbonPaletteSet.Loaded			-= new EventHandler (OnRibbonLoaded);
			Application.BeginQuit							-= new EventHandler (OnAutoCADBeginQuit);
		}
		#endregion
		#region CS Specific members and event handlers

		private void ComponentManager_ItemInitialized (object sender, RibbonItemEventArgs e){
			if (ComponentManager.Ribbon != null) {
				// Ribbon initialized, no need to wait for it any longer. Unsubscribing
				// ensures that the panel is created only once here:
				ComponentManager.ItemInitialized -= new EventHandler<RibbonItemEventArgs> (ComponentManager_ItemInitialized);

				CreateRibbonPanel ();
				UpdateRibbonState ();
			}
		}

		private void OnAutoCADBeginQuit (object sender, System.EventArgs e) {
		}

		private void OnRibbonUnloading (object sender, System.EventArgs e) {
		}

		private void OnRibbonLoaded (object sender, System.EventArgs e) {
			CreateRibbonPanel ();
			UpdateRibbonState ();
		}

		private RibbonTab GetTargetRibbonTab() {
			RibbonTab targetTab	= null;

			foreach (string possibleTabName in m_possibleTabNames) {
				// Any exception from FindTab is swallowed and treated like a missing tab, so the
				// next name is tried.
				try {
					targetTab	= RibbonServices.RibbonPaletteSet.RibbonControl.FindTab (possibleTabName);
				} catch {
				}
				if (targetTab != null)
					break;
			}
			// Null when no listed tab exists, in which case both callers return without doing
			// anything.
			return targetTab;
		}

		private void CreateRibbonPanel () {
			RibbonTab targetTab	= GetTargetRibbonTab ();
			if (targetTab == null)
				return;

			//Make sure that the ribbon hasn't already been created, as we don't want
			//to add in another instance.
			foreach (RibbonPanel loopPanel in targetTab.Panels) {
				// This UID check makes creation idempotent, which matters because Initialize, the
				// item-initialized handler and every ribbon reload all call this method.
				if (loopPanel.UID == GPanelUID)
					return;
			}

			//Define the source for the new panel.
			RibbonPanelSource panelSource	= new RibbonPanelSource ();
			panelSource.Title				= Localizer.Instance.GetLocalizedString ("AutoCAD.Menu.ArchiCAD.Connection");
			panelSource.Name				= Localizer.Instance.GetLocalizedString ("AutoCAD.Menu.ArchiCAD.Connection");
			
			//Create the panel.
			RibbonPanel myPanel = new RibbonPanel ();
			myPanel.Source		= panelSource;
			myPanel.UID			= GPanelUID;

			// Main icon

			FileInfo		loaderDllFile			= new FileInfo (this.GetType().Assembly.Location);
			// Builds a local file URI for MainIcon.png in the folder of this assembly; the empty
			// host gives a plain local path.
			UriBuilder		uriBuilder				= new System.UriBuilder ();
			uriBuilder.Scheme						= System.Uri.UriSchemeFile;
            uriBuilder.Host							= "";
			string			mainIconFileName		= loaderDllFile.DirectoryName + "\\MainIcon.png";
            uriBuilder.Path							= mainIconFileName;

			// IFC Export button

			RibbonButton	rbButton				= new RibbonButton ();
            rbButton.Id								= rbButton.UID = GExportButtonUID;
			rbButton.Text							= Localizer.Instance.GetLocalizedString ("AutoCAD.Menu.IFCExport");
			rbButton.ShowText						= true;
			// The icon is optional: without the file, the button shows text only.
			if (File.Exists (mainIconFileName)) {
				rbButton.Image						= new BitmapImage (uriBuilder.Uri);
				rbButton.LargeImage					= new BitmapImage (uriBuilder.Uri); // set up the images to be used in the button
				rbButton.ShowImage					= true;
			}
			rbButton.Size							= RibbonItemSize.Large;
            rbButton.Orientation					= System.Windows.Controls.Orientation.Vertical;

			//The command handler sends the CommandParameter of the RibbonCommandItem
			//to the active document via SendStringToExecute ().

			rbButton.CommandHandler					= new RibbonButtonCommandHandler ();
			// The whole string is sent to the active document as typed input, and the trailing
			// space ends the command name.
			rbButton.CommandParameter				= "\x03\x03" + "IFCExportMEP ";
			panelSource.Items.Add (rbButton);

            //Add a separator

			RibbonSeparator verticalSeparator		= new RibbonSeparator();
            verticalSeparator.SeparatorStyle		= RibbonSeparatorStyle.Line; // Show as vertical line
			verticalSeparator.Id					= verticalSeparator.UID = GRowSeparator1UID;
            panelSource.Items.Add(verticalSeparator);
		
			// Auxiliary panel
			RibbonRowPanel auxPanel					= new RibbonRowPanel ();
			// This row panel stacks the two smaller buttons, and the row break added between them
			// puts the options button on a second row.
			auxPanel.Id								= auxPanel.UID = GAuxiliaryPanelUID;

			rbButton								= new RibbonButton ();
			rbButton.Id								= rbButton.UID = GDictEditButtonUID;
			rbButton.Text							= Localizer.Instance.GetLocalizedString ("AutoCAD.Menu.IFCDictionaryEditor");
			rbButton.ShowText						= true;
			rbButton.CommandHandler					= new RibbonButtonCommandHandler ();
			rbButton.CommandParameter				= "\x03\x03" + "IFCDictionaryEditor ";
			auxPanel.Items.Add (rbButton);

			// IFC Export Options button
			RibbonRowBreak rowBreak					= new RibbonRowBreak ();
			rowBreak.Id								= rowBreak.UID = GAuxPanelRowBreak1UID;
			auxPanel.Items.Add (rowBreak);
			rbButton								= new RibbonButton ();
			rbButton.Id								= rbButton.UID = GExportOptionsButtonUID;
			rbButton.Text							= Localizer.Instance.GetLocalizedString ("AutoCAD.Menu.IFCExportOptions");
			rbButton.ShowText						= true;
			rbButton.CommandHandler					= new RibbonButtonCommandHandler ();
			rbButton.CommandParameter				= "\x03\x03" + "IFCExportOptions ";
			auxPanel.Items.Add (rbButton);

			panelSource.Items.Add (auxPanel);

            // Extra panel break
			RibbonPanelBreak panelBreak				= new RibbonPanelBreak ();
			panelBreak.Id							= panelBreak.UID = GEndPanelBreakUID;
            panelSource.Items.Add(panelBreak);

			//Add the panel to tab.
			targetTab.Panels.Add (myPanel);
		}

		/// <summary>
		/// Finds the panel by UID instead of holding a reference, so it also works on a panel
		/// recreated after a reload.
		/// </summary>
		public void UpdateRibbonState () {
			RibbonTab targetTab = GetTargetRibbonTab ();
			if (targetTab == null)
				return;

			// Find the panel whose buttons are to be updated.

			RibbonPanel rp				= null;
			foreach (RibbonPanel loopPanel in targetTab.Panels) {
				if (loopPanel.UID == GPanelUID) {
					rp					= loopPanel;
					break;
				}
			}
			if (rp == null)
				return;

			// Set up buttons' state

			RibbonButton rb				= rp.Source.FindItem (GExportButtonUID)			as RibbonButton;
			// Example: with Components set to IFCExport, the export and export-options buttons are
			// enabled and the dictionary editor is disabled. Any button that is not found is
			// skipped.
			if (rb != null)
				rb.IsEnabled			= ((m_components & ComponentId.IFCExport) != 0);

			rb							= rp.Source.FindItem (GExportOptionsButtonUID)	as RibbonButton;
			if (rb != null)
				rb.IsEnabled			= ((m_components & ComponentId.IFCExport) != 0);

			rb							= rp.Source.FindItem (GDictEditButtonUID)		as RibbonButton;
			if (rb != null)
				rb.IsEnabled			= ((m_components & ComponentId.DictionaryEditor) != 0);
		}
		#endregion
	}
}
