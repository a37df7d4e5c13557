using System;

namespace NorvoNia
{
    /// <summary>
    /// Event data carrying a single value.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T argument)
        {
            Argument = argument;
        }

        public T Argument { get; private set; }
    }
}
