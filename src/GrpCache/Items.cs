/*
 * Implements a small growable list of key/value pairs that is searched linearly, with an upsert
 * and a lookup by either a text or a numeric key.
 */
using System;

namespace Server.GrpCache
{
    class Items
    {
        Item[] _item;
        /// <summary>
        /// Index of the last used slot, so -1 means empty and every loop runs up to _dim inclusive.
        /// </summary>
        int _dim;

        internal void AddMod(string chiave, string valore)
        {
            for (int i = 0; i <= _dim; i++)
            {
                // Compares against the lower-cased copy while ignoring case, so keys that differ
                // only in case share one entry.
                if (string.Compare(chiave, _item[i].ChiaveL, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _item[i].Valore = valore;
                    return;
                }
            }
            _dim++;
            // Grows to five past the current size: with three slots filled, _dim becomes 3, equals
            // the length, and the array grows to 8.
            if (_dim == _item.Length)
            {
                Array.Resize(ref _item, _dim + 5);
            }
            _item[_dim] = new Item(chiave, valore);
        }

        internal void AddMod(long chiave, string valore)
        {
            for (int i = 0; i <= _dim; i++)
            {
                if (chiave == _item[i].ChiaveNum)
                {
                    _item[i].Valore = valore;
                    return;
                }
            }
            _dim++;
            if (_dim == _item.Length)
            {
                Array.Resize(ref _item, _dim + 5);
            }
            _item[_dim] = new Item(chiave, valore);
        }

        internal string Get(string chiave)
        {
            for (int i = 0; i <= _dim; i++)
            {
                if (string.Compare(chiave, _item[i].ChiaveL, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return _item[i].Valore;
                }
            }
            // A missing key yields an empty string rather than null, which callers test with
            // IsNullOrEmpty.
            return string.Empty;
        }

        internal string Get(long chiave)
        {
            for (int i = 0; i <= _dim; i++)
            {
                if (chiave == _item[i].ChiaveNum)
                {
                    return _item[i].Valore;
                }
            }
            return string.Empty;
        }

        internal Items()
        {
            _dim = -1;
            _item = new Item[3];
        }
    }
}
