/*
 * Serves a fixed, in-memory group list to COM clients. IMGroupCollection holds one IMGroup, and
 * IMGroup holds three contacts created in its constructor. Both classes act as their own
 * enumerator: GetEnumerator resets the cursor and returns the object itself, MoveNext advances it,
 * and Current indexes the array. Every enumeration of one instance therefore moves the same
 * position. IMPreferredCapabilitiesChangeEventData just carries a capability value given at
 * construction.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Office.Uc;

namespace OutOfProcCOM
{
    [ComVisible(true)]
    public class IMGroup : Group, IGroup, IContactCollection, IEnumerable, IEnumerator
    {
        // DO NOT remove this constructor. The underlying marshalling classes expect to have the constructor there
        // for their use. If it is removed, you'll get file load errors while trying to run an OOP COM client.
        public IMGroup() : base()
        {
            Trace.WriteLine("IMGroup()");
            // These are new IMContact objects, distinct from those cached by
            // IMContactManager.LookupContact, so presence changes that the notification handler
            // applies to cached contacts are not applied to these.
            _contacts = new IMContact[3]
            {
                new IMContact("sip:alice@company.example"),
                new IMContact("sip:bob.smith@mail.example"),
                new IMContact("sip:hello@email.bing.com")
            };
            // -1 means before the first element. Current is valid only after MoveNext has returned
            // true; reading it at -1 throws IndexOutOfRangeException.
            _cursor = -1;
        }

        #region IEnumerable

        public IEnumerator GetEnumerator()
        {
            Trace.WriteLine("IGroup.GetEnumerator()");
            // Returns this instance with its cursor back before the first member, so each
            // enumeration starts from the beginning.
            _cursor = -1;
            return this;
        }

        #endregion // #region IEnumerable

        #region IGroup implementation

        /// <summary>
        /// Succeeds for every uri, including ones not among the three members, and returns a new
        /// contact object on each call rather than an element of the array.
        /// </summary>
        public bool TryGetContact(string _uri, out Contact _value)
        {
            Trace.WriteLine($"IGroup.TryGetContact({_uri})");
            _value = new IMContact(_uri);
            return true;
        }

        public AsynchronousOperation AddContact(Contact _contact, object _groupCallback, object _state)
        {
            throw new NotImplementedException();
        }

        public AsynchronousOperation RemoveContact(Contact pContact, object _groupCallback, object _state)
        {
            throw new NotImplementedException();
        }

        public bool CanInvoke(GroupAction _action, Contact _contact)
        {
            Trace.WriteLine($"IGroup.CanInvoke({_action}, {_contact})");
            // Reports every action as unavailable for every contact.
            return false;
        }
        #endregion // #region IGroup implementation

        #region IEnumerator
        bool IEnumerator.MoveNext()
        {
            Trace.WriteLine("IMGroup.MoveNext()");
            // Pre-increment: starting at -1, the cursor becomes 0, 1 and 2 with true, then 3 gives
            // false. Further calls keep incrementing and keep returning false.
            return ++_cursor < _contacts.Length;
        }

        void IEnumerator.Reset()
        {
            Trace.WriteLine("IMGroup.Reset()");
            _cursor = -1;
        }

        public int Count
        {
            get {
                Trace.WriteLine($"IGroup.Count => {_contacts.Length}");
                return _contacts.Length;
            }
        }

        object IEnumerator.Current
        {
            get {
                Trace.WriteLine("IMGroup.Current");
                return _contacts[_cursor];
            }
        }
        #endregion // #region IEnumerator

        public GroupType Type
        {
            get { Trace.WriteLine($"IGroup.Type => {GroupType.Custom}"); return GroupType.Custom; }
        }

        public string Name
        {
            get { Trace.WriteLine("IGroup.Name"); return "Custom Group 1"; }
        }

        public string Id
        {
            get { Trace.WriteLine("IGroup.Id"); return "custom-group-01"; }
        }

        public ContactManager ContactManager
        {
            // Every access constructs a new IMContactManager, whose constructor waits for the
            // websocket connection and attaches another message handler before returning.
            get { Trace.WriteLine("IGroup.ContactManager"); return new IMContactManager(); }
        }

        IMContact[] _contacts;
        int _cursor;
    }

    /// <summary>
    /// One-element collection of groups that, like IMGroup, enumerates itself through one cursor
    /// starting at -1.
    /// </summary>
    [ComVisible(true)]
    public class IMGroupCollection : GroupCollection, IGroupCollection, IEnumerable, IEnumerator
    {
        public IMGroupCollection() : base()
        {
            Trace.WriteLine("IMGroupCollection()");
        }

        #region IEnumerable

        public IEnumerator GetEnumerator()
        {
            Trace.WriteLine("IGroupCollection.GetEnumerator()");
            _cursor = -1;
            return this;
        }
        #endregion // #region IEnumerable

        #region IGroupCollection implementation

        public bool TryGetGroup(string _groupName, out Group _value)
        {
            Trace.WriteLine($"IGroupCollection.TryGetGroup({_groupName})");
            // Array.Find returns null when no name matches, which makes the method return false.
            // Names compare with ordinal ==, so only the exact string "Custom Group 1" finds the
            // group.
            _value = Array.Find(_groups, group => group.Name == _groupName);
            return _value != null;
        }

        public GroupCollection GetGroupsByType(GroupType _groupType)
        {
            Trace.WriteLine($"IGroupCollection.GetGroupsByType({_groupType})");
            // Ignores the requested type and returns this same collection.
            return this;
        }

        public int IndexOf(Group _group)
        {
            Trace.WriteLine($"IGroupCollection.IndexOf(${_group})");
            for (int i=0; i < _groups.Length; ++i)
            {
                // Group is an interface type, so == compares references. Only the instance stored
                // in this collection gives 0; an IMGroup from another collection with the same
                // name gives -1.
                if (_groups[i] == _group)
                    return i;
            }
            return -1;
        }
        #endregion // #region IGroupCollection implementation

        #region IEnumerator
        bool IEnumerator.MoveNext()
        {
            Trace.WriteLine("IMGroupCollection.MoveNext()");
            return ++_cursor < _groups.Length;
        }

        void IEnumerator.Reset()
        {
            Trace.WriteLine("IMGroupCollection.Reset()");
            _cursor = -1;
        }

        public int Count
        {
            get
            {
                Trace.WriteLine($"IGroupCollection.Count => {_groups.Length}");
                return _groups.Length;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                Trace.WriteLine("IMGroupCollection.Current");
                return _groups[_cursor];
            }
        }
        #endregion // #region IEnumerator

        public Group this[int _index] 
        {
            get {
                Trace.WriteLine($"IGroupCollection.this[{_index}]");
                // Only index 0 exists; any other index throws IndexOutOfRangeException.
                return _groups[_index];
            }
        }

        int _cursor = -1;
        /// <summary>
        /// Holds the one custom group, "Custom Group 1".
        /// </summary>
        IMGroup[] _groups = new IMGroup[] { new IMGroup() };
    }
    /// <summary>
    /// Holds the capability flags passed to its constructor and returns them unchanged from
    /// PreferredCapabilities.
    /// </summary>
    [ComVisible(true)]
    public class IMPreferredCapabilitiesChangeEventData : PreferredCapabilitiesChangedEventData
    {
        public IMPreferredCapabilitiesChangeEventData(LyncClientCapabilityTypes capabilityTypes)
        {
            Trace.WriteLine("IMPreferredCapabilitiesChangeEventData()");
            _preferredCapabilities = capabilityTypes;
        }

        public LyncClientCapabilityTypes PreferredCapabilities
        {
            get { return _preferredCapabilities; }
        }

        LyncClientCapabilityTypes _preferredCapabilities;
    }
}
