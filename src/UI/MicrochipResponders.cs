/*
 * Keeps a process-wide registry of microchip responders, where All lists the most recently
 * registered responder first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeTro.UI
{
    public static class MicrochipResponders
    {
        static readonly List<IMicrochipResponder> Responders = new List<IMicrochipResponder>();

        /// <summary>
        /// Reverses the registration order on each enumeration, so registering A and then B yields
        /// B, A.
        /// </summary>
        public static IEnumerable<IMicrochipResponder> All => Responders.AsEnumerable().Reverse();

        public static void Register(IMicrochipResponder responder)
        {
            Responders.Add(responder);
        }

        public static void Deregister(IMicrochipResponder responder)
        {
            // Remove takes only the first matching entry, so a responder registered twice must be
            // deregistered twice; deregistering one that isn't present throws.
            if (!Responders.Remove(responder))
                throw new InvalidOperationException("Responder not registered.");
        }
    }
}
