/*
 * A WPF user control lists tasks from a TaskListVM data context and handles its new, delete and
 * refresh buttons and custom column sorting. Each button handler reads the view model from
 * DataContext and awaits an async view-model call. When that call returns false, it shows a
 * CommonDialog with the view model's last error, unless IsClosedWindow is set, in which case it
 * returns silently. Sorting replaces the DataGrid's built-in sort with SortTaskRunDate for the two
 * run-date columns or SortOtherTaskItem for the rest. Both comparers treat empty values as the
 * lowest and flip the sign of each comparison for descending order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using IXVEVO.SCCM.Asset;
using IXVEVO.SCCM.Asset.Log;
using IXVEVO.SCCM.TaskManagement.ViewModel;
using IXVEVO.SCCM.TaskManagement.View;
using static IXVEVO.SCCM.TaskManagement.ViewModel.TaskListVM;
using IXVEVO.SCCM.HPSMInterface.Resources;

namespace IXVEVO.SCCM.TaskManagement.View.Content
{
    #region TaskList
    public partial class TaskList : UserControl
    {
        /// <summary>
        /// Starts five seconds in the past so the very first refresh click passes the five-second
        /// throttle in OnRefreshButtonClicked.
        /// </summary>
        private DateTime LastRunDateTime = DateTime.Now.AddSeconds(-5);
        public TaskList()
        {
            this.InitializeComponent();
            // The Loaded handler only writes the current function name to the log.
            this.Loaded += OnTaskList_Loaded;
        }

        private void OnTaskList_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.WriteCurrentFuntionName();
        }

        /// <summary>
        /// Loads the task-creation dialog's model first and shows the dialog only if that load
        /// succeeds; a task is created only when the dialog returns true.
        /// </summary>
        private async void OnNewTaskClicked(object sender, RoutedEventArgs e)
        {
            TaskListVM vm = this.DataContext as TaskListVM;

            if (vm == null)
                return;

            TaskManagementWindow dlg = new TaskManagementWindow();

            TaskManagementWindowViewModel dlgVM = new TaskManagementWindowViewModel();

            // The names of all listed tasks are handed to the dialog model as not-allowed names.
            List<string> nameList = new List<string>();

            foreach ( TaskListVM.TaskVM task in vm.TaskList )
            {
                nameList.Add(task.Name);
            }

            dlgVM.SetNotAllowedTaskNames(nameList);

            // The busy flag covers only dlgVM.Refresh and is cleared on both the failure and
            // success paths before any dialog is shown.
            vm.IsAyncOperationRunning = true;

            if (!await dlgVM.Refresh())
            {
                vm.IsAyncOperationRunning = false;

                // IsClosedWindow is checked after every await, and when it is set the handler
                // returns without opening a dialog.
                if (vm.IsClosedWindow)
                    return;

                CommonDialog dialog = new CommonDialog(CommonDialog.CommonDialogType.Error_OpKO, "Error", dlgVM.GetLastError());
                // Setting Owner to the hosting window keeps the error dialog modal to it and
                // centred on it.
                dialog.Owner = Window.GetWindow(this);
                dialog.ShowDialog();

                return;
            }

            vm.IsAyncOperationRunning = false;

            if (vm.IsClosedWindow)
                return;

            dlg.DataContext = dlgVM;
            dlg.Owner = Window.GetWindow(this);
            if (dlg.ShowDialog() == true)
            {
                // CreateNewTask receives the dialog model carrying what the user entered.
                if (!await vm.CreateNewTask(dlgVM))
                {
                    if (vm.IsClosedWindow)
                        return;

                    CommonDialog dialog = new CommonDialog(CommonDialog.CommonDialogType.Error_OpKO, "Error", vm.GetLastError());
                    dialog.Owner = Window.GetWindow(this);
                    dialog.ShowDialog();
                }
            }
        }

        private async void OnDeleteButtonClicked(object sender, RoutedEventArgs e)
        {
            TaskListVM vm = this.DataContext as TaskListVM;

            if (vm == null)
                return;

            // DeleteTask takes no arguments, so which tasks it removes is decided inside the view
            // model; it runs only when the user answers yes.
            CommonDialog confirmDialog = new CommonDialog(CommonDialog.CommonDialogType.Question_YesNo, "Confirm Delete", "Are you sure you want to permanently delete all selected tasks?\nYou cannot undo this action.");
            confirmDialog.Owner = Window.GetWindow(this);

            if (confirmDialog.ShowDialog() == true)
            {
                if(!await vm.DeleteTask())
                {
                    if (vm.IsClosedWindow)
                        return;

                    CommonDialog dialog = new CommonDialog(CommonDialog.CommonDialogType.Error_OpKO, "Error", vm.GetLastError());
                    dialog.Owner = Window.GetWindow(this);
                    dialog.ShowDialog();
                }
            }
        }

        private async void OnRefreshButtonClicked(object sender, RoutedEventArgs e)
        {
            DateTime current = DateTime.Now;
            // Clicks within five seconds of the last accepted one are ignored: accepted at t=0, a
            // click at t=3 gives 3 < 5 and returns, a click at t=6 runs and becomes the new
            // timestamp. The timestamp is updated before the DataContext check.
            if ((current - LastRunDateTime).TotalSeconds < 5 )
                return;
            else
                LastRunDateTime = current;

            TaskListVM vm = this.DataContext as TaskListVM;

            if (vm == null)
                return;

            if (!await vm.TaskRefresh())
            {
                if (vm.IsClosedWindow)
                    return;

                CommonDialog dialog = new CommonDialog(CommonDialog.CommonDialogType.Error_OpKO, "Error", vm.GetLastError());
                dialog.Owner = Window.GetWindow(this);
                dialog.ShowDialog();
                //if there was an unhandled error during the refresh then shutdown the content so the user must restart TM
                vm.IsEnable = false;
            }
        }

        /// <summary>
        /// The direction toggles from the column's current state: Ascending becomes Descending, and
        /// anything else, including no sort yet, becomes Ascending. Setting e.Handled keeps the
        /// DataGrid from applying its own sort on top.
        /// </summary>
        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // CustomSort exists only on ListCollectionView, so the cast requires the default view
            // to be of that type.
            ListCollectionView viewSource = (ListCollectionView)CollectionViewSource.GetDefaultView(DataGrid_TaskList.ItemsSource);

            if (viewSource == null)
                return;

            if (e.Column != null && e.Column.CanUserSort && e.Column.SortMemberPath == "LastRunDate")
            {
                if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                {
                    viewSource.CustomSort = new SortTaskRunDate(false);
                    e.Column.SortDirection = System.ComponentModel.ListSortDirection.Descending;
                }
                else
                {
                    viewSource.CustomSort = new SortTaskRunDate(true);
                    e.Column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                }
                e.Handled = true;
            }
            else if (e.Column != null && e.Column.CanUserSort && e.Column.SortMemberPath == "NextRunDate")
            {
                if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                {
                    viewSource.CustomSort = new SortTaskRunDate(false,true);
                    e.Column.SortDirection = System.ComponentModel.ListSortDirection.Descending;
                }
                else
                {
                    viewSource.CustomSort = new SortTaskRunDate(true,true);
                    e.Column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                }
                e.Handled = true;
            }
            else if ( e.Column != null && e.Column.CanUserSort )
            {
                // Enum.Parse maps SortMemberPath to a TaskItemColumn name; a path that matches no
                // name throws, the exception is swallowed, e.Handled stays false and the
                // DataGrid's built-in sort runs instead.
                try
                {
                    if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                    {
                        viewSource.CustomSort = new SortOtherTaskItem((SortOtherTaskItem.TaskItemColumn)Enum.Parse(typeof(SortOtherTaskItem.TaskItemColumn), e.Column.SortMemberPath), false);
                        e.Column.SortDirection = System.ComponentModel.ListSortDirection.Descending;
                    }
                    else
                    {
                        viewSource.CustomSort = new SortOtherTaskItem((SortOtherTaskItem.TaskItemColumn)Enum.Parse(typeof(SortOtherTaskItem.TaskItemColumn), e.Column.SortMemberPath), true);
                        e.Column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                    }
                    e.Handled = true;
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Orders TaskVM items by LastRunDate, or by NextRunDate when _bNextRun is set, parsing the
    /// date strings.
    /// </summary>
    public class SortTaskRunDate : System.Collections.IComparer
    {
        /// <summary>
        /// True means ascending, because it selects the +1 multiplier on every comparison.
        /// </summary>
        bool _direction;
        bool _bNextRun;

        /// <summary>
        /// The one-argument form always compares LastRunDate.
        /// </summary>
        public SortTaskRunDate( bool direction )
        {
            _direction = direction;
            _bNextRun = false;
        }

        public SortTaskRunDate(bool direction, bool bNextRun)
        {
            _direction = direction;
            _bNextRun = bNextRun;
        }

        public int Compare(object x, object y)
        {
            // Any item that is not a TaskVM compares equal to everything.
            if (!(x is TaskListVM.TaskVM))
                return 0;
            if (!(y is TaskListVM.TaskVM))
                return 0;

            TaskListVM.TaskVM taskX = x as TaskListVM.TaskVM;
            TaskListVM.TaskVM taskY = y as TaskListVM.TaskVM;

            if( _bNextRun )
            {
                // Empty dates rank lowest: ascending with x empty and y set gives (1)*(-1) = -1,
                // so the empty one comes first; descending gives 1, so it goes last.
                if (string.IsNullOrEmpty(taskX.NextRunDate) && string.IsNullOrEmpty(taskY.NextRunDate))
                    return 0;
                else if (!string.IsNullOrEmpty(taskX.NextRunDate) && string.IsNullOrEmpty(taskY.NextRunDate))
                {
                    if (!_direction)
                        return -1;
                    else
                        return 1;
                }
                else if (string.IsNullOrEmpty(taskX.NextRunDate) && !string.IsNullOrEmpty(taskY.NextRunDate))
                    return (_direction ? 1 : -1) * (-1);
            }
            else
            {
                if (string.IsNullOrEmpty(taskX.LastRunDate) && string.IsNullOrEmpty(taskY.LastRunDate))
                    return 0;
                else if (!string.IsNullOrEmpty(taskX.LastRunDate) && string.IsNullOrEmpty(taskY.LastRunDate))
                {
                    if (!_direction)
                        return -1;
                    else
                        return 1;
                }
                else if (string.IsNullOrEmpty(taskX.LastRunDate) && !string.IsNullOrEmpty(taskY.LastRunDate))
                    return (_direction ? 1 : -1) * (-1);

                // Convert.ToDateTime parses with the current culture and throws FormatException on
                // text it cannot read as a date.
                DateTime x1 = Convert.ToDateTime(taskX.LastRunDate);
                DateTime y1 = Convert.ToDateTime(taskY.LastRunDate);

                // Descending with x earlier than y: CompareTo gives -1, times -1 is 1, so the
                // later date is placed first.
                return (_direction ? 1 : -1) * x1.CompareTo(y1);
            }

            //Both are not null
            {
                // Reached only for NextRunDate with both values non-empty, since the LastRunDate
                // branch always returns.
                DateTime x1 = Convert.ToDateTime(taskX.NextRunDate);
                DateTime y1 = Convert.ToDateTime(taskY.NextRunDate);

                return (_direction ? 1 : -1) * x1.CompareTo(y1);
            }
        }
    }

    public class SortOtherTaskItem : System.Collections.IComparer
    {
        /// <summary>
        /// Member names must match the columns' SortMemberPath strings for Enum.Parse; LastRunDate
        /// and NextRunDate are caught by the earlier branches in DataGrid_Sorting and would return
        /// 0 here.
        /// </summary>
        public enum TaskItemColumn
        {
            Status,
            StatusDetail,
            Name,
            Type,
            PolicyName,
            GroupName,
            LastRunDate,
            NextRunDate
        };

        /// <summary>
        /// True means ascending, as in SortTaskRunDate.
        /// </summary>
        bool _direction;
        TaskItemColumn _itemColumn;

        public SortOtherTaskItem(TaskItemColumn col, bool direction)
        {
            _itemColumn = col;
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            if (!(x is TaskListVM.TaskVM))
                return 0;
            if (!(y is TaskListVM.TaskVM))
                return 0;

            TaskListVM.TaskVM taskX = x as TaskListVM.TaskVM;
            TaskListVM.TaskVM taskY = y as TaskListVM.TaskVM;

            string xStr, yStr;

            // Status and StatusDetail are compared by their localized text from MUIManager, so
            // they sort in the order the user reads them; the other columns compare raw values.
            if (_itemColumn == TaskItemColumn.Status)
            {
                xStr = MUIManager.Instance.GetString(taskX.Status);
                yStr = MUIManager.Instance.GetString(taskY.Status);
            }
            else if (_itemColumn == TaskItemColumn.StatusDetail)
            {
                xStr = MUIManager.Instance.GetString(taskX.StatusDetail);
                yStr = MUIManager.Instance.GetString(taskY.StatusDetail);
            }
            else if (_itemColumn == TaskItemColumn.Type)
            {
                xStr = taskX.Type;
                yStr = taskY.Type;
            }
            else if (_itemColumn == TaskItemColumn.Name)
            {
                xStr = taskX.Name;
                yStr = taskY.Name;
            }
            else if (_itemColumn == TaskItemColumn.PolicyName)
            {
                xStr = taskX.PolicyName;
                yStr = taskY.PolicyName;
            }
            else if (_itemColumn == TaskItemColumn.GroupName)
            {
                xStr = taskX.GroupName;
                yStr = taskY.GroupName;
            }
            else
                return 0;

            // Empty or null strings rank lowest, using the same sign rules as the run-date
            // comparer.
            if (string.IsNullOrEmpty(xStr) && string.IsNullOrEmpty(yStr) )
                return 0;
            else if (!string.IsNullOrEmpty(xStr) && string.IsNullOrEmpty(yStr))
            {
                if (!_direction)
                    return -1;
                else
                    return 1;
            }
            else if (string.IsNullOrEmpty(xStr) && !string.IsNullOrEmpty(yStr))
                return (_direction ? 1 : -1) * (-1);

            // string.CompareTo compares using the current culture, so letter case and accents
            // follow culture rules rather than ordinal order.
            return (_direction ? 1 : -1) * xStr.CompareTo(yStr);
        }
    }

    #endregion
}
