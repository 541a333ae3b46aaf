/*
 * Stores contact information as two parallel arrays, where _keys[i] pairs with _values[i], and
 * answers every lookup with a linear scan. Add either overwrites the value of an existing key or
 * grows both arrays by one, so keys stay unique and the two lengths stay equal.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Uc;

namespace OutOfProcCOM
{
    [ComVisible(true)]
    public class IMClientContactInformationDictionary
        : ContactInformationDictionary
    {
        object[] _values = new object[0];
        ContactInformationType[] _keys = new ContactInformationType[0];

        public bool TryGetValue(ContactInformationType _key, out object _value)
        {
            for (int i = 0; i < _values.Length; i++)
            {
                if (_keys[i] == _key)
                {
                    _value = _values[i];
                    return true;
                }
            }

            // A stored null value still counts as found; only this false return marks a missing
            // key.
            _value = null;
            return false;
        }

        public ContactInformationType GetKeyAt(int _index)
        {
            // Valid indexes run from 0 to Count - 1; any other index throws
            // IndexOutOfRangeException.
            return _keys[_index];
        }

        public object GetValueAt(int _index)
        {
            return _values[_index];
        }

        public bool ContainsKey(ContactInformationType _key)
        {
            for (int i = 0; i < _values.Length; i++)
            {
                if (_keys[i] == _key)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The getters return the live arrays: an overwrite in Add shows up in a Values array taken
        /// earlier, while an append replaces the arrays and does not.
        /// </summary>
        public object[] Values { get { return _values; } }

        public int Count { get { return _values.Length; } }

        public ContactInformationType[] Keys { get { return _keys; } }

        public object this[ContactInformationType _key]
        {
            get
            {
                for (int i = 0; i < _values.Length; i++)
                {
                    if (_keys[i] == _key)
                    {
                        return _values[i];
                    }
                }

                // A missing key and a stored null both give null here; TryGetValue tells them
                // apart.
                return null;
            }
        }

        public void Add(ContactInformationType key, object value)
        {
            for (int i = 0; i < _values.Length; i++)
            {
                if (_keys[i] == key)
                {
                    _values[i] = value;
                    return;
                }
            }

            // For example, with two entries the new arrays have length 3 and the new pair sits at
            // index 2; _values.Length serves as that index for both arrays because the lengths are
            // equal.
            object[] valuesTemp = new object[_values.Length + 1];
            _values.CopyTo(valuesTemp, 0);
            valuesTemp[_values.Length] = value;

            var keysTemp = new ContactInformationType[_keys.Length + 1];
            _keys.CopyTo(keysTemp, 0);
            keysTemp[_values.Length] = key;

            _values = valuesTemp;
            _keys = keysTemp;
        }
    }
}
