/*
 * Declares four handler delegate types. Each takes the sender and a dedicated argument class,
 * giving each event a typed payload.
 */
namespace ChatClient
{
    public delegate void AdaUpdateChatBaruEventHandler(object sender, AdaUpdateChatBaruArgs e);

    public delegate void AdaUpdateFriendRequestEventHandler(object sender, AdaUpdateFriendRequestArgs e);

    public delegate void AdaUpdateIsReadEventHandler(object sender, AdaUpdateIsReadArgs e);

    public delegate void AdaUpdateStatusChatEventHandler(object sender, AdaUpdateStatusChatArgs e);
}
