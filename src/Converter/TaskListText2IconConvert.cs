/*
 * Maps a task status string to a small status icon, choosing one of five packed image resources by
 * case-insensitive comparison. Anything unrecognized, or any value that is not a string, gets no
 * image. The bitmap is only configured after a match, then decoded at a reduced width and cached
 * in memory when its source is set.
 */
using IXVEVO.SCCM.Asset.ViewModel;
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace IXVEVO.SCCM.TaskManagement.Converter
{
    public class TaskListText2IconConvert : IValueConverter
    {
        private static readonly Uri completed = new Uri("pack://application:,,,/IXVEVO.SCCM.Asset;component/Images/status-passed.png");
        private static readonly Uri invalid = new Uri("pack://application:,,,/IXVEVO.SCCM.Asset;component/Images/status-error.png");
        private static readonly Uri inProgress = new Uri("pack://application:,,,/IXVEVO.SCCM.Asset;component/Images/status-inprogress.png");
        private static readonly Uri scheduled = new Uri("pack://application:,,,/IXVEVO.SCCM.Asset;component/Images/status-scheduled.png");
        private static readonly Uri emailError = new Uri("pack://application:,,,/IXVEVO.SCCM.Asset;component/Images/status-ErroremailSending.png");

        /// <summary>
        /// Marks the no-match case; because it is null, Convert returns null instead of an empty
        /// bitmap.
        /// </summary>
        private static readonly Uri Unknown = null;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value is string) == false)
                return null;
            string s = value as string;
            BitmapImage b = new BitmapImage();
            Uri target = null;

            if (s.Equals("Completed", StringComparison.InvariantCultureIgnoreCase))
            {
                target = completed;
            }
            else if (s.Equals("Running", StringComparison.InvariantCultureIgnoreCase) || s.Equals("Started", StringComparison.InvariantCultureIgnoreCase) || s.Equals("In Progress", StringComparison.InvariantCultureIgnoreCase))
            {
                target = inProgress;
            }
            else if (s.Equals("Pending", StringComparison.InvariantCultureIgnoreCase) || s.Equals("Scheduled", StringComparison.InvariantCultureIgnoreCase))
            {
                target = scheduled;
            }
            else if (s.Equals("ErrorSendingAutomatedEmail", StringComparison.InvariantCultureIgnoreCase))
            {
                target = emailError;
            }
            else if (s.ToLower().StartsWith("error")|| s.Equals("ShuttingDown", StringComparison.InvariantCultureIgnoreCase)||s.Equals("NotRunning", StringComparison.InvariantCultureIgnoreCase))
            {
                target = invalid;
            }
            else
            {
                // An unrecognized status gets no image, as a value that is not a string does.
                target = Unknown;
            }

            if (target != null)
            {
                b.BeginInit();
                // Decoding at 16 pixels wide keeps memory small for large sources; the height
                // follows the aspect ratio because DecodePixelHeight is left unset.
                b.DecodePixelWidth = 16;
                b.CreateOptions = BitmapCreateOptions.DelayCreation;
                // OnLoad caches the whole image in memory so the resource stream is not kept open
                // afterward; DelayCreation defers that load until the image is first used.
                b.CacheOption = BitmapCacheOption.OnLoad;
                b.UriSource = target;
                b.EndInit();
            }
            return target == null ? null : b;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An icon cannot be mapped back to a status, so the reverse direction yields null.
            return null;
        }

    }

}
