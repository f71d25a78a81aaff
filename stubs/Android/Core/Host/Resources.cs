// Stand-in for Android's resource system: ids from the app's generated Resource class, layouts inflated from
// <program folder>/Resources/layout/<name>.xml, strings from Resources/values, the theme from the manifest.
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
        Dictionary<string, string> strings;
        int nextSynthetic = 0x7f990000;

        internal string Folder { get; }
        internal string PackageName { get; } = "app";
        internal int Theme { get; }

        internal AppResources(Assembly app, string baseDirectory)
        {
            Folder = Path.Combine(baseDirectory, "Resources");
            Type[] types;
            try { types = app.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var resource = types.Where(t => t.Name == "Resource" && t.GetNestedType("Id") != null)
                .OrderBy(t => t.Namespace == app.GetName().Name ? 0 : 1).FirstOrDefault();
            foreach (var nested in resource?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                var category = nested.Name.ToLowerInvariant();
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                    Register(category, field.Name, (int)field.GetRawConstantValue());
            }

            var manifest = new[] { "AndroidManifest.xml", Path.Combine("Properties", "AndroidManifest.xml") }
                .Select(p => Path.Combine(baseDirectory, p)).FirstOrDefault(File.Exists);
            if (manifest != null)
            {
                var root = XDocument.Load(manifest).Root;
                PackageName = (string)root.Attribute("package") ?? PackageName;
                var theme = (string)root.Element("application")?.Attribute(LayoutLoader.Android + "theme");
                if (theme != null && theme.StartsWith("@style/")) Theme = Id("style", theme.Substring(7));
            }
        }

        void Register(string category, string name, int id)
        {
            if (!ids.TryGetValue(category, out var byName)) ids[category] = byName = new Dictionary<string, int>();
            if (!names.TryGetValue(category, out var byId)) names[category] = byId = new Dictionary<int, string>();
            byName[name] = id;
            byId[id] = name;
        }

        /// <summary>The id of a named resource; for names the Resource class lacks, a new id is made up.</summary>
        internal int Id(string category, string name)
        {
            name = name.Replace('.', '_');
            if (ids.TryGetValue(category, out var byName) && byName.TryGetValue(name, out var id)) return id;
            Register(category, name, ++nextSynthetic);
            return nextSynthetic;
        }

        internal string Name(string category, int id)
            => names.TryGetValue(category, out var byId) && byId.TryGetValue(id, out var name) ? name : null;

        internal string LayoutFile(int id)
        {
            var name = Name("layout", id) ?? throw new FileNotFoundException($"Resource ID #0x{id:x} is not a layout");
            var folder = Path.Combine(Folder, "layout");
            var file = Path.Combine(folder, name + ".xml");
            if (File.Exists(file)) return file;
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                  ?? throw new FileNotFoundException("No layout file for " + name, file)
                : throw new FileNotFoundException("No layout file for " + name, file);
        }

        /// <summary>A text attribute: @string/name from Resources/values/*.xml, anything else as written.</summary>
        internal string Text(string value)
        {
            if (value == null || !value.StartsWith("@string/")) return value;
            if (strings == null)
            {
                strings = new Dictionary<string, string>();
                var values = Path.Combine(Folder, "values");
                if (Directory.Exists(values))
                    foreach (var file in Directory.GetFiles(values, "*.xml"))
                        foreach (var e in XDocument.Load(file).Root.Elements("string"))
                            strings[(string)e.Attribute("name")] = e.Value;
            }
            return strings.TryGetValue(value.Substring(8), out var s) ? s : value;
        }
    }

    /// <summary>Builds views from layout XML: element names map to view classes by their last segment.</summary>
    internal static class LayoutLoader
    {
        internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
        static Dictionary<string, Type> viewTypes;

        internal static View Inflate(Context context, int layoutId, ViewGroup root, bool attach)
        {
            var resources = Device.Require().Resources;
            var element = XDocument.Load(resources.LayoutFile(layoutId)).Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attach) throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(context, resources, element, root);
                return root;
            }
            var view = Create(context, resources, element);
            if (root != null && attach) { root.AddView(view); return root; }
            return view;
        }

        static void AddChildren(Context context, AppResources resources, XElement element, ViewGroup parent)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "include")
                {
                    var layout = (string)child.Attribute("layout");
                    if (layout == null || !layout.StartsWith("@layout/")) continue;
                    var included = Inflate(context, resources.Id("layout", layout.Substring(8)), parent, false);
                    var id = (string)child.Attribute(Android + "id");
                    if (id != null) included.Id = resources.Id("id", id.Substring(id.IndexOf('/') + 1));
                    parent.AddView(included);
                }
                else if (child.Name.LocalName != "requestFocus") parent.AddView(Create(context, resources, child));
            }
        }

        static View Create(Context context, AppResources resources, XElement element)
        {
            var type = ViewType(element.Name.LocalName, element.HasElements);
            var view = (View)Activator.CreateInstance(type, context);
            string Attr(string name) => (string)element.Attribute(Android + name);

            view.LayoutParameters = new ViewGroup.LayoutParams(Dimension(Attr("layout_width")), Dimension(Attr("layout_height")));
            var id = Attr("id");
            if (id != null && id.Contains('/')) view.Id = resources.Id("id", id.Substring(id.IndexOf('/') + 1));
            view.Visibility = Attr("visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            if (Attr("enabled") == "false") view.Enabled = false;
            var background = Attr("background");
            if (background != null && background.StartsWith("@drawable/")) view.SetBackgroundResource(resources.Id("drawable", background.Substring(10)));
            if (view is TextView text)
            {
                text.Text = resources.Text(Attr("text")) ?? "";
                text.Hint = resources.Text(Attr("hint"));
            }
            if (view is EditText edit && Attr("inputType") is string input)
                edit.InputType = input.Contains("Password") ? Text.InputTypes.ClassText | Text.InputTypes.TextVariationPassword
                    : input.Contains("number") ? Text.InputTypes.ClassNumber : input.Contains("phone") ? Text.InputTypes.ClassPhone : Text.InputTypes.ClassText;
            if (view is CompoundButton compound && Attr("checked") == "true") compound.Checked = true;
            var src = Attr("src");
            if (view is ImageView image && src != null && src.StartsWith("@drawable/")) image.SetImageResource(resources.Id("drawable", src.Substring(10)));
            if (view is ViewGroup group) AddChildren(context, resources, element, group);
            return view;
        }

        /// <summary>Pixels for a size attribute (a dp is 3 px on this device); -1 match_parent, -2 wrap_content.</summary>
        static int Dimension(string value)
        {
            if (value == null || value == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            if (value == "match_parent" || value == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            var digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            if (!double.TryParse(digits, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return ViewGroup.LayoutParams.WrapContent;
            return (int)Math.Round(value.EndsWith("px") ? number : number * Device.Density);
        }

        static Type ViewType(string elementName, bool hasChildren)
        {
            viewTypes ??= typeof(View).Assembly.GetTypes()
                .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic)
                .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            var name = elementName.Substring(elementName.LastIndexOf('.') + 1);
            if (name.StartsWith("AppCompat") && name.Length > 9) name = name.Substring(9);
            if (name == "TextInputEditText") name = "EditText";
            if (viewTypes.TryGetValue(name, out var type)) return type;
            var own = Device.Require().FindAppType(elementName);
            if (own != null && typeof(View).IsAssignableFrom(own)) return own;
            return hasChildren || name.EndsWith("Layout") ? typeof(FrameLayout) : typeof(View);
        }
    }
}
