/*
 * Declares the delegate type for handlers that get a sender object and ConnectivityEventArgs.
 */
namespace FenviVo.Net
{
    public delegate void ConnectivityEventHandler(object sender, ConnectivityEventArgs e);
}
