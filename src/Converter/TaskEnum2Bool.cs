/*
 * Binds an enum-valued source to radio-style toggles. Each control passes one member's name as the
 * parameter. It is checked when the source equals that member and writes that member back when
 * checked.
 */
using IXVEVO.SCCM.Asset.ViewModel;
using IXVEVO.SCCM.HPSMInterface;
using System;
using System.Windows;
using System.Windows.Data;

namespace IXVEVO.SCCM.TaskManagement.Converter
{
    public class TaskEnum2Bool : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            if (Enum.IsDefined(value.GetType(), value) == false)
                return DependencyProperty.UnsetValue;

            // The name is parsed into the source's own enum type, so each toggle compares against
            // its member by value, not by text.
            return Enum.Parse(value.GetType(), parameterString).Equals(value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // Only a checked control writes its member; unchecking leaves the source as it is.
            if (!true.Equals(value))
                return Binding.DoNothing;
            return Enum.Parse(targetType, parameterString);
        }
    }

}
