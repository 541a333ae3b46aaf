/*
 * Serves as the COM entry object: a host asks which features are supported and then requests an
 * interface, receiving a new IMClient or IMAutomation on each call. ComSourceInterfaces exposes
 * OnShuttingDown to COM event sinks.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Office.Uc;
using Contract;

namespace OutOfProcCOM
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(_IUCOfficeIntegrationEvents))]
    public sealed class ExeServer 
        : UCOfficeIntegration
    {
        public ExeServer()
        {
            Trace.WriteLine("ExeServer()");
        }

        public string GetAuthenticationInfo(string _version)
        {
            // Returns the same fixed string for every version.
            Trace.WriteLine(string.Format("UCOfficeIntegration.GetAuthenticationInfo({0})", _version));
            return "<authenticationinfo>";
        }

        public Object GetInterface(string _version, OIInterface _interface)
        {
            Trace.WriteLine(string.Format("UCOfficeIntegration.GetInterface({0}, {1})", _version, _interface));

            // Each call builds a new object; an IMClient constructor blocks until its socket
            // connect and first send finish. Any other interface value throws.
            switch (_interface)
            {
                case OIInterface.OI_INTERFACE_CLIENT: 
                    return new IMClient(); 
                case OIInterface.OI_INTERFACE_AUTOMATION: 
                    return new IMAutomation(); 
                default:
                    throw new NotImplementedException();
            }
        }

        public OIFeature GetSupportedFeatures(string _version)
        {
            // Reported for every version, as three flags combined with bitwise OR.
            var supportedFeatures = OIFeature.OIFeature_UNLISTED | OIFeature.OIFeature_CLIENT | OIFeature.OIFeature_AUTOMATION;
            Trace.WriteLine(string.Format("UCOfficeIntegration.GetSupportedFeatures({0}) => {1}", _version, supportedFeatures));
            return supportedFeatures; 
        }

        #region _IUCOfficeIntegrationEvents_Event Members

        public event _IUCOfficeIntegrationEvents_OnShuttingDownEventHandler OnShuttingDown;

        internal void RaiseOnShuttingDownEvent()
        {
            // Does nothing when no sink has subscribed.
            if (OnShuttingDown != null)
            {
                OnShuttingDown();
            }
        }

        #endregion
    }
}
