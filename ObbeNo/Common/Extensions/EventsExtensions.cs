using System;
using System.Threading;

namespace ObbeNo.Common.Extensions
{
    /// <summary>
    /// Raising events from the delegate field that holds their handlers.
    /// </summary>
    public static class EventsExtensions
    {
        /// <summary>
        /// Calls the handlers the field holds at the moment of the call, if any, so a handler
        /// removed on another thread meanwhile cannot turn the field to null under the call.
        /// </summary>
        public static void Raise<TEventArgs>(TEventArgs args, object sender, ref EventHandler<TEventArgs> handler)
        {
            Volatile.Read(ref handler)?.Invoke(sender, args);
        }
    }
}
