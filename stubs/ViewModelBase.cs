// Stand-in for the console's shared library (view model base): only what the task-management
// module calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace IXVEVO.SCCM.Asset.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class MemberInfoGetting
    {
        /// <summary>
        /// Gives the name of the property that the expression reads, as in () => Prop.
        /// </summary>
        public static string GetMemberName<T>(Expression<Func<T>> memberExpression)
        {
            return ((MemberExpression)memberExpression.Body).Member.Name;
        }
    }
}
