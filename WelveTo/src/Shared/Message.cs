namespace Shared
{
    /// <summary>
    /// One text message between two peers of the p2p link; From and To are client names.
    /// </summary>
    public class Message
    {
        public string From { get; set; }
        public string To { get; set; }
        public string Text { get; set; }

        public Message(string from, string to, string text)
        {
            From = from;
            To = to;
            Text = text;
        }
    }
}
