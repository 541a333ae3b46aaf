using COMRegistration;

using System;
using System.Diagnostics;

namespace OutOfProcCOM
{
    internal static class Program
    {
        /// <summary>
        /// COM starts this process when a client asks for the server's class; it serves ExeServer
        /// objects until it is ended.
        /// </summary>
        static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            using var server = new LocalServer();
            server.RegisterClass<ExeServer>(new Guid(Contract.Constants.CLSID));
            server.Run();
        }
    }
}
