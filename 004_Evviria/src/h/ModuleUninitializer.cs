/*
 * Keeps a process-wide stack of cleanup handlers and runs them when the application domain unloads
 * or the process exits. The static constructor creates the lock and then the single instance,
 * whose private constructor subscribes SingletonDomainUnload to both events. AddHandler pushes
 * handlers under that lock, and the unload handler walks the stack under the same lock, so
 * registration and teardown cannot overlap.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace h
{
internal class ModuleUninitializer : Stack
    {
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler) {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler ahead of time so it can run inside a constrained region
                // during teardown.
                RuntimeHelpers.PrepareDelegate((Delegate)handler);
                Push((object)handler);
            }
            finally {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecuritySafeCritical]
        private ModuleUninitializer() {
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
        [SecurityCritical]
        static ModuleUninitializer() {
            // The lock is created before the instance because the instance's handlers enter it
            // whenever they run.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        private static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;
        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Stack enumeration yields the most recently pushed handler first, so cleanup runs
                // in reverse order of registration.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
    [Serializable]
	internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        /// <summary>
        /// This serialization constructor lets the exception be rebuilt from serialized data.
        /// </summary>
        protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public OpenMPWithMultipleAppdomainsException() { }
    }
}
