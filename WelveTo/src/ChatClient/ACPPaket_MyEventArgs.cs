/*
 * Declares four handler delegate types, each pairing the sender with its own argument class.
 * Subscribers to the matching events therefore receive a typed payload.
 */
namespace ChatClient
{
    public delegate void AdaPaketACKApproval_UtamaEventHandler(object sender, AdaPaketACKAPROVREQDR_Utama_Args e);

    public delegate void AdaPaketACKSTATApproval_UtamaEventHandler(object sender, AdaPaketACKAPROVSTATDR_Utama_Args e);

    public delegate void AdaPaketACP_ListenerEventHandler(object sender, AdaPaketACP_Listener_Args e);

    public delegate void AdaPaketACP_UtamaEventHandler(object sender, AdaPaketACP_Utama_Args e);
}
