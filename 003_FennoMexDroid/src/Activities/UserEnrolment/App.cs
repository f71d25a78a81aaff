using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Media;
using Android.OS;
using Android.Util;
using System;
using System.IO;
using static Android.Media.Image;

namespace FennoMex.Droid.Activities.UserEnrolment
{
    /// <summary>
    /// App references in SupportingDocument bind here, not to FennoMex.Droid.App, because of
    /// namespace lookup order.
    /// </summary>
    public static class App
    {
        public static Java.IO.File _file;
        public static Java.IO.File _dir;
        public static Bitmap bitmap;
        public static Android.Net.Uri PicUri;
    }
}
