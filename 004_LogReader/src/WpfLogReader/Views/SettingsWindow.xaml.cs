/*
 * Code-behind; constructing it only loads the XAML-defined window layout.
 */
using System.Windows;

namespace LogReader.Views
{
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }
    }
}
