/*
 * Edits the stored display settings: how many records to show before and after an event, and which
 * event types are included. On construction it copies values from AppSettingsManager and builds
 * one EventSelectionItem for each event known to EventManager. Nothing is written back until Save,
 * which stores the counts and an inclusion map covering all listed events, then closes the window
 * with true. Cancel closes with false, and Reset only changes the edited values.
 */
using LogReader.Commands;
using LogReader.Models;
using LogReader.Models.Events;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LogReader.ViewModels
{
    /// <summary>
    /// IsSelected goes through Set so a check box bound to it updates when Reset clears it; the
    /// other properties are plain auto-properties filled once by LoadSettings.
    /// </summary>
    public class EventSelectionItem : BaseViewModel
    {
        private bool _isSelected;
        public string Description { get; set; }
        public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }
        public string Color { get; set; }
        public string EventId { get; set; }
    }
    public class SettingsViewModel : BaseViewModel
    {
        private int _recordsBefore;
        private int _recordsAfter;
        private ObservableCollection<EventSelectionItem> _events;
        private string _defaultEventId;
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ResetCommand { get; }
        public ICommand IncreaseRecordsBeforeCommand { get; }
        public ICommand DecreaseRecordsBeforeCommand { get; }
        public ICommand IncreaseRecordsAfterCommand { get; }
        public ICommand DecreaseRecordsAfterCommand { get; }
        public int RecordsBefore
        {
            get => _recordsBefore;
            // Negative input is clamped, so -3 becomes 0; RecordsAfter works the same way.
            set => Set(ref _recordsBefore, Math.Max(0, value));
        }

        public int RecordsAfter
        {
            get => _recordsAfter;
            set => Set(ref _recordsAfter, Math.Max(0, value));
        }

        public ObservableCollection<EventSelectionItem> Events
        {
            get => _events;
            set => Set(ref _events, value);
        }

        public string DefaultEventId
        {
            get => _defaultEventId;
            set => Set(ref _defaultEventId, value);
        }

        public SettingsViewModel()
        {
            SaveCommand = new LambdaCommand(OnSaveExecuted, CanExecute);
            CancelCommand = new LambdaCommand(OnCancelExecuted, CanExecute);
            ResetCommand = new LambdaCommand(OnResetExecuted, CanExecute);

            IncreaseRecordsBeforeCommand = new LambdaCommand(OnIncreaseRecordsBefore, CanExecute);
            DecreaseRecordsBeforeCommand = new LambdaCommand(OnDecreaseRecordsBefore, CanExecute);
            IncreaseRecordsAfterCommand = new LambdaCommand(OnIncreaseRecordsAfter, CanExecute);
            DecreaseRecordsAfterCommand = new LambdaCommand(OnDecreaseRecordsAfter, CanExecute);
            LoadSettings();
        }
        private void LoadSettings()
        {
            RecordsBefore = AppSettingsManager.RecordsBefore;
            RecordsAfter = AppSettingsManager.RecordsAfter;

            var events = Models.Events.EventManager.GetListEvents;
            Events = new ObservableCollection<EventSelectionItem>();
            bool isIncluded;
            foreach (var evnt in events)
            {
                // An event missing from the saved map, or mapped to false, starts unchecked.
                isIncluded = AppSettingsManager.EventsToInclude.TryGetValue(evnt.Key, out var include) && include;
                
                Events.Add(new EventSelectionItem
                {
                    Description = evnt.Value.Description, 
                    IsSelected = isIncluded, 
                    Color = evnt.Value.Color, 
                    EventId = evnt.Key
                });
            }
        }

        private bool CanExecute(object p) => true;
        private void OnSaveExecuted(object p)
        {
            AppSettingsManager.RecordsBefore = RecordsBefore;
            AppSettingsManager.RecordsAfter = RecordsAfter;
            // Replaces the whole map, so an id saved earlier but no longer listed by EventManager
            // is dropped.
            AppSettingsManager.EventsToInclude = Events.ToDictionary(e => e.EventId, e => e.IsSelected);

            // The settings are stored even when p is not a Window; CloseWindow then does nothing.
            CloseWindow(p as Window, true);
        }

        private void OnCancelExecuted(object p)
        {
            CloseWindow(p as Window, false);
        }
        /// <summary>
        /// Clears only the edited values; AppSettingsManager keeps the old ones until Save.
        /// </summary>
        private void OnResetExecuted(object p)
        {
            RecordsBefore = 0;
            RecordsAfter = 0;
            foreach (var item in Events)
            {
                item.IsSelected = false;
            }
        }

        private void OnIncreaseRecordsBefore(object p)
        {
            RecordsBefore++;
        }
        private void OnDecreaseRecordsBefore(object p)
        {
            if (RecordsBefore > 0)
                RecordsBefore--;
        }
        private void OnIncreaseRecordsAfter(object p)
        {
            RecordsAfter++;
        }
        private void OnDecreaseRecordsAfter(object p)
        {
            if (RecordsAfter > 0)
                RecordsAfter--;
        }

        /// <summary>
        /// Setting DialogResult lets the code that opened the dialog tell Save from Cancel; a null
        /// window is ignored.
        /// </summary>
        private void CloseWindow(Window window, bool result)
        {
            if (window != null)
            {
                window.DialogResult = result;
                window.Close();
            }
        }
    }
}
