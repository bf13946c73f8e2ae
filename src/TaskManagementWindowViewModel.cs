/*
 * Holds the state of the task setup dialog and loads its data. Refresh creates new group and
 * policy list view models, loads both, selects the first policy and checks whether email sending
 * is available. Failures are not thrown. Each operation returns false and stores a message that
 * GetLastError hands out once. CreateGroup and IsAvailableEmailNotification run on a thread-pool
 * task and block on their inner task there. The dispatcher captured in the constructor is used to
 * store IsAyncOperationRunning on the thread that built the view model.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Threading;

using IXVEVO.SCCM.DeviceGroup.ViewModel;
using IXVEVO.SCCM.PolicyManagement;
using IXVEVO.SCCM.HPSMInterface.ENUM;
using IXVEVO.SCCM.HPSMInterface;
using IXVEVO.SCCM.Asset.ViewModel;

namespace IXVEVO.SCCM.TaskManagement
{
    public class TaskManagementWindowViewModel : ViewModelBase
    {
        #region Property

        private bool _IsAyncOperationRunning;
        public bool IsAyncOperationRunning
        {
            get
            {
                return _IsAyncOperationRunning;
            }
            set
            {
                // The field is written through the captured dispatcher, and Invoke waits until
                // that thread has stored it. The change notification is then raised on the
                // caller's thread.
                _Dispatcher.Invoke(() =>
                {
                    return _IsAyncOperationRunning = value;
                });

                OnPropertyChanged("IsAyncOperationRunning");
            }
        }

        /// <summary>
        /// This is taken from CurrentDispatcher in the constructor, so the view model should be
        /// created on the thread whose dispatcher is wanted.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _Dispatcher;

        private string _TaskName;
        /// <summary>
        /// Task name
        /// </summary>
        public string TaskName
        {
            get
            {
                return _TaskName;
            }
            set
            {
                _TaskName = value;
                OnPropertyChanged("TaskName");
            }
        }

        private GroupVM _SelectedGroupVM;
        /// <summary>
        /// Selected Group View Model
        /// </summary>
        public GroupVM SelectedGroupVM
        {
            get
            {
                return _SelectedGroupVM;
            }
            set
            {
                _SelectedGroupVM = value;
                OnPropertyChanged("SelectedGroupVM");
            }
        }

        /// <summary>
        /// Refresh replaces this field directly. The setter raises no change notification, unlike
        /// most setters here.
        /// </summary>
        private GroupListVM groupListVM;
        public GroupListVM GroupListVM
        {
            get
            {
                return groupListVM;
            }
            set
            {
                groupListVM = value;
            }
        }

        private PolicyListViewModel _PolicyListVM;
        /// <summary>
        /// Policy List
        /// </summary>
        public PolicyListViewModel PolicyListVM
        {
            get
            {
                return _PolicyListVM;
            }
            set
            {
                _PolicyListVM = value;
                OnPropertyChanged("PolicyListVM");
            }
        }

        private PolicyListViewModel.PolicyViewModel _SelectedPolicyVM;
        /// <summary>
        /// Selected Policy
        /// </summary>
        public PolicyListViewModel.PolicyViewModel SelectedPolicyVM
        {
            get
            {
                return _SelectedPolicyVM;
            }
            set
            {
                _SelectedPolicyVM = value;
                OnPropertyChanged("SelectedPolicyVM");
            }
        }

        private TaskTypes _TaskType;
        /// <summary>
        /// Task Type
        /// </summary>
        public TaskTypes TaskType
        {
            get
            {
                return _TaskType;
            }
            set
            {
                _TaskType = value;
                OnPropertyChanged("TaskType");
                // IsAvailableEmailSending depends on TaskType, so its change is announced as well.
                // The property name is read from the lambda.
                OnPropertyChanged(MemberInfoGetting.GetMemberName(() => this.IsAvailableEmailSending));
            }
        }

        private bool _IsEmailResultChecked;
        public bool IsEmailResultChecked
        {
            get
            {
                return _IsEmailResultChecked;
            }
            set
            {
                _IsEmailResultChecked = value;
                OnPropertyChanged("IsEmailResultChecked");
            }
        }

        private bool _IsAvailableEmailSending;
        public bool IsAvailableEmailSending
        {
            get
            {
                // Both conditions must hold: Refresh found an SMTP server, and the task type is
                // Manual. A found server with any other task type still yields false.
                return (_IsAvailableEmailSending && this.TaskType==TaskTypes.Manual);
            }
            set
            {
                _IsAvailableEmailSending = value;
                OnPropertyChanged("IsAvailableEmailSending");
            }
        }

        private DateTime _DatetimeValue;
        /// <summary>
        /// Datetime value
        /// </summary>
        public DateTime DatetimeValue
        {
            get
            {
                return _DatetimeValue;
            }
            set
            {
                _DatetimeValue = value;
                OnPropertyChanged("DatetimeValue");
            }
        }

        private TaskFrequency _Frequency;
        /// <summary>
        /// Frequency
        /// </summary>
        public TaskFrequency Frequency
        {
            get
            {
                return _Frequency;
            }
            set
            {
                _Frequency = value;
                OnPropertyChanged("Frequency");
            }
        }

        private bool isClosedWindow;
        /// <summary>
        /// The window's Closed handler sets this, and the async callers check it after awaiting. It
        /// raises no change notification.
        /// </summary>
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
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public TaskManagementWindowViewModel()
        {
            // The value starts at the current time. It passes the Start button's ten-minute check
            // unless the dialog is left open longer than that.
            DatetimeValue = DateTime.Now;

            _Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }
        #endregion

        #region Methods
        public void SetNotAllowedTaskNames(List<string> names)
        {
            // The list is stored on a member reached through the rule's type, so it is shared by
            // the rule rather than held by this view model.
            ValidationRule.TaskNameValidationRule.TaskNameList = names;
        }

        /// <summary>
        /// Holds the latest failure message. Refresh, CreateGroup and IsAvailableEmailNotification
        /// all overwrite it on failure.
        /// </summary>
        string errorMsg = "";
        public async Task<bool> Refresh()
        {
            // Fresh list view models are created on every call and assigned to the fields, so no
            // PolicyListVM change notification is raised here.
            groupListVM = new GroupListVM();
            _PolicyListVM = new PolicyListViewModel();

            bool resultGroupList = await groupListVM.Refresh();
            // A failed group load ends Refresh before any policies are loaded, with the group
            // list's error as the message.
            if (!resultGroupList)
            {
                errorMsg = groupListVM.GetLastError();
                return false;
            }

            try
            {
                await _PolicyListVM.PolicyRefresh();
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                // Walks to the innermost exception. Only an HPSMException there replaces the outer
                // message with its own text.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }

                IXVEVO.SCCM.HPSMInterface.HPSMException ctmExcep = ex as IXVEVO.SCCM.HPSMInterface.HPSMException;
                if (ctmExcep != null)
                {
                    errorMsg = ctmExcep.ToString();
                }

                return false;
            }

            // With an empty policy list, SelectedPolicyVM keeps its previous value.
            if (_PolicyListVM.PolicyList.Count > 0)
            {
                SelectedPolicyVM = _PolicyListVM.PolicyList[0];
            }

            // A failed SMTP check does not fail Refresh. It only leaves email sending unavailable,
            // although its message stays stored for GetLastError.
            IsAvailableEmailSending = await this.IsAvailableEmailNotification();
            return true;
        }

        public string GetLastError()
        {
            // The stored message is returned and cleared, so a second call with no new failure
            // returns an empty string.
            string temp = errorMsg;
            errorMsg = "";
            return temp;
        }

        public Task<bool> CreateGroup(string parentGroupId, string newGroupName)
        {
            // The work runs on a thread-pool task and blocks on CreateGroupAsync with Wait. An
            // exception from the inner task arrives wrapped in an AggregateException, which the
            // catch unwraps to its innermost exception.
            return Task<bool>.Factory.StartNew(() =>
            {
                try
                {
                    // The selection is captured before creation so that the group with the same ID
                    // can be selected afterwards. If no group has that ID, the selection is
                    // cleared.
                    GroupVM selected = SelectedGroupVM;

                    Task< bool> t = GroupListVM.CreateGroupAsync(parentGroupId, newGroupName);
                    t.Wait();
                    if (!t.Result)
                    {
                        // The message combines a fixed prefix with the group list's own last
                        // error.
                        errorMsg = "Failed to Add Group \r\n - " + GroupListVM.GetLastError();
                        return false;
                    }
                    else
                    {
                        if (selected != null)
                        {
                            List<GroupVM> newGroupList = GroupListVM.GroupList.Where(o => o.ID == selected.ID).ToList();
                            if (newGroupList.Count > 0)
                            {
                                SelectedGroupVM = newGroupList[0];
                            }
                            else
                            {
                                SelectedGroupVM = null;
                            }
                        }
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    errorMsg = ex.Message;
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }

                    HPSMException ctmExcep = ex as HPSMException;
                    if (ctmExcep != null)
                    {
                        errorMsg = ctmExcep.ToString();
                    }
                }

                // This is reached only after an exception has been caught and its message stored.
                return false;
            });
        }

        public Task<bool> IsAvailableEmailNotification()
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                List<IXVEVO.Hpsm.Web.SystemMgmt.SmtpSettings> SMTPSettings = null;
                try
                {
                    // Blocks this pool thread until the SMTP settings arrive. A failure arrives
                    // wrapped in an AggregateException and is unwrapped in the catch.
                    Task<List<IXVEVO.Hpsm.Web.SystemMgmt.SmtpSettings>> t = HPSMManager.Instance.GetSMTPSettings();
                    t.Wait();
                    SMTPSettings = t.Result;

                    // Only the first SMTP entry is examined: a non-empty server name means email
                    // is available. A null list, an empty list or an empty server all give false.
                    if (SMTPSettings!=null && SMTPSettings.Count>0)
                    {
                        if (!String.IsNullOrEmpty(SMTPSettings[0].server))
                            return true;
                    }
                }
                catch (Exception ex)
                {
                    errorMsg = ex.Message;
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }

                    HPSMException ctmExcep = ex as HPSMException;
                    if (ctmExcep != null)
                    {
                        errorMsg = ctmExcep.ToString();
                    }

                    return false;
                }

                return false;
            });
        }
        #endregion
    }
}
