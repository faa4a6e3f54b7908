/*
 * Title bar content bound to the view model passed to its constructor; clicking its link button
 * runs that view model's action command.
 */
using Authenticator.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationTitleView : ContentView
    {
        NavigationTitleViewModel _vm;
        public NavigationTitleView(NavigationTitleViewModel vm)
        {
            InitializeComponent();
            // The same instance serves both the XAML bindings and the click handler below.
            BindingContext = _vm = vm;
        }

        private void ActionLinkButton_Clicked(object sender, EventArgs e)
        {
            // The command receives no parameter.
            _vm.ActionCommand.Execute(null);
        }
    }
}
