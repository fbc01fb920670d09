using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldeZo.Data;
using System.Runtime.CompilerServices;

namespace BeldeZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmView : ContentView
    {
        public FirmView()
        {
            InitializeComponent();
            AuthListView.ItemTemplate = new DataTemplate(CreateAuthItemCell);
        }

        public Firm Firm { get; set; }

        private System.IO.Stream ImageStream()
        {
            return new System.IO.MemoryStream(Firm.Banner);
        }

        private static ViewCell CreateAuthItemCell()
        {
            var stack = new StackLayout();
            stack.SetDynamicResource(VisualElement.StyleProperty, "Style_Stack_Child");
            stack.Margin = new Thickness(1);

            var label = new Label();
            label.SetBinding(Label.TextProperty, "Content");
            label.SetDynamicResource(VisualElement.StyleProperty, "Style_Label_Item");
            label.HorizontalOptions = LayoutOptions.Center;
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.Margin = new Thickness(0);

            stack.Children.Add(label);

            return new ViewCell { View = stack };
        }
    }
}
