/*
 * Creates the main window, gives it a new MainWindowViewModel as data context, and sets the
 * language of dpFrom and dpTo to the current culture for local date formatting.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using LogReader.ViewModels;

namespace LogReader
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowViewModel();
            dpFrom.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            dpTo.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
        }
    }
}
