/*
 * WPF user control that carries a warning text and a bitmap frame as dependency properties for its
 * markup to bind to. After InitializeComponent builds that markup, the constructor makes the
 * control its own data context.
 */
namespace OutlookAddIn
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for DescriptionHeader.xaml
    /// </summary>
    public partial class DescriptionHeader : UserControl
    {
        public DescriptionHeader()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Registered without metadata, so both values default to null and no change callback runs
        /// when they are set.
        /// </summary>
        public static readonly DependencyProperty WarningTextProperty = DependencyProperty.Register("WarningText", typeof(string), typeof(DescriptionHeader));

        public string WarningText
        {
            set { this.SetValue(WarningTextProperty, value); }
            get { return (string)this.GetValue(WarningTextProperty); }
        }

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(BitmapFrame), typeof(DescriptionHeader));

        public BitmapFrame ImageSource
        {
            set { this.SetValue(ImageSourceProperty, value); }
            get { return (BitmapFrame)this.GetValue(ImageSourceProperty); }
        }
    }
}
