/*
 * Pairs a Window_Chat instance with the destination user, company and group codes and a screenshot
 * path; the path starts empty, and no member raises change notifications.
 */
using SQLite;

namespace ChatClient.Model
{
    class Model_Window_Chat
    {
        public Window_Chat Window { get; set; }
        public string UserIDTujuan { get; set; }
        public string KodeCompany { get; set; }
        public string KodeGrup { get; set; }
        public string _PathScreenshot="";
        public string PathScreenshot {
            get { return _PathScreenshot; }
            set
            {
                if (_PathScreenshot != value)
                {
                    _PathScreenshot = value;
                }
            }
        }

    }
}
