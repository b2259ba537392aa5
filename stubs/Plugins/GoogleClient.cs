// Stand-in for Plugin.GoogleClient: Google sign-in on the stand-in device. The device's account
// is named by the environment variables GOOGLE_ACCOUNT_EMAIL and GOOGLE_ACCOUNT_NAME; without an
// email the sign-in is cancelled. SilentLoginAsync answers the account until Logout.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;

namespace Plugin.GoogleClient.Shared
{
    /// <summary>
    /// Sign-in builds the user this way: a blank name falls back to the email before '@', and the
    /// trimmed name splits once at its first space, so "A B C" gives GivenName "A" and FamilyName
    /// "B C". A successful LoginAsync clears the flag Logout sets, so silent sign-in works again.
    /// </summary>
    public class GoogleUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string Email { get; set; }
        public Uri Picture { get; set; }
    }
}

namespace Plugin.GoogleClient
{
    public class GoogleResponse<T>
    {
        public GoogleResponse(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }

    public interface IGoogleClientManager
    {
        Task<GoogleResponse<GoogleUser>> SilentLoginAsync();
        Task<GoogleResponse<GoogleUser>> LoginAsync();
        void Logout();
    }

    public static class CrossGoogleClient
    {
        public static IGoogleClientManager Current { get; } = new GoogleClientManager();

        class GoogleClientManager : IGoogleClientManager
        {
            bool loggedOut;

            public Task<GoogleResponse<GoogleUser>> SilentLoginAsync()
            {
                if (loggedOut)
                    return Task.FromCanceled<GoogleResponse<GoogleUser>>(new System.Threading.CancellationToken(true));
                return LoginAsync();
            }

            public Task<GoogleResponse<GoogleUser>> LoginAsync()
            {
                var email = Environment.GetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL");
                if (string.IsNullOrWhiteSpace(email))
                    return Task.FromCanceled<GoogleResponse<GoogleUser>>(new System.Threading.CancellationToken(true));

                var name = Environment.GetEnvironmentVariable("GOOGLE_ACCOUNT_NAME");
                if (string.IsNullOrWhiteSpace(name))
                    name = email.Split('@')[0];
                var parts = name.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                loggedOut = false;
                Console.WriteLine($"[google] signed in {email}");
                return Task.FromResult(new GoogleResponse<GoogleUser>(new GoogleUser
                {
                    // A stable id per account, as Google gives one.
                    Id = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(email.Trim().ToLowerInvariant()))).Substring(0, 21),
                    Name = name.Trim(),
                    GivenName = parts[0],
                    FamilyName = parts.Length > 1 ? parts[1] : string.Empty,
                    Email = email.Trim(),
                }));
            }

            public void Logout()
            {
                loggedOut = true;
                Console.WriteLine("[google] signed out");
            }
        }
    }
}
