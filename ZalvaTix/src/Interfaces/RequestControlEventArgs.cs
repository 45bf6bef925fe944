/*
 * Event data that carries a name and a context string; both default to empty strings when the
 * constructor is called without arguments.
 */
using System;

namespace ZalvaTix.Interfaces
{
    public class RequestControlEventArgs : EventArgs
    {
        public string Name { get; set; }
        public string Context { get; set; }
        public RequestControlEventArgs(string name = "", string context="")
        {
            Name = name;
            Context = context;
        }
    }
}
