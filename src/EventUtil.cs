using System;

namespace AldeTro
{
    /// <summary>
    ///     Used to assert whether an event which we want to fire is either unwanted or
    ///     not needed.
    /// </summary>
    public static class EventUtil
    {
        /// <summary>
        /// True when at least one handler is attached; a null delegate means none.
        /// </summary>
        public static bool HasConfirmedReferences(this Delegate eventDelegate)
        {
            return eventDelegate != null && eventDelegate.GetInvocationList().Length != 0;
        }

        /// <summary>
        /// Determines if the eventDelegate (event handler) has subscribed to the nominated object (obj) event.
        /// </summary>
        public static bool HasConfirmedReferences(this Delegate eventDelegate, object obj)
        {
            if (eventDelegate != null)
            {
                // A single-handler delegate is matched on its own target before the invocation
                // list is searched.
                if (eventDelegate.Target == obj)
                    return true;

                foreach (var @event in eventDelegate.GetInvocationList())
                {
                    if (@event.Target == obj)
                        return true;
                }
            }

            return false;
        }
    }
}
