// Stand-in for Unity Services Core (Unity.Services.Core): initialisation, which the other
// services' stand-ins ask for before they can be used.
using System;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initialized
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }

        internal static void EnsureInitialized(string service)
        {
            if (State != ServicesInitializationState.Initialized)
            {
                throw new ServicesInitializationException($"{service} is used before UnityServices.InitializeAsync");
            }
        }
    }

    public class ServicesInitializationException : Exception
    {
        public ServicesInitializationException(string message) : base(message)
        {
        }
    }

    public class RequestFailedException : Exception
    {
        /// <summary>
        /// The error code is dropped here, while Unity's RequestFailedException keeps it in its
        /// ErrorCode property.
        /// </summary>
        public RequestFailedException(int errorCode, string message) : base(message)
        {
        }
    }
}
