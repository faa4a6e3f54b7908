using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PinGridView : ContentView
	{
		// The XAML margin of the progress bar, kept when a wide layout first replaces it.
		Thickness? _progressBarMargin;

		public PinGridView()
		{
			InitializeComponent();
			BindingContext = Factory.GetPinGridViewModel();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			double maxWidth = PinGrid.PinGridMaxWidth;
			// Below the max width again, e.g. after a turn to portrait, the XAML margin comes back.
			if (width > maxWidth)
			{
				// on wider screen make the progress bar narrower and center it
				double pinGridLeftRightMargin = PinGrid.PinGridLeftRightMargin;
				// Worked example: width 1000, max 600, grid margin 20 gives 220 each side, so the
				// bar spans 560, the grid's inner width.
				double leftRightMargin = ((width - maxWidth) / 2) + pinGridLeftRightMargin;
				_progressBarMargin ??= ProgressBar.Margin;
				ProgressBar.Margin = new Thickness(leftRightMargin, ProgressBar.Margin.Top, leftRightMargin, ProgressBar.Margin.Bottom);
			}
			else if (_progressBarMargin.HasValue)
			{
				ProgressBar.Margin = _progressBarMargin.Value;
			}
		}
	}
}
