using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Collections;
using System.Threading;

namespace NativeInterop
{
    /// <summary>
    /// Raised when the C++ module fails to load.
    /// </summary>
    [Serializable]
    internal class NativeModuleException : Exception
    {
        /// <summary>
        /// A nested exception occurred after the primary exception that caused the C++ module to fail to load.
        /// </summary>
        public const string NestedFailureMessage = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        /// <summary>
        /// Initializes a new instance of the NativeModuleException class from serialized data.
        /// </summary>
        protected NativeModuleException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the NativeModuleException class.
        /// </summary>
        public NativeModuleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the NativeModuleException class.
        /// </summary>
        public NativeModuleException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Carries the primary exception that caused the C++ module to fail to load together with a nested exception that occurred afterwards.
    /// </summary>
    [Serializable]
    internal class NestedNativeException : NativeModuleException
    {
        /// <summary>
        /// Format used to describe the primary and the nested exception.
        /// </summary>
        private const string FormatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        /// <summary>
        /// The nested exception that occurred after the primary exception that caused the C++ module to fail to load.
        /// </summary>
        private Exception nestedException;

        /// <summary>
        /// Initializes a new instance of the NestedNativeException class from serialized data.
        /// </summary>
        protected NestedNativeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData.
            NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }

        /// <summary>
        /// Initializes a new instance of the NestedNativeException class.
        /// </summary>
        public NestedNativeException(string message, Exception innerException, Exception nested)
            : base(message, innerException)
        {
            NestedException = nested;
        }

        /// <summary>
        /// Gets or sets the nested exception that occurred after the primary exception that caused the C++ module to fail to load.
        /// </summary>
        public Exception NestedException
        {
            get
            {
                return nestedException;
            }
            set
            {
                nestedException = value;
            }
        }

        /// <summary>
        /// Describes the primary and the nested exception.
        /// </summary>
        public override string ToString()
        {
            // Null parts are printed as empty text, so the format call always gets four arguments.
            string nestedText;
            string innerText;
            if (InnerException != null)
            {
                innerText = InnerException.ToString();
            }
            else
            {
                innerText = string.Empty;
            }
            if (NestedException != null)
            {
                nestedText = NestedException.ToString();
            }
            else
            {
                nestedText = string.Empty;
            }
            object type = GetType();
            string message;
            if (Message != null)
            {
                message = Message;
            }
            else
            {
                message = string.Empty;
            }
            string primary;
            if (innerText != null)
            {
                primary = innerText;
            }
            else
            {
                primary = string.Empty;
            }
            string nested;
            if (nestedText != null)
            {
                nested = nestedText;
            }
            else
            {
                nested = string.Empty;
            }
            // The arguments are type, message, primary and nested, in the order of the
            // placeholders in FormatString.
            return string.Format(FormatString, type, message, primary, nested);
        }

        /// <summary>
        /// Stores the nested exception along with the base exception data.
        /// </summary>
        [System.Security.SecurityCritical]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", NestedException, typeof(Exception));
        }
    }

    /// <summary>
    /// Runs the registered handlers when the application domain unloads or the process exits.
    /// </summary>
    internal class UnloadHandlerStack : Stack
    {
        /// <summary>
        /// Lock guarding the registered handlers.
        /// </summary>
        private static object syncRoot;

        /// <summary>
        /// The single instance.
        /// </summary>
        internal static UnloadHandlerStack Instance;

        /// <summary>
        /// Registers a handler to run at unload.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal void RegisterHandler(EventHandler handler)
        {
            // Monitor.Enter with lockTaken, inside the try, means the finally only releases the
            // lock if it was really taken.
            var lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);
                // The handler is prepared ahead of time so it can run inside the unload path
                // without JIT work.
                RuntimeHelpers.PrepareDelegate(handler);
                // The Stack enumerator runs handlers in reverse order, so the most recently
                // registered handler runs first.
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Initializes the lock and the single instance.
        /// </summary>
        [System.Security.SecurityCritical]
        static UnloadHandlerStack()
        {
            // The lock must exist before Instance is built, because the constructor subscribes
            // OnUnload, which uses the lock.
            syncRoot = new object();
            Instance = new UnloadHandlerStack();
        }

        /// <summary>
        /// Hooks the domain unload and process exit events.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        private UnloadHandlerStack()
        {
            EventHandler handler = new EventHandler(OnUnload);
            // The same handler is hooked to both events, so registered handlers can run more than
            // once.
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        /// <summary>
        /// Invokes every registered handler.
        /// </summary>
        [PrePrepareMethod]
        [System.Security.SecurityCritical]
        private void OnUnload(object sender, EventArgs e)
        {
            var lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);
                var enumerator = GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        EventHandler handler = (EventHandler)enumerator.Current;
                        handler(sender, e);
                    }
                }
                finally
                {
                    var disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }
    }
}
