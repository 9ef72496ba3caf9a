/*
 * Declares two handler delegate types whose events pass a sender and their own typed argument
 * object.
 */
namespace ChatClient
{
    public delegate void AdaLoginLemparan_ListenerEventHandler(object sender, AdaLoginLemparan_Listener_Args e);

    public delegate void AdaLoginLemparan_Listener_FeedbackEventHandler(object sender, AdaLoginLemparan_Listener_Feedback_Args e);
}
