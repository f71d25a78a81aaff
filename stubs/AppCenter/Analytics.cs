// Stand-in for Microsoft.AppCenter.Analytics: each event is one line on standard error, as the service records it.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var props = properties == null ? "" : string.Join("; ", properties.Select(p => p.Key + "=" + p.Value));
            System.Console.Error.WriteLine($"Analytics: {name} {props}");
        }
    }
}
