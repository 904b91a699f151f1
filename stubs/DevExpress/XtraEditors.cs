// Stand-in for DevExpress XtraEditors: XtraForm, SimpleButton and LabelControl on plain Windows Forms controls,
// the appearance settings the designer fills in, and the editors' string localizer.
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// In this stub it is a plain Windows Forms form with no DevExpress skin on its title bar or
    /// borders.
    /// </summary>
    public class XtraForm : Form { }

    public class SimpleButton : Button { }

    public class LabelControl : Label
    {
        public LabelControl() { AutoSize = true; }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
    }

    public class AppearanceObject
    {
        public Color BackColor { get; set; }
        public Color BackColor2 { get; set; }
        public Color ForeColor { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum StringId { OK, Cancel, CaptionError, NavigatorFirstButtonHint }

    public class Localizer
    {
        private static Localizer active;

        public static Localizer Active
        {
            get { return active ?? (active = new Localizer()); }
            set { active = value; }
        }

        public virtual string GetLocalizedString(StringId id)
        {
            switch (id)
            {
                case StringId.OK: return "OK";
                case StringId.Cancel: return "Cancel";
                case StringId.CaptionError: return "Error";
                case StringId.NavigatorFirstButtonHint: return "First";
                default: return id.ToString();
            }
        }
    }
}
