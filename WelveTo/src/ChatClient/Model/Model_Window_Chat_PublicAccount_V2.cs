
/*
 * Holds the state tied to one chat window of type Window_Chat_Company_V2: the target user ID, the
 * company and group codes, and a screenshot path that starts empty; the path's public backing
 * field can also be set directly.
 */
namespace ChatClient.Model
{
    class Model_Window_Chat_PublicAccount_V2
    {
        public Window_Chat_Company_V2 Window { get; set; }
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
