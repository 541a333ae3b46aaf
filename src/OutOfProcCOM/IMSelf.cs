/*
 * Wraps the Contact given at construction as the self object presented over COM. The property
 * getters answer with that contact or with fixed values: empty phone and permission arrays, no
 * photo, and resiliency mode on. The test-call endpoint is built from the wrapped contact's Uri.
 * Every publishing and phone method traces and throws NotImplementedException.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.Office.Uc;

namespace OutOfProcCOM
{
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(_ISelfEvents))]
    public class IMSelf : Self, ISelf, _ISelfEvents_Event
    {
        /// <summary>
        /// The contact is stored without a null check. With a null contact, TestCallEndpoint throws
        /// NullReferenceException when it reads Uri.
        /// </summary>
        public IMSelf(Contact contact)
            : base()
        {
            Trace.WriteLine($"IMSelf({contact})");
            _contact = contact;
        }

        #region ISelf implementation
        public AsynchronousOperation PublishContactInformation(PublishableContactInformationType[] _publishablePresenceItemTypes, object[] _publishablePresenceItemValues, [IUnknownConstant]object _selfCallback, object _state)
        {
            Trace.WriteLine($"Self.PublishContactInformation() - Not implemented");
            throw new NotImplementedException();
        }

        public Phone CreatePhone(ContactEndpointType _phoneType, string _phoneUri, bool _toBePublished = false)
        {
            Trace.WriteLine($"Self.CreatePhone() - Not implemented");
            throw new NotImplementedException();
        }

        public bool CanSetPhone(ContactEndpointType _phoneType)
        {
            Trace.WriteLine($"Self.SetPhones() - Not implemented");
            throw new NotImplementedException();
        }

        public AsynchronousOperation SetPhones(Phone[] _phones, [IUnknownConstant]object _selfCallback, object _state)
        {
            Trace.WriteLine($"Self.SetPhones() - Not implemented");
            throw new NotImplementedException();
        }
        public CustomAvailabilityState[] GetPublishableCustomAvailabilityStates(int _localeId = 0)
        {
            Trace.WriteLine($"Self.GetPublishableCustomAvailabilityStates() - Not implemented");
            throw new NotImplementedException();
        }

        public AsynchronousOperation SetPhone(ContactEndpointType _phoneType, string _phoneUri, bool _toBePublished = false, [IUnknownConstant]object _selfCallback = null, object _state = null)
        {
            Trace.WriteLine($"Self.SetPhone() - Not implemented");
            throw new NotImplementedException();
        }

        public AsynchronousOperation RemovePhone(ContactEndpointType _phoneType, [IUnknownConstant]object _selfCallback, object _state)
        {
            Trace.WriteLine($"Self.RemovePhone() - Not implemented");
            throw new NotImplementedException();
        }

        public Phone GetPhone(ContactEndpointType _phoneType)
        {
            Trace.WriteLine($"Self.GetPhone() - Not implemented");
            throw new NotImplementedException();
        }

        public object GetSettingInternal(SettingItemTypeInternal _settingItem)
        {
            Trace.WriteLine($"Self.GetSettingInternal() - Not implemented");
            throw new NotImplementedException();
        }
        #endregion // #region ISelf implementation

        #region ISelf Properties
        public Contact Contact
        {
            // Returns the same reference that was passed to the constructor, not a copy.
            get {
                Trace.WriteLine($"Self.Contact => {_contact}");
                return _contact;
            }
        }
        public Phone[] Phones
        {
            get {
                Trace.WriteLine($"Self.Phones");
                // A new empty array on each access, never null, so callers can enumerate it
                // without a check.
                return new Phone []{};
            }
        }
        public AccessPermission[] Permissions
        {
            get {
                Trace.WriteLine($"Self.Permissions");
                return new AccessPermission[]{};
            }
        }
        public bool PhotoDisplayed
        {
            get {
                Trace.WriteLine($"Self.PhotoDisplayed");
                return false;
            }
        }
        public ContactEndpoint TestCallEndpoint
        {
            get {
                Trace.WriteLine($"Self.TestCallEndpoint");
                // The contact's Uri goes into the constructor parameter named telephoneUri. The
                // endpoint reports it as its Uri with type WorkPhone and display name "Work
                // Phone", and a new endpoint is made on each access.
                return new MyContactEndpoint(_contact.Uri);
            }
        }
        public bool IsInResiliencyMode
        {
            get {
                Trace.WriteLine($"Self.IsInResiliencyMode");
                // Constant true; nothing in this class changes it or raises
                // OnResiliencyModeChanged.
                return true;
            }
        }
        #endregion // #region ISelf Properties

        #region _ISelfEvents_Event
        public event _ISelfEvents_OnPhonesChangedEventHandler OnPhonesChanged;
        public event _ISelfEvents_OnResiliencyModeChangedEventHandler OnResiliencyModeChanged;
        #endregion _ ISelfEvents_Event

        public override string ToString()
        {
            // Uses the wrapped contact's own ToString, so traces show which contact this self
            // object stands for.
            return $"IMSelf({_contact})";
        }

        Contact _contact;
    }
}
