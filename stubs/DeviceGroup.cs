// Stand-in for the console's device-group module: the group list, its view models and the
// new-group dialog, on the stand-in server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using IXVEVO.SCCM.Asset;
using IXVEVO.SCCM.Asset.ViewModel;
using IXVEVO.SCCM.DeviceGroup.ViewModel;
using IXVEVO.SCCM.HPSMInterface;

namespace IXVEVO.SCCM.DeviceGroup.ViewModel
{
    public class GroupVM
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class GroupListVM : ViewModelBase
    {
        private List<GroupVM> _GroupList = new List<GroupVM>();
        /// <summary>
        /// Replaced as a whole on each load, so a bound list is never edited from another thread.
        /// </summary>
        public List<GroupVM> GroupList
        {
            get { return _GroupList; }
            private set
            {
                _GroupList = value;
                OnPropertyChanged("GroupList");
            }
        }

        private string errorMsg = "";
        public string GetLastError()
        {
            string temp = errorMsg;
            errorMsg = "";
            return temp;
        }

        public Task<bool> Refresh()
        {
            return Run(() => { });
        }

        public Task<bool> CreateGroupAsync(string parentId, string name)
        {
            return Run(() => HPSMManager.Instance.CreateGroup(parentId, name).Wait());
        }

        /// <summary>
        /// Runs the server call, then reloads the list; false with the error kept on failure.
        /// </summary>
        private Task<bool> Run(Action call)
        {
            return Task.Run(() =>
            {
                try
                {
                    call();
                    GroupList = HPSMManager.Instance.GetGroups().Result.Select(x => new GroupVM() { ID = x.id, Name = x.name }).ToList();
                    return true;
                }
                catch (Exception ex)
                {
                    errorMsg = ex.GetBaseException().Message;
                    return false;
                }
            });
        }
    }

    public class UpdateGroupVM
    {
        public GroupListVM GroupListVM { get; set; }
        public GroupVM SelectedGroup { get; set; }
        public string GroupName { get; set; }
    }
}

namespace IXVEVO.SCCM.DeviceGroup
{
    /// <summary>
    /// Asks for the parent group and the name of a new group; its DataContext is an UpdateGroupVM.
    /// </summary>
    public class NewGroupDialog : Window
    {
        public NewGroupDialog()
        {
            ComboBox parent = new ComboBox() { DisplayMemberPath = "Name", Margin = new Thickness(0, 4, 0, 10) };
            parent.SetBinding(ComboBox.ItemsSourceProperty, "GroupListVM.GroupList");
            parent.SetBinding(ComboBox.SelectedItemProperty, new Binding("SelectedGroup") { Mode = BindingMode.TwoWay });
            TextBox name = new TextBox() { Margin = new Thickness(0, 4, 0, 0) };
            name.SetBinding(TextBox.TextProperty, new Binding("GroupName") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            Button ok = DialogLayout.Build(this, "New Group", "OK", "Cancel", new TextBlock() { Text = "Parent Group" }, parent, new TextBlock() { Text = "Group Name" }, name);
            ok.IsEnabled = false;
            SelectionChangedEventHandler check = (s, e) => ok.IsEnabled = parent.SelectedItem != null && !string.IsNullOrWhiteSpace(name.Text);
            parent.SelectionChanged += check;
            name.TextChanged += (s, e) => check(s, null);
        }
    }
}
