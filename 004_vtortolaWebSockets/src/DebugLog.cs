/*
 * Provides a debug-only hook that receives a method name and an exception.
 */
using System;
using System.Diagnostics;

namespace vtortola.WebSockets
{
    public sealed class DebugLog
    {
        /// <summary>
        /// Calls to this method compile only when the calling code defines DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Fail<T>(string methodName, T ex) where T : Exception
        {
        }
    }
}
