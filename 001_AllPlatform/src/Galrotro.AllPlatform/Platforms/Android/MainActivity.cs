/*
 * Registers the Android launcher activity with the MAUI splash theme. The listed configuration
 * changes are handled in place instead of restarting the activity.
 */
using Android.App;
using Android.Content.PM;

namespace Galrotro.AllPlatform;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
