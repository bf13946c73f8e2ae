/*
 * Code-behind for the task setup dialog, working on the TaskManagementWindowViewModel held in
 * DataContext. Start closes with DialogResult true only after the policy, group and start time
 * pass their checks. The date picker and the time picker each rebuild DatetimeValue, one taking
 * the date part and the other the hour and minute. The Add button either creates a group through
 * NewGroupDialog or walks through creating, editing and saving a new policy and then selects it.
 * Task-name validation errors and an empty-name check decide whether Start is enabled. Closed sets
 * IsClosedWindow so that awaited work finishing later shows no dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using IXVEVO.SCCM.Asset;
using IXVEVO.SCCM.Asset.Log;
using IXVEVO.SCCM.DeviceGroup;
using IXVEVO.SCCM.DeviceGroup.ViewModel;
using IXVEVO.SCCM.PolicyManagement;

namespace IXVEVO.SCCM.TaskManagement
{
    /// <summary>
    /// Interaction logic for TaskManagementWindow.xaml
    /// </summary>
    public partial class TaskManagementWindow : Window
    {
        /// <summary>
        /// Holds the validation errors currently reported for ui_TaskName. OnValidationError adds
        /// and removes entries, and Start is enabled only while this collection is empty.
        /// </summary>
        private ObservableCollection<ValidationError> _ValidationErrors = new ObservableCollection<ValidationError>();

        #region Constructor/Destructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public TaskManagementWindow()
        {
            InitializeComponent();
            this.Unloaded += TaskManagementWindow_Unloaded;
            this.Loaded += TaskManagementWindow_Loaded;
            Closed += TaskManagementWindow_Closed;
        }

        #endregion

        #region Event Hander

        private void TaskManagementWindow_Closed(object sender, EventArgs e)
        {
            TaskManagementWindowViewModel vm = this.DataContext as TaskManagementWindowViewModel;
            if (vm == null)
                return;
            // The async handlers below read this flag after each await, so results that arrive
            // after closing show no dialog.
            vm.IsClosedWindow = true;
        }

        private void TaskManagementWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ui_TimePicker.OnDateTimeChanged += ui_TimePicker_OnDateTimeChanged;
            ui_Group.IsDropDownOpen = true;
            ui_Group.IsDropDownOpen = false;
            ui_Policy.IsDropDownOpen = true;
            ui_Policy.IsDropDownOpen = false;

            // Routes validation errors raised by ui_TaskName's bindings to OnValidationError. The
            // matching removal is in the Unloaded handler, so the two stay paired.
            Validation.AddErrorHandler(ui_TaskName, OnValidationError);
        }

        private void TaskManagementWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            ui_TimePicker.OnDateTimeChanged -= ui_TimePicker_OnDateTimeChanged;

            Validation.RemoveErrorHandler(ui_TaskName, OnValidationError);
        }

        #endregion

        #region Event Handlers

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // False tells the caller that nothing is to be created from the inputs.
            DialogResult = false;

            Close();
        }

        /// <summary>
        /// Start Button Click Event
        /// </summary>
        /// <param name="sender">
        /// Button Object
        /// </param>
        /// <param name="e">
        /// EventArgs
        /// </param>
        private void OnStartButtonClicked(object sender, RoutedEventArgs e)
        {
            TaskManagementWindowViewModel vm = this.DataContext as TaskManagementWindowViewModel;
            CommonDialog dcheck = null;

            // The checks run in order and only the first failure is shown: a missing or non-valid
            // policy, then a missing group, then a time too far in the past. PolicyState is
            // lowercased before the comparison, so "Valid" and "VALID" both pass.
            if (vm.SelectedPolicyVM == null || vm.SelectedPolicyVM.PolicyState.ToLower() != "valid")
            {
                dcheck = new CommonDialog(CommonDialog.CommonDialogType.OK, "Task Validation", "Policy is not selected.");
            }
            else if (vm.SelectedGroupVM == null)
            {
                dcheck = new CommonDialog(CommonDialog.CommonDialogType.OK, "Task Validation", "Group is not selected.");
            }
            else if (vm.DatetimeValue <= DateTime.Now.AddMinutes(-10))
            {
                dcheck = new CommonDialog(CommonDialog.CommonDialogType.OK, "Task Validation", "Date and time is not valid.");
            }

            // A dialog exists only if a check failed. The window then stays open so the user can
            // correct the input.
            if(dcheck != null)
            {
                dcheck.Owner = this;
                dcheck.ShowDialog();
                return;
            }

            // True tells the caller that the policy, group and time passed the checks above.
            DialogResult = true;

            Close();
        }
        
        /// <summary>
        /// Event handler for Add New Group or Policy Button
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private async void OnAddButtonClicked(object sender, RoutedEventArgs e)
        {
            TaskManagementWindowViewModel vmOrigin = this.DataContext as TaskManagementWindowViewModel;
            if (vmOrigin == null)
                return;

            // The Policy branch uses this PolicyListVM.
            PolicyListViewModel policyListVM = vmOrigin.PolicyListVM;

            // The button's Tag selects the branch, "Group" or "Policy". Any other tag does
            // nothing.
            Button btn = sender as Button;
            string type = btn.Tag as string;

            if(type == "Group")
            {
                UpdateGroupVM uVM = new UpdateGroupVM();
                // The new-group dialog gets the window's own group list, so the parent it offers
                // comes from the same groups.
                uVM.GroupListVM = vmOrigin.GroupListVM;

                NewGroupDialog dp = new NewGroupDialog()
                {
                    Owner = Window.GetWindow(this),
                    DataContext = uVM
                };
                dp.ShowDialog();

                if (dp.DialogResult == true)
                {
                    // Creates the group under the parent picked in the dialog. CreateGroup also
                    // re-selects the previously chosen group by ID from GroupListVM.GroupList.
                    bool result = await vmOrigin.CreateGroup(uVM.SelectedGroup.ID, uVM.GroupName);

                    // The window may have closed during the await, and then no error dialog is
                    // shown.
                    if (vmOrigin.IsClosedWindow)
                        return;

                    if (!result)
                    {
                        Window d = new CommonDialog(CommonDialog.CommonDialogType.OK, "Error", vmOrigin.GetLastError());
                        d.Owner = Window.GetWindow(this);
                        d.ShowDialog();
                    }
                }
            }
            else if(type == "Policy")
            {
                try
                {
                    NewPolicyWindow nw = new NewPolicyWindow();
                    nw.Owner = Window.GetWindow(this);
                    // The names of existing policies are handed to the new-policy window through
                    // SetPolicyName before it is shown.
                    IEnumerable<string> names = policyListVM.PolicyList.Select(x => x.Name);
                    NewPolicyWindowViewModel npVM = new NewPolicyWindowViewModel();
                    nw.DataContext = npVM;
                    nw.SetPolicyName(names);
                    nw.ShowDialog();

                    if (nw.DialogResult == false)
                        return;

                    // The busy flag is raised for each server call and cleared before the policy
                    // editor opens. The catch block clears it as well, because an exception skips
                    // the normal reset.
                    vmOrigin.IsAyncOperationRunning = true;

                    string newPolicyName = nw.GetPolicyName();
                    // Creates the policy on the server with the name entered in the dialog. The
                    // returned Policy is wrapped in a view model and refreshed before the editor
                    // window opens.
                    IXVEVO.Hpsm.Web.PolicyMgmt.Policy newPolicy = await policyListVM.CreatePolicy(newPolicyName, "LimitedPolicy");

                    IXVEVO.SCCM.PolicyManagement.PolicyListViewModel.PolicyViewModel newPolicyVM = new PolicyManagement.PolicyListViewModel.PolicyViewModel(newPolicy, true);

                    IXVEVO.SCCM.PolicyManagement.PolicyWindow w = new PolicyManagement.PolicyWindow();
                    await newPolicyVM.Refresh();

                    vmOrigin.IsAyncOperationRunning = false;

                    IXVEVO.SCCM.PolicyManagement.ViewModel.PolicyWindowViewModel PolicyWindowVM = new PolicyManagement.ViewModel.PolicyWindowViewModel(newPolicyVM);
                    w.DataContext = PolicyWindowVM;
                    w.Owner = Window.GetWindow(this);
                    w.ShowDialog();

                    if (w.DialogResult == true)
                    {
                        // The configuration group named "Summary" supplies the validity flag
                        // passed to SavePolicy. First throws if no such group exists, and the
                        // catch below then reports it.
                        PolicyManagement.PolicyConfig.PolicyConfigurationGroupViewModel summary = newPolicyVM.Configurations.Where(x => x.GroupName == "Summary").First();

                        vmOrigin.IsAyncOperationRunning = true;
                        await policyListVM.SavePolicy(PolicyWindowVM.PolicyVM.PolicyDetailModel, PolicyWindowVM.PolicyVM.PolicyConfigItemModel, PolicyWindowVM.PolicyVM.PolicyModel.id, summary.IsValid);
                        vmOrigin.IsAyncOperationRunning = false;

                        // After saving, the new policy is looked up in PolicyList by its id and
                        // selected in ui_Policy. First throws if no entry has that id, which ends
                        // in the catch below.
                        var items = policyListVM.PolicyList.Where(x => x.ID == PolicyWindowVM.PolicyVM.PolicyModel.id);
                        ui_Policy.SelectedItem = items.First();
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteCurrentFuntionName();
                    Logger.E(ex);

                    // The outer message is kept unless the innermost exception is an
                    // HPSMException, whose ToString text then replaces it. For example, a wrapper
                    // around an HPSMException shows the HPSMException's text.
                    string message = ex.Message;
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }

                    IXVEVO.SCCM.HPSMInterface.HPSMException ctmExcep = ex as IXVEVO.SCCM.HPSMInterface.HPSMException;
                    if (ctmExcep != null)
                    {
                        message = ctmExcep.ToString();
                    }

                    // This is cleared here because an exception thrown by either server call skips
                    // the reset in the try block.
                    vmOrigin.IsAyncOperationRunning = false;
                    if (vmOrigin.IsClosedWindow)
                        return;

                    Window d = new CommonDialog(CommonDialog.CommonDialogType.OK, "Error", message);
                    d.Owner = Window.GetWindow(this);
                    d.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Return the task name
        /// </summary>
        public string GetTaskName()
        {
            // Reads the text box directly rather than the view model's TaskName.
            return ui_TaskName.Text;
        }

        /// <summary>
        /// Date selected event handler
        /// </summary>
        /// <param name="sender">DatePicker object</param>
        /// <param name="e">EventArgs</param>
        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            TaskManagementWindowViewModel vm = this.DataContext as TaskManagementWindowViewModel;
            if (vm == null)
                return;
            if (!ui_DatePicker.SelectedDate.HasValue)
                return;

            // Takes the date from the picker, keeps the hour and minute of the current value and
            // zeroes the seconds. For example, day D at 14:35:20 with picked day E gives day E at
            // 14:35:00.
            vm.DatetimeValue = new DateTime(ui_DatePicker.SelectedDate.Value.Year, ui_DatePicker.SelectedDate.Value.Month, ui_DatePicker.SelectedDate.Value.Day, vm.DatetimeValue.Hour, vm.DatetimeValue.Minute, 0);
        }
        
        /// <summary>
        /// Change event handler for Custom Time Picker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void ui_TimePicker_OnDateTimeChanged(object sender, DateTimeChangedEventArgs args)
        {
            TaskManagementWindowViewModel vm = this.DataContext as TaskManagementWindowViewModel;
            if (vm == null)
                return;

            // The counterpart of the date handler: it keeps the date, takes the hour and minute
            // from the time picker and zeroes the seconds.
            vm.DatetimeValue = new DateTime(vm.DatetimeValue.Year, vm.DatetimeValue.Month, vm.DatetimeValue.Day, args.newValue.Hour, args.newValue.Minute, 0);
        }


        #endregion

        #region Methods
        public ObservableCollection<ValidationError> ValidationErrors
        {
            get
            {
                return _ValidationErrors;
            }
        }

        private void OnValidationError(object sender, System.Windows.Controls.ValidationErrorEventArgs e)
        {
            // Any action other than Added removes the error. Start is then enabled only if no
            // error remains.
            if(e.Action == ValidationErrorEventAction.Added)
            {
                ValidationErrors.Add(e.Error);
            }
            else
            {
                ValidationErrors.Remove(e.Error);
            }

            ui_StartButton.IsEnabled = ValidationErrors.Count == 0;
        }

        private void ui_TaskName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty name disables Start whatever the validation state. Otherwise Start follows
            // the error count, as in OnValidationError.
            if (String.IsNullOrEmpty(ui_TaskName.Text))
            {
                ui_StartButton.IsEnabled = false;
            }
            else
            {
                ui_StartButton.IsEnabled = ValidationErrors.Count == 0;
            }
        }

        private void ui_TaskName_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {

        }
        
        #endregion
    }
}
