using System.Windows;

namespace WelveTo
{
    public partial class App : Application
    {
    }
}
