using Android.OS;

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
