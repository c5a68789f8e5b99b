/*
 * Drives the main log-viewer window: it reads binary record files and configuration files, keeps
 * the full record list in Records and the displayed subset in SortedRecords, and rebuilds that
 * subset through one pipeline in OnSelectFilter. The pipeline applies Filter, then the search
 * text, then the surrounding-records expansion in debug mode, then every added lambda translate,
 * and finally sets the focused row. Opening files, changing settings, flipping the order and
 * adding translates all end by running this pipeline. Printing and CSV export both read
 * SortedRecords, so they output what the pipeline last produced. The constructor loads the JSON
 * configuration before it builds the default Filter, because that Filter takes its event list from
 * EventManager.
 */
using LogReader.Commands;
using LogReader.Models;
using ConfigurationManager;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq;
using LogReader.Models.Translate;
using LogReader.Models.Filter;
using System;
using System.Collections.Generic;
using System.Windows;
using LogReader.Views;
using System.Drawing;
using System.Text;
using System.IO;
using LogReader.Models.FingerPrints;
using LogReader.Models.Formats;
using LogReader.Models.Descroptions;
using LogReader.Models.Events;
using System.Windows.Forms;
using LogReader.Models.SurroundingRecordsFilter;
using MessageBox = System.Windows.MessageBox;
using EventManager = LogReader.Models.Events.EventManager;


namespace LogReader.ViewModels
{
    /// <summary>
    /// Holds two record lists: Records is everything read from the last file, in the current number
    /// order, and SortedRecords is what the view shows; each pass of OnSelectFilter rebuilds
    /// SortedRecords from Records instead of narrowing it.
    /// </summary>
    class MainWindowViewModel : BaseViewModel
    {
        private string _searchText;

        /// <summary>
        /// Recomputed on each read; the constructor raises its change notification on every
        /// settings change, so the search box shows or hides with debug mode.
        /// </summary>
        public System.Windows.Visibility SearchVisibility => AppSettingsManager.IsDebug
            ? System.Windows.Visibility.Visible
            : System.Windows.Visibility.Collapsed;


        #region Свойства

        /// <summary>
        /// Null until a file is loaded; holds only records whose event type is not 'Нет' and,
        /// outside debug mode, only those EventTypeFilter keeps.
        /// </summary>
        private ObservableCollection<Record> _records;
        public ObservableCollection<Record> Records
        {
            get => _records;
            set => Set(ref _records, value);
        }

        /// <summary>
        /// Replaced by a new collection on every filter pass, so bindings see a property change
        /// rather than item changes; set to an empty collection, not null, when there are no
        /// records.
        /// </summary>
        private ObservableCollection<Record> _sortedRecords;
        public ObservableCollection<Record> SortedRecords
        {
            get => _sortedRecords;
            set => Set(ref _sortedRecords, value);
        }

        /// <summary>
        /// CanOpenInfoCommandExecuted requires this to be non-null, and FlipFlopFocusedItem keeps
        /// focus on it while it stays in the displayed list.
        /// </summary>
        private Record selectedRecord;
        public Record SelectedRecord
        {
            get => selectedRecord;
            set => Set(ref selectedRecord, value);
        }

        /// <summary>
        /// FlipFlopFocusedItem sets this to null before the target, so each pass assigns a new
        /// value even when the target record is unchanged.
        /// </summary>
        private Record focusedRecord;
        public Record FocusedRecord
        {
            get => focusedRecord;
            set
            {
                Set(ref focusedRecord, value);
                OnPropertyChanged("FocusedRecord");
            }
        }

        /// <summary>
        /// The add command is enabled only while this is non-null, and the delete command removes
        /// whichever item it holds.
        /// </summary>
        private LambdaTranslate selectedTranslate;
        public LambdaTranslate SelectedTranslate
        {
            get => selectedTranslate;
            set => Set(ref selectedTranslate, value);
        }
        /// <summary>
        /// A displayed record must pass every translate in this list; each add or remove also
        /// refreshes IsLambdaTranslatesHidden.
        /// </summary>
        public ObservableCollection<LambdaTranslate> LambdaTranslates { get; set; } = new ObservableCollection<LambdaTranslate>();

        public string SearchText
        {
            get => _searchText;
            set => Set(ref _searchText, value);
        }

        /// <summary>
        /// First stage of the pipeline; a null value lets every record through. In this class it is
        /// only replaced, by OnResetFilters, never edited.
        /// </summary>
        private Filter _filter;
        public Filter Filter
        {
            get => _filter;

            set => Set(ref _filter, value);
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the translate area keeps its layout space when the list
        /// is empty.
        /// </summary>
        public System.Windows.Visibility IsLambdaTranslatesHidden => LambdaTranslates.Count() == 0
            ? System.Windows.Visibility.Hidden
            : System.Windows.Visibility.Visible;

        #endregion

        #region Команды

        /// <summary>
        /// Each command is a LambdaCommand built in the constructor from an execute method and a
        /// can-execute predicate defined below.
        /// </summary>
        public ICommand OpenFileCommand { get; }
        public ICommand OpenCfgCommand { get; }
        public ICommand OpenBinCommand { get; }
        public ICommand OpenInfoCommand { get; }
        public ICommand OpenSettingsCommand { get; }
        public ICommand ApplyFilterCommand { get; }
        public ICommand CancelFilterCommand { get; }
        public ICommand AddTranslateCommand { get; }
        public ICommand DelTranslateCommand { get; }
        public ICommand AcceptTranslateCommand { get; }
        public ICommand PrintCommand { get; }
        public ICommand SearchCommand { get; }

        public ICommand ResetSearchCommand { get; }
        public ICommand ToggleDebugCommand { get; }
        public ICommand ExportCsvCommand { get; }
        public ICommand ChangeOrderCommand { get; }

        #endregion

        /// <summary>
        /// False lists records by descending record number, true by ascending; the value is also
        /// passed to the surrounding-records filter.
        /// </summary>
        public bool IsInvertOrder { get; set; } = false;

        /// <summary>
        /// Start of the default filter range; LoadRecords replaces it with the date of the earliest
        /// parseable record time.
        /// </summary>
        private DateTime defaultDateFrom = new DateTime(2000, 01, 01);
        /// <summary>
        /// Starts as today at midnight; LoadRecords sets it to the day after the latest record
        /// date, so a record at 14:20 on the last day gives midnight of the following day and stays
        /// inside the range.
        /// </summary>
        private DateTime defaultDateTo = DateTime.Now.Date;

        #region Инициализация команд и ссылок
        /// <summary>
        /// Subscribes to settings changes before AppSettingsManager.Initialize runs, then builds
        /// every command and loads the configuration files. Only an ArgumentException from loading
        /// is caught and shown; other exceptions leave the constructor after the finally block has
        /// run.
        /// </summary>
        public MainWindowViewModel()
        {
            // подписка на событие изменения настроек
            AppSettingsManager.SettingsChanged += (s, e) => OnPropertyChanged(nameof(SearchVisibility));
            AppSettingsManager.SettingsChanged += OnSettingsChanged;
            // IsLambdaTranslatesHidden is computed from the list, so it needs its own notification
            // on every add or remove.
            LambdaTranslates.CollectionChanged += (s, e) => OnPropertyChanged(nameof(IsLambdaTranslatesHidden));

            AppSettingsManager.Initialize();

            OpenFileCommand = new LambdaCommand(OnOpenFileCommandExecuted, AlwaysCanCommandExecute);
            OpenCfgCommand = new LambdaCommand(OnOpenCfgCommandExecuted, AlwaysCanCommandExecute);
            OpenBinCommand = new LambdaCommand(OnOpenBinCommandExecuted, AlwaysCanCommandExecute);
            OpenInfoCommand = new LambdaCommand(OnOpenInfoCommandExecuted, CanOpenInfoCommandExecuted);
            OpenSettingsCommand = new LambdaCommand(OnOpenSettingsCommandExecuted, AlwaysCanCommandExecute);
            ApplyFilterCommand = new LambdaCommand(OnSelectFilter, CanFilterExecute);
            CancelFilterCommand = new LambdaCommand(OnCancelFilter, CanFilterExecute);
            DelTranslateCommand = new LambdaCommand(OnDeleteTranslate, CanDeleteTranslate);
            AddTranslateCommand = new LambdaCommand(OnAddLambdaTranslate, CanAddLambdaTranslate);
            AcceptTranslateCommand = new LambdaCommand(OnAcceptLambdaTransaltes, CanAcceptLambdaTransaltes);
            PrintCommand = new LambdaCommand(OnPrintCommandExecuted, CanPrintCommandExecute);
            SearchCommand = new LambdaCommand(OnSearchExecuted, CanSearchExecute);
            ResetSearchCommand = new LambdaCommand(OnResetSearchExecuted, CanSearchExecute);
            ToggleDebugCommand = new LambdaCommand(OnToggleDebugExecuted, AlwaysCanCommandExecute);
            ChangeOrderCommand = new LambdaCommand(OnChangeOrderExecuted, AlwaysCanCommandExecute);
            ExportCsvCommand = new LambdaCommand(OnExportCsvCommandExecuted, CanExportCsvCommandExecute);

            // The relative paths resolve against the process's current directory, not necessarily
            // the executable's folder.
            try
            {
                FingerPrintManager.LoadFormatFromJson(@".\configuration\FingerPrints.json");
                FormatManager.LoadFormatFromJson(@".\configuration\Formats.json");
                DescroptionManager.LoadDescriptionFromJson(@".\configuration\Description.json");
                TranslateManager.LoadTranslateFromJson(@".\configuration\Translate.json");
                EventManager.LoadEventFromJson(@".\configuration\Event.json");
            }
            catch (ArgumentException e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Runs in finally, after the loads, because the default Filter takes its event
                // list from EventManager.GetListEvents.
                OnResetFilters(null);
            }
        }
        #endregion

        /// <summary>
        /// Text still waiting to be printed; PrintPageHandler prepends the header on the first page
        /// and removes what each page drew, so it is empty after the last page.
        /// </summary>
        private string _stringToPrint = "";
        /// <summary>
        /// Print resets this before each job so the header is added once, on the first page only.
        /// </summary>
        private bool _isHeaderPrinted;

        #region Методы комманд

        bool AlwaysCanCommandExecute(object p) => true;

        #region Открытие файлов
        /// <summary>
        /// Reads a .bin file chosen directly in a file dialog. Unlike LoadRecords, it keeps the
        /// reader's order, leaves the default date range and Filter unchanged, and does not select
        /// a record.
        /// </summary>
        private void OnOpenFileCommandExecuted(object p)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "bin files (*.bin)|*.bin";
                openFileDialog.FilterIndex = 1;
                openFileDialog.RestoreDirectory = true;

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Чтение записей из файла
                    var recordsFromFile = Models.Reader.ReadFile(openFileDialog.FileName, true)
                        .Where(r => r.recordEventType.ToString() != "Нет")
                        .ToList();

                    // Фильтрация в зависимости от режима отладки
                    if (!AppSettingsManager.IsDebug)
                    {
                        // Используем метод из фильтра только записей с подходящими типами событий
                        recordsFromFile = EventTypeFilter.FilterRecordsByValidEventTypes(recordsFromFile);
                    }

                    // The new collection replaces the previous file's records entirely;
                    // OnSelectFilter then rebuilds the displayed list from it.
                    Records = new System.Collections.ObjectModel.ObservableCollection<Record>(recordsFromFile);
                    OnSelectFilter(null);
                }
            }
        }

        /// <summary>
        /// Adds one configuration on top of those ConfigManager already holds, without clearing
        /// them; the records already loaded are not re-read or refiltered.
        /// </summary>
        private void OnOpenCfgCommandExecuted(object p)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                //Устанавливаем расширения файлов
                openFileDialog.Filter = "cfg files (*.cfg)|*.cfg";
                openFileDialog.FilterIndex = 1;
                openFileDialog.RestoreDirectory = true;

                //Если в окне открытия файлов нажата кнопка "Открыть"
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ConfigurationManager.Configuration configuration = ConfigurationManager.ConfigManager.OpenConfiguration(openFileDialog.FileName);

                    ConfigurationManager.ConfigManager.Add(configuration);
                }
            }
        }

        /// <summary>
        /// Refilters only when the dialog returns true; a cancelled dialog leaves the displayed
        /// list as it was.
        /// </summary>
        private void OnOpenSettingsCommandExecuted(object p)
        {
            SettingsWindow settingsForm = new SettingsWindow();
            SettingsViewModel settingsVM = new SettingsViewModel();
            settingsForm.DataContext = settingsVM;
            settingsForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            if (settingsForm.ShowDialog().GetValueOrDefault())
            {
                // После закрытия окна настроек, вызываем метод фильтрации
                OnSelectFilter(null);
            }
        }

        /// <summary>
        /// Clears ConfigManager, adds each configuration ticked in the dialog in list order, and
        /// then loads the chosen binary file through LoadRecords, so configurations from earlier
        /// loads do not carry over.
        /// </summary>
        private void OnOpenBinCommandExecuted(object p)
        {
            OpenBinWindow openBinForm = new OpenBinWindow();
            OpenBinViewModel openBinVM = new OpenBinViewModel();
            openBinForm.DataContext = openBinVM;
            openBinForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            if (openBinForm.ShowDialog().Value)
            {
                ConfigurationManager.ConfigManager.Clear();
                foreach (var cfg in openBinVM.CfgList.Where(cfg => cfg.IsSelected == true))
                {
                    ConfigurationManager.Configuration configuration = ConfigurationManager.ConfigManager.OpenConfiguration(cfg.FilePath);

                    ConfigurationManager.ConfigManager.Add(configuration);
                }

                LoadRecords(openBinVM.BinPath);
            }

        }

        /// <summary>
        /// Reachable only while SelectedRecord is non-null, which CanOpenInfoCommandExecuted
        /// enforces; shows the record's storage, number and debug text in a modal window.
        /// </summary>
        private void OnOpenInfoCommandExecuted(object p)
        {
            InfoWindow infoForm = new InfoWindow();
            InfoViewModel infoVM = new InfoViewModel()
            {
                Storage = selectedRecord.GetRecordStorage(),
                Number = selectedRecord.recordNumber.ToString(),
                Text = selectedRecord.GetDebugDefinition
            };

            infoForm.DataContext = infoVM;
            infoForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            infoForm.ShowDialog();
        }

        private bool CanOpenInfoCommandExecuted(object p) => SelectedRecord != null;
        #endregion

        #region Фильтры
        /// <summary>
        /// Central pipeline: Filter, then search, then the surrounding-records expansion, then the
        /// translates, then focus. The search and surrounding steps return lazy sequences, so
        /// errors raised while the ObservableCollection enumerates them are caught by this method's
        /// catch block, not by theirs. On any such error the message is shown and the full Records
        /// list is displayed unfiltered.
        /// </summary>
        private void OnSelectFilter(object p)
        {
            try
            {
                // With no records the displayed list becomes an empty collection. The early return
                // also skips FlipFlopFocusedItem, so FocusedRecord keeps its previous value.
                if (Records == null || !Records.Any())
                {
                    SortedRecords = new ObservableCollection<Record>();
                    return;
                }

                // Получаем отфильтрованные записи
                var filteredRecords = Records
                    .Where(r => Filter?.isPassed(r) ?? true);

                // Применяем поиск
                filteredRecords = ApplySearchFilter(filteredRecords, SearchText);

                // Применяем дополнительный фильтр для окружающих записей
                filteredRecords = ApplySurroundingRecordsFilter(filteredRecords);

                // Building the collection enumerates the whole lazy chain once.
                SortedRecords = new ObservableCollection<Record>(filteredRecords);

                // Если есть активные фильтры-переводы — применяем их
                if (LambdaTranslates?.Any() == true)
                {
                    // The translate step narrows SortedRecords itself, so it has to run after
                    // SortedRecords has been built here.
                    AcceptTranslateCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                SortedRecords = Records != null
                    ? new ObservableCollection<Record>(Records)
                    : new ObservableCollection<Record>();
            }

            // Runs after both the normal path and the catch fallback, so focus matches whichever
            // list was just built.
            FlipFlopFocusedItem();
        }
        #endregion

        #region Поиск
        /// <summary>
        /// Case-insensitive substring match over record number, time text, signal and format
        /// translations, and each unit's full and short translation; a record matches if any one
        /// field contains the query. A blank or whitespace query returns the input unchanged.
        /// Example: 'Ab' becomes 'ab' and matches a unit whose translation is 'Tab stop'.
        /// </summary>
        private IEnumerable<Record> ApplySearchFilter(IEnumerable<Record> records, string searchQuery)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(searchQuery))
                    return records;

                searchQuery = searchQuery.ToLower();

                // Each null-conditional chain ends in == true, so a missing record, field or unit
                // counts as no match instead of throwing.
                return records.Where(r =>
                    r?.recordNumber?.ToString()?.ToLower()?.Contains(searchQuery) == true ||
                    r?.recordTime?.ToString()?.ToLower()?.Contains(searchQuery) == true ||
                    r?.RecordSignalTranslate?.Translation?.ToLower()?.Contains(searchQuery) == true ||
                    r?.RecordFormatTranslate?.Translation?.ToLower()?.Contains(searchQuery) == true ||
                    (r?.info?.Units?.Any(u =>
                        u?.Translation?.ToLower()?.Contains(searchQuery) == true ||
                        u?.ShortTranslation?.ToLower()?.Contains(searchQuery) == true)) == true
                );
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return records;
            }
        }

        /// <summary>
        /// CanSearchExecute keeps this disabled until Records has items. An empty search defers to
        /// OnSelectFilter; otherwise the same stages run in the same order, but without
        /// OnSelectFilter's catch block.
        /// </summary>
        private void OnSearchExecuted(object p)
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                OnSelectFilter(null);
            }
            else
            {
                var filteredRecords = Records.Where(r => Filter.isPassed(r));
                filteredRecords = ApplySearchFilter(filteredRecords, SearchText);
                filteredRecords = ApplySurroundingRecordsFilter(filteredRecords);

                SortedRecords = new ObservableCollection<Record>(filteredRecords);

                if (LambdaTranslates.Count > 0)
                {
                    AcceptTranslateCommand.Execute(null);
                }
                FlipFlopFocusedItem();
            }
        }

        /// <summary>
        /// Clearing the text first makes the following pass skip the search stage.
        /// </summary>
        private void OnResetSearchExecuted(object p)
        {
            SearchText = string.Empty;
            OnSelectFilter(null);
        }

        private bool CanSearchExecute(object p) => Records != null && Records.Count > 0;
        #endregion

        #region Фильтр окружающих записей
        /// <summary>
        /// Returns the input unchanged outside debug mode. In debug mode it passes the filtered
        /// records, the full Records list, the before and after counts, the event selection from
        /// settings and the current order to SurroundingRecordsFilter.ApplyFilter. If the call
        /// throws, it shows the message and stack trace and returns the list without the expansion.
        /// </summary>
        private IEnumerable<Record> ApplySurroundingRecordsFilter(IEnumerable<Record> filteredRecords)
        {
            try
            {
                if (!AppSettingsManager.IsDebug)
                    return filteredRecords;

                return Models.SurroundingRecordsFilter.SurroundingRecordsFilter.ApplyFilter(
                    filteredRecords,
                    Records,
                    AppSettingsManager.RecordsBefore,
                    AppSettingsManager.RecordsAfter,
                    AppSettingsManager.EventsToInclude,
                    IsInvertOrder);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ошибка при применении фильтра окружающих записей: {ex.Message}\n{ex.StackTrace}");
                return filteredRecords;
            }
        }
        #endregion

        #region Сброс фильтров
        /// <summary>
        /// Builds a fresh Filter from the current default range and the full event list;
        /// LoadRecords calls it after updating the defaults, so the new Filter covers the file's
        /// own date span.
        /// </summary>
        private void OnResetFilters(object p)
        {
            Filter = new Filter(defaultDateFrom, defaultDateTo, EventManager.GetListEvents);
        }

        private bool CanFilterExecute(object p) => Records != null && Records.Count > 0;

        /// <summary>
        /// Shows all of Records without changing Filter, SearchText or the translates, so the next
        /// filter pass applies all of them again.
        /// </summary>
        private void OnCancelFilter(object p)
        {
            SortedRecords = new ObservableCollection<Record>(Records);
        }
        #endregion

        #region Перевод

        /// <summary>
        /// A command parameter, when given, becomes the selected translate before removal; Remove
        /// does nothing if the item is not in the list. No refilter runs here, so the displayed
        /// list still reflects the removed translate until the next pass.
        /// </summary>
        private void OnDeleteTranslate(object p)
        {
            if (p != null)
            {
                SelectedTranslate = p as LambdaTranslate;
            }

            LambdaTranslates.Remove(selectedTranslate);
        }
        private bool CanDeleteTranslate(object p) => true;

        /// <summary>
        /// Contains skips an item that is already in the list; after an add, the apply command
        /// reruns the whole pipeline, whose last stage applies every translate, including the new
        /// one.
        /// </summary>
        private void OnAddLambdaTranslate(object p)
        {
            if (!LambdaTranslates.Contains(selectedTranslate))
            {
                LambdaTranslates.Add(SelectedTranslate);
                ApplyFilterCommand.Execute(this);
            }
        }
        private bool CanAddLambdaTranslate(object p) => SelectedTranslate != null;

        /// <summary>
        /// Narrows the current SortedRecords rather than Records, keeping a record only when every
        /// translate's Check accepts its storage; with an empty list All returns true and every
        /// record stays.
        /// </summary>
        private void OnAcceptLambdaTransaltes(object p)
        {
            SortedRecords = new ObservableCollection<Record>(SortedRecords
                .Where(r => LambdaTranslates.All(L => L.Check(r.GetRecordStorage()))));
        }

        private bool CanAcceptLambdaTransaltes(object p) => LambdaTranslates.Count() > 0;
        #endregion

        #region Печать 

        /// <summary>
        /// Refilters first so the printout matches the current filter, search and translate
        /// settings.
        /// </summary>
        private void OnPrintCommandExecuted(object p)
        {
            OnSelectFilter(null);
            Print();
        }
        private bool CanPrintCommandExecute(object p) => SortedRecords != null;

        /// <summary>
        /// Asks for confirmation when the record count exceeds PrintWarningThreshold; cancelling
        /// stops before any text is built.
        /// </summary>
        private void Print()
        {
            if (SortedRecords.Count > AppSettingsManager.PrintWarningThreshold)
            {
                var result = MessageBox.Show(
                    $"Вы хотите распечатать {SortedRecords.Count} записей. Продолжить?",
                    "Предупреждение",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning);

                if (result != MessageBoxResult.OK)
                {
                    return;
                }
            }

            // Only the body is built here; the first PrintPage call adds the header, because the
            // separator width depends on the measured page size.
            _stringToPrint = GetStringForPrinting();
            _isHeaderPrinted = false;

            System.Drawing.Printing.PrintDocument printDocument = new System.Drawing.Printing.PrintDocument();
            printDocument.PrintPage += PrintPageHandler;
            printDocument.DocumentName = "Отчет записи";

            PrintDialog printDialog = new PrintDialog();
            printDialog.Document = printDocument;

            // Print raises PrintPage once per page until the handler sets HasMorePages to false.
            if (printDialog.ShowDialog() == DialogResult.OK)
                printDialog.Document.Print();
        }

        /// <summary>
        /// Each displayed record yields a line with number, time, signal and format translation
        /// ('-' when a translation is missing), then one line per unit translation, then a blank
        /// line.
        /// </summary>
        private string GetStringForPrinting()
        {
            string result = "";
            foreach (var record in SortedRecords)
            {
                var items = record.info.Units.Select(t => t.Translation).ToList();
                result += $"№ {record.recordNumber} | {record.recordTime} | {record.RecordSignalTranslate?.Translation ?? "-"} | {record.RecordFormatTranslate?.Translation ?? "-"} | События:\n{string.Join("\n", items)}\n\n";
            }
            return result;
        }

        /// <summary>
        /// Describes the active filters: date range, event names, translates, search text and, in
        /// debug mode, the surrounding-record settings. Event names are listed only when at least
        /// one event is unchecked; when all are checked it prints 'все'.
        /// </summary>
        private string GetHeaderForPrint()
        {
            string header = "";
            header += "ПРИМЕНЕНЫ ФИЛЬТРЫ\n";
            header += $"Время: {Filter.GetDateTimeFrom()} - {Filter.GetDateTimeTo()}\n";

            var selectedEvents = Filter.EventFilters.Where(f => !f.IsChecked).Count() > 0
                ? string.Join(", ", Filter.EventFilters.Where(f => f.IsChecked).Select(f => f.Name))
                : "все";

            header += $"События: {selectedEvents}\n";

            string translates = LambdaTranslates.Count > 0
                ? string.Join(", ", LambdaTranslates.Select(t => t.Translation))
                : "нет";

            header += $"Дополнительные фильты: {translates}\n";

            if (!string.IsNullOrEmpty(SearchText))
            {
                header += $"Поисковый запрос: {SearchText}\n";
            }

            if (AppSettingsManager.IsDebug)
            {
                // The surrounding-record lines appear only when the before or after count is
                // positive and at least one event is enabled.
                if (AppSettingsManager.RecordsBefore > 0 || AppSettingsManager.RecordsAfter > 0)
                {
                    var activeEvents = AppSettingsManager.EventsToInclude
                        .Where(kv => kv.Value)
                        .Select(kv => kv.Key)
                        .ToList();

                    // Maps the enabled event keys to descriptions through EventManager, so they
                    // follow EventManager's order, not the settings order.
                    var activeEventDescriptions = EventManager.GetListEvents
                        .Where(e => activeEvents.Contains(e.Key))
                        .Select(e => e.Value.Description)
                        .ToList();

                    if (activeEvents.Count > 0)
                    {
                        header += $"Записи до: {AppSettingsManager.RecordsBefore}, записи после: {AppSettingsManager.RecordsAfter}\n";
                        header += $"Для событий: {string.Join(", ", activeEventDescriptions)}\n";
                    }
                }
            }

            return header;
        }

        /// <summary>
        /// On the first page it measures the body to get the average characters per line, builds a
        /// dash separator one shorter than that, and prepends the header and separator. Each page
        /// then draws what fits inside the margins and removes those characters, so the next call
        /// continues where this page stopped. Example: 2400 characters over 60 lines give 40 per
        /// line and a 39-dash separator.
        /// </summary>
        private void PrintPageHandler(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            Font printFont = new Font("Times New Roman", 11);
            int charactersOnPage, linesPerPage;
            if (!_isHeaderPrinted)
            {
                e.Graphics.MeasureString(_stringToPrint, printFont, e.MarginBounds.Size, StringFormat.GenericTypographic, out charactersOnPage, out linesPerPage);
                // The average comes from the body alone, before the header is added; the check
                // avoids dividing by zero when no line fits.
                var separatorNum = linesPerPage > 0 ? charactersOnPage / linesPerPage : 1;

                string separator = new string('—', separatorNum - 1) + "\n";
                _stringToPrint = GetHeaderForPrint() + separator + _stringToPrint;
                _isHeaderPrinted = true;
            }

            // Measured again because the header lengthened the text; it uses the same font, box
            // and format as DrawString, so charactersOnPage matches what is drawn.
            e.Graphics.MeasureString(_stringToPrint, printFont, e.MarginBounds.Size, StringFormat.GenericTypographic, out charactersOnPage, out linesPerPage);
            e.Graphics.DrawString(_stringToPrint, printFont, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);
            _stringToPrint = _stringToPrint.Substring(charactersOnPage);
            e.HasMorePages = _stringToPrint.Length > 0;
            // A new font is created and disposed on every page.
            printFont.Dispose();
        }

        #endregion

        /// <summary>
        /// Does nothing if the path does not exist. It reads and prefilters like
        /// OnOpenFileCommandExecuted, then resets the default date range from the file, rebuilds
        /// Filter, sorts by record number in the current order, selects the highest-numbered record
        /// and runs the pipeline.
        /// </summary>
        private void LoadRecords(string path)
        {
            if (File.Exists(path))
            {
                // Чтение записей из файла
                var recordsFromFile = Models.Reader.ReadFile(path, true)
                    .Where(r => r.recordEventType.ToString() != "Нет")
                    .ToList();

                // Фильтрация в зависимости от режима отладки
                if (!AppSettingsManager.IsDebug)
                {
                    // Используем метод из фильтра только записей с подходящими типами событий
                    recordsFromFile = EventTypeFilter.FilterRecordsByValidEventTypes(recordsFromFile);
                }

                // Определяем минимальную и максимальную дату из записей
                var validDates = recordsFromFile
                    .Where(r => DateTime.TryParse(r.recordTime.ToString(), out _))
                    .Select(r => DateTime.Parse(r.recordTime.ToString()));

                // Dates come from parsing recordTime's text; records whose time does not parse are
                // left out of the range but stay in the list. If no time parses, the previous
                // defaults remain.
                if (validDates.Any())
                {
                    defaultDateFrom = validDates.Min().Date;
                    defaultDateTo = validDates.Max().Date.AddDays(1);
                }

                // Must follow the date update so the new Filter uses the file's span.
                OnResetFilters(null);

                // Порядок записей по номеру в зависимости от IsInvertOrder
                if (IsInvertOrder) 
                {
                    // Sorting parses each recordNumber's text as an int, so every number must
                    // format as an integer.
                    recordsFromFile = recordsFromFile
                        .OrderBy(r => int.Parse(r.recordNumber.ToString()))
                        .ToList();
                }
                else
                {
                    recordsFromFile = recordsFromFile
                        .OrderByDescending(r => int.Parse(r.recordNumber.ToString()))
                        .ToList();
                }

                Records = new ObservableCollection<Record>(recordsFromFile);
                // SortedRecords is filled before OnSelectFilter so the highest-numbered record can
                // be picked as the selection first.
                SortedRecords = new ObservableCollection<Record>(recordsFromFile);

                // Выделяем последнюю запись
                SelectedRecord = SortedRecords
                    .OrderByDescending(r => int.Parse(r.recordNumber.ToString()))
                    .FirstOrDefault();

                // Runs the full pipeline with the fresh Filter, any existing search text and
                // translates, then sets focus.
                OnSelectFilter(null);
            }
        }

        #region Настройки
        /// <summary>
        /// Refilters only when records exist. Records read while debug mode was off stay without
        /// the event types EventTypeFilter removed; a settings change does not re-read the file.
        /// </summary>
        private void OnSettingsChanged(object sender, EventArgs e)
        {
            // Применяем фильтры, если есть записи
            if (Records != null && Records.Any())
            {
                OnSelectFilter(null);
            }
        }

        /// <summary>
        /// Flips the order flag, re-sorts Records by numeric record number, and reruns the pipeline
        /// so SortedRecords and the surrounding filter follow the new order.
        /// </summary>
        private void OnChangeOrderExecuted(object p)
        {
            IsInvertOrder = !IsInvertOrder;

            if (IsInvertOrder)
            {
                Records = new ObservableCollection<Record>(
                    Records.OrderBy(r => int.Parse(r.recordNumber.ToString()))
                );
            }
            else
            {
                Records = new ObservableCollection<Record>(
                    Records.OrderByDescending(r => int.Parse(r.recordNumber.ToString()))
                );
            }

            OnSelectFilter(p);
        }

        #endregion

        /// <summary>
        /// Focuses the selected record if it is still displayed; otherwise focuses the
        /// highest-numbered displayed record, or null when the list is empty.
        /// </summary>
        private void FlipFlopFocusedItem()
        {
            FocusedRecord = null;

            if (SortedRecords.Contains(SelectedRecord))
            {
                FocusedRecord = SelectedRecord;
            }
            else
            {
                FocusedRecord = SortedRecords.OrderByDescending(r => int.Parse(r.recordNumber.ToString()))
                    .FirstOrDefault();
            }
        }
        #endregion

        #region Отладка
        /// <summary>
        /// Only changes the setting; no refilter is started here directly.
        /// </summary>
        private void OnToggleDebugExecuted(object p)
        {
            AppSettingsManager.ToggleDebug();
        }
        #endregion

        #region Экспорт

        /// <summary>
        /// Writes SortedRecords as semicolon-separated UTF-8 text with a byte-order mark, one row
        /// per unit short translation, repeating the record's number, time, signal and format on
        /// each row; a record with three units gives three rows. Line breaks in the event text
        /// become spaces, and no field is quoted.
        /// </summary>
        private void OnExportCsvCommandExecuted(object p)
        {
            try
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv",
                    Title = "Экспортировать в CSV",
                    FileName = "records.csv"
                };
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    using (var writer = new StreamWriter(saveFileDialog.FileName, false, Encoding.UTF8))
                    {
                        // Header row whose five columns match the five values joined for each row.
                        writer.WriteLine("№;Дата;Сигнал;Формат;Событие");
                        foreach (var record in SortedRecords)
                        {
                            var lines = record.info?.Units?.Select(u => u.ShortTranslation).ToList()
                                        ?? new System.Collections.Generic.List<string> { "" };
                            // A record with a null or empty unit list still gets one row with an
                            // empty event column.
                            if (!lines.Any()) lines.Add("");
                            foreach (var line in lines)
                            {
                                string csvLine = string.Join(";",
                                    record.recordNumber,
                                    record.recordTime,
                                    record.RecordSignalTranslate?.ShortTranslation ?? "-",
                                    record.RecordFormatTranslate?.ShortTranslation ?? "-",
                                    (line ?? "").Replace("\n", " ").Replace("\r", " ")
                                );
                                writer.WriteLine(csvLine);
                            }
                        }
                    }
                    // Shown only after the using block has flushed and closed the file.
                    MessageBox.Show("Экспорт завершён!", "Экспорт CSV", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Any error, including one from the dialog or the file, is reported here, and the
                // export stops.
                MessageBox.Show($"Ошибка экспорта: {ex.Message}", "Экспорт CSV", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Disabled until the displayed list has at least one record.
        /// </summary>
        private bool CanExportCsvCommandExecute(object p) => SortedRecords != null && SortedRecords.Count > 0;
        #endregion
    }
}
