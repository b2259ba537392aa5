// Stand-in for Android.Content.Res.Resources of Mono.Android: the device display, and the heads'
// own resource files. A head ships its Resources/ folder as embedded resources named
// "Resources/<folder>/<file>"; an id is turned back into its name through the head's Resource
// class (Resource.Layout, Resource.Id, Resource.Drawable, Resource.Mipmap constants).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public static Resources System { get; } = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>Assemblies that may hold resources: the running head first, then every other loaded one.</summary>
        static IEnumerable<Assembly> Holders() =>
            new[] { Launcher.Head }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Where(a => a != null && !a.IsDynamic).Distinct();

        static Type Kind(Assembly assembly, string kind)
        {
            string nested = char.ToUpperInvariant(kind[0]) + kind.Substring(1);
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.FirstOrDefault(t => t.DeclaringType?.Name == "Resource" && t.Name == nested);
        }

        /// <summary>The name of resource id <paramref name="id"/> of the kind ("layout", "drawable", ...), and the assembly that defines it.</summary>
        static (Assembly, string, string) Name(int id, params string[] kinds)
        {
            foreach (var assembly in Holders())
                foreach (var kind in kinds)
                {
                    var field = Kind(assembly, kind)?.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.IsLiteral && f.FieldType == typeof(int) && (int)f.GetRawConstantValue() == id);
                    if (field != null)
                        return (assembly, kind, field.Name);
                }
            throw new NotFoundException($"Resource ID #0x{id:x}");
        }

        internal static int Id(Assembly assembly, string name)
        {
            var field = Kind(assembly, "id")?.GetField(name);
            return field != null ? (int)field.GetRawConstantValue() : View.NoId;
        }

        /// <summary>Opens the file of a resource ("drawable", "finallogo"); any qualifier folder (mipmap-hdpi) matches.</summary>
        static (Assembly, string, Stream) Open(Assembly first, string kind, string name)
        {
            foreach (var assembly in new[] { first }.Concat(Holders()).Distinct())
            {
                // The first file found in any qualifier folder is taken, where Android picks the
                // folder that best matches the device.
                var file = assembly.GetManifestResourceNames().FirstOrDefault(n =>
                {
                    var parts = n.Split('/');
                    return parts.Length == 3 && parts[0] == "Resources" && (parts[1] == kind || parts[1].StartsWith(kind + "-"))
                        && Path.GetFileNameWithoutExtension(parts[2]) == name;
                });
                if (file != null)
                    return (assembly, file, assembly.GetManifestResourceStream(file));
            }
            throw new NotFoundException($"Resources/{kind}/{name}");
        }

        internal static View Inflate(Context context, int layoutId)
        {
            var (assembly, _, name) = Name(layoutId, "layout");
            var (_, _, stream) = Open(assembly, "layout", name);
            using (stream)
                return Inflate(context, assembly, XElement.Load(stream));
        }

        static View Inflate(Context context, Assembly assembly, XElement element)
        {
            string tag = element.Name.LocalName;
            View view;
            // Only ImageView, TextView and EditText tags become their own classes. Any other tag
            // becomes a ViewGroup if it has children or ends in Layout, and a plain View
            // otherwise. Only id, text and src are read, where Android's inflater creates the
            // named class and applies every attribute.
            switch (tag.Substring(tag.LastIndexOf('.') + 1))
            {
                case "ImageView": view = new ImageView(context); break;
                case "TextView": view = new TextView(context); break;
                case "EditText": view = new EditText(context); break;
                default: view = element.HasElements || tag.EndsWith("Layout") ? new ViewGroup(context) : new View(context); break;
            }
            string id = (string)element.Attribute(android + "id");
            if (id != null)
                view.Id = Id(assembly, id.Substring(id.IndexOf('/') + 1));
            if (view is TextView text)
                text.Text = (string)element.Attribute(android + "text");
            string src = (string)element.Attribute(android + "src");
            if (src != null && view is ImageView image)
                image.SetImageDrawable(Drawable(assembly, src));
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Inflate(context, assembly, child));
            return view;
        }

        /// <summary>A drawable or mipmap by id: an image, or an AnimationDrawable for an animation-list.</summary>
        internal static Drawable Drawable(int id)
        {
            var (assembly, kind, name) = Name(id, "drawable", "mipmap");
            return Drawable(assembly, "@" + kind + "/" + name);
        }

        /// <summary>A drawable by reference ("@drawable/name", "@mipmap/name").</summary>
        static Drawable Drawable(Assembly assembly, string reference)
        {
            var parts = reference.TrimStart('@').Split('/');
            var (holder, file, stream) = Open(assembly, parts[0], parts[1]);
            using (stream)
            {
                if (file.EndsWith(".xml"))
                {
                    var root = XElement.Load(stream);
                    // Any XML drawable other than an animation-list, such as a shape or selector,
                    // gives an empty Drawable here, whereas Android parses it.
                    if (root.Name.LocalName != "animation-list")
                        return new Drawable();
                    var animation = new AnimationDrawable { OneShot = (bool?)root.Attribute(android + "oneshot") ?? false };
                    foreach (var item in root.Elements("item"))
                        animation.AddFrame(Drawable(holder, (string)item.Attribute(android + "drawable")), (int?)item.Attribute(android + "duration") ?? 0);
                    return animation;
                }
                // A PNG's size is in its header: width and height at bytes 16-23, big-endian.
                var header = new byte[24];
                int read = stream.Read(header, 0, header.Length);
                var image = new Drawable();
                if (read == header.Length)
                    image.SetIntrinsicSize(header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19], header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23]);
                return image;
            }
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string name) : base(name)
            {
            }
        }
    }
}
