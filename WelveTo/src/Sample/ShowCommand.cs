using System;
using System.Windows;
using System.Windows.Input;

namespace Sample
{
    /// <summary>
    /// Tray icon double-click: brings the main window back and to the front.
    /// </summary>
    public class ShowCommand : ICommand
    {
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Window window = Application.Current.MainWindow;
            window.Show();
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
        }
    }
}
