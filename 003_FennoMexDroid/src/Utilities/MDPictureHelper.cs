/*
 * Static bitmap helpers for captured photos. They scale by a configured percentage, rotate by an
 * orientation code, compress to JPEG at a configured quality, decode bytes with downsampling, and
 * delete the files in a directory. Every method except ScaleImage catches its exceptions, reports
 * them to App Center Crashes with file, method and environment tags, and returns null (or
 * nothing). Each of those methods also sends, in its finally block, an Analytics event named after
 * the environment and this file, with the method name, whether or not it failed. Callers must
 * therefore check results for null.
 */
using System;
using Android.Graphics;
using System.IO;
using static Android.Graphics.BitmapFactory;
using Android.Media;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using FennoMex.Common;
using System.Collections.Generic;

namespace FennoMex.Droid.Utilities
{
    public static class MDPictureHelper
    {
        /// <summary>
        /// ImageScale is a percentage of each side: at 50, a 4000x3000 bitmap becomes 2000x1500. A
        /// result of 0 makes CreateScaledBitmap throw, and nothing here catches it.
        /// </summary>
        public static Bitmap ScaleImage(Bitmap b, bool filter)
        {
            int b2 = (int)Math.Round(AppConstants.ApplicationSettings.ImageScale * b.Width / 100.0);
            int h2 = (int)Math.Round(AppConstants.ApplicationSettings.ImageScale * b.Height / 100.0);

            Bitmap d = Bitmap.CreateScaledBitmap(b, b2, h2, filter);


            return d;
        }



        /// <summary>
        /// Orientation strings "1", "3", "6" and "8" map to 0, 180, 90 and 270 degrees. Any other
        /// string yields an unrotated copy. Each path returns a new bitmap and leaves the source
        /// untouched.
        /// </summary>
        public static Bitmap RotateImage(Bitmap imageToRotate, string orientation)
        {
            try
            {
                Matrix matrix = new Matrix();
                switch (orientation)
                {
                    case "1":
                        // A zero rotation still produces a new bitmap rather than returning the
                        // input.
                        matrix.PreRotate(0);
                        Bitmap rotated0 = Bitmap.CreateBitmap(imageToRotate, 0, 0, imageToRotate.Width, imageToRotate.Height, matrix,
                                     true);
                        matrix.Dispose();
                        matrix = null;
                        return rotated0;

                    case "3":
                        matrix.PreRotate(180);
                        Bitmap rotated180 = Bitmap.CreateBitmap(imageToRotate, 0, 0, imageToRotate.Width, imageToRotate.Height, matrix,
                                     true);
                        matrix.Dispose();
                        matrix = null;
                        return rotated180;

                    case "6":
                        matrix.PreRotate(90);
                        Bitmap rotated90 = Bitmap.CreateBitmap(imageToRotate, 0, 0, imageToRotate.Width, imageToRotate.Height, matrix,
                                         true);
                        matrix.Dispose();
                        matrix = null;
                        return rotated90;

                    case "8":
                        matrix.PreRotate(270);
                        Bitmap rotated270 = Bitmap.CreateBitmap(imageToRotate, 0, 0, imageToRotate.Width, imageToRotate.Height, matrix,
                                         true);
                        matrix.Dispose();
                        matrix = null;
                        return rotated270;

                    // Also covers a null orientation, since switch on a null string falls to
                    // default.
                    default:
                        Bitmap _rotated = Bitmap.CreateBitmap(imageToRotate, 0, 0, imageToRotate.Width, imageToRotate.Height, matrix,
                                         true);
                        return _rotated;
                }
            }
            catch (Exception e)
            {
                Dictionary<String, String> properties =
                          new Dictionary<String, String>
                          {
                              {"FileName", "MDPictureHelper.cs"},
                                {"Method", "RotateImage"},
                                 {"Environment", AppConstants.Environment},
                          };
                Crashes.TrackError(e, properties);
                // Null tells the caller the rotation failed.
                return null;
            }
            finally
            {
                // Runs on both the success and the failure path, so every call is counted.
                string eventName = AppConstants.Environment + " - " + "MDPictureHelper.cs";
                Dictionary<String, String> dictionaries =
                    new Dictionary<String, String>
                    {
                        {"Method", "RotateImage" }
                    };
                Analytics.TrackEvent(eventName, dictionaries);
            }
        }
        /// <summary>
        /// ImageCompression is a fraction turned into a 0-100 quality: 0.8 gives 80.
        /// </summary>
        public static byte[] CompressToJPeg(Bitmap b)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    b.Compress(Bitmap.CompressFormat.Jpeg, (int)Math.Round(AppConstants.ApplicationSettings.ImageCompression * 100), stream);
                    // ToArray copies the bytes out before the using block disposes the stream.
                    return stream.ToArray();
                }

            }
            catch (Exception e)
            {
                Dictionary<String, String> properties =
                          new Dictionary<String, String>
                          {
                              {"FileName", "MDPictureHelper.cs"},
                                {"Method", "CompressToJPeg"},
                                 {"Environment", AppConstants.Environment},
                          };
                Crashes.TrackError(e, properties);
                return null;
            }
            finally
            {
                string eventName = AppConstants.Environment + " - " + "MDPictureHelper.cs";
                Dictionary<String, String> dictionaries =
                    new Dictionary<String, String>
                    {
                        {"Method", "CompressToJPeg" }
                    };
                Analytics.TrackEvent(eventName, dictionaries);
            }
        }
        /// <summary>
        /// Decodes in two passes: the first reads only the dimensions, and the second decodes with
        /// a sample size chosen from them. The result is downsampled, not resized to exactly width
        /// by height.
        /// </summary>
        public static Bitmap LoadAndResizeBitmap(byte[] imagArr, int width, int height)
        {
            try
            {
                Bitmap resizedBitmap;
                // InJustDecodeBounds fills OutWidth and OutHeight without allocating pixels.
                BitmapFactory.Options options = new Options { InJustDecodeBounds = true };
                DecodeByteArray(imagArr, 0, imagArr.Length, options);
                int outHeight = options.OutHeight;
                int outWidth = options.OutWidth;
                int inSampleSize = 1;
                if (outHeight > height || outWidth > width)
                {
                    // Divides integers on the shorter side. For a 4000x3000 image with a 800x600
                    // target, it takes 3000 / 600 = 5. For a 3000x4000 image, it takes 3000 / 800
                    // = 3.
                    inSampleSize = outWidth > outHeight ? outHeight / height : outWidth / width;
                }
                options.InSampleSize = inSampleSize;
                options.InJustDecodeBounds = false;
                // DecodeByteArray returns null rather than throwing when the bytes are not an
                // image.
                resizedBitmap = DecodeByteArray(imagArr, 0, imagArr.Length, options);
                return resizedBitmap;
            }
            catch (Exception e)
            {
                Dictionary<String, String> properties =
                          new Dictionary<String, String>
                          {
                              {"FileName", "MDPictureHelper.cs"},
                                {"Method", "LoadAndResizeBitmap"},
                                 {"Environment", AppConstants.Environment},
                          };
                Crashes.TrackError(e, properties);
                return null;
            }
            finally
            {
                string eventName = AppConstants.Environment + " - " + "MDPictureHelper.cs";
                Dictionary<String, String> dictionaries =
                    new Dictionary<String, String>
                    {
                        {"Method", "LoadAndResizeBitmap" }
                    };
                Analytics.TrackEvent(eventName, dictionaries);
            }
        }
        /// <summary>
        /// Deletes the files directly inside path; subdirectories are left alone.
        /// </summary>
        public static void ClearTakenPhotos(string path)
        {
            try
            {
                string[] files = Directory.GetFiles(path, "*");
                foreach (string file in files)
                {
                    // A failing delete jumps to the catch, leaving the remaining files in place.
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                // A missing directory also lands here, as DirectoryNotFoundException.
                Dictionary<String, String> properties =
                         new Dictionary<String, String>
                         {
                              {"FileName", "MDPictureHelper.cs"},
                                {"Method", "ClearTakenPhotos"},
                                 {"Environment", AppConstants.Environment},
                         };

                Crashes.TrackError(e, properties);
            }
            finally
            {
                string eventName = AppConstants.Environment + " - " + "MDPictureHelper.cs";
                Dictionary<String, String> dictionaries =
                    new Dictionary<String, String>
                    {
                        {"Method", "ClearTakenPhotos" }
                    };
                Analytics.TrackEvent(eventName, dictionaries);
            }
        }


    }


}
