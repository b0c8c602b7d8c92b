using System;
using Android.App;
using Android.Content;

namespace com.brilavan.diggersmap
{
    public static class MessageBoxHelper
    {
        /// <summary>
        /// Shows an alert dialog with the buttons asked for; onResult gets true for OK and Yes,
        /// false for Cancel and No.
        /// </summary>
        public static void Show(Context context, Action<bool> onResult, string message, string title, MessageBoxButton buttons)
        {
            var yesNo = buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel;
            var builder = new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton((yesNo ? MessageBoxButtonText.Yes : MessageBoxButtonText.Ok).ToString(), (s, e) => onResult?.Invoke(true));
            if (buttons != MessageBoxButton.OK)
            {
                builder.SetNegativeButton((yesNo ? MessageBoxButtonText.No : MessageBoxButtonText.Cancel).ToString(), (s, e) => onResult?.Invoke(false));
            }

            builder.Show();
        }
    }
}
