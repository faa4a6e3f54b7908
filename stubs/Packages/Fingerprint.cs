// Stand-in for Plugin.Fingerprint and Plugin.Fingerprint.Abstractions (the phone's fingerprint
// sensor, a device). The sensor's answer comes from the environment variable
// AUTHENTICATOR_FINGERPRINT: Succeeded (the default), Denied or NotAvailable.
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAuthenticationResultStatus
    {
        Succeeded,
        Denied,
        NotAvailable
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }

        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;

        public override string ToString() => Status.ToString();
    }

    public interface IFingerprint
    {
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration request);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new EnvironmentFingerprint();

        class EnvironmentFingerprint : IFingerprint
        {
            /// <summary>
            /// No sensor or prompt is used, unlike the plugin: the status comes from
            /// AUTHENTICATOR_FINGERPRINT on each call, Succeeded when unset, and a name that is not
            /// a member makes Enum.Parse throw.
            /// </summary>
            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration request)
            {
                var answer = Environment.GetEnvironmentVariable("AUTHENTICATOR_FINGERPRINT");
                var status = FingerprintAuthenticationResultStatus.Succeeded;
                if (!string.IsNullOrEmpty(answer))
                    status = Enum.Parse<FingerprintAuthenticationResultStatus>(answer, true);
                Console.WriteLine($"[Fingerprint] {request.Title}: {request.Reason} -> {status}");
                return Task.FromResult(new FingerprintAuthenticationResult { Status = status });
            }
        }
    }
}
