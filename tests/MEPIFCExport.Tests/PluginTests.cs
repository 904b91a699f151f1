/*
 * Checks the plug-ins as the host loads them. Host.Start runs Host's static constructor, which
 * loads both plug-ins; after that the export component is registered and both DevExpress
 * localizers are active. Running the export command directly and pressing the ribbon button on an
 * empty drawing both end with the no-MEP-object message.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows;
using MEPIFCIntegration;
using MEPIFCLocalizer;
using Xunit;

namespace MEPIFCExport.Tests
{
    public class PluginTests
    {
        const string NoMEPObject = "\nThere is no MEP object to export in this drawing.";

        [Fact]
        public void Start_RegistersTheExportModuleAndTheLocalizers()
        {
            Host.Start();
            // Masking the component flags with IFCExport leaves IFCExport only when its flag is
            // set.
            Assert.Equal(ComponentId.IFCExport, Integrator.Instance.Components & ComponentId.IFCExport);
            Assert.IsType<ThisGridLocalizer>(DevExpress.XtraGrid.Localization.GridLocalizer.Active);
            Assert.IsType<ThisGlobalLocalizer>(DevExpress.XtraEditors.Controls.Localizer.Active);
        }

        [Fact]
        public void ExportCommand_OnADrawingWithoutMEPObjects_SaysSo()
        {
            Host.Open("");
            string output = Host.Output(() => HostApplication.RunCommand("ifcexportmep"));
            // The output is exactly the collecting line followed by the message, with nothing else
            // written.
            Assert.Equal("\nCollecting MEP entities..." + NoMEPObject, output);
        }

        [Fact]
        public void RibbonButton_SendsItsCommandToTheActiveDocument()
        {
            Host.Open("");
            // The command parameter is passed to the active document exactly as written, leading
            // control characters and trailing space included.
            var button = new RibbonButton { CommandParameter = "\x03\x03" + "IFCExportMEP " };
            string output = Host.Output(() =>
            {
                new RibbonButtonCommandHandler().Execute(button);
                // Queued commands run only here, inside Output, so their text is captured.
                HostApplication.RunQueuedCommands();
            });
            Assert.EndsWith(NoMEPObject, output);
        }
    }
}
