/*
 * Integration tests that run a NetTcpServeur on a loopback port and drive it with a real
 * TcpClient. Events raised on the server's worker thread are pushed into blocking collections, and
 * each test waits on them with a five-second limit. The tests cover frame parsing, sending,
 * disconnecting, releasing the port, a bind failure and ParseurXml's byte search.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MyNetSpace;
using Xunit;

public class NetTcpServeurTests
{
    const int Timeout = 5000;

    /// <summary>
    /// Binding to port 0 lets the OS choose a free port; it is released at once, so it is only
    /// likely, not certain, to stay free.
    /// </summary>
    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static NetTcpServeur Start(int port)
    {
        NetTcpServeur s = new NetTcpServeur();
        s.SetLocalPort(port);
        return s;
    }

    /// <summary>
    /// Turning listening off must end the worker thread within the timeout and leave ThreadWorking
    /// false.
    /// </summary>
    static void Stop(NetTcpServeur s)
    {
        s.SetListening(false);
        Assert.True(s.tWorker.Join(Timeout));
        Assert.False(s.ThreadWorking);
    }

    static TcpClient Connect(NetTcpServeur s, int port, BlockingCollection<string> events)
    {
        // Handlers are attached before listening starts so the first connect event cannot be
        // missed.
        s.OnConnected += (id, st, desc) => events.Add("connected " + id);
        s.OnDisconnected += (id, st, desc) => events.Add("disconnected " + id);
        s.SetListening(true);
        // The client connects only after Started is true, because connecting earlier would be
        // refused.
        Assert.True(SpinWait.SpinUntil(() => s.Started, Timeout));
        TcpClient c = new TcpClient("127.0.0.1", port);
        Assert.True(events.TryTake(out string e, Timeout));
        // The first client on a fresh server is expected to get id 1.
        Assert.Equal("connected 1", e);
        return c;
    }

    static void Write(NetworkStream ns, string text)
    {
        byte[] b = Encoding.UTF8.GetBytes(text);
        ns.Write(b, 0, b.Length);
    }

    [Fact]
    public void ServesFramesAndClients()
    {
        int port = FreePort();
        NetTcpServeur s = Start(port);
        BlockingCollection<string> events = new BlockingCollection<string>();
        BlockingCollection<string> frames = new BlockingCollection<string>();
        s.OnDataIn += (id, text) => frames.Add(text);
        TcpClient c = Connect(s, port, events);
        Assert.Equal(1, s.GetConnectionCount());
        NetworkStream ns = c.GetStream();
        // The test expects the bytes before the first end mark to be dropped and a later start
        // mark to restart a frame, so the first frame is "hé". The trailing "a" stays pending
        // until the next write completes "ab".
        Write(ns, "x\u0004\u0002zz\u0002hé\u0004y\u0002a");
        Assert.True(frames.TryTake(out string f1, Timeout));
        Write(ns, "b\u0004");
        Assert.True(frames.TryTake(out string f2, Timeout));
        Assert.Equal(new[] { "hé", "ab" }, new[] { f1, f2 });
        // Count matches the two frames delivered.
        Assert.Equal(2UL, s.Count);

        s.Send("ack");
        byte[] buf = new byte[3];
        ns.ReadTimeout = Timeout;
        Assert.Equal(3, ns.Read(buf, 0, 3));
        Assert.Equal("ack", Encoding.UTF8.GetString(buf));

        c.Close();
        Assert.True(events.TryTake(out string e, Timeout));
        Assert.Equal("disconnected 1", e);
        Assert.False(s.Connected);
        Stop(s);

        // Binding the same port again shows the server released its listener.
        TcpListener again = new TcpListener(IPAddress.Any, port);
        again.Start();
        again.Stop();
    }

    [Fact]
    public void PortInUseRaisesError()
    {
        TcpListener taken = new TcpListener(IPAddress.Any, 0);
        taken.Start();
        NetTcpServeur s = Start(((IPEndPoint)taken.LocalEndpoint).Port);
        ManualResetEventSlim error = new ManualResetEventSlim();
        s.OnError += (code, desc) => error.Set();
        s.SetListening(true);
        // The port is already taken, so the bind fails, OnError fires and the worker thread ends.
        Assert.True(error.Wait(Timeout));
        Assert.False(s.ThreadWorking);
        Assert.True(s.tWorker.Join(Timeout));
        taken.Stop();
    }

    [Fact]
    public void DisconnectAllConnectedEndsClient()
    {
        int port = FreePort();
        NetTcpServeur s = Start(port);
        BlockingCollection<string> events = new BlockingCollection<string>();
        TcpClient c = Connect(s, port, events);
        s.DisconnectAllConnected();
        Assert.True(events.TryTake(out string e, Timeout));
        Assert.Equal("disconnected 1", e);
        Assert.Equal(0, s.GetConnectionCount());
        c.Close();
        Stop(s);
    }

    [Theory]
    [InlineData(new byte[] { 1, 7, 3, 7 }, 4, 1)]
    [InlineData(new byte[] { 1, 2, 3 }, 3, -1)]
    [InlineData(new byte[] { 7 }, 0, -1)]
    public void FindValueInArray(byte[] a, int count, int expected)
    {
        // The search covers only the first count bytes and returns the first match: {1,7,3,7}
        // gives 1, and count 0 gives -1.
        Assert.Equal(expected, new ParseurXml().FindValueInArray(a, 0, count, 7));
    }
}
