// Stand-in for the management server, its client (HPSMManager) and data types: an in-memory
// server, one per process, holding only what the console's modules call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Hpsm.Web.PolicyMgmt;
using IXVEVO.Hpsm.Web.SystemMgmt;
using IXVEVO.Hpsm.Web.TaskMgmt;

namespace IXVEVO.Hpsm.Web.TaskMgmt
{
    public class Job
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string groupName { get; set; }
        public string policyName { get; set; }
        public string status { get; set; }
        public string statusDetail { get; set; }
        public string lastRunDate { get; set; }
        public string nextRunDate { get; set; }
        public string repeatCycle { get; set; }
        public bool sendEmail { get; set; }
    }

    public class AccessmentJob
    {
        public string groupId { get; set; }
        public string policyId { get; set; }
        public string repeatCycle { get; set; }
        public string startTime { get; set; }
        public string name { get; set; }
        public string type { get; set; }
    }

    public class AssessmentAndRemediationJob : AccessmentJob
    {
        public bool sendEmail { get; set; }
    }
}

namespace IXVEVO.Hpsm.Web.PolicyMgmt
{
    public class Policy
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public bool isValid { get; set; }
    }
}

namespace IXVEVO.Hpsm.Web.SystemMgmt
{
    public class SmtpSettings
    {
        public string server { get; set; }
    }
}

namespace IXVEVO.Hpsm.Web.GroupMgmt
{
    public class Group
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}

namespace IXVEVO.SCCM.HPSMInterface.ENUM
{
    public enum TaskFrequency
    {
        NotRepeated
    }

    public enum TaskTypes
    {
        Manual,
        Assessment
    }
}

namespace IXVEVO.SCCM.HPSMInterface.Resources
{
    public class MUIManager
    {
        public static readonly MUIManager Instance = new MUIManager();

        private static readonly Dictionary<string, string> _Strings = new Dictionary<string, string>()
        {
            { "duplicatedtaskname", "A task with this name already exists." },
            { "invalidtaskname", "The task name holds a character that is not allowed." }
        };

        /// <summary>
        /// The UI text of a key; a key without one comes back as it is.
        /// </summary>
        public string GetString(string key)
        {
            string text;
            if (key != null && _Strings.TryGetValue(key, out text))
                return text;
            return key ?? "";
        }
    }
}

namespace IXVEVO.SCCM.HPSMInterface
{
    public class HPSMException : Exception
    {
        public HPSMException(string message) : base(message)
        {
        }

        public override string ToString()
        {
            return Message;
        }
    }

    public class HPSMManager
    {
        public static readonly HPSMManager Instance = new HPSMManager();

        private readonly object _Lock = new object();
        private int _LastId = 1;
        private readonly List<Job> _Jobs = new List<Job>();
        private readonly List<Hpsm.Web.GroupMgmt.Group> _Groups = new List<Hpsm.Web.GroupMgmt.Group>() { new Hpsm.Web.GroupMgmt.Group() { id = "1", name = "All Devices" } };
        private readonly List<Policy> _Policies = new List<Policy>() { new Policy() { id = "1", name = "Default Policy", type = "LimitedPolicy", isValid = true } };

        /// <summary>
        /// The server's SMTP settings; empty until filled.
        /// </summary>
        public List<SmtpSettings> SMTPSettings = new List<SmtpSettings>();

        private Task<T> Call<T>(Func<T> call)
        {
            return Task.Run(() => { lock (_Lock) return call(); });
        }

        private string NewName(string name, IEnumerable<string> namesInUse)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new HPSMException("The name is empty.");
            if (namesInUse.Any(x => string.Equals(x, name.Trim(), StringComparison.OrdinalIgnoreCase)))
                throw new HPSMException("The name '" + name.Trim() + "' is already in use.");
            return name.Trim();
        }

        private static T Find<T>(IEnumerable<T> items, Func<T, string> idOf, string id)
        {
            T item = items.FirstOrDefault(x => idOf(x) == id);
            if (item == null)
                throw new HPSMException("No item has the id '" + id + "'.");
            return item;
        }

        #region Jobs
        public Task<List<Job>> GetJobs()
        {
            return Call(() => _Jobs.ToList());
        }

        public Task CreateAssessmentTask(AccessmentJob job)
        {
            return Call(() => AddJob(job, false));
        }

        public Task CreateAssessmentAndRemediationTask(AssessmentAndRemediationJob job)
        {
            return Call(() => AddJob(job, job.sendEmail));
        }

        private Job AddJob(AccessmentJob job, bool sendEmail)
        {
            Job stored = new Job()
            {
                name = NewName(job.name, _Jobs.Select(x => x.name)),
                groupName = Find(_Groups, x => x.id, job.groupId).name,
                policyName = Find(_Policies, x => x.id, job.policyId).name,
                status = "Scheduled",
                lastRunDate = DateTime.MaxValue.ToString("yyyy-MM-ddTHH:mm:ss"),
                nextRunDate = job.startTime,
                repeatCycle = job.repeatCycle,
                type = job.type,
                sendEmail = sendEmail,
                id = (++_LastId).ToString()
            };
            _Jobs.Add(stored);
            return stored;
        }

        public Task DeleteJobs(List<string> ids)
        {
            return Call(() =>
            {
                List<Job> jobs = ids.Select(id => Find(_Jobs, x => x.id, id)).ToList();
                return _Jobs.RemoveAll(x => jobs.Contains(x));
            });
        }
        #endregion

        public Task<List<SmtpSettings>> GetSMTPSettings()
        {
            return Call(() => SMTPSettings.ToList());
        }

        #region Groups
        public Task<List<Hpsm.Web.GroupMgmt.Group>> GetGroups()
        {
            return Call(() => _Groups.ToList());
        }

        public Task<Hpsm.Web.GroupMgmt.Group> CreateGroup(string parentId, string name)
        {
            return Call(() =>
            {
                Find(_Groups, x => x.id, parentId);
                Hpsm.Web.GroupMgmt.Group group = new Hpsm.Web.GroupMgmt.Group()
                {
                    name = NewName(name, _Groups.Select(x => x.name)),
                    id = (++_LastId).ToString()
                };
                _Groups.Add(group);
                return group;
            });
        }
        #endregion

        #region Policies
        public Task<List<Policy>> GetPolicies()
        {
            return Call(() => _Policies.ToList());
        }

        public Task<Policy> CreatePolicy(string name, string type)
        {
            return Call(() =>
            {
                Policy policy = new Policy() { name = NewName(name, _Policies.Select(x => x.name)), type = type, id = (++_LastId).ToString() };
                _Policies.Add(policy);
                return policy;
            });
        }

        public Task SavePolicy(string id, bool isValid)
        {
            return Call(() => Find(_Policies, x => x.id, id).isValid = isValid);
        }
        #endregion
    }
}
