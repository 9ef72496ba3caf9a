/*
 * Declares four handler delegate types. Each one pairs the sender with a distinct argument class,
 * so every event of that kind hands subscribers a typed payload.
 */
namespace ChatClient
{
    public delegate void AdaPaketAPPROVREQ_ListenerEventHandler(object sender, AdaPaketAPPROVREQ_Listener_Args e);

    public delegate void AdaPaketAPPROVSTAT_ListenerEventHandler(object sender, AdaPaketAPPROVSTAT_Listener_Args e);

    public delegate void AdaPaketApproval_UtamaEventHandler(object sender, AdaPaketApproval_Utama_Args e);

    public delegate void AdaPaketSIGNOUTEventHandler(object sender, AdaPaketSIGNOUTArgs e);
}
