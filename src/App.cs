using System;
using System.Windows;
using IXVEVO.SCCM.TaskManagement.ViewModel;

namespace IXVEVO.SCCM.TaskManagement
{
    /// <summary>
    /// Starts the module on its Task List window.
    /// </summary>
    public static class App
    {
        [STAThread]
        public static void Main()
        {
            new Application().Run(new TaskListWindow() { DataContext = new TaskListVM() });
        }
    }
}
