/*
 * Progress dialog that binds to itself: the constructor sets DataContext to the window, and each
 * property setter raises PropertyChanged so the XAML bindings refresh. Setting ProgressValue to
 * exactly 100 closes the window, and the Cancel button sets the static Cancelled flag before
 * closing. InfoConverter combines the label and the document counters into the single line the
 * dialog shows.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Data;

namespace OutlookAddIn
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    /// 

    public partial class ProgressWindow : Window, INotifyPropertyChanged
    {
        #region properties

        private string infoLabel;
        private string descriptionLabel;
        private int progressValue;
        private int currentDocIndex;
        private int docsCount;
        /// <summary>
        /// Static, so one flag is shared by every ProgressWindow and can be read without a
        /// reference to a window; each new window resets it to false.
        /// </summary>
        public static bool Cancelled;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string InfoLabel
        {
            get
            {
                return infoLabel;
            }
            set
            {
                infoLabel = value;
                OnPropertyChanged("InfoLabel");
            }
        }


        public string DescriptionLabel
        {
            get
            {
                return descriptionLabel;
            }
            set
            {
                descriptionLabel = value;
                OnPropertyChanged("DescriptionLabel");
            }
        }

        public int ProgressValue
        {
            get
            {
                return progressValue;
            }
            set
            {
                progressValue = value;
                OnPropertyChanged("ProgressValue");
                // Only the exact value 100 closes the window; larger values do not.
                // Dispatcher.Invoke runs the close on the window's own thread and blocks the
                // caller until it finishes.
                if (value == 100)
                {
                    this.Dispatcher.Invoke(new Action(() => { this.Close(); }));
                }
            }
        }

        public int CurrentDocIndex
        {
            get
            {               
                return currentDocIndex;
            }
            set
            {
                currentDocIndex = value;
                OnPropertyChanged("CurrentDocIndex");
            }
        }

        public int DocsCount
        {
            get
            {
                return docsCount;
            }
            set
            {
                docsCount = value;
                OnPropertyChanged("DocsCount");
            }
        }

        #endregion

        public ProgressWindow()
        {
            InitializeComponent();
            // Binding to the window itself is what lets the XAML resolve InfoLabel and the other
            // properties by name.
            this.DataContext = this;
            Cancelled = false;
            // Starting at 1/1 with an empty label makes InfoConverter show " 1/1" until a label is
            // set.
            CurrentDocIndex = 1;
            DocsCount = 1;
            InfoLabel = String.Empty;
            
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before the quit attempt, so the flag is raised even if that call fails. Any
            // exception from ContentManager.wordApp.Quit(false) is ignored, and the window still
            // closes.
            Cancelled = true;
            try
            {
                ContentManager.wordApp.Quit(false);
            }
            catch (Exception)
            {
            }
            this.Close();
        }
    }

    public class InfoConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects InfoLabel, CurrentDocIndex and DocsCount in that order and gives "label
        /// index/count", e.g. "Saving 2/5". While any of them is unset, or the label is null, it
        /// yields an empty string.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A values array with fewer than three elements throws IndexOutOfRangeException at
            // this check.
            if (values != null)
                if (values[0] != null && values[0]!=DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
                {
                    return values[0].ToString() + " " + values[1].ToString() + "/" + values[2].ToString();
                }
            return string.Empty;
        }

        /// <summary>
        /// Returns a new array of three nulls and ignores value.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return new object[3];
        }
    }
}
