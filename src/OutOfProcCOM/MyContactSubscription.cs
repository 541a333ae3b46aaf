/*
 * Gives COM clients a subscription object that holds no state. Subscribe and AddContact only trace
 * their arguments, and the other members throw NotImplementedException. Presence changes reach
 * contacts only through IMContactManager's notification handler, whatever is subscribed here.
 */
using OutOfProcCOM;

using System;
using System.Diagnostics;
using System.Text.Json;

namespace OutOfProcCOM
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class MyContactSubscription : Microsoft.Office.Uc.ContactSubscription, Microsoft.Office.Uc.IContactSubscription
    {
        public MyContactSubscription()
        {
            Trace.WriteLine($"MyContactSubscription");
        }

        /// <summary>
        /// Neither the refresh rate nor the requested information types are stored, so the
        /// LastSubscribed properties cannot report them and throw instead.
        /// </summary>
        public void Subscribe(
            Microsoft.Office.Uc.ContactSubscriptionRefreshRate _subscriptionFreshness,
            Microsoft.Office.Uc.ContactInformationType[] _contactInformationTypes)
        {
            Trace.WriteLine($"ContactSubscription.Subscribe({_subscriptionFreshness}, {_contactInformationTypes})");
        }

        public void Unsubscribe()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The contact is not kept, and Contacts throws rather than listing it.
        /// </summary>
        public void AddContact(Microsoft.Office.Uc.Contact _contact)
        {
            Trace.WriteLine($"ContactSubscription.AddContact({_contact})");
        }

        public void RemoveContact(Microsoft.Office.Uc.Contact _contact)
        {
            throw new NotImplementedException();
        }

        public void AddContactByUri(string _contactUri)
        {
            throw new NotImplementedException();
        }

        public void AddContacts(Microsoft.Office.Uc.Contact[] _contacts)
        {
            throw new NotImplementedException();
        }

        public Microsoft.Office.Uc.ContactSubscriptionRefreshRate LastSubscribedRefreshRate => throw new NotImplementedException();

        public Microsoft.Office.Uc.ContactInformationType[] LastSubscribedContactInformation => throw new NotImplementedException();

        public Microsoft.Office.Uc.Contact[] Contacts => throw new NotImplementedException();
    }
}
