// Stand-in for the Android device's touch screen: console commands (also the API tests use) that read the screen
// and touch views, dialogs, the camera and the location.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using Xamarin.Controls;

namespace Android.Host
{
    public sealed partial class Device
    {
        const string Help = "commands: screen | tap ID[#N] | type ID TEXT | select ID INDEX | check ID | press BUTTONTEXT | pick ITEM"
            + " | camera FILE | cancel | sign X,Y X,Y ... | location LAT LON | back | wait | quit";

        DateTime toastsShownUntil = DateTime.MinValue;
        int crashesShown;

        bool hasQuit;

        /// <summary>Reads commands line by line and writes each answer, until `quit` or the end of the input.</summary>
        public void RunConsole(TextReader input, TextWriter output)
        {
            output.WriteLine("Android device stand-in. " + Help);
            string line;
            while (!hasQuit && (line = input.ReadLine()) != null)
            {
                var answer = Execute(line);
                if (answer.Length > 0) output.WriteLine(answer);
                output.Flush();
            }
        }

        /// <summary>Runs one console command and returns what it prints; errors are one line, never exceptions.</summary>
        public string Execute(string commandLine)
        {
            var line = (commandLine ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#")) return "";
            var space = line.IndexOf(' ');
            var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (command)
                {
                    case "help": return Help;
                    case "quit": hasQuit = true; return "bye";
                    case "wait":
                        try { WaitIdle(); return "idle"; }
                        catch (TimeoutException e) { return e.Message; }
                    // Unlike a real camera, which takes a picture, this camera hands the app the
                    // next path queued here when the app asks for a photo. A queued null (cancel)
                    // makes that request come back cancelled.
                    case "camera":
                        if (!File.Exists(rest)) return "camera: no such file " + rest;
                        camera.Enqueue(Path.GetFullPath(rest));
                        return "the camera's next photo: " + Path.GetFullPath(rest);
                    case "cancel":
                        camera.Enqueue(null);
                        return "the camera's next photo will be cancelled";
                    case "location":
                        var parts = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                            || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                            return "usage: location LAT LON";
                        Location = (lat, lon);
                        return $"location {lat.ToString(CultureInfo.InvariantCulture)} {lon.ToString(CultureInfo.InvariantCulture)}";
                }
                if (current != this) return "this device is switched off (Device.Reset)";
                string answer = null;
                try
                {
                    if (!loop.Invoke(() => answer = OnScreen(command, rest), TimeSpan.FromSeconds(30)))
                        return "the device did not answer: its UI thread is busy";
                }
                catch (Exception e)
                {
                    OnCrash(e);
                    return $"{command}: the app crashed: {e.GetType().Name}: {e.Message}";
                }
                return answer;
            }
            catch (Exception e)
            {
                return $"{command}: {e.GetType().Name}: {e.Message}";
            }
        }

        /// <summary>The commands that read or touch the screen, run on the UI thread.</summary>
        string OnScreen(string command, string rest)
        {
            if (command == "screen") return Screen();
            if (!new[] { "tap", "type", "select", "check", "press", "pick", "back", "sign" }.Contains(command))
                return $"unknown command \"{command}\"; " + Help;
            var top = Top;
            if (top == null) return "no activity: the app has closed";
            var dialog = OpenDialog;
            var arg = rest.Split(' ')[0];
            switch (command)
            {
                case "press":
                    if (dialog == null) return "no dialog is open";
                    var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Text, rest, StringComparison.OrdinalIgnoreCase));
                    if (button.Text == null) return $"the dialog has no button \"{rest}\" (it has {ButtonList(dialog)})";
                    dialog.Press(button.Which);
                    return "pressed " + button.Text;
                case "pick":
                    if (dialog?.Items == null) return "no list is open";
                    var index = PickIndex(dialog.Items, rest);
                    if (index < 0) return $"the list has no item \"{rest}\"";
                    dialog.Pick(index);
                    return "picked " + dialog.Items[index];
                case "back":
                    if (dialog != null)
                    {
                        if (!dialog.Cancelable) return "the dialog cannot be closed with back";
                        dialog.Cancel();
                        return "closed the dialog";
                    }
                    top.Activity.OnUserInteraction();
                    top.Activity.OnBackPressed();
                    return "back";
            }

            if (dialog != null && dialog.ContentView == null)
                return $"a dialog is open (\"{dialog.TitleText ?? dialog.MessageText}\"): press {ButtonList(dialog)} or back";
            var roots = dialog != null ? new[] { dialog.ContentView } : new View[] { top.Activity.Decor };
            if (command == "sign")
            {
                var pad = roots.SelectMany(r => r.Tree()).OfType<SignaturePadView>().FirstOrDefault(IsShown);
                if (pad == null) return "there is no signature pad on the screen";
                var points = new List<(float, float)>();
                foreach (var pair in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    var xy = pair.Split(',');
                    if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                        || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                        return "usage: sign X,Y X,Y ...";
                    points.Add((x, y));
                }
                if (points.Count == 0) return "usage: sign X,Y X,Y ...";
                if (dialog == null) top.Activity.OnUserInteraction();
                pad.AddStroke(points);
                return $"signed a stroke of {points.Count} points";
            }

            // Views are found by id name or shown text, not by screen coordinates where a real
            // touch lands.
            var (view, item, error) = Find(roots, arg);
            if (error != null) return error;
            // A hidden or disabled target gives an error line here. On a real screen, the touch
            // would simply not reach that view's click handler.
            if (!IsShown(view)) return arg + " is not visible";
            if (!view.Enabled) return arg + " is disabled";
            if (dialog == null) top.Activity.OnUserInteraction();
            switch (command)
            {
                case "tap":
                    if (item >= 0 && view is AbsListView list) { list.PerformItemClick(item); return $"tapped item {item} of {arg}"; }
                    if (view is Spinner) return "a spinner is chosen with: select " + arg + " INDEX";
                    return view.PerformClick() ? "tapped " + arg : "tapped " + arg + " (nothing listens)";
                case "type":
                    if (!(view is EditText edit)) return arg + " is not a text field";
                    // The field's whole text is replaced in one step, unlike a real keyboard,
                    // which inserts characters one by one at the cursor. Any error shown on the
                    // field is cleared as well.
                    edit.Text = rest.Length > arg.Length ? rest.Substring(arg.Length + 1) : "";
                    edit.Error = null;
                    return "typed into " + arg;
                case "select":
                    if (!(view is Spinner spinner)) return arg + " is not a spinner";
                    var choice = rest.Length > arg.Length ? rest.Substring(arg.Length + 1).Trim() : "";
                    var position = PickIndex(Enumerable.Range(0, spinner.Count).Select(spinner.ItemText).ToList(), choice);
                    if (position < 0) return $"{arg} has no item \"{choice}\"";
                    spinner.SetSelection(position);
                    return $"selected {position} \"{spinner.ItemText(position)}\" in {arg}";
                case "check":
                    if (!(view is CompoundButton compound)) return arg + " is not a check box or radio button";
                    compound.PerformClick();
                    return (compound.Checked ? "checked " : "unchecked ") + arg;
                default:
                    return $"{arg} is not a text field";
            }
        }

        /// <summary>A view by id name, "#N" picking the N-th view of that name (or item N of a list); else by its text.</summary>
        (View View, int Item, string Error) Find(IEnumerable<View> roots, string spec)
        {
            var hash = spec.LastIndexOf('#');
            int index = -1;
            var name = spec;
            if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out index)) name = spec.Substring(0, hash);
            else index = -1;
            var views = roots.SelectMany(r => r.Tree()).ToList();
            var matches = views.Where(v => ResourceName("id", v.Id) == name).ToList();
            if (matches.Count == 0) matches = views.Where(v => string.Equals(ResourceName("id", v.Id), name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0) matches = views.Where(v => v is TextView t && !(v is EditText) && string.Equals(t.Text, name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0) return (null, -1, $"no view \"{name}\" on this screen");
            if (index < 0) return (matches[0], -1, null);
            if (matches.Count == 1 && matches[0] is AbsListView list)
                return index < list.Count ? (list, index, null) : (null, -1, $"{name} has no item {index}");
            return index < matches.Count ? (matches[index], -1, null) : (null, -1, $"there is no {name}#{index}");
        }

        static int PickIndex(IList<string> items, string choice)
        {
            var exact = items.IndexOf(items.FirstOrDefault(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase)));
            if (exact >= 0) return exact;
            var containing = items.Where(i => i != null && i.IndexOf(choice, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (choice.Length > 0 && containing.Count == 1) return items.IndexOf(containing[0]);
            return int.TryParse(choice, out var n) && n >= 0 && n < items.Count ? n : -1;
        }

        static bool IsShown(View view)
        {
            for (var v = view; v != null; v = v.Parent) if (v.Visibility != ViewStates.Visible) return false;
            return true;
        }

        static string ButtonList(Dialog dialog) => string.Join(" ", dialog.Buttons.Select(b => "[" + b.Text + "]"));

        /// <summary>The current activity, its views, its open dialogs, new toasts and crashes.</summary>
        string Screen()
        {
            var sb = new StringBuilder();
            var top = Top;
            if (top == null) sb.AppendLine("No activity: the app has closed.");
            else
            {
                var type = top.Activity.GetType();
                sb.AppendLine($"Activity: {type.Name} ({type.FullName})" + (top.Activity.Title != null ? $" \"{top.Activity.Title}\"" : ""));
                foreach (var child in top.Activity.Decor.Children) DescribeTree(sb, child, "  ", "");
                foreach (var dialog in DialogsOf(top.Activity))
                {
                    var kind = dialog is ProgressDialog ? "Progress" : "Dialog";
                    sb.Append(kind + ":");
                    if (dialog.TitleText != null) sb.Append($" \"{dialog.TitleText}\"");
                    if (dialog.MessageText != null) sb.Append($" message=\"{dialog.MessageText}\"");
                    if (dialog.Buttons.Count > 0) sb.Append(" buttons=" + ButtonList(dialog));
                    if (!dialog.Cancelable) sb.Append(" not-cancelable");
                    sb.AppendLine();
                    if (dialog.Items != null) for (int i = 0; i < dialog.Items.Count; i++) sb.AppendLine($"  item {i}: {dialog.Items[i]}");
                    if (dialog.ContentView != null) DescribeTree(sb, dialog.ContentView, "  ", "");
                }
            }
            lock (toasts)
            {
                var now = DateTime.UtcNow;
                foreach (var toast in toasts.Where(t => t.Time > toastsShownUntil || now - t.Time < TimeSpan.FromSeconds(4)))
                    sb.AppendLine($"Toast: \"{toast.Text}\"");
                toastsShownUntil = now;
                toasts.RemoveAll(t => now - t.Time > TimeSpan.FromMinutes(1));
            }
            lock (crashes)
            {
                foreach (var e in crashes.Skip(crashesShown)) sb.AppendLine($"App crashed: {e.GetType().Name}: {e.Message}");
                crashesShown = crashes.Count;
            }
            return sb.ToString().TrimEnd();
        }

        static void DescribeTree(StringBuilder sb, View view, string indent, string suffix)
        {
            var name = ResourceName("id", view.Id);
            var shows = name != null || view is TextView t && t.Text.Length > 0 || view is ImageView || view is AdapterView
                        || view is Android.Webkit.WebView || view is SignaturePadView;
            if (shows) sb.AppendLine($"{indent}{(name ?? "-") + suffix} {view.GetType().Name} {string.Join(" ", view.Describe())}".TrimEnd());
            if (view.Visibility == ViewStates.Gone || !(view is ViewGroup group)) return;
            if (view is AbsListView)
                for (int i = 0; i < group.ChildCount; i++) DescribeTree(sb, group.GetChildAt(i), indent + "  ", "#" + i);
            else
                foreach (var child in group.Children) DescribeTree(sb, child, indent, suffix);
        }
    }
}
