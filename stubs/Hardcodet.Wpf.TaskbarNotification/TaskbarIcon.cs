// Stand-in for the Hardcodet.Wpf.TaskbarNotification library: the tray icon is a Windows Forms
// NotifyIcon, and a custom balloon is a WPF Popup at the bottom right of the work area.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement
    {
        public static readonly RoutedEvent BalloonShowingEvent =
            EventManager.RegisterRoutedEvent("BalloonShowing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public static readonly RoutedEvent BalloonClosingEvent =
            EventManager.RegisterRoutedEvent("BalloonClosing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public static readonly DependencyProperty ParentTaskbarIconProperty =
            DependencyProperty.RegisterAttached("ParentTaskbarIcon", typeof(TaskbarIcon), typeof(TaskbarIcon));

        private readonly System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        private Popup balloonPopup;
        private DispatcherTimer balloonTimer;

        public TaskbarIcon()
        {
            notifyIcon.DoubleClick += (sender, e) =>
            {
                if (DoubleClickCommand != null && DoubleClickCommand.CanExecute(null))
                {
                    DoubleClickCommand.Execute(null);
                }
            };
            Dispatcher.ShutdownStarted += (sender, e) => notifyIcon.Dispose();
        }

        /// <summary>
        /// Setting an icon shows it in the tray.
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get { return notifyIcon.Icon; }
            set
            {
                notifyIcon.Icon = value;
                notifyIcon.Visible = value != null;
            }
        }

        public ICommand DoubleClickCommand { get; set; }

        public static void AddBalloonClosingHandler(DependencyObject element, RoutedEventHandler handler)
        {
            ((UIElement)element).AddHandler(BalloonClosingEvent, handler);
        }

        public static TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return (TaskbarIcon)element.GetValue(ParentTaskbarIconProperty);
        }

        /// <summary>
        /// Shows the balloon as the child of a new Popup, closing the one shown before. With a
        /// timeout (milliseconds) the balloon is closed like CloseBalloon when it runs out.
        /// </summary>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            if (balloonPopup != null)
            {
                balloonPopup.IsOpen = false;
                StopBalloonTimer();
            }

            balloon.SetValue(ParentTaskbarIconProperty, this);
            balloon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Rect workArea = SystemParameters.WorkArea;
            balloonPopup = new Popup
            {
                Child = balloon,
                AllowsTransparency = true,
                PopupAnimation = animation,
                StaysOpen = true,
                Placement = PlacementMode.AbsolutePoint,
                HorizontalOffset = workArea.Right - balloon.DesiredSize.Width,
                VerticalOffset = workArea.Bottom - balloon.DesiredSize.Height
            };
            balloonPopup.IsOpen = true;
            balloon.RaiseEvent(new RoutedEventArgs(BalloonShowingEvent, this));

            if (timeout.HasValue)
            {
                balloonTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
                balloonTimer.Tick += (sender, e) => CloseBalloon();
                balloonTimer.Start();
            }
        }

        /// <summary>
        /// Raises BalloonClosing on the balloon; if a handler marks it handled, the balloon closes
        /// its popup itself.
        /// </summary>
        public void CloseBalloon()
        {
            if (balloonPopup == null)
            {
                return;
            }

            StopBalloonTimer();
            Popup popup = balloonPopup;
            balloonPopup = null;
            RoutedEventArgs closing = new RoutedEventArgs(BalloonClosingEvent, this);
            popup.Child.RaiseEvent(closing);
            if (!closing.Handled)
            {
                popup.IsOpen = false;
            }
        }

        private void StopBalloonTimer()
        {
            if (balloonTimer != null)
            {
                balloonTimer.Stop();
                balloonTimer = null;
            }
        }
    }
}
