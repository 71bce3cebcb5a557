using System.Net;
using System.Net.Sockets;

/// <summary>
/// A connected pair of streams on 127.0.0.1: the test plays the target server on one end.
/// </summary>
static class Loopback
{
    public static void Pair(out NetworkStream client, out NetworkStream server)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        TcpClient connection = new TcpClient();
        connection.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        server = listener.AcceptTcpClient().GetStream();
        listener.Stop();
        client = connection.GetStream();
    }
}
