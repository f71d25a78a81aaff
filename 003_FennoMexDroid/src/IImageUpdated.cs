/*
 * Declares a static holder for shared file, directory, bitmap and picture-URI fields, and a
 * callback interface that receives an updated image's URI.
 */
using Android.Graphics;
using Java.Lang;
using System;

namespace FennoMex.Droid
{
    public static class App
    {
        public static Java.IO.File _file;
        public static Java.IO.File _dir;
        public static Bitmap bitmap;
        public static Android.Net.Uri PicUri;
    }

    public interface IImageUpdated
    {
        void UpdatedImage(System.Uri uri);
    }
}
