/*
 * Exposes a group collection backed by the _groups array, matching groups by Name with
 * case-sensitive ordinal string equality.
 */
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Uc;

namespace OutOfProcCOM
{
    [ComVisible(true)]
    public class IMClientGroupCollection 
        : GroupCollection
    {
        private Group[] _groups = new Group[0];

        public IEnumerator GetEnumerator()
        {
            return _groups.GetEnumerator();
        }

        public bool TryGetGroup(string _groupName, out Group _value)
        {
            foreach (Group group in _groups)
            {
                // The first group with an exactly equal name wins; a name that matches none gives
                // false and null.
                if (group.Name == _groupName)
                {
                    _value = group;
                    return true;
                }
            }

            _value = null;
            return false;
        }

        public GroupCollection GetGroupsByType(GroupType _groupType)
        {
            // The type is not checked, so the same collection comes back for any group type.
            return this;
        }

        public int IndexOf(Group _group)
        {
            for (int i = 0; i < _groups.Length; i++)
            {
                // Compares names, not references, so a different Group object with the same name
                // returns that index; -1 means no match.
                if (_groups[i].Name == _group.Name)
                {
                    return i;
                }
            }

            return -1;
        }

        public int Count
        {
            get
            {
                return _groups.Length;
            }
        }

        public Group this[int _index]
        {
            get
            {
                return _groups[_index];
            }
        }
    }
}
