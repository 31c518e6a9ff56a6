/*
 * Forces a full collection, waits for finalizers, then collects again so objects released by those
 * finalizers are also freed.
 */
using System;

namespace Jalsalix.Utility
{
    public class GarbageCollector
    {
        public static void GarbageCollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
