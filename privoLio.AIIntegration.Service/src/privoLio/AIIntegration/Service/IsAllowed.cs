/*
 * Settable allow flag, paired with the time it expires.
 */
using System;

namespace privoLio.AIIntegration.Service
{
    public class IsAllowed
    {
        public bool Value { get; set; }
        public DateTime Expires { get; set; }
    }
}
