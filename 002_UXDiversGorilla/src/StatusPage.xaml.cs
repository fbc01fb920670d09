/*
 * Code-behind for the status screen that only loads its XAML.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	public partial class StatusPage : ContentPage
	{
		public StatusPage()
		{
			InitializeComponent ();
		}
	}
}
