/*
 * Builds the theme picker page as one table row per theme from the shared settings view model. The
 * current theme's row is marked, and tapping any row stores that theme on the view model and
 * returns to the previous page.
 */
using Authenticator.CustomControls;
using Authenticator.Models;
using Authenticator.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThemesPage : ContentPage
    {
        private SettingsPageViewModel _vm;

        public ThemesPage(SettingsPageViewModel viewModel)
		{
			InitializeComponent();
            Title = "Themes";
            _vm = viewModel;
            LoadThemes();
        }

        public void LoadThemes()
        {
            // Clearing first means calling LoadThemes again rebuilds the rows instead of adding
            // duplicates.
            ThemesTableSection.Clear();
            foreach(string theme in _vm.Themes)
            {
                StackLayout stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, 
                                                              HorizontalOptions = LayoutOptions.FillAndExpand,
                                                              VerticalOptions = LayoutOptions.FillAndExpand
                };

                // StyleId "checkmark" is set only on the row whose theme equals
                // PreferredThemeValue; every other row gets "none".
                var viewCell = new CustomViewCell() {
                                                     StyleId = theme == _vm.PreferredThemeValue ? "checkmark" : "none"
                };

                // Each foreach iteration has its own theme variable, so each handler stores its
                // own row's theme.
                viewCell.Tapped += async (sender, e) =>
                {
                    _vm.PreferredThemeValue = theme;
                    await Navigation.PopAsync();
                };

                viewCell.View = stackLayout;

                Label label = new Label()
                {
                    Text = theme,
                    VerticalOptions = LayoutOptions.Center
                };
                // Dynamic resources let the label follow later changes to these resources without
                // rebuilding the rows.
                label.SetDynamicResource(Label.TextColorProperty, "SettingsTextColor");
                label.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellStyle");

                stackLayout.Children.Add(label);

                ThemesTableSection.Add(viewCell);
            }
        }
    }
}
