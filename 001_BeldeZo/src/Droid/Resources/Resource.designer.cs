// The resource ids of Resources/ (layout/Tabbar.axml, layout/Toolbar.axml), numbered as the
// Android build numbers them: package 0x7f, then type, then entry in name order.
namespace BeldeZo.Droid
{
	public partial class Resource
	{
		public partial class Id
		{
			public const int sliding_tabs = 0x7f020000;
			public const int toolbar = 0x7f020001;
		}

		public partial class Layout
		{
			public const int Tabbar = 0x7f030000;
			public const int Toolbar = 0x7f030001;
		}
	}
}
