/*
 * Attaches to a Xamarin.Forms Image and keeps its Source pointed at an image derived from the
 * ImageName and ImageProject attached properties. On attach, and whenever ImageName changes,
 * ResolveImageUri does one of two things: it takes the name as an absolute URI, or it combines the
 * Coordinator's base server URI with the host device's platform and image postfix through
 * BuildImageUri. ImageProperties only stores the two strings on a bindable object.
 */
using System;
using Xamarin.Forms;
using System.ComponentModel;

namespace UXDivers.Gorilla
{
	public class ImageDownloader : Behavior<Image>
	{
		/// <summary>
		/// Resolved from the DependencyService once, when the type is first used, and shared by
		/// every instance.
		/// </summary>
		public static readonly IHostDevice Host = DependencyService.Get<IHostDevice>();

		public ImageDownloader()
		{
		}

		protected override void OnAttachedTo(Image image)
		{
			base.OnAttachedTo(image);

			var imageUri = ResolveImageUri(image);

			if (imageUri != null)
			{
				// Set the Source as soon as the Behavior is attached
				image.Source = ImageSource.FromUri(imageUri);
			}

			// Subscribing after the first resolve makes later ImageName changes re-resolve the
			// Source, but a change to ImageProject alone does not.
			image.PropertyChanged += Image_PropertyChanged;
		}

		protected override void OnDetachingFrom(Image image)
		{
			base.OnDetachingFrom(image);
			image.PropertyChanged -= Image_PropertyChanged;
		}

		Uri ResolveImageUri(Image image)
		{
			var imageName = ImageProperties.GetImageName(image);
			// A null name yields null, and both callers then leave the current Source untouched.
			if (imageName != null)
			{
				Uri uri;
				// A name that already parses as an absolute URI is used as is and skips the server
				// path entirely.
				if (Uri.TryCreate(imageName, UriKind.Absolute, out uri))
				{
					return uri;
				}

				var project = ImageProperties.GetImageProject(image);

				return BuildImageUri(Coordinator.Instance.BaseServerUri, imageName,
					project, Host.PlatformType.ToString(), Host.PlatformImagePostfix);
			}
			return null;
		}

		private void Image_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var image = (Image)sender;

			if (e.PropertyName == ImageProperties.ImageNameProperty.PropertyName)
			{
				var imageUri = ResolveImageUri(image);
				if (imageUri != null)
				{
					image.Source = ImageSource.FromUri(imageUri);
				}
			}
		}

		/// <summary>
		/// Builds the URI able to retrieve the image with the given parameters.
		/// </summary>
		/// <returns>The image URI.</returns>
		/// <param name="baseUri">Base URI of the request.</param>
		/// <param name="imageName">The name of the image given the project, platform and screen. Like myIcon.png</param>
		/// <param name="project">The project containing the image. Like Common or iOS</param>
		/// <param name="platform">The platform on which this request runs</param>
		/// <param name="screen">The screen size for which the image is requested</param>
		static Uri BuildImageUri(Uri baseUri, string imageName, string project, string platform, string screen)
		{
			// Platform, screen and name are escaped, but project is inserted as given. For
			// example, platform iOS, screen X, project Common and name my icon.png give
			// iOS/X/Common/my%20icon.png.
			var resourcePath = string.Format("{0}/{1}/{2}/{3}",
				Uri.EscapeDataString(platform),
				Uri.EscapeDataString(screen),
				project,
				Uri.EscapeDataString(imageName));
			// This resolves as a relative reference, so the base URI's last path segment is kept
			// only when that path ends with a slash.
			return new Uri(baseUri, resourcePath);
		}
	}
	public class ImageProperties
	{
		public static readonly BindableProperty ImageNameProperty =
			BindableProperty.CreateAttached("ImageName", typeof(string), typeof(BindableProperty), default(string));

		public static readonly BindableProperty ImageProjectProperty =
			BindableProperty.CreateAttached("ImageProject", typeof(string), typeof(BindableProperty), default(string));

		public static string GetImageName(BindableObject bo)
		{
			return (string)bo.GetValue(ImageNameProperty);
		}

		public static void SetImageName(BindableObject bo, string value)
		{
			bo.SetValue(ImageNameProperty, value);
		}

		public static string GetImageProject(BindableObject bo)
		{
			return (string)bo.GetValue(ImageProjectProperty);
		}

		public static void SetImageProject(BindableObject bo, string value)
		{
			bo.SetValue(ImageProjectProperty, value);
		}
	}
}
