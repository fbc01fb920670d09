/*
 * Code-behind for the issue details screen that only loads its XAML.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	public partial class IssueDetailsPage : ContentPage
	{
		public IssueDetailsPage()
		{
			InitializeComponent ();
		}
	}
}
