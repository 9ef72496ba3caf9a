/*
 * Declares two handler delegate types, each with its own typed argument class.
 */
namespace ChatClient
{
    public delegate void KoneksiGagalKonekEventHandler(object sender, KoneksiGagalKonekArgs e);

    public delegate void KoneksiPutusEventHandler(object sender, KoneksiPutusArgs e);
}
