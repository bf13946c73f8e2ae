using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Hpsm.Web.SystemMgmt;
using IXVEVO.Hpsm.Web.TaskMgmt;
using IXVEVO.SCCM.DeviceGroup.ViewModel;
using IXVEVO.SCCM.HPSMInterface;
using IXVEVO.SCCM.HPSMInterface.ENUM;
using IXVEVO.SCCM.TaskManagement.View.Content;
using IXVEVO.SCCM.TaskManagement.ViewModel;
using Xunit;

namespace IXVEVO.SCCM.TaskManagement.Tests
{
    // The tests share the one stand-in server, so each gives its own names.
    public class TaskManagementWindowViewModelTests
    {
        /// <summary>
        /// SMTPSettings is a public list on the shared singleton server, so the finally block
        /// empties it again and later tests start with no SMTP settings.
        /// </summary>
        [Fact]
        public async Task Refresh_LoadsTheListsAndChoosesTheFirstPolicy_EmailOnlyWithAnSmtpServerForManualTasks()
        {
            TaskManagementWindowViewModel vm = new TaskManagementWindowViewModel();
            try
            {
                // An entry whose server is not set must not enable email, so the first check
                // expects false.
                HPSMManager.Instance.SMTPSettings.Add(new SmtpSettings());
                Assert.True(await vm.Refresh());
                Assert.NotEmpty(vm.GroupListVM.GroupList);
                Assert.Same(vm.PolicyListVM.PolicyList[0], vm.SelectedPolicyVM);
                Assert.False(vm.IsAvailableEmailSending);

                // This fills in the same entry rather than adding a second one, so the settings
                // are only picked up again through Refresh.
                HPSMManager.Instance.SMTPSettings[0].server = "localhost";
                Assert.True(await vm.Refresh());
                Assert.True(vm.IsAvailableEmailSending);
                // With a server set, changing only the task type to Assessment must turn email off
                // again.
                vm.TaskType = TaskTypes.Assessment;
                Assert.False(vm.IsAvailableEmailSending);
            }
            finally
            {
                HPSMManager.Instance.SMTPSettings.Clear();
            }
        }

        [Fact]
        public async Task CreateGroup_ListsTheNewGroupAndKeepsTheSelectionById()
        {
            TaskManagementWindowViewModel vm = new TaskManagementWindowViewModel();
            Assert.True(await vm.Refresh());
            GroupVM root = vm.GroupListVM.GroupList[0];
            vm.SelectedGroupVM = root;

            Assert.True(await vm.CreateGroup(root.ID, "CreateGroup test group"));

            Assert.Contains(vm.GroupListVM.GroupList, x => x.Name == "CreateGroup test group");
            // The list is rebuilt with new GroupVM objects, so the selection is found again by ID
            // and is no longer the old instance.
            Assert.NotSame(root, vm.SelectedGroupVM);
            Assert.Equal(root.ID, vm.SelectedGroupVM.ID);
        }

        [Fact]
        public async Task CreateGroup_WithAnEmptyName_FailsWithTheReason()
        {
            TaskManagementWindowViewModel vm = new TaskManagementWindowViewModel();
            Assert.True(await vm.Refresh());

            // An empty name is refused by the server, so CreateGroup returns false instead of
            // throwing.
            Assert.False(await vm.CreateGroup(vm.GroupListVM.GroupList[0].ID, ""));

            // Only the prefix is checked, so the wording of the server's reason after it can
            // change without breaking this test.
            Assert.StartsWith("Failed to Add Group \r\n - ", vm.GetLastError());
        }
    }

    public class TaskListTests
    {
        /// <summary>
        /// ArrayList.Sort is used because the comparers take the non-generic IComparer. Each call
        /// passes the jobs shuffled, so a correct result can't simply be the input order.
        /// </summary>
        private static List<string> Sorted(IComparer comparer, params Job[] jobs)
        {
            ArrayList tasks = new ArrayList(jobs.Select(x => new TaskListVM.TaskVM(x)).ToList());
            tasks.Sort(comparer);
            return tasks.Cast<TaskListVM.TaskVM>().Select(x => x.Name).ToList();
        }

        [Fact]
        public void Selection_EnablesRemoveAndSelectsAll()
        {
            TaskListVM vm = new TaskListVM();
            Assert.False(vm.IsAllSelected);
            Assert.False(vm.IsRemoveButtonEnalbed);
            vm.TaskList.Add(new TaskListVM.TaskVM(new Job() { id = "a" }));
            vm.TaskList.Add(new TaskListVM.TaskVM(new Job() { id = "b" }));
            List<string> changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            vm.TaskList[1].IsSelected = true;

            // The exact order of the three notifications is part of what is checked here.
            Assert.Equal(new[] { "IsAllSelected", "IsRemoveButtonEnalbed", "SelectedItemsCount" }, changed);
            Assert.True(vm.IsRemoveButtonEnalbed);
            Assert.False(vm.IsAllSelected);
            Assert.Equal(1, vm.SelectedItemsCount);

            vm.IsAllSelected = true;

            Assert.True(vm.IsAllSelected);
            Assert.Equal(2, vm.SelectedItemsCount);
        }

        [Fact]
        public void TaskVM_ShowsNeverRunAndUnreadableDatesBlank()
        {
            // "9999-12-31T23:59:59" is DateTime.MaxValue in the format the server stores for a job
            // that has never run. Like the unreadable "soon", it must be shown blank.
            TaskListVM.TaskVM task = new TaskListVM.TaskVM(new Job() { lastRunDate = "9999-12-31T23:59:59", nextRunDate = "soon" });
            Assert.Equal("", task.LastRunDate);
            Assert.Equal("", task.NextRunDate);

            task = new TaskListVM.TaskVM(new Job() { lastRunDate = "2026-01-02T03:04:05" });
            // The expected text uses the current culture, so this follows the machine's date
            // format.
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5).ToString(), task.LastRunDate);
        }

        [Fact]
        public void SortTaskRunDate_PutsBlankDatesFirstWhenAscendingAndLastWhenDescending()
        {
            Job late = new Job() { name = "late", lastRunDate = "2026-03-01T00:00:00", nextRunDate = "2027-03-01T00:00:00" };
            Job never = new Job() { name = "never", lastRunDate = "9999-12-31T23:59:59", nextRunDate = "9999-12-31T23:59:59" };
            Job early = new Job() { name = "early", lastRunDate = "2025-01-01T00:00:00", nextRunDate = "2027-01-01T00:00:00" };

            // "never" holds the max date in both date fields, so it counts as blank whichever
            // field is compared. Blanks come first when ascending and last when descending, for
            // both values of the second argument.
            Assert.Equal(new[] { "never", "early", "late" }, Sorted(new SortTaskRunDate(true), late, never, early));
            Assert.Equal(new[] { "late", "early", "never" }, Sorted(new SortTaskRunDate(false), early, never, late));
            Assert.Equal(new[] { "never", "early", "late" }, Sorted(new SortTaskRunDate(true, true), late, never, early));
            Assert.Equal(new[] { "late", "early", "never" }, Sorted(new SortTaskRunDate(false, true), early, never, late));
        }

        [Fact]
        public void SortOtherTaskItem_OrdersByTheShownTextWithBlanksFirstWhenAscending()
        {
            Job scheduled = new Job() { name = "scheduled", status = "Scheduled" };
            Job blank = new Job() { name = "blank" };
            Job completed = new Job() { name = "completed", status = "Completed" };

            // A null status is shown blank and sorts ahead of the others when ascending.
            Assert.Equal(new[] { "blank", "completed", "scheduled" }, Sorted(new SortOtherTaskItem(SortOtherTaskItem.TaskItemColumn.Status, true), scheduled, blank, completed));
            Assert.Equal(new[] { "scheduled", "completed", "blank" }, Sorted(new SortOtherTaskItem(SortOtherTaskItem.TaskItemColumn.Status, false), completed, blank, scheduled));
        }
    }
}
