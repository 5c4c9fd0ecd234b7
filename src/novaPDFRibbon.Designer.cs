namespace OutlookAddIn
{
    partial class novaPDFRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public novaPDFRibbon() : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }
    }
}
