using Android.Support.V7.App;

namespace FennoMex.Droid
{
    /// <summary>
    /// Common base of the login and home screens.
    /// </summary>
    public class CustomActivity : AppCompatActivity
    {
    }
}
