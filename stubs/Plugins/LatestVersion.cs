// Stand-in for Plugin.LatestVersion: an app store in which the installed version is always the
// latest; opening the store page is only printed.
using System;
using System.Threading.Tasks;
using Plugin.LatestVersion.Abstractions;

namespace Plugin.LatestVersion.Abstractions
{
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();
        Task OpenAppInStore();
        Task OpenAppInStore(string appName);
    }
}

namespace Plugin.LatestVersion
{
    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new LatestVersionImplementation();

        class LatestVersionImplementation : ILatestVersion
        {
            public Task<bool> IsUsingLatestVersion() => Task.FromResult(true);

            public Task OpenAppInStore()
            {
                Console.WriteLine("[store] opening this app's store page");
                return Task.CompletedTask;
            }

            public Task OpenAppInStore(string appName)
            {
                Console.WriteLine($"[store] opening the store page of {appName}");
                return Task.CompletedTask;
            }
        }
    }
}
