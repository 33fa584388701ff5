/*
 * Event data for GenService progress reports, carrying one read-only text message set at
 * construction.
 */
using System;

namespace KeyGen.Services
{
    public class GenArgs : EventArgs
    {
        private readonly string _message;

        public GenArgs(string msg)
        {
            this._message = msg;
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }
    }
}
