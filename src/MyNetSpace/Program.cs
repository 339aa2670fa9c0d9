/*
 * Console host for NetTcpServeur: it takes the port from the first argument, prints each
 * connection, frame, disconnection and error, and sends every line read from standard input to the
 * connected client. ControllerServerTCP only stores the values given to its constructor.
 */
using System;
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
        public AutoResetEvent StopEvent;
        public string ContID;


        public ControllerServerTCP(string Na, string Pa,string Cont, AutoResetEvent Ev)
        {
            Name = Na;
            Param = Pa;
         
            ContID = Cont;
            StopEvent = Ev;
        }

      }

    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: MyNetSpace.exe PORT");
                return;
            }
            NetTcpServeur serveur = new NetTcpServeur();
            // int.Parse throws a FormatException for a non-numeric port.
            serveur.SetLocalPort(int.Parse(args[0]));
            serveur.OnConnected += (id, status, description) => Console.WriteLine("connected " + id + " " + description);
            serveur.OnDataIn += (id, text) => Console.WriteLine(text);
            serveur.OnDisconnected += (id, status, description) => Console.WriteLine("disconnected " + id);
            serveur.OnError += (code, description) => Console.WriteLine("error " + code + " " + description);
            serveur.SetListening(true);
            string line;
            while ((line = Console.ReadLine()) != null)
                serveur.Send(line + "\n");
            // Reached at end of input; the stop is only signalled, so Join waits until ThreadProc
            // has left and reset its flags.
            serveur.SetListening(false);
            serveur.tWorker.Join();
        }
    }
}
