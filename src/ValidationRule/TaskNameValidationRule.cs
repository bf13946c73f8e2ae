/*
 * Checks a task name typed into a bound control. It must be a non-blank string. Once trimmed and
 * lower-cased, it must not match any entry in a shared static list of used names. It must also
 * avoid the characters forbidden by a shared pattern and the backslash. The last three failures
 * return localized messages; the first two use fixed text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Asset = IXVEVO.SCCM.Asset;
using HPSM = IXVEVO.SCCM.HPSMInterface;

namespace IXVEVO.SCCM.TaskManagement.ValidationRule
{
    /// <summary>
    /// TaskName的验证规则
    /// </summary>
    public class TaskNameValidationRule : System.Windows.Controls.ValidationRule
    {
        /// <summary>
        /// Used task name list
        /// </summary>
        private static List<string> _TaskNameList = new List<string>();
        /// <summary>
        /// The setter clears the one static list and refills it with lower-cased copies, so every
        /// rule instance shares it and the duplicate check is case-insensitive. The getter hands
        /// out that live list.
        /// </summary>
        public static List<string> TaskNameList { get { return _TaskNameList; } set { _TaskNameList.Clear(); foreach (string elem in value) _TaskNameList.Add(elem.ToLower()); } }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!(value is string))
                return new ValidationResult(false, "Invalid Character!!");
            string taskName = value as string;
            if (string.IsNullOrWhiteSpace(taskName))
                return new ValidationResult(false, "Please input task name.");
            // Trimming both sides means " Task1 " lowers to "task1" and counts as a duplicate of a
            // stored "task1".
            string trimmedTaskName = taskName.TrimStart().TrimEnd();
            List<string> trimmedNameList = new List<string>();
            foreach (string name in TaskNameList)
                trimmedNameList.Add(name.TrimStart().TrimEnd());
            if (trimmedNameList.Contains(trimmedTaskName.ToLower()))
                return new ValidationResult(false, HPSM.Resources.MUIManager.Instance.GetString("duplicatedtaskname"));

            if (Regex.IsMatch(trimmedTaskName, Asset.Validator.InputLimitation.NotAllowedCharactersRegx))
            {
                return new ValidationResult(false, HPSM.Resources.MUIManager.Instance.GetString("invalidtaskname"));
            }

            //v1.0 create assessment task, found that name with '\' can be created, but not correctly created.
            if (trimmedTaskName.Contains("\\"))
            {
                return new ValidationResult(false, HPSM.Resources.MUIManager.Instance.GetString("invalidtaskname"));
            }

            return ValidationResult.ValidResult;
        }
    }
}
