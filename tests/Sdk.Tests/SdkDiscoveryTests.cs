using System;
using Xunit;

namespace Sdk.Tests
{
	/// <summary>
	/// Runs only where .ci/run made the network namespaces that discovery broadcasts in: there the
	/// test process is the player, a preview server named PREVIEW_DISCOVERY_NAME serves a page
	/// that shows "Found by discovery", and a second one, named "other", answers beside it.
	/// </summary>
	public sealed class DiscoveryFactAttribute : FactAttribute
	{
		public DiscoveryFactAttribute()
		{
			if (Environment.GetEnvironmentVariable("PREVIEW_DISCOVERY_NAME") == null)
				Skip = "runs in .ci/run's network namespaces";
		}
	}

	public class SdkDiscoveryTests
	{
		[DiscoveryFact]
		public void DiscoveryConnectsTheWantedServerAndListsTheServersItFinds()
		{
			var name = Environment.GetEnvironmentVariable("PREVIEW_DISCOVERY_NAME");
			Assert.Contains("label: Looking for the server " + name + " on the network...", SdkHost.FirstScreen);
			SdkHost.WaitFor("label: Found by discovery");

			// After sleep the server is no longer connected by itself: it is listed and picked.
			SdkHost.Do("sleep");
			SdkHost.WaitFor("== ConnectPage");
			SdkHost.Do("resume");
			var screen = SdkHost.WaitFor(s => s.Contains("row: " + name + " (") && s.Contains("row: other ("));
			Assert.Contains("button: Connect (disabled)", screen);
			screen = Screen.Tap(screen, "row: " + name);
			Screen.Tap(screen, "button: Connect");
			SdkHost.WaitFor("label: Found by discovery");
		}
	}
}
