using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace MyNetSpace
{
    public enum TcpReceiveState
    {
        /// <summary>
        /// The receive state moves from waitsof (0) to waiteof (1) to haveframe (2).
        /// </summary>
        waitsof = 0,
        waiteof = 1,
        haveframe = 2
    }

    public partial class NetTcpServeur
    {
        private unsafe HWND__ *hDlg = null;

        private int currentstate;
        private ushort TheConID;
        private int curpos;
        public string Param;
        public string Name;
        public bool Connected;
        public bool ThreadWorking;
        public bool Started;
        public ulong Count;
        public int Port = 0;
        public Thread tWorker;
        public System.Threading.AutoResetEvent StopEvent;
        public string ContID;
        public NetworkStream stream;
        public NetTcpServeur()
            : base()
        {
            // Starts unsignaled. One Set releases a single waiter, and the event then resets
            // itself.
            StopEvent = new System.Threading.AutoResetEvent(false);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsEndOfFrame(byte b)
        {
            // The byte 0x04 closes a frame.
            return (b == 0x04);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsStartOfFrame(byte b)
        {
            // The byte 0x02 opens a frame.
            return ( b == 0x02);
        }
        public int GetConnectionCount()
        {
            return 0;
        }

        public int SetListening([MarshalAs(UnmanagedType.U1)] bool etat)
        {
            // Passing false only signals StopEvent, and only when ThreadWorking is true, then
            // returns 0.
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

            // Every call with true starts a new listening thread and returns 1. Port must be set
            // before this call.
            Thread newthr = new Thread(ThreadProc);
            
           
            newthr.Start();
            return 1;
        }

        public int SetLocalPort(int port)
        {
            // The port is stored and echoed back unchanged. It takes effect only for threads
            // started after this call.
            Port = port;
            return port;
        }

        // L'event Error en haut niveau
        public unsafe int FireError(ushort* usErrorCode,sbyte* *lpszDescription)
        {
         
            return 0;
        }

        // L'event DataIn en haut niveau
        public unsafe int FireDataIn(ushort* usConnectionID, sbyte* *lpText, ushort* lenText, int* bEOL)
        {
         
                return 0;
        }
        /// <summary>
        /// L'event FireConnected en haut niveau
        /// </summary>
        public unsafe int FireConnected(ushort* usConnectionID, ushort* usStatusCode,sbyte* *lpszDescription)
        {
        
            return 0;

        }
        /// <summary>
        /// L'elt FireDisconnected
        /// </summary>
        public unsafe int FireDisconnected(ushort* usConnectionId, ushort* usStatusCode,sbyte* *lpszDescription)
        {
           
               
               return 0;
        }

        public int Send(string data)
        {
         // If there is no stream, or it cannot be written to, nothing is sent and no error is
         // reported.
         if (stream != null) {
            if (stream.CanWrite)
            {
               
                // The byte count equals the UTF-8 encoded length, so the whole string is written
                // with no terminator.
                stream.Write(Encoding.UTF8.GetBytes(data), 0, Encoding.UTF8.GetByteCount(data));
            }
        }
            // The return value is always 0, whether or not anything was written.
            return 0;
        }

        

        public int DisconnectAllConnected()
        {
            return 0;
        }

        
        
    }
}
