/*
 * A XAML markup extension whose value is simply its Text, with Text as the content property; no
 * lookup or translation takes place.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UXDivers.Gorilla
{
	[ContentProperty ("Text")]
	public class LocalizeExtension : IMarkupExtension
	{
		public LocalizeExtension()
		{
		}

		public string Text {
			get;
			set;
		}

		public object ProvideValue (IServiceProvider serviceProvider)
		{
			return Text;
		}
	}
}
