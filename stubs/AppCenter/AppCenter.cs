// Stand-in for Microsoft.AppCenter (the App Center SDK's start call): records the start on standard error.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine($"AppCenter: started with {string.Join(", ", Array.ConvertAll(services, s => s.Name))}");
        }
    }
}
