// Stand-in for the console's policy module: the policy list, its view models and the new-policy
// and policy windows, on the stand-in server.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using IXVEVO.Hpsm.Web.PolicyMgmt;
using IXVEVO.SCCM.Asset;
using IXVEVO.SCCM.Asset.ViewModel;
using IXVEVO.SCCM.HPSMInterface;
using IXVEVO.SCCM.PolicyManagement.PolicyConfig;

namespace IXVEVO.SCCM.PolicyManagement
{
    public class PolicyListViewModel : ViewModelBase
    {
        public class PolicyViewModel : ViewModelBase
        {
            public PolicyViewModel(Policy model, bool isNewPolicy)
            {
                PolicyModel = model;
            }

            public Policy PolicyModel { get; private set; }
            public string ID { get { return PolicyModel.id; } }
            public string Name { get { return PolicyModel.name; } }
            public string PolicyState { get { return PolicyModel.isValid ? "Valid" : "Invalid"; } }

            public List<PolicyConfigurationGroupViewModel> Configurations { get; private set; }
            public Policy PolicyDetailModel { get; private set; }
            public List<PolicyConfigurationGroupViewModel> PolicyConfigItemModel { get { return Configurations; } }

            /// <summary>
            /// Loads the policy's detail and its configuration groups from the server.
            /// </summary>
            public async Task Refresh()
            {
                List<Policy> policies = await HPSMManager.Instance.GetPolicies();
                PolicyDetailModel = policies.FirstOrDefault(x => x.id == ID);
                if (PolicyDetailModel == null)
                    throw new HPSMException("The policy '" + Name + "' no longer exists.");
                Configurations = new List<PolicyConfigurationGroupViewModel>() { new PolicyConfigurationGroupViewModel() { GroupName = "Summary", IsValid = PolicyDetailModel.isValid } };
            }
        }

        public ObservableCollection<PolicyViewModel> PolicyList { get; private set; }

        public PolicyListViewModel()
        {
            PolicyList = new ObservableCollection<PolicyViewModel>();
        }

        public async Task PolicyRefresh()
        {
            List<Policy> policies = await HPSMManager.Instance.GetPolicies();
            PolicyList.Clear();
            foreach (Policy policy in policies)
                PolicyList.Add(new PolicyViewModel(policy, false));
        }

        public Task<Policy> CreatePolicy(string name, string type)
        {
            return HPSMManager.Instance.CreatePolicy(name, type);
        }

        public async Task SavePolicy(Policy detail, List<PolicyConfigurationGroupViewModel> configItems, string id, bool isValid)
        {
            await HPSMManager.Instance.SavePolicy(id, isValid);
            await PolicyRefresh();
        }
    }

    public class NewPolicyWindowViewModel : ViewModelBase
    {
    }

    /// <summary>
    /// Asks for the name of a new policy; OK only for a non-empty name not in use.
    /// </summary>
    public class NewPolicyWindow : Window
    {
        private readonly TextBox _Name = new TextBox() { Margin = new Thickness(0, 4, 0, 0) };
        private List<string> _NamesInUse = new List<string>();

        public NewPolicyWindow()
        {
            Button ok = DialogLayout.Build(this, "New Policy", "OK", "Cancel", new TextBlock() { Text = "Policy Name" }, _Name);
            ok.IsEnabled = false;
            _Name.TextChanged += (s, e) => ok.IsEnabled = GetPolicyName().Length > 0 && !_NamesInUse.Contains(GetPolicyName().ToLower());
        }

        public void SetPolicyName(IEnumerable<string> names)
        {
            _NamesInUse = names.Select(x => x.ToLower()).ToList();
        }

        public string GetPolicyName()
        {
            return _Name.Text.Trim();
        }
    }

    /// <summary>
    /// The policy editor: the policy's name and whether its Summary is valid; its DataContext is a
    /// PolicyWindowViewModel.
    /// </summary>
    public class PolicyWindow : Window
    {
        public PolicyWindow()
        {
            TextBlock name = new TextBlock() { FontSize = 16, Margin = new Thickness(0, 0, 0, 12) };
            name.SetBinding(TextBlock.TextProperty, "PolicyVM.Name");
            CheckBox valid = new CheckBox() { Content = "Valid" };
            valid.SetBinding(CheckBox.IsCheckedProperty, new Binding("PolicyVM.Configurations[0].IsValid") { Mode = BindingMode.TwoWay });
            DialogLayout.Build(this, "Policy", "OK", "Cancel", name, valid);
        }
    }
}

namespace IXVEVO.SCCM.PolicyManagement.ViewModel
{
    public class PolicyWindowViewModel : ViewModelBase
    {
        public PolicyWindowViewModel(PolicyListViewModel.PolicyViewModel policyVM)
        {
            PolicyVM = policyVM;
        }

        public PolicyListViewModel.PolicyViewModel PolicyVM { get; private set; }
    }
}

namespace IXVEVO.SCCM.PolicyManagement.PolicyConfig
{
    public class PolicyConfigurationGroupViewModel : ViewModelBase
    {
        public string GroupName { get; set; }
        public bool IsValid { get; set; }
    }
}
