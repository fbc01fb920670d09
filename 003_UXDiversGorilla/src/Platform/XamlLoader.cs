using System;
using Xamarin.Forms;
using System.Reflection;
using System.Linq;

[assembly: Dependency(typeof(UXDivers.Gorilla.Platform.XamlLoader))]
namespace UXDivers.Gorilla.Platform
{
	public class XamlLoader : IXamlLoader
	{
		//using reflection to select the correct InitializeComponent method based on presence
		//this solves issue of library referencing Xamarin.Forms 1.3 and also allows it to be
		//referenced on 1.4 without rebuilding binaries
		static Func< BindableObject,string,BindableObject> loadXaml;

		static XamlLoader()
		{
			// on Droid, there are 2 extension methods, dunno why
			// ie: try to select the right one
			var genericMethod = typeof (Xamarin.Forms.Xaml.Extensions).GetMethods (BindingFlags.Static | BindingFlags.NonPublic)
				.FirstOrDefault(m => m.GetParameters ().Length == 2);

			if (genericMethod == null) {
				genericMethod = typeof(Xamarin.Forms.Xaml.Extensions).GetMethods (BindingFlags.Static | BindingFlags.Public)
					.FirstOrDefault(m => m.GetParameters ().Last ().ParameterType == typeof(string));
			}
			
			if (genericMethod == null) {
				loadXaml = (view, xaml) => {
					throw new NotSupportedException("Xamarin.Forms implementation of XAML loading not found. Please update the Dynamic nuget package.");	
				};
				return;
			}

			genericMethod = genericMethod.MakeGenericMethod(typeof(BindableObject));
			loadXaml = (view, xaml) => (BindableObject)genericMethod.Invoke (null, new object[] {view, xaml});
		}

		public void LoadFromXaml<TView>(TView view, string xaml) where TView : BindableObject
		{
			loadXaml(view, xaml);
		}
	}
}
