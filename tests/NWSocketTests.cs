/*
 * Tests NWSocket over loopback: a server and a client on port 17777 exchange one datagram each
 * way, and Receive returns 0 while nothing has arrived.
 */
using System.Net;
using System.Text;
using System.Threading;
using NWNetwork;
using Xunit;

public class NWSocketTests
{
    /// <summary>
    /// Polls up to 200 times, 10 ms apart (about two seconds), and returns the first nonzero byte
    /// count, or 0 if nothing came.
    /// </summary>
    static int ReceiveWithin(NWSocket socket, byte[] buffer, ref EndPoint from)
    {
        int bytes = 0;
        for (int i = 0; i < 200 && bytes == 0; i++)
        {
            Thread.Sleep(10);
            bytes = socket.Receive(buffer, ref from);
        }
        return bytes;
    }

    [Fact]
    public void ServerReceivesAClientsDatagramAndAnswersIt()
    {
        var server = new NWSocket();
        server.Server("127.0.0.1", 17777, false);
        var client = new NWSocket();
        client.Client("127.0.0.1", 17777, false);
        var buffer = new byte[1024];
        EndPoint from = new IPEndPoint(IPAddress.Any, 0);

        Assert.Equal(0, server.Receive(buffer, ref from));

        client.Send(Encoding.ASCII.GetBytes("hello"));
        int bytes = ReceiveWithin(server, buffer, ref from);
        Assert.Equal("hello", Encoding.ASCII.GetString(buffer, 0, bytes));

        // Send takes no address here, and the test expects the answer to reach the client that
        // spoke last.
        server.Send(Encoding.ASCII.GetBytes("welcome"));
        bytes = ReceiveWithin(client, buffer, ref from);
        Assert.Equal("welcome", Encoding.ASCII.GetString(buffer, 0, bytes));
    }
}
