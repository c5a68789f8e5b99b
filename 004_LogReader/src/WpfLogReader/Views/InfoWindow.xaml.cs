/*
 * Code-behind that only loads this window's XAML-defined layout when constructed.
 */
using System.Windows;

namespace LogReader.Views
{
    public partial class InfoWindow : Window
    {
        public InfoWindow()
        {
            InitializeComponent();
        }
    }
}
