/*
 * Hosts the task list view. Once loaded, it adds a TaskList view to ui_Content and awaits the
 * refresh of the TaskListVM taken from DataContext. If the refresh fails, it shows the view
 * model's last error in a modal dialog and sets IsEnable to false. Closing the window sets
 * IsClosedWindow on the view model, so a refresh that finishes later shows no dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using IXVEVO.SCCM.Asset;
using IXVEVO.SCCM.TaskManagement.ViewModel;
using IXVEVO.SCCM.TaskManagement.View.Content;


namespace IXVEVO.SCCM.TaskManagement
{
    /// <summary>
    /// Interaction logic for TaskListWindow.xaml
    /// </summary>
    public partial class TaskListWindow : Window
    {
        #region Constructor/Destructor
        public TaskListWindow()
        {
            InitializeComponent();

            this.Loaded += TaskListWindow_Loaded;
            Closed += TaskListWindow_Closed;
        }

        private void TaskListWindow_Closed(object sender, EventArgs e)
        {
            TaskListVM vm = this.DataContext as TaskListVM;
            if (vm == null)
                return;
            vm.IsClosedWindow = true;
        }
        #endregion

        #region Event Handler
        private async void TaskListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TaskListVM vm = this.DataContext as TaskListVM;
            if (vm == null)
                return;

            ui_Content.Children.Add(new View.Content.TaskList());

            bool result = await vm.TaskRefresh();
            // The window may have closed while the refresh was awaited, and this check stops the
            // error dialog from appearing after that.
            if (vm.IsClosedWindow)
                return;
            if (!result)
            {
                Window d = new CommonDialog(CommonDialog.CommonDialogType.OK, "Error", vm.GetLastError());
                d.Owner = Window.GetWindow(this);
                d.ShowDialog();
                vm.IsEnable = false;
            }
        }
        #endregion
    }
}
