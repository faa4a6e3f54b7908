using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinPassView : ContentView
    {
        // The XAML margin of the progress bar, kept when a wide layout first replaces it.
        Thickness? _progressBarMargin;

        public PinPassView()
        {
            InitializeComponent();
            // The view model comes from Factory.
            BindingContext = Factory.GetPinPassViewModel();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Caping pinpass content width
            double maxWidth = PinPass.PinPassMaxWidth;
            if (width > maxWidth)
            {
                double sidePadding = PinPass.PinPassSidePadding;
                // Centres the bar within the max width plus the usual side padding, e.g. width
                // 1000, max 600, side padding 20 gives 220 on each side.
                double padding = (width - maxWidth) / 2 + sidePadding;
                // Keeps the top and bottom margins set in XAML.
                _progressBarMargin ??= ProgressBar.Margin;
                ProgressBar.Margin = new Thickness(padding, ProgressBar.Margin.Top, padding, ProgressBar.Margin.Bottom);
            }
            else if (_progressBarMargin.HasValue)
            {
                // Below the max width again, e.g. after a rotation, the XAML margin comes back.
                ProgressBar.Margin = _progressBarMargin.Value;
            }
        }
    }
}
