/*
 * Defines an attached property that holds a Record. When it changes on a DataGrid that has a
 * selected item, a call queued through InvokeAsync refreshes the grid's layout and scrolls the
 * property's current value into view. Queuing lets the change finish before scrolling;
 * non-DataGrid targets and grids with no selection are ignored.
 */
using LogReader.Models;
using System.Windows;
using System.Windows.Controls;

namespace LogReader.Views.AttachedProperty
{
    public class SelectingItemAttachedProperty
    {
        public static readonly DependencyProperty SelectingItemProperty =
            DependencyProperty.RegisterAttached("SelectingItem", typeof(Record), 
                typeof(SelectingItemAttachedProperty), new PropertyMetadata(null, OnSelectingItemChanged));

        public static Record GetSelectingItem(DependencyObject target)
        {
            return (Record) target.GetValue(SelectingItemProperty);
        }

        public static void SetSelectingItem(DependencyObject target, Record value)
        {
            target.SetValue(SelectingItemProperty, value);
        }

        private static void OnSelectingItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid == null || grid.SelectedItem == null) return;
            grid.Dispatcher.InvokeAsync(() =>
            {
                var item = GetSelectingItem(sender);
                grid.UpdateLayout();
                grid.ScrollIntoView(item);
            });
        }
    }
}
