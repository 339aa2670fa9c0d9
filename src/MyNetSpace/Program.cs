using System.Threading;
using System.Net.Sockets;

namespace MyNetSpace
{
    /// <summary>
    /// Informations relatives à un contrôleur
    /// </summary>
    public class ControllerServerTCP
    {
        public string Param;
        public string Name;
        public bool Connected;
        public bool ThreadWorking;
        public bool Started;
        public ulong Count;
        public System.Threading.AutoResetEvent StopEvent;
        public string ContID;


        /// <summary>
        /// Connected, ThreadWorking, Started and Count keep their defaults (false and 0) until set
        /// elsewhere.
        /// </summary>
        public ControllerServerTCP(string Na, string Pa,string Cont, AutoResetEvent Ev)
        {
            Name = Na;
            Param = Pa;
         
            ContID = Cont;
            // The event is stored as given, so the caller can signal it directly.
            StopEvent = Ev;
        }

      }
}
