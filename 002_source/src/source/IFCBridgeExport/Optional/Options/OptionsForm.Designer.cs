namespace MEPIFCExport.Forms.Options
{
    partial class OptionsForm
    {        
        private System.ComponentModel.IContainer components;

        private DevExpress.XtraBars.BarManager BarManager;
        private DevExpress.XtraBars.Bar Toolbar;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.LookAndFeel.DefaultLookAndFeel DefaultLookAndFeel;
        private DevExpress.XtraBars.StandaloneBarDockControl RightDockControl;
        private DevExpress.XtraEditors.SimpleButton CancelBtn;
        private DevExpress.XtraEditors.SimpleButton OkBtn;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private DevExpress.XtraGrid.GridControl DictionariesGrid;
        private DevExpress.XtraGrid.Views.Grid.GridView DictionariesGridView;
        private DevExpress.XtraBars.BarButtonItem AddDictionaryBtn;
        private DevExpress.XtraBars.BarButtonItem RemoveDictionaryBtn;
        private DevExpress.XtraBars.BarButtonItem MoveUpBtn;
        private DevExpress.XtraBars.BarButtonItem MoveDownBtn;
        private DevExpress.XtraEditors.LabelControl VersionText;
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.BarManager = new DevExpress.XtraBars.BarManager(this.components);
            this.Toolbar = new DevExpress.XtraBars.Bar();
            this.AddDictionaryBtn = new DevExpress.XtraBars.BarButtonItem();
            this.RemoveDictionaryBtn = new DevExpress.XtraBars.BarButtonItem();
            this.MoveUpBtn = new DevExpress.XtraBars.BarButtonItem();
            this.MoveDownBtn = new DevExpress.XtraBars.BarButtonItem();
            this.RightDockControl = new DevExpress.XtraBars.StandaloneBarDockControl();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.DefaultLookAndFeel = new DevExpress.LookAndFeel.DefaultLookAndFeel(this.components);
            this.DictionariesGrid = new DevExpress.XtraGrid.GridControl();
            this.DictionariesGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.OkBtn = new DevExpress.XtraEditors.SimpleButton();
            this.CancelBtn = new DevExpress.XtraEditors.SimpleButton();
            this.VersionText = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.BarManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DictionariesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DictionariesGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // BarManager
            // 
            this.BarManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.Toolbar});
            this.BarManager.DockControls.Add(this.barDockControlTop);
            this.BarManager.DockControls.Add(this.barDockControlBottom);
            this.BarManager.DockControls.Add(this.barDockControlLeft);
            this.BarManager.DockControls.Add(this.barDockControlRight);
            this.BarManager.DockControls.Add(this.RightDockControl);
            this.BarManager.Form = this;
            this.BarManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.AddDictionaryBtn,
            this.RemoveDictionaryBtn,
            this.MoveUpBtn,
            this.MoveDownBtn});
            this.BarManager.MaxItemId = 6;
            // 
            // Toolbar
            // 
            this.Toolbar.Appearance.BackColor = global::System.Drawing.Color.Transparent;
            this.Toolbar.Appearance.BackColor2 = global::System.Drawing.Color.Transparent;
            this.Toolbar.Appearance.Options.UseBackColor = true;
            this.Toolbar.BarName = "Tools";
            this.Toolbar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Standalone;
            this.Toolbar.DockCol = 0;
            this.Toolbar.DockRow = 0;
            this.Toolbar.DockStyle = DevExpress.XtraBars.BarDockStyle.Standalone;
            this.Toolbar.FloatLocation = new global::System.Drawing.Point(761, 289);
            this.Toolbar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.AddDictionaryBtn),
            new DevExpress.XtraBars.LinkPersistInfo(this.RemoveDictionaryBtn),
            new DevExpress.XtraBars.LinkPersistInfo(this.MoveUpBtn),
            new DevExpress.XtraBars.LinkPersistInfo(this.MoveDownBtn)});
            this.Toolbar.OptionsBar.AllowQuickCustomization = false;
            this.Toolbar.OptionsBar.DisableClose = true;
            this.Toolbar.OptionsBar.DisableCustomization = true;
            this.Toolbar.OptionsBar.DrawDragBorder = false;
            this.Toolbar.StandaloneBarDockControl = this.RightDockControl;
            this.Toolbar.Text = "Tools";
            // 
            // AddDictionaryBtn
            // 
            this.AddDictionaryBtn.Caption = "AddDictionary";
            this.AddDictionaryBtn.Glyph = Properties.Resources.add;
            this.AddDictionaryBtn.Id = 2;
            this.AddDictionaryBtn.Name = "AddDictionaryBtn";
            this.AddDictionaryBtn.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddDictionaryBtn_ItemClick);
            // 
            // RemoveDictionaryBtn
            // 
            this.RemoveDictionaryBtn.Caption = "RemoveDictionary";
            this.RemoveDictionaryBtn.Glyph = Properties.Resources.cross;
            this.RemoveDictionaryBtn.Id = 3;
            this.RemoveDictionaryBtn.Name = "RemoveDictionaryBtn";
            this.RemoveDictionaryBtn.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.RemoveDictionaryBtn_ItemClick);
            // 
            // MoveUpBtn
            // 
            this.MoveUpBtn.Caption = "MoveUp";
            this.MoveUpBtn.Glyph = Properties.Resources.arrow_up;
            this.MoveUpBtn.Id = 4;
            this.MoveUpBtn.Name = "MoveUpBtn";
            this.MoveUpBtn.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.MoveUpBtn_ItemClick);
            // 
            // MoveDownBtn
            // 
            this.MoveDownBtn.Caption = "MoveDown";
            this.MoveDownBtn.Glyph = Properties.Resources.arrow_down;
            this.MoveDownBtn.Id = 5;
            this.MoveDownBtn.Name = "MoveDownBtn";
            this.MoveDownBtn.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.MoveDownBtn_ItemClick);
            // 
            // RightDockControl
            // 
            this.RightDockControl.Appearance.BackColor = global::System.Drawing.SystemColors.ButtonFace;
            this.RightDockControl.Appearance.BackColor2 = global::System.Drawing.SystemColors.ButtonFace;
            this.RightDockControl.Appearance.Options.UseBackColor = true;
            this.RightDockControl.AutoSizeInLayoutControl = true;
            this.RightDockControl.Dock = global::System.Windows.Forms.DockStyle.Top;
            this.RightDockControl.Location = new global::System.Drawing.Point(6, 6);
            this.RightDockControl.Name = "RightDockControl";
            this.RightDockControl.Padding = new global::System.Windows.Forms.Padding(6);
            this.RightDockControl.Size = new global::System.Drawing.Size(612, 24);
            this.RightDockControl.Text = "standaloneBarDockControl1";
            // 
            // DefaultLookAndFeel
            // 
            this.DefaultLookAndFeel.LookAndFeel.UseWindowsXPTheme = true;
            // 
            // DictionariesGrid
            // 
            this.DictionariesGrid.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
            this.DictionariesGrid.EmbeddedNavigator.Name = "";
            this.DictionariesGrid.Location = new global::System.Drawing.Point(6, 35);
            this.DictionariesGrid.MainView = this.DictionariesGridView;
            this.DictionariesGrid.Name = "DictionariesGrid";
            this.DictionariesGrid.Size = new global::System.Drawing.Size(612, 213);
            this.DictionariesGrid.TabIndex = 5;
            this.DictionariesGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.DictionariesGridView});
            // 
            // DictionariesGridView
            // 
            this.DictionariesGridView.Appearance.FocusedCell.BackColor = global::System.Drawing.SystemColors.Highlight;
            this.DictionariesGridView.Appearance.FocusedCell.ForeColor = global::System.Drawing.SystemColors.HighlightText;
            this.DictionariesGridView.Appearance.FocusedCell.Options.UseBackColor = true;
            this.DictionariesGridView.Appearance.FocusedCell.Options.UseForeColor = true;
            this.DictionariesGridView.GridControl = this.DictionariesGrid;
            this.DictionariesGridView.Name = "DictionariesGridView";
            this.DictionariesGridView.OptionsCustomization.AllowColumnMoving = false;
            this.DictionariesGridView.OptionsCustomization.AllowColumnResizing = false;
            this.DictionariesGridView.OptionsCustomization.AllowFilter = false;
            this.DictionariesGridView.OptionsCustomization.AllowGroup = false;
            this.DictionariesGridView.OptionsCustomization.AllowSort = false;
            this.DictionariesGridView.OptionsView.ColumnAutoWidth = false;
            this.DictionariesGridView.OptionsView.ShowDetailButtons = false;
            this.DictionariesGridView.OptionsView.ShowGroupPanel = false;
            this.DictionariesGridView.OptionsView.ShowIndicator = false;
            // 
            // OkBtn
            // 
            this.OkBtn.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right;
            this.OkBtn.DialogResult = global::System.Windows.Forms.DialogResult.OK;
            this.OkBtn.Location = new global::System.Drawing.Point(462, 254);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new global::System.Drawing.Size(75, 24);
            this.OkBtn.TabIndex = 6;
            this.OkBtn.Text = "Ok";
            // 
            // CancelBtn
            // 
            this.CancelBtn.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right;
            this.CancelBtn.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new global::System.Drawing.Point(543, 254);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new global::System.Drawing.Size(75, 24);
            this.CancelBtn.TabIndex = 7;
            this.CancelBtn.Text = "Cancel";
            // 
            // VersionText
            // 
            this.VersionText.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left;
            this.VersionText.Location = new global::System.Drawing.Point(6, 265);
            this.VersionText.Name = "VersionText";
            this.VersionText.Size = new global::System.Drawing.Size(35, 13);
            this.VersionText.TabIndex = 8;
            this.VersionText.Text = "Version";
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.OkBtn;
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new global::System.Drawing.Size(624, 284);
            this.Controls.Add(this.VersionText);
            this.Controls.Add(this.RightDockControl);
            this.Controls.Add(this.DictionariesGrid);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.DoubleBuffered = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new global::System.Drawing.Size(640, 320);
            this.Name = "OptionsForm";
            this.Padding = new global::System.Windows.Forms.Padding(6);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Used dictionaries";
            ((System.ComponentModel.ISupportInitialize)(this.BarManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DictionariesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DictionariesGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
