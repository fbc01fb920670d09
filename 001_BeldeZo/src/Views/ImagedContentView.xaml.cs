/*
 * Exposes the banner image, heading label and body label from the markup so a parent can fill them
 * in, and lets it move the body's scroll view back to the top.
 */
namespace BeldeZo.Views {
	using Xamarin.Forms.Xaml;
	
	
	[Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ImagedContentView : global::Xamarin.Forms.ContentView {
		
		public global::Xamarin.Forms.Image BannerImage {
			get {
				return this.banner;
			}
		}
		
		public global::Xamarin.Forms.Label TitleLabel {
			get {
				return this.title;
			}
		}
		
		public global::Xamarin.Forms.Label ContentLabel {
			get {
				return this.content;
			}
		}
		
		public ImagedContentView() {
			this.InitializeComponent();
		}
		
		public void ResetScroll() {
			// Jumps straight to the top-left, with no animation.
			this.scroll.ScrollToAsync(0, 0, false);
		}
	}
}
