/*
 * Declares the handler delegate type for events carrying MyEventArgs.
 */
namespace WelveTo
{
    public delegate void AdaDataMasukEventHandler(object sender, MyEventArgs e);
}
