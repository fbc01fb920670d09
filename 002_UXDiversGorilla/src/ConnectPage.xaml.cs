/*
 * Code-behind for the connection screen that only loads its XAML.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	public partial class ConnectPage : ContentPage
	{
		public ConnectPage()
		{
			InitializeComponent ();
		}
	}
}
