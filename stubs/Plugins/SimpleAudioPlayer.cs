// Stand-in for Plugin.SimpleAudioPlayer: Load finds the named asset among the files or embedded
// resources the running app ships; nothing is heard, play and pause are recorded in Log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool IsPlaying { get; }
        bool Load(string fileName);
        void Play();
        void Pause();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayerImplementation();
    }

    public class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        /// <summary>What the players did, oldest first ("load NAME", "play NAME", "pause NAME").</summary>
        public static readonly List<string> Log = new List<string>();

        string name;
        byte[] sound;

        public bool IsPlaying { get; private set; }

        /// <summary>False when no loaded assembly ships the asset, as a file beside it (also under
        /// Assets/) or as an embedded resource whose name ends with the asset's path.</summary>
        public bool Load(string fileName)
        {
            IsPlaying = false;
            name = fileName;
            sound = Find(fileName);
            Record("load");
            return sound != null;
        }

        public void Play()
        {
            if (sound == null)
                return;
            IsPlaying = true;
            Record("play");
        }

        public void Pause()
        {
            if (!IsPlaying)
                return;
            IsPlaying = false;
            Record("pause");
        }

        void Record(string what)
        {
            lock (Log)
                Log.Add($"{what} {name}");
            Console.WriteLine($"[audio] {what} {name}");
        }

        static byte[] Find(string fileName)
        {
            var dotted = "." + fileName.Replace('/', '.').Replace('\\', '.');
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                var folder = string.IsNullOrEmpty(asm.Location) ? null : Path.GetDirectoryName(asm.Location);
                if (folder != null)
                {
                    foreach (var path in new[] { Path.Combine(folder, "Assets", fileName), Path.Combine(folder, fileName) })
                        if (File.Exists(path))
                            return File.ReadAllBytes(path);
                }
                var resource = asm.GetManifestResourceNames().FirstOrDefault(r => r == fileName || r.EndsWith(dotted, StringComparison.OrdinalIgnoreCase));
                if (resource != null)
                {
                    using (var stream = asm.GetManifestResourceStream(resource))
                    using (var copy = new MemoryStream())
                    {
                        stream.CopyTo(copy);
                        return copy.ToArray();
                    }
                }
            }
            return null;
        }
    }
}
