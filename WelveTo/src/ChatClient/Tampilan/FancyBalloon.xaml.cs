using System;
using System.Linq;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;

namespace ChatClient.Tampilan
{
    public partial class FancyBalloon : UserControl
    {
        /// <summary>
        /// The default is an empty string, so the binding never shows null.
        /// </summary>
        public static readonly DependencyProperty BalloonTextProperty =
        DependencyProperty.Register("BalloonText", typeof(string), typeof(FancyBalloon),
        new FrameworkPropertyMetadata(""));
        
        public string BalloonText
        {
            get { return (string)GetValue(BalloonTextProperty); }
            set { SetValue(BalloonTextProperty, value); }
        }

        public static readonly DependencyProperty IsiTextProperty =
        DependencyProperty.Register("IsiText", typeof(string), typeof(FancyBalloon),
        new FrameworkPropertyMetadata(""));

        public string IsiText
        {
            get { return (string)GetValue(IsiTextProperty); }
            set { SetValue(IsiTextProperty, value); }
        }

        private bool isClosing = false;

        public FancyBalloon()
        {
            InitializeComponent();
            // Needed so the balloon can delay its close and play its fade-out first.
            TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);
        }

        /// <summary>
        /// By subscribing to the <see cref="TaskbarIcon.BalloonClosingEvent"/>
        /// and setting the "Handled" property to true, we suppress the popup
        /// from being closed in order to display the custom fade-out animation.
        /// </summary>
        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            // While the close is held back, the XAML BalloonClosing trigger runs FadeOut, and
            // OnFadeOutCompleted then closes the popup.
            e.Handled = true; //suppresses the popup from being closed immediately
            isClosing = true;
        }

        /// <summary>
        /// Resolves the <see cref="TaskbarIcon"/> that displayed
        /// the balloon and requests a close action.
        /// </summary>
        private void imgClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //the tray icon assigned this attached property to simplify access
            TaskbarIcon taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            // The parent tray icon is looked up again on each click; CloseBalloon raises
            // BalloonClosing, which starts the fade-out.
            taskbarIcon.CloseBalloon();
        }

        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Closes the popup once the fade-out animation completed.
        /// The animation was triggered in XAML through the attached
        /// BalloonClosing event.
        /// </summary>
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            // The cast assumes the balloon is hosted directly in a Popup; any other parent throws
            // here.
            Popup popup = (Popup)this.Parent;
            popup.IsOpen = false;
        }
    }
}
