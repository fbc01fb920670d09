/*
 * Exposes the banner image, heading label and body label from the markup so a parent can fill them
 * in, and lets it move the body's scroll view back to the top.
 */
namespace BeldeZo.Views {
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImagedContentView : ContentView {
		
		public Image BannerImage {
			get {
				return banner;
			}
		}
		
		public Label TitleLabel {
			get {
				return title;
			}
		}
		
		public Label ContentLabel {
			get {
				return content;
			}
		}
		
		public ImagedContentView() {
			InitializeComponent();
		}
		
		public void ResetScroll() {
			// Jumps straight to the top-left, with no animation.
			scroll.ScrollToAsync(0, 0, false);
		}
	}
}
