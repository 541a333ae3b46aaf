/*
 * Lets COM create objects of a managed type in an out-of-process server. IClassFactory is declared
 * by hand with COM's IID so that COM can call CreateInstance on a ClassFactory<T>. That call
 * builds a fresh T, wraps it as IUnknown and queries it for the interface COM requested, and it
 * refuses aggregation.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace COMRegistration
{
    [ComImport]
    [Guid("00000001-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IClassFactory
    {
        void CreateInstance([MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        void LockServer([MarshalAs(UnmanagedType.Bool)] bool fLock);
    }

    /// <summary>
    /// Creates a new T for every CreateInstance call and hands COM the interface it asked for.
    /// </summary>
    [ComVisible(true)]
    internal sealed class ClassFactory<T> : IClassFactory where T : new()
    {
        /// <summary>
        /// The HRESULT COM defines for a class that cannot be aggregated; it is thrown below when
        /// an outer unknown is passed.
        /// </summary>
        private const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

        public void CreateInstance(object pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            Trace.WriteLine($"ClassFactory<{typeof(T).Name}>.CreateInstance({riid})");
            if (pUnkOuter != null)
            {
                Marshal.ThrowExceptionForHR(CLASS_E_NOAGGREGATION);
            }

            // GetIUnknownForObject adds one reference, and a successful QueryInterface adds
            // another for ppvObject. The finally drops only the first, so the caller owns the
            // returned pointer.
            IntPtr unknown = Marshal.GetIUnknownForObject(new T());
            try
            {
                int hr = Marshal.QueryInterface(unknown, in riid, out ppvObject);
                if (hr < 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        public void LockServer(bool fLock)
        {
        }
    }
}
