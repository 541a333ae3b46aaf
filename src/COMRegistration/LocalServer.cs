using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace COMRegistration
{
    /// <summary>
    /// Registers class factories with COM for an out-of-process server and keeps the process
    /// serving until it is ended (Ctrl+C or the process exits). Windows only: ole32 is not on
    /// other systems.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private const int CLSCTX_LOCAL_SERVER = 0x4;
        private const int REGCLS_MULTIPLEUSE = 1;

        private readonly List<int> _registrationCookies = new List<int>();
        private readonly ManualResetEvent _ended = new ManualResetEvent(false);

        [DllImport("ole32.dll")]
        private static extern int CoRegisterClassObject(
            [In] ref Guid rclsid,
            [MarshalAs(UnmanagedType.IUnknown)] object pUnk,
            int dwClsContext,
            int flags,
            out int lpdwRegister);

        [DllImport("ole32.dll")]
        private static extern int CoRevokeClassObject(int dwRegister);

        /// <summary>
        /// Registers a class factory that creates T for the class id, so COM clients on this
        /// machine get their objects from this process.
        /// </summary>
        public void RegisterClass<T>(Guid clsid) where T : new()
        {
            Trace.WriteLine($"LocalServer.RegisterClass<{typeof(T).Name}>({clsid})");
            int hr = CoRegisterClassObject(ref clsid, new ClassFactory<T>(), CLSCTX_LOCAL_SERVER, REGCLS_MULTIPLEUSE, out int cookie);
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            _registrationCookies.Add(cookie);
        }

        /// <summary>
        /// Blocks until the process is asked to end.
        /// </summary>
        public void Run()
        {
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                _ended.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => _ended.Set();
            Trace.WriteLine("LocalServer running");
            _ended.WaitOne();
        }

        public void Dispose()
        {
            foreach (int cookie in _registrationCookies)
            {
                CoRevokeClassObject(cookie);
            }
            _registrationCookies.Clear();
            Trace.WriteLine("LocalServer stopped");
        }
    }
}
