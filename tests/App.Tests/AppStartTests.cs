using Xunit;

namespace App.Tests
{
	public class AppStartTests
	{
		[Fact]
		public void HostStartsMainActivityAndShowsTheMainPageWithItsMenu()
		{
			var screen = AppHost.FirstScreen;

			Assert.StartsWith("== NavigationPage > MainPage", screen);
			// The headline image passes either as the named file or as a stream of any byte count.
			Assert.Matches(@"\n  2   image: (headline\.png|stream \(\d+ bytes\))\n", screen);
			foreach (var item in new[] { "Kurumsal", "Haberler", "Birimler", "Tesisler", "Firmalar", "Bize Ulaşın", "Facebook", "Twitter" })
				Assert.Contains("button: " + item, screen);
			Assert.IsType<Xamarin.Forms.NavigationPage>(Android.Host.Application.MainPage);
		}
	}
}
