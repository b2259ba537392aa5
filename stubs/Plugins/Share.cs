// Stand-in for Plugin.Share: the device's share sheet. What is shared is printed and kept in
// CrossShare.Shared for a caller to read; the share always succeeds.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        /// <summary>Everything shared so far, oldest first.</summary>
        public static readonly List<ShareMessage> Shared = new List<ShareMessage>();

        public static IShare Current { get; } = new ShareImplementation();

        class ShareImplementation : IShare
        {
            public Task<bool> Share(ShareMessage message)
            {
                lock (Shared)
                    Shared.Add(message);
                Console.WriteLine($"[share] {message.Title}: {message.Text}{message.Url}");
                return Task.FromResult(true);
            }
        }
    }
}
