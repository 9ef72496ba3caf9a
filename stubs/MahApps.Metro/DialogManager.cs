// Stand-in for the MahApps.Metro library: the dialogs are small WPF windows owned by the
// MetroWindow instead of overlays inside it.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";
        public string NegativeButtonText { get; set; } = "Cancel";
        /// <summary>
        /// AnimateShow and AnimateHide are never read here, so dialogs appear and vanish at once,
        /// unlike MahApps, which animates them when these are true.
        /// </summary>
        public bool AnimateShow { get; set; } = true;
        public bool AnimateHide { get; set; } = true;
    }

    public class ProgressDialogController
    {
        private readonly Window dialog;
        private readonly ProgressBar progressBar;

        internal ProgressDialogController(Window dialog, ProgressBar progressBar)
        {
            this.dialog = dialog;
            this.progressBar = progressBar;
        }

        public void SetIndeterminate()
        {
            progressBar.IsIndeterminate = true;
        }

        public Task CloseAsync()
        {
            dialog.Close();
            return Task.CompletedTask;
        }
    }

    public static class DialogManager
    {
        /// <summary>
        /// Returns at once; the modal dialog runs from the window's dispatcher queue and the task
        /// ends with the button the user chose.
        /// </summary>
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            MessageDialogResult result = MessageDialogResult.Negative;
            TaskCompletionSource<MessageDialogResult> chosen = new TaskCompletionSource<MessageDialogResult>();

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button affirmative = new Button { Content = settings.AffirmativeButtonText, IsDefault = true, MinWidth = 80, Margin = new Thickness(4, 0, 0, 0) };
            buttons.Children.Add(affirmative);
            if (style == MessageDialogStyle.AffirmativeAndNegative)
            {
                buttons.Children.Add(new Button { Content = settings.NegativeButtonText, IsCancel = true, MinWidth = 80, Margin = new Thickness(4, 0, 0, 0) });
            }

            Window dialog = CreateDialog(window, title, new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 }, buttons);
            affirmative.Click += (sender, e) =>
            {
                result = MessageDialogResult.Affirmative;
                dialog.Close();
            };
            dialog.Closed += (sender, e) => chosen.SetResult(result);
            window.Dispatcher.BeginInvoke(new Action(() => dialog.ShowDialog()));
            return chosen.Task;
        }

        /// <summary>
        /// The dialog stays open, without blocking the window's thread, until CloseAsync.
        /// </summary>
        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message, bool isCancelable = false, MetroDialogSettings settings = null)
        {
            // isCancelable and settings are ignored, so no cancel button is shown, unlike MahApps,
            // which adds one when isCancelable is true.
            ProgressBar progressBar = new ProgressBar { Height = 10, Width = 300 };
            Window dialog = CreateDialog(window, title, new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 }, progressBar);
            dialog.Show();
            return Task.FromResult(new ProgressDialogController(dialog, progressBar));
        }

        private static Window CreateDialog(MetroWindow owner, string title, UIElement message, UIElement bottom)
        {
            StackPanel content = new StackPanel { Margin = new Thickness(16) };
            content.Children.Add(new TextBlock { Text = title, FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) });
            content.Children.Add(message);
            bottom.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 12, 0, 0));
            content.Children.Add(bottom);
            return new Window
            {
                Owner = owner,
                Title = title,
                Content = new Border { BorderBrush = owner.BorderBrush ?? SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = content },
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };
        }
    }
}
