// Stand-in for Android's resource system: ids from the app's generated Resource class, layouts inflated from
// <program folder>/Resources/layout/<name>.xml, the theme from the manifest.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    internal sealed class AppResources
    {
        readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
        readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>>();
        readonly string folder;

        internal int Theme { get; }

        internal AppResources(Assembly app, string baseDirectory)
        {
            folder = Path.Combine(baseDirectory, "Resources");
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            foreach (var nested in resource?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                var category = nested.Name.ToLowerInvariant();
                ids[category] = new Dictionary<string, int>();
                names[category] = new Dictionary<int, string>();
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetRawConstantValue();
                    ids[category][field.Name] = id;
                    names[category][id] = field.Name;
                }
            }

            var manifest = Path.Combine(baseDirectory, "Properties", "AndroidManifest.xml");
            var theme = File.Exists(manifest) ? (string)XDocument.Load(manifest).Root.Element("application")?.Attribute(LayoutLoader.Android + "theme") : null;
            if (theme != null && theme.StartsWith("@style/")) Theme = Id("style", theme.Substring(7));
        }

        /// <summary>The id of a named resource, as the app's Resource class has it.</summary>
        internal int Id(string category, string name)
            => ids.TryGetValue(category, out var byName) && byName.TryGetValue(name, out var id) ? id
                : throw new KeyNotFoundException($"No {category} resource \"{name}\" in the app's Resource class");

        internal string Name(string category, int id)
            => names.TryGetValue(category, out var byId) && byId.TryGetValue(id, out var name) ? name : null;

        internal string LayoutFile(int id)
            => Path.Combine(folder, "layout", (Name("layout", id) ?? throw new FileNotFoundException($"Resource ID #0x{id:x} is not a layout")) + ".xml");
    }

    /// <summary>Builds views from layout XML: element names map to view classes by their last segment.</summary>
    internal static class LayoutLoader
    {
        internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
        static Dictionary<string, Type> viewTypes;

        internal static View Inflate(Context context, int layoutId, ViewGroup root, bool attach)
        {
            var resources = Device.Require().Resources;
            var view = Create(context, resources, XDocument.Load(resources.LayoutFile(layoutId)).Root);
            if (root != null && attach) { root.AddView(view); return root; }
            return view;
        }

        /// <summary>The view with its size, id, text and hint, and its children.</summary>
        static View Create(Context context, AppResources resources, XElement element)
        {
            var view = (View)Activator.CreateInstance(ViewType(element.Name.LocalName), context);
            string Attr(string name) => (string)element.Attribute(Android + name);

            view.LayoutParameters = new ViewGroup.LayoutParams(Dimension(Attr("layout_width")), Dimension(Attr("layout_height")));
            var id = Attr("id");
            if (id != null && id.Contains('/')) view.Id = resources.Id("id", id.Substring(id.IndexOf('/') + 1));
            if (view is TextView text)
            {
                text.Text = Attr("text") ?? "";
                text.Hint = Attr("hint");
            }
            if (view is ViewGroup group)
                foreach (var child in element.Elements()) group.AddView(Create(context, resources, child));
            return view;
        }

        /// <summary>Pixels for a size attribute (a dp is 3 px on this device); -1 match_parent, -2 wrap_content.</summary>
        static int Dimension(string value)
        {
            if (value == null || value == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            if (value == "match_parent") return ViewGroup.LayoutParams.MatchParent;
            // Only the leading number is read, and every unit is multiplied by the density, so
            // "10px" and "10sp" give the same size as "10dp". On Android, px stays unscaled. Here
            // "fill_parent" and "@dimen/" references fall back to wrap_content, where Android
            // gives match_parent or the dimension's value.
            var digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            if (!double.TryParse(digits, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return ViewGroup.LayoutParams.WrapContent;
            return (int)Math.Round(number * Device.Density);
        }

        static Type ViewType(string elementName)
        {
            viewTypes ??= typeof(View).Assembly.GetTypes()
                .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic)
                .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            // Only the class name after the last dot is looked up among the stub's own views. So
            // an app's custom view class, a merge element or an include element fails here, while
            // Android loads the class by its full name or handles the tag.
            var name = elementName.Substring(elementName.LastIndexOf('.') + 1);
            return viewTypes.TryGetValue(name, out var type) ? type : throw new InvalidOperationException("Error inflating class " + elementName);
        }
    }
}
