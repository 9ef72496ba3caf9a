using System.Windows;
using System.Windows.Controls;

namespace WelveTo
{
    /// <summary>
    /// Interaction logic for Page_Tes.xaml
    /// </summary>
    public partial class Page_Tes : Page
    {
        /// <summary>
        /// The page only loads its markup and has no logic of its own.
        /// </summary>
        public Page_Tes()
        {
            this.InitializeComponent();
        }
    }
}
