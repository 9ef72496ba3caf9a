using System.Drawing;

namespace WelveTo.Properties
{
    /// <summary>
    /// The program's own art, embedded in WelveTo.exe (logonew_blue.ico is a blank placeholder).
    /// </summary>
    internal static class Resources
    {
        internal static Icon logonew_blue
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("WelveTo.Properties.logonew_blue.ico")); }
        }
    }
}
