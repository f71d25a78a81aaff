/*
 * Static properties for the app process's lifetime: three URI strings and a list of session image
 * strings. SessionImages stays null until something assigns it.
 */
using System.Collections.Generic;

namespace FennoMex.Droid.Utilities
{
    public static class SessionObject
    {
        public static string OfficerAuthUri { get; set; }
        public static string IDImageUri { get; set; }
        public static string EnrolUserUri { get; set; }
        public static List<string> SessionImages { get; set; }

    }
}
