
/*
 * Holds the state tied to one group chat window: its Window_Chat_Grup, the target user ID, the
 * company and group codes, and a screenshot path that starts empty; the path's public backing
 * field can also be set directly.
 */
namespace ChatClient.Model
{
    class Model_Window_Chat_Grup
    {
        public Window_Chat_Grup Window { get; set; }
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
