/*
 * Application class for the updater; its constructor does no work.
 */
using System.Windows;

namespace TTUpdate
{
    public partial class App : Application
    {
        public App()
        {
        }
    }
}
