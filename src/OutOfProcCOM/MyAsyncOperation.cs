/*
 * Provides operation and endpoint objects with fixed results. MyAsyncOperation reports completed,
 * succeeded, not cancelable and zero status and diagnostic codes from creation, so Done only
 * attaches the caller's state. MyContactEndpoint exposes a work-phone endpoint around the uri
 * passed to its constructor.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Uc;

namespace OutOfProcCOM
{
    [ComVisible(true)]
    public class MyAsyncOperation : AsynchronousOperation
    {
        /// <summary>
        /// Only stores the state; the completion flags are constants that do not depend on this
        /// call. Before Done runs, AsyncState yields 0.
        /// </summary>
        public void Done(UInt32 state)
        {
            _state = state;
        }

        #region IAsynchronousOperation implementation
        void IAsynchronousOperation.CancelOperation()
        {}

        object IAsynchronousOperation.AsyncState
        {
            get { return _state; }
        }

        int IAsynchronousOperation.StatusCode
        {
            get { return 0; }
        }

        bool IAsynchronousOperation.IsCompleted
        {
            get { return true; }
        }

        bool IAsynchronousOperation.IsSucceeded
        {
            get { return true; }
        }

        bool IAsynchronousOperation.IsCancelable
        {
            get { return false; }
        }

        int IAsynchronousOperation.DiagnosticCode
        {
            get { return 0; }
        }
        #endregion // #region IAsynchronousOperation implementation

        UInt32 _state;
    }

    [ComVisible(true)]
    public class MyContactEndpoint : ContactEndpoint
    {
        public MyContactEndpoint(string telephoneUri)
        {
            _telephoneUri = telephoneUri;
        }

        #region IContactEndpoint implementation
        public bool CanStart(ModalityTypes _modalityTypes)
        {
            throw new NotImplementedException();
        }

        public ContactEndpointType Type
        {
            get { return ContactEndpointType.WorkPhone; }
        }

        public string DisplayName
        {
            get { return "Work Phone"; }
        }

        public string Uri
        {
            get { return _telephoneUri; }
        }
        #endregion // #region IContactEndpoint implementation

        string _telephoneUri;
    }

}
