/*
 * Android IUIThreadHelper registered with Xamarin.Forms, reporting whether the caller runs on the
 * main looper thread.
 */
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(UXDivers.Gorilla.Platform.UIThreadHelper))]
namespace UXDivers.Gorilla.Platform
{
	public class UIThreadHelper : IUIThreadHelper
	{
		public UIThreadHelper ()
		{}

		public bool IsUIThread()
		{
			return Looper.MyLooper() == Looper.MainLooper;
		}
	}
}
