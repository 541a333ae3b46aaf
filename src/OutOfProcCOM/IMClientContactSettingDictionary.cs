/*
 * Presents a contact-setting dictionary that is always empty: every lookup misses, Count is 0, and
 * any index returns None or null without a range check.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Uc;

namespace OutOfProcCOM
{
    [ComVisible(true)]
    public class IMClientContactSettingDictionary
        : ContactSettingDictionary
    {
        public bool TryGetValue(ContactSetting _key, out object _value)
        {
            _value = null;
            return false;
        }

        public ContactSetting GetKeyAt(int _index)
        {
            return ContactSetting.None;
        }

        public object GetValueAt(int _index)
        {
            return null;
        }

        public bool ContainsKey(ContactSetting _key)
        {
            return false;
        }

        /// <summary>
        /// A new empty array is created on each call.
        /// </summary>
        public ContactSetting[] Keys { get { return new ContactSetting[0]; } }

        public object[] Values { get { return new object[0]; } }

        public object this[ContactSetting _key]
        {
            get { return null; }
        }

        public int Count { get { return 0; } }
    }
}
