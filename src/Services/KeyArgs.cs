/*
 * Event data for GenService completion: a status message plus the dictionary of generated keys,
 * where only the dictionary keys carry data and the values are null.
 */
using System;
using System.Collections.Concurrent;

namespace KeyGen.Services
{
    public class KeyArgs : EventArgs
    {
        private readonly string _message;
        /// <summary>
        /// Holds the same dictionary instance GenService filled, so handlers read exactly the keys
        /// produced in that run.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _keys;

        public KeyArgs(string msg, ConcurrentDictionary<string, string> keys)
        {
            this._message = msg;
            this._keys = keys;
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }

        public ConcurrentDictionary<string, string> Keys
        {
            get
            {
                return _keys;
            }
        }
    }
}
