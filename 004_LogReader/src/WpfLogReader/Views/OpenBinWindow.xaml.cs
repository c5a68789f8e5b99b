/*
 * Code-behind whose constructor only loads the window's XAML-defined layout.
 */
using System.Windows;

namespace LogReader.Views
{
    public partial class OpenBinWindow : Window
    {
        public OpenBinWindow()
        {
            InitializeComponent();
        }
    }
}
