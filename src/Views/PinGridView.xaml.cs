using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PinGridView : ContentView
	{
public PinGridView()
		{
			InitializeComponent();
			BindingContext = Factory.GetPinGridViewModel();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			double maxWidth = PinGrid.PinGridMaxWidth;
			// Margins are never reset when width shrinks back below max.
			if (width > maxWidth)
			{
				// on wider screen make the progress bar narrower and center it
				double pinGridLeftRightMargin = PinGrid.PinGridLeftRightMargin;
				// Worked example: width 1000, max 600, grid margin 20 gives 220 each side, so the
				// bar spans 560, the grid's inner width.
				double leftRightMargin = ((width - maxWidth) / 2) + pinGridLeftRightMargin;
				ProgressBar.Margin = new Thickness(leftRightMargin, ProgressBar.Margin.Top, leftRightMargin, ProgressBar.Margin.Bottom);
			}
		}
	}
}
