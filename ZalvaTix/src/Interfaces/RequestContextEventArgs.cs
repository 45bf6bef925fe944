/*
 * Event data that carries one name, set by the constructor and still writable afterwards.
 */
using System;

namespace ZalvaTix.Interfaces
{
    public class RequestContextEventArgs : EventArgs
    {
        public string Name { get; set; }
      
        public RequestContextEventArgs(string name)
        {
            Name = name;
        }
    }
}
