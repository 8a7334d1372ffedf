/*
 * Server address pair plus port; Client.ConnectToServer uses lan when ip matches this machine's
 * public IP.
 */
using System.Net;

public struct Connection
{
    public IPAddress ip;
    public IPAddress lan;
    public int port;

    public Connection(IPAddress ip, IPAddress lan, int port)
    {
        this.ip = ip;
        this.lan = lan;
        this.port = port;
    }
}
