using System.Windows.Controls;

namespace ChatClient
{
    /// <summary>
    /// Card of one company whose customer service the user works for.
    /// </summary>
    public partial class mywork : UserControl
    {
        public mywork()
        {
            InitializeComponent();
        }

        public string NamaCust
        {
            get { return text_nama.Text; }
            set { text_nama.Text = value; }
        }

        public string KodeCompany { get; set; }
    }
}
