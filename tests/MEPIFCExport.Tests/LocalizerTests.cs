/*
 * Checks the plug-in's localizer and its DevExpress localizers. Texts from the language file come
 * back with escapes such as \n already turned into characters, and a missing key comes back with
 * its spaces replaced by underscores. The grid and editor localizers return the file's text where
 * it has an entry and DevExpress's stock text otherwise, which the test compares with a stock
 * localizer.
 */
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Localization;
using MEPIFCLocalizer;
using Xunit;
using UILocalizer = MEPIFCLocalizer.Localizer;

namespace MEPIFCExport.Tests
{
    public class LocalizerTests
    {
        [Fact]
        public void Localizer_GivesTheFilesTextsWithEscapes_AndTheKeyWhenMissing()
        {
            Assert.Equal("\nThere is no MEP object to export in this drawing.", UILocalizer.Instance.GetLocalizedString("NoMEPObjectToExport"));
            Assert.Equal("Version {0}", UILocalizer.Instance.GetLocalizedString("Dialog.ExportOptions.Version"));
            // The missing key comes back with its spaces turned into underscores.
            Assert.Equal("No_such_text", UILocalizer.Instance.GetLocalizedString("No such text"));
        }

        [Fact]
        public void DevExpressLocalizers_GiveTheFilesTexts_AndDevExpresssOwnOtherwise()
        {
            Assert.Equal("Drag a column header here to group the dictionaries", new ThisGridLocalizer().GetLocalizedString(GridStringId.GridGroupPanelText));
            // The file has no sort-ascending text, so the answer must equal that of a stock
            // GridLocalizer.
            Assert.Equal(new GridLocalizer().GetLocalizedString(GridStringId.MenuColumnSortAscending), new ThisGridLocalizer().GetLocalizedString(GridStringId.MenuColumnSortAscending));
            Assert.Equal("Export error", new ThisGlobalLocalizer().GetLocalizedString(StringId.CaptionError));
            Assert.Equal(new DevExpress.XtraEditors.Controls.Localizer().GetLocalizedString(StringId.OK), new ThisGlobalLocalizer().GetLocalizedString(StringId.OK));
        }
    }
}
