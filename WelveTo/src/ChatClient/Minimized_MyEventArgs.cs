/*
 * Declares one handler delegate type for events carrying an AdaMinimizedArgs payload.
 */
namespace ChatClient
{
    public delegate void AdaMinimizedEventHandler(object sender, AdaMinimizedArgs e);
}
