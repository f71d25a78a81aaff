// Stand-in for the Xamarin.Controls.SignaturePad plug-in (SignaturePadView: the strokes the user draws, rendered
// with SkiaSharp) and for the IN.Galaxyofandroid.Spinerdialog plug-in (SpinnerDialog: a searchable list dialog).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using SkiaSharp;

namespace Xamarin.Controls
{
    public class SignaturePadView : RelativeLayout
    {
        readonly List<SKPoint[]> strokes = new List<SKPoint[]>();

        public SignaturePadView(Context context) : base(context)
        {
            Caption = new TextView(context);
            AddView(Caption);
        }

        public TextView Caption { get; }
        public float StrokeWidth { get; set; } = 2f;
        public Color StrokeColor { get; set; } = Color.Black;
        public Color SignatureLineColor { get; set; } = Color.Black;
        public bool IsBlank => strokes.Count == 0;

        /// <summary>One stroke the user draws, in the pad's pixels.</summary>
        internal void AddStroke(IEnumerable<(float X, float Y)> points) => strokes.Add(points.Select(p => new SKPoint(p.X, p.Y)).ToArray());

        /// <summary>
        /// The signature drawn in strokeColor on fillColor, at the pad's size. The app asks for it uncropped only;
        /// keepAspectRatio matters only when scaling, which this overload never does.
        /// </summary>
        public Bitmap GetImage(Color strokeColor, Color fillColor, bool shouldCrop, bool keepAspectRatio)
        {
            if (shouldCrop) throw new NotSupportedException("Only the uncropped signature is drawn.");
            var full = new SKBitmap(Math.Max(1, Width), Math.Max(1, Height));
            using (var canvas = new SKCanvas(full))
            using (var paint = new SKPaint { Color = strokeColor.ToSK(), StrokeWidth = StrokeWidth, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
            {
                canvas.Clear(fillColor.ToSK());
                foreach (var stroke in strokes)
                {
                    if (stroke.Length == 1) { canvas.DrawPoint(stroke[0], paint); continue; }
                    using var path = new SKPath();
                    path.AddPoly(stroke, false);
                    canvas.DrawPath(path, paint);
                }
            }
            return new Bitmap(full);
        }

        internal override IEnumerable<string> Describe()
        {
            yield return IsBlank ? "blank" : $"strokes={strokes.Count}";
            foreach (var s in base.Describe()) yield return s;
        }
    }
}

namespace IN.Galaxyofandroid.Spinerdialog
{
    public interface IOnSpinerItemClick
    {
        void OnClick(string item, int position);
    }

    /// <summary>A list dialog: the user picks one of the items (console `pick ITEM`) or closes it.</summary>
    public class SpinnerDialog : Java.Lang.Object
    {
        readonly Activity context;
        readonly List<string> items;
        readonly string title;
        IOnSpinerItemClick listener;

        public SpinnerDialog(Activity context, IList<string> items, string dialogTitle)
        {
            this.context = context;
            this.items = items.ToList();
            title = dialogTitle;
        }

        public void BindOnSpinerListener(IOnSpinerItemClick onSpinerItemClick) => listener = onSpinerItemClick;

        public void ShowSpinerDialog()
        {
            var dialog = new AlertDialog(context) { Items = items };
            dialog.SetTitle(title);
            dialog.ItemHandler = (s, e) => listener?.OnClick(items[e.Which], e.Which);
            dialog.SetButton(Dialog.ButtonNegative, "Close", null);
            dialog.Show();
        }
    }
}
