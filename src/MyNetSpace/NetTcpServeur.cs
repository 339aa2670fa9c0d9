/*
 * Runs a single-client TCP server on a background thread and cuts the incoming bytes into frames
 * that start with 0x02 and end with 0x04. SetListening(true) starts ThreadProc, which accepts one
 * client at a time, raises OnConnected, passes each complete frame to OnDataIn and raises
 * OnDisconnected when the client leaves. The Fire methods take pointer arguments, dereference them
 * and forward the values to the public events. Send and DisconnectAllConnected act on the stream
 * field that the worker sets and clears, and SetListening(false) ends the worker through
 * StopEvent.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace MyNetSpace
{
    /// <summary>
    /// waitsof ignores bytes until 0x02, waiteof collects payload bytes until 0x04, and haveframe
    /// marks a complete frame ready to deliver.
    /// </summary>
    public enum TcpReceiveState
    {
        waitsof = 0,
        waiteof = 1,
        haveframe = 2
    }

    public partial class NetTcpServeur
    {
        private unsafe HWND__ *hDlg = null;

        /// <summary>
        /// Holds a TcpReceiveState value and keeps it across reads, so a frame split over several
        /// reads is still assembled.
        /// </summary>
        private int currentstate;
        private ushort TheConID;
        /// <summary>
        /// Count of payload bytes collected for the current frame; reset to 0 at each 0x02.
        /// </summary>
        private int curpos;
        public string Param;
        public string Name;
        public bool Connected;
        public bool ThreadWorking;
        public bool Started;
        public ulong Count;
        /// <summary>
        /// Read only when ThreadProc starts, so SetLocalPort must come before SetListening(true).
        /// </summary>
        public int Port = 0;
        public Thread tWorker;
        /// <summary>
        /// As an AutoResetEvent, the signal is consumed by the single wait that observes it.
        /// </summary>
        public AutoResetEvent StopEvent;
        public string ContID;
        public NetworkStream stream;
        public event Action<ushort, string> OnError;
        public event Action<ushort, string> OnDataIn;
        public event Action<ushort, ushort, string> OnConnected;
        public event Action<ushort, ushort, string> OnDisconnected;
        public NetTcpServeur()
        {
            StopEvent = new AutoResetEvent(false);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsEndOfFrame(byte b)
        {
            return (b == 0x04);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsStartOfFrame(byte b)
        {
            return ( b == 0x02);
        }
        /// <summary>
        /// Only one client is served at a time, so this is 0 or 1.
        /// </summary>
        public int GetConnectionCount()
        {
            return Connected ? 1 : 0;
        }

        /// <summary>
        /// Returns 1 after starting a new worker or 0 after requesting a stop; stopping only
        /// signals StopEvent, so a caller must join tWorker to wait for the worker to end.
        /// </summary>
        public int SetListening([MarshalAs(UnmanagedType.U1)] bool etat)
        {
            if (!etat)
            {
                
                // Si c'était démarré
                if (this.ThreadWorking == true)
                {
                    // Tuer le thread d'écoute
                this.StopEvent.Set();
                }
                return 0;

            }

            tWorker = new Thread(ThreadProc);
            // Set before Start so a SetListening(false) that follows at once still sees a running
            // worker and signals it.
            this.ThreadWorking = true;
           
            tWorker.Start();
            return 1;
        }

        public int SetLocalPort(int port)
        {
            Port = port;
            return port;
        }

        // L'event Error en haut niveau
        public unsafe int FireError(ushort* usErrorCode,sbyte* *lpszDescription)
        {
            // new string(sbyte*) reads up to the first zero byte, so the description must be
            // null-terminated.
            OnError?.Invoke(*usErrorCode, new string(*lpszDescription));
            return 0;
        }

        // L'event DataIn en haut niveau
        public unsafe int FireDataIn(ushort* usConnectionID, sbyte* *lpText, ushort* lenText, int* bEOL)
        {
            // The length comes from lenText rather than a terminator, so payloads may hold zero
            // bytes; bEOL is not read.
            OnDataIn?.Invoke(*usConnectionID, Encoding.UTF8.GetString((byte*)*lpText, *lenText));
                return 0;
        }
        /// <summary>
        /// L'event FireConnected en haut niveau
        /// </summary>
        public unsafe int FireConnected(ushort* usConnectionID, ushort* usStatusCode,sbyte* *lpszDescription)
        {
            OnConnected?.Invoke(*usConnectionID, *usStatusCode, new string(*lpszDescription));
            return 0;

        }
        /// <summary>
        /// L'elt FireDisconnected
        /// </summary>
        public unsafe int FireDisconnected(ushort* usConnectionId, ushort* usStatusCode,sbyte* *lpszDescription)
        {
            OnDisconnected?.Invoke(*usConnectionId, *usStatusCode, new string(*lpszDescription));
               
               return 0;
        }

        public int Send(string data)
        {
         if (stream != null) {
            if (stream.CanWrite)
            {
               
                // GetByteCount equals the length of the array from GetBytes; with no client the
                // data is dropped and 0 is still returned.
                stream.Write(Encoding.UTF8.GetBytes(data), 0, Encoding.UTF8.GetByteCount(data));
            }
        }
            return 0;
        }

        

        public int DisconnectAllConnected()
        {
            // Ends the worker's pending read; the worker catches IOException and
            // ObjectDisposedException, closes the client, raises OnDisconnected and goes back to
            // accepting.
            stream?.Close();
            return 0;
        }

        // Chaîne C terminée par 0, dans l'encodage lu par new string(sbyte*)
        private static byte[] Ansi(string s)
        {
            // Appends the terminator that new string(sbyte*) in the Fire methods looks for.
            return Encoding.Default.GetBytes(s + "\0");
        }

        // Attend la fin de l'opération ; vrai si StopEvent arrive avant
        private bool Stopped(IAsyncResult ar)
        {
            // WaitAny returns the lowest signalled index, so a stop wins when the operation has
            // also completed.
            return WaitHandle.WaitAny(new WaitHandle[] { StopEvent, ar.AsyncWaitHandle }) == 0;
        }

        // Thread d'écoute : un client à la fois, découpage des trames 0x02 ... 0x04
        private unsafe void ThreadProc()
        {
            TcpListener listener = new TcpListener(IPAddress.Any, Port);
            TcpClient client = null;
            byte[] buf = new byte[4096];
            // Holds 65535 bytes, so curpos always fits the ushort length passed to FireDataIn;
            // payload bytes past that limit are dropped.
            byte[] trame = new byte[ushort.MaxValue];
            ushort status = 0;
            try
            {
                listener.Start();
                Started = true;
                while (true)
                {
                    IAsyncResult ar = listener.BeginAcceptTcpClient(null, null);
                    // This return goes through the finally, which stops the listener and resets
                    // the flags.
                    if (Stopped(ar))
                        return;
                    client = listener.EndAcceptTcpClient(ar);
                    stream = client.GetStream();
                    Connected = true;
                    // Ids grow by one per client and wrap from 65535 to 0.
                    ushort id = ++TheConID;
                    currentstate = (int)TcpReceiveState.waitsof;
                    // The pinned endpoint text stays valid for both FireConnected and
                    // FireDisconnected because both run inside this fixed block.
                    fixed (byte* p = Ansi(client.Client.RemoteEndPoint.ToString()))
                    {
                        sbyte* desc = (sbyte*)p;
                        FireConnected(&id, &status, &desc);
                        try
                        {
                            while (true)
                            {
                                IAsyncResult rd = stream.BeginRead(buf, 0, buf.Length, null, null);
                                // Returning here skips FireDisconnected; the outer finally still
                                // closes the client.
                                if (Stopped(rd))
                                    return;
                                int n = stream.EndRead(rd);
                                // Zero bytes means the client closed its side.
                                if (n == 0)
                                    break;
                                for (int i = 0; i < n; i++)
                                {
                                    // A 0x02 starts a new frame even inside an open one, dropping
                                    // the partial frame: 02 41 02 42 04 delivers only the one byte
                                    // 42.
                                    if (IsStartOfFrame(buf[i]))
                                    {
                                        currentstate = (int)TcpReceiveState.waiteof;
                                        curpos = 0;
                                    }
                                    else if (currentstate == (int)TcpReceiveState.waiteof)
                                    {
                                        if (IsEndOfFrame(buf[i]))
                                            currentstate = (int)TcpReceiveState.haveframe;
                                        else if (curpos < trame.Length)
                                            trame[curpos++] = buf[i];
                                    }
                                    // Checked in the same iteration so a frame goes out as soon as
                                    // its 0x04 arrives: 02 41 42 04 stores 41 at 0 and 42 at 1,
                                    // then 04 sets haveframe and OnDataIn gets 2 bytes.
                                    if (currentstate == (int)TcpReceiveState.haveframe)
                                    {
                                        fixed (byte* t = trame)
                                        {
                                            sbyte* text = (sbyte*)t;
                                            ushort len = (ushort)curpos;
                                            int eol = 1;
                                            FireDataIn(&id, &text, &len, &eol);
                                        }
                                        Count++;
                                        // Back to waitsof, so bytes between a 0x04 and the next
                                        // 0x02 are ignored.
                                        currentstate = (int)TcpReceiveState.waitsof;
                                    }
                                }
                            }
                        }
                        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                        {
                        }
                        client.Close();
                        Connected = false;
                        stream = null;
                        // status stays 0 for both the connect and the disconnect event.
                        FireDisconnected(&id, &status, &desc);
                    }
                }
            }
            catch (SocketException e)
            {
                // Listener failures, such as a port already in use, end the worker after the
                // socket error is reported through OnError.
                ThreadWorking = false;
                // ErrorCode is an int; the cast keeps its low 16 bits.
                ushort code = (ushort)e.ErrorCode;
                fixed (byte* p = Ansi(e.Message))
                {
                    sbyte* desc = (sbyte*)p;
                    FireError(&code, &desc);
                }
            }
            finally
            {
                // client holds the last accepted connection, which may already be closed.
                if (client != null)
                    client.Close();
                listener.Stop();
                Connected = false;
                stream = null;
                Started = false;
                ThreadWorking = false;
            }
        }

        
        
    }
}
