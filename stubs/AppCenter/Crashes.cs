// Stand-in for Microsoft.AppCenter.Crashes: each reported error is one line on standard error, as the service records it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var props = properties == null ? "" : string.Join("; ", properties.Select(p => p.Key + "=" + p.Value));
            Console.Error.WriteLine($"Crashes: {exception?.GetType().Name}: {exception?.Message} {props}");
        }
    }
}
