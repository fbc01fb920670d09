using System;

using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	public static class DeviceExtensions
	{
		static IUIThreadHelper _helper;

		/// <summary>
		/// Invokes the action on main thread (asynchronously)
		/// </summary>
		/// <param name="action">Action to invoke.</param>
		/// <exception cref="GorillaCriticalException">When IUIThreadHelper isn't implemented on the platform</exception>
		public static void InvokeOnMainThread(Action action)
		{
			if (_helper == null)
			{
				_helper = DependencyService.Get<IUIThreadHelper>();

				if (_helper == null)
					throw new GorillaCriticalException(string.Format(SR.PlatformSpecificServiceNotFound, "UIThreadHelper"));
			}

			if (_helper.IsUIThread())
				action();
			else
				Device.BeginInvokeOnMainThread(() => action());
		}

		/// <summary>
		/// Invokes the action on main thread (synchronously)
		/// </summary>
		/// <param name="action">Action to invoke.</param>
		/// <exception cref="GorillaCriticalException">When IUIThreadHelper isn't implemented on the platform</exception>
		public static void InvokeOnMainThreadWaitting(Action action)
		{
			if (_helper == null)
			{
				_helper = DependencyService.Get<IUIThreadHelper>();

				if (_helper == null)
					throw new GorillaCriticalException(string.Format(SR.PlatformSpecificServiceNotFound, "UIThreadHelper"));
			}

			if (_helper.IsUIThread())
				action();
			else
			{
				using (var actionReady = new System.Threading.ManualResetEvent(false))
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						try
						{
							action();
						}
						finally
						{
							actionReady.Set();
						}
					});

					actionReady.WaitOne();
				}
			}
		}
	}
}
