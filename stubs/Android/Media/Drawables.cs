// Stand-in for Android's Android.Graphics.Drawables: a drawable keeps the tint it is given.
namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        /// <summary>The colour last set by SetTint, or null.</summary>
        internal Color? TintColor { get; private set; }

        public void SetTint(int tintColor) => TintColor = new Color(tintColor);
    }
}
