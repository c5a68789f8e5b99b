using System.Windows;

namespace LogReader
{
    public partial class App : Application
    {
    }
}
