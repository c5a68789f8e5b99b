/*
 * Shows one event record's comparison result and prints it. Assigning Storage runs
 * CompareTranslation, keeps the result in TranslateInfo and turns its uncommon entries into
 * UncommonValue rows, each of which knows whether its old and new values differ. Printing builds
 * one text from Title, the common values and those rows. A PrintDocument page handler then draws
 * that text page by page, carrying the unprinted remainder in _stringToPrint from one page to the
 * next.
 */
using LogReader.Commands;
using LogReader.Models.RecordStorage;
using LogReader.Models.Translate;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LogReader.ViewModels
{
    public class UncommonValue
    {
        public UncommonValue() { }
        public UncommonValue(string name, string oldValue, string newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
            Name = name;
        }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Hidden rather than Collapsed, so an unchanged row keeps its layout space; "5" and "5"
        /// give Hidden, "5" and "6" give Visible.
        /// </summary>
        public Visibility IsChanged => OldValue == NewValue ? Visibility.Hidden : Visibility.Visible;
    }
    public class InfoViewModel : BaseViewModel
    {
        private RecordStorage _storage;

        public ICommand PrintCommand { get; }
        public ObservableCollection<UncommonValue> UncommonValues { get; set; } = new ObservableCollection<UncommonValue>();
        private string _stringToPrint = "";

        #region Constructors

        public InfoViewModel()
        {
            PrintCommand = new LambdaCommand(OnPrintExecuted, CanPrintExecute);
        }

        #endregion

        public string Text { get; set; }
        public string Number { get; set; }

        public string Title
        {
            get => "Запись события №" + Number;
        }

        public RecordStorage Storage
        {
            get => _storage;
            set
            {
                Set(ref _storage, value);
                // TranslateInfo is only assigned here, so Storage must be set before printing,
                // which reads it.
                TranslateInfo = Models.Translate.TranslateMetods.CompareTranslation(Storage);
                // Each source entry maps its key to Name and its two tuple items to OldValue and
                // NewValue.
                UncommonValues = new ObservableCollection<UncommonValue>(TranslateInfo.UncommonValues.Select(v => new UncommonValue(v.Key, v.Value.Item1, v.Value.Item2)));
            }
        }
        public CompareTranslateInfo TranslateInfo { get; set; }

        public Visibility IsChanged
        {
            get => UncommonValues.Count == 0 ? Visibility.Hidden : Visibility.Visible;
        }

        private bool CanPrintExecute(object p) => true;
        private void OnPrintExecuted(object p)
        {
            // Built once per print job; PrintPageHandler then uses up this field as it prints each
            // page.
            _stringToPrint = GetStringForPrinting();
            var pd = new PrintDocument();
            pd.PrintPage += new PrintPageEventHandler(PrintPageHandler);
            pd.DocumentName = "Отчет записи";
            var ppd = new System.Windows.Forms.PrintDialog();
            ppd.Document = pd;
            // Nothing is printed unless the user confirms the WinForms print dialog.
            if (ppd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                ppd.Document.Print();
        }

        private string GetStringForPrinting()
        {
            string str = Title + "\n";
            foreach (var value in TranslateInfo.CommonValues)
            {
                str += value.Value.Item1 + ": " + value.Value.Item2 + "\n";
            }
            str += "\n";
            foreach (var value in UncommonValues)
            {
                // Only differing pairs get the ♦ marker, which matches the rows that
                // UncommonValue.IsChanged shows as Visible.
                if (value.OldValue != value.NewValue) 
                {
                    str += "♦";
                }
                str += value.Name + ": " + value.OldValue + " | " + value.NewValue + "\n";
            }
            return str;
        }

        private void PrintPageHandler(object sender, PrintPageEventArgs e)
        {
            var printFont = new Font("Times New Roman", 11);

            int charactersOnPage;
            int linesPerPage;

            // Finds how many characters of the remaining text fit inside the page margins;
            // DrawString below clips to the same bounds.
            e.Graphics.MeasureString(_stringToPrint, printFont, e.MarginBounds.Size,
                StringFormat.GenericTypographic, out charactersOnPage, out linesPerPage);

            e.Graphics.DrawString(_stringToPrint, printFont, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);
            // If 5000 characters remain and 3000 fit, the next page starts with the last 2000 and
            // HasMorePages stays true; printing stops when nothing remains.
            _stringToPrint = _stringToPrint.Substring(charactersOnPage);
            e.HasMorePages = _stringToPrint.Length > 0;
            printFont.Dispose();
        }
    }
}
