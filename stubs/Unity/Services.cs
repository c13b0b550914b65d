// Stand-in for Unity Gaming Services (Unity.Services.Core, .Authentication, .Relay, Unity.Networking.Transport.Relay):
// sign-in and relay are not rebuilt; every call completes at once (an allocation with a 6-letter join code).
// Also the namespaces the scripts import and use nothing from (Unity.Collections, CalmeNoSDK).
using System;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync()
        {
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public event Action SignedIn;

        public bool IsSignedIn { get; private set; }

        public string PlayerId { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            PlayerId = Guid.NewGuid().ToString("N");
            IsSignedIn = true;
            SignedIn?.Invoke();
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId;
    }

    public class JoinAllocation
    {
        public Guid AllocationId;
    }
}

namespace Unity.Services.Relay
{
    using Unity.Services.Relay.Models;

    public class RelayServiceException : Exception
    {
    }

    public class RelayService
    {
        public static RelayService Instance { get; } = new RelayService();

        private readonly System.Random random = new System.Random();

        /// <summary>
        /// maxConnections is ignored here, whereas Unity's Relay service caps the allocation at
        /// that many peers.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections)
        {
            return Task.FromResult(new Allocation { AllocationId = Guid.NewGuid() });
        }

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            char[] code = new char[6];
            for (int i = 0; i < code.Length; i++)
            {
                code[i] = letters[random.Next(letters.Length)];
            }
            return Task.FromResult(new string(code));
        }

        /// <summary>
        /// Any join code succeeds here and yields a fresh allocation ID unrelated to the host's,
        /// whereas Unity's Relay service rejects an unknown code with a RelayServiceException.
        /// </summary>
        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            return Task.FromResult(new JoinAllocation { AllocationId = Guid.NewGuid() });
        }
    }
}

namespace Unity.Networking.Transport.Relay
{
    using Unity.Services.Relay.Models;

    public struct RelayServerData
    {
        public Guid AllocationId;
        public string ConnectionType;

        public RelayServerData(Allocation allocation, string connectionType)
        {
            AllocationId = allocation.AllocationId;
            ConnectionType = connectionType;
        }

        public RelayServerData(JoinAllocation allocation, string connectionType)
        {
            AllocationId = allocation.AllocationId;
            ConnectionType = connectionType;
        }
    }
}

namespace Unity.Collections
{
    internal static class ImportedNamespace
    {
    }
}

namespace CalmeNoSDK
{
    internal static class ImportedNamespace
    {
    }
}
