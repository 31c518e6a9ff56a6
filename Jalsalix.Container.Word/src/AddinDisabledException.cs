/*
 * Exception type that only passes its message to the base Exception.
 */
using System;

namespace Jalsalix.Container.Word
{
    public class AddinDisabledException : Exception
    {
        public AddinDisabledException(string message)
            : base(message)
        {
        }
    }
}
