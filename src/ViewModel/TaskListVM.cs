/*
 * Holds the task list shown in a task-management view and runs its refresh, create and delete
 * operations against HPSMManager on pool threads. Each public operation sets
 * IsAyncOperationRunning, awaits a private worker that blocks on the server call, then reloads the
 * list through GetTaskListAsync. On failure it returns false and leaves the message in errorMsg
 * for GetLastError. Collection changes go through the dispatcher captured at construction. A
 * handler on each row's PropertyChanged keeps the select-all, remove-enabled and count properties
 * in step with row selection.
 */
using IXVEVO.SCCM.Asset.ViewModel;
using IXVEVO.SCCM.HPSMInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace IXVEVO.SCCM.TaskManagement.ViewModel
{
    /// <summary>
    /// Task Model
    /// </summary>
    public class TaskListVM : ViewModelBase
    {
        /// <summary>
        /// Row wrapper over one server job. Every display value reads straight from the wrapped
        /// model except the two dates. Only IsSelected is local state, and it raises a change.
        /// </summary>
        public class TaskVM : ViewModelBase
        {
            private Hpsm.Web.TaskMgmt.Job _Model;

            #region Public Property

            bool isSelected = false;
            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
            public string ID
            {
                get { return _Model.id; }
            }
            public String Name
            {
                get { return _Model.name; }
            }

            public String Type
            {
                get { return _Model.type; }
            }

            public String GroupName
            {
                get { return _Model.groupName; }
            }

            public String PolicyName
            {
                get { return _Model.policyName; }
            }

            public String Status
            {
                get { return _Model.status; }
            }

            public string StatusDetail
            {
                get { return _Model.statusDetail; }
            }

            public string LastRunDate
            {
                get {
                    DateTime date = new DateTime();
                    try
                    {
                        // Any failure to convert the model value shows as an empty string rather
                        // than an exception reaching the view.
                        date = Convert.ToDateTime(_Model.lastRunDate);
                    }
                    catch {
                        return "";
                    }

                    // The year of DateTime.MaxValue marks "no date", so it shows blank instead of a
                    // far-future time.
                    if (date.Year == DateTime.MaxValue.Year)
                        return "";
                    return date.ToString(); }
            }
            public string NextRunDate
            {
                get {
                    DateTime date = new DateTime();
                    try
                    {
                        date = Convert.ToDateTime(_Model.nextRunDate);
                    }
                    catch
                    {
                        return "";
                    }
                    // Same rule as LastRunDate: the last year or an unparseable value shows
                    // blank.
                    if (date.Year == DateTime.MaxValue.Year)
                        return "";
                    return date.ToString(); }
            }
            public string RepeatCycle
            { get { return _Model.repeatCycle; } }

            public bool SendEmail
            { get { return _Model.sendEmail; } }
            #endregion
            public TaskVM(Hpsm.Web.TaskMgmt.Job model)
            {
                _Model = model;
            }

        }
        /// <summary>
        /// display asynchronous run state
        /// </summary>
        bool _IsAyncOperationRunning = false;
        public bool IsAyncOperationRunning
        {
            get
            {
                return _IsAyncOperationRunning;
            }
            set
            {
                // The write is marshaled to the captured dispatcher, and Invoke blocks until it is
                // done, so the notification raised next sees the new value.
                _Dispatcher.Invoke(() => _IsAyncOperationRunning = value);
                OnPropertyChanged("IsAyncOperationRunning");
            }
        }
        public bool IsAllSelected
        {
            get
            {
                // An empty list reports false rather than the vacuous true the loop below would
                // give.
                if (_TaskList.Count == 0) return false;
                foreach (var x in _TaskList)
                {
                    if (x.IsSelected == false)
                        return false;
                }
                return true;
            }
            set
            {
                // Setting each row raises that row's PropertyChanged, which the row handler turns
                // into notifications for this property and the counts.
                foreach (var o in _TaskList)
                {
                    o.IsSelected = value;
                }
            }
        }
        public bool IsRemoveButtonEnalbed
        {
            get
            {
                if (_TaskList.Count == 0)
                    return false;
                if (_TaskList.Where(x => x.IsSelected).Count() <= 0)
                    return false;
                return true;
            }
        }
        public int SelectedItemsCount
        {
            get { return _TaskList.Where(x => x.IsSelected).Count(); }
        }
        public ICommand RefreshCommand { get; private set; }
        /// <summary>
        /// Dispatcher for delegate to work
        /// </summary>
        private readonly Dispatcher _Dispatcher;
        bool isClosedWindow = false;
        public bool IsClosedWindow
        {
            get
            {
                return isClosedWindow;
            }
            set
            {
                isClosedWindow = value;
            }
        }
        #region
        /// <summary>
        /// Child View Model
        /// </summary>
        ObservableCollection<TaskVM> _TaskList;

        object LockKey = new object();
        bool isEnable = true;
        public bool IsEnable
        {
            get { return isEnable; }
            set
            {
                isEnable = value;
                base.OnPropertyChanged("IsEnable");
            }
        }
        /// <summary>
        /// Returns the last error only once: the message is cleared on read, so a second call
        /// returns an empty string until another operation fails.
        /// </summary>
        public string GetLastError()
        {
            string return_value = errorMsg;
            errorMsg = "";
            return return_value;
        }
        /// <summary>
        /// Written by the workers on pool threads. It holds the outermost exception message or,
        /// when the innermost exception is an HPSMException, that exception's ToString text.
        /// </summary>
        protected string errorMsg = "";
        #endregion

        /// <summary>
        /// Child View Model property
        /// </summary>
        public ObservableCollection<TaskVM> TaskList
        {
            get { return _TaskList; }
            set
            {
                _TaskList = value;
                OnPropertyChanged("TaskList");
            }
        }

        public TaskListVM()
        {
            // Captures the dispatcher of the constructing thread. The view model must therefore be
            // created on the UI thread for the later Invoke calls to reach the bound collection.
            this._Dispatcher = Dispatcher.CurrentDispatcher;
            _TaskList = new ObservableCollection<TaskVM>();
            _TaskList.CollectionChanged += new NotifyCollectionChangedEventHandler(OnTaskList_CollectionChanged);
        }

        /// <summary>
        /// Hooks rows as they are inserted and unhooks them on a Remove action, so a row's
        /// selection change reaches this view model.
        /// </summary>
        private void OnTaskList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    (item as TaskVM).PropertyChanged += new PropertyChangedEventHandler(OnTaskVMitem_PropertyChanged);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    (item as TaskVM).PropertyChanged -= new PropertyChangedEventHandler(OnTaskVMitem_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// A change to any property on any row, not just IsSelected, re-raises the three
        /// selection-derived properties so bindings recompute them.
        /// </summary>
        private void OnTaskVMitem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(MemberInfoGetting.GetMemberName(() => IsAllSelected));
            OnPropertyChanged(MemberInfoGetting.GetMemberName(() => IsRemoveButtonEnalbed));
            OnPropertyChanged(MemberInfoGetting.GetMemberName(() => SelectedItemsCount));
        }

        /// <summary>
        /// Sets the busy flag, reloads the list off the UI thread, re-raises the derived properties
        /// and clears the flag. The result is false when loading failed, with details left for
        /// GetLastError.
        /// </summary>
        public async Task<bool> TaskRefresh()
        {
            IsAyncOperationRunning = true;
            bool return_value = await GetTaskListAsync();
            OnPropertyChanged(MemberInfoGetting.GetMemberName(() => IsAllSelected));
            OnPropertyChanged(MemberInfoGetting.GetMemberName(() => IsRemoveButtonEnalbed));
            OnPropertyChanged(MemberInfoGetting.GetMemberName(() => SelectedItemsCount));
            IsAyncOperationRunning = false;
            return return_value;
        }

        public async Task<bool> CreateNewTask(TaskManagementWindowViewModel vm)
        {
            IsAyncOperationRunning = true;
            bool return_value = await CreateNewTaskAsync(vm);
            OnPropertyChanged(MemberInfoGetting.GetMemberName(() => IsAllSelected));
            OnPropertyChanged(MemberInfoGetting.GetMemberName(() => IsRemoveButtonEnalbed));
            OnPropertyChanged(MemberInfoGetting.GetMemberName(() => SelectedItemsCount));
            IsAyncOperationRunning = false;
            return return_value;
        }

        /// <summary>
        /// Runs on a pool thread, blocking on each server call, then reloads the list so the new
        /// task appears. The result is true only if both the create and the reload succeed.
        /// </summary>
        private Task<bool> CreateNewTaskAsync(TaskManagementWindowViewModel vm)
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                try
                {
                    //Frequency must not to be null
                    string Frequency = vm.Frequency == HPSMInterface.ENUM.TaskFrequency.NotRepeated ? "Zero" : vm.Frequency.ToString();
                    //local time - ISO8601
                    string StartTime = vm.DatetimeValue.ToString("yyyy-MM-ddTHH:mm:ss");

                    // Assessment jobs carry no email flag. Every other task type is sent as an
                    // assessment-and-remediation job that includes the email choice.
                    if (vm.TaskType == HPSMInterface.ENUM.TaskTypes.Assessment)
                    {
                        Hpsm.Web.TaskMgmt.AccessmentJob o = new Hpsm.Web.TaskMgmt.AccessmentJob()
                        {
                            groupId = vm.SelectedGroupVM.ID,
                            policyId = vm.SelectedPolicyVM.ID,
                            repeatCycle = Frequency,
                            startTime = StartTime,
                            name = vm.TaskName,
                            type = vm.TaskType.ToString()
                        };
                        // Wait blocks until the server call finishes and rethrows a failure as an
                        // AggregateException, which the catch below unwraps.
                        HPSMManager.Instance.CreateAssessmentTask(o).Wait();
                    }
                    else
                    {
                        Hpsm.Web.TaskMgmt.AssessmentAndRemediationJob o = new Hpsm.Web.TaskMgmt.AssessmentAndRemediationJob()
                        {
                            groupId = vm.SelectedGroupVM.ID,
                            policyId = vm.SelectedPolicyVM.ID,
                            repeatCycle = Frequency,
                            startTime = StartTime,
                            name = vm.TaskName,
                            sendEmail = vm.IsEmailResultChecked,
                            type = vm.TaskType.ToString()
                        };
                        HPSMManager.Instance.CreateAssessmentAndRemediationTask(o).Wait();
                    }
                    // A reload failure makes the whole call return false even though the task was
                    // already created on the server.
                    Task<bool> x = GetTaskListAsync();
                    x.Wait();
                    if (!x.Result)
                    {
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Starts with the outer message, then walks to the innermost exception. When
                    // that exception is an HPSMException, its full ToString text replaces the
                    // message.
                    errorMsg = ex.Message;
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }
                    var hpsmEx = ex as HPSMException;
                    if (hpsmEx != null)
                        errorMsg = hpsmEx.ToString();
                }
                return false;
            });
        }

        /// <summary>
        /// Empties the bound list on the UI thread first, then fetches all jobs and inserts each
        /// one at index 0 through the dispatcher. The displayed order is therefore the reverse of
        /// the server's: jobs A, B, C show as C, B, A.
        /// </summary>
        private Task<bool> GetTaskListAsync()
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                // clear the value and refresh.
                _Dispatcher.Invoke(() =>
                {
                    // Because the list is cleared before the fetch, a failed fetch leaves it empty
                    // rather than showing old rows.
                    TaskList.Clear();
                });

                try
                {
                    //search and refresh task list
                    Task<List<Hpsm.Web.TaskMgmt.Job>> t = HPSMManager.Instance.GetJobs();
                    t.Wait();
                    foreach (var item in t.Result)
                    {
                        // Each insert is a separate blocking Invoke. It adds one row and raises
                        // one Add notification, which attaches the row handler.
                        _Dispatcher.Invoke(() => { TaskList.Insert(0, new TaskVM(item)); });
                    }
                    // Clear and the inserts do not raise the derived properties, so they are
                    // raised once here after the list is complete.
                    OnPropertyChanged(MemberInfoGetting.GetMemberName(() => IsAllSelected));
                    OnPropertyChanged(MemberInfoGetting.GetMemberName(() => IsRemoveButtonEnalbed));
                    OnPropertyChanged(MemberInfoGetting.GetMemberName(() => SelectedItemsCount));
                    return true;
                }
                catch (Exception ex)
                {
                    errorMsg = ex.Message;
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }
                    var hpsmEx = ex as HPSMException;
                    if (hpsmEx != null)
                        errorMsg = hpsmEx.ToString();
                }
                return false;
            });
        }

        public async Task<bool> DeleteTask()
        {
            IsAyncOperationRunning = true;
            bool return_value = await DeleteTaskAsync();
            IsAyncOperationRunning = false;
            return return_value;
        }

        /// <summary>
        /// Collects the IDs of the selected rows, deletes them in one server call and reloads. With
        /// nothing selected it makes no call and returns true.
        /// </summary>
        private Task<bool> DeleteTaskAsync()
        {
            return Task<bool>.Factory.StartNew(()=> {
                try {
                    // The selection is read once here, so rows selected after this point are not
                    // deleted.
                    var deleteList = TaskList.Where(x =>
                    {
                        return x.IsSelected;
                    }).Select(y =>
                    {
                        return y.ID;
                    }).ToList();
                    if (deleteList.Count > 0)
                    {
                        // Blocks until the server finishes deleting; a failure skips the reload
                        // and returns false through the catch.
                        HPSMManager.Instance.DeleteJobs(deleteList).Wait();
                        OnPropertyChanged(MemberInfoGetting.GetMemberName(() => IsAllSelected));
                        OnPropertyChanged(MemberInfoGetting.GetMemberName(() => IsRemoveButtonEnalbed));
                        OnPropertyChanged(MemberInfoGetting.GetMemberName(() => SelectedItemsCount));
                        var t = GetTaskListAsync();
                        t.Wait();
                        if (!t.Result)
                            return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Uses the same unwrapping as the create path: the innermost HPSMException
                    // text replaces the outer message.
                    errorMsg = ex.Message;
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }
                    var hpsmEx = ex as HPSMException;
                    if (hpsmEx != null)
                        errorMsg = hpsmEx.ToString();
                }
                return false;
            });
        }
    }
}
