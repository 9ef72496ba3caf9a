
/*
 * Holds the state tied to one public-account chat window: its Window_Chat_Company, the target user
 * ID, the company and group codes, and a screenshot path that starts empty; its public backing
 * field can also be set directly.
 */
namespace ChatClient.Model
{
    class Model_Window_Chat_PublicAccount
    {
        public Window_Chat_Company Window { get; set; }
        public string UserIDTujuan { get; set; }
        public string KodeCompany { get; set; }
        public string KodeGrup { get; set; }
        public string PathScreenshot
        {
            get { return _PathScreenshot; }
            set
            {
                if (_PathScreenshot != value)
                {
                    _PathScreenshot = value;
                }
            }
        }
        public string _PathScreenshot = "";
    }
}
