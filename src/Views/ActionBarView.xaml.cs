/*
 * Action bar that sends taps on its action and function-toggle buttons to commands on its view
 * model. It recolors the action button when the view model reports an enable change, and tells the
 * main page view model when an entry gains or loses focus. The constructor sets the binding
 * context from Factory, which runs OnBindingContextChanged and subscribes to ButtonChanged.
 */
using System;
using Authenticator.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionBarView : ContentView
    {
        public ActionBarView()
        {
            InitializeComponent();
            BindingContext = Factory.GetActionBarViewModel();

            // On iOS the handlers attach to Pressed; on every other platform they attach to
            // Clicked.
            if (Device.RuntimePlatform != Device.iOS)
            {
                ActionButtonControl.Clicked += DoComplete;
                FunctionToggleControl.Clicked += ToggleFunctions;
            }
            else
            {
                ActionButtonControl.Pressed += DoComplete;
                FunctionToggleControl.Pressed += ToggleFunctions;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Skips the subscription when the context is not an ActionBarViewModel. The handler is
            // removed first, so setting the same context again does not add it twice.
            if (BindingContext is ActionBarViewModel actionBarViewModel) {
                actionBarViewModel.ButtonChanged -= ActionBarView_ButtonChanged;
                actionBarViewModel.ButtonChanged += ActionBarView_ButtonChanged;
            }
        }

        private void ActionBarView_ButtonChanged(object sender, ButtonChangedEventArgs e)
        {
            string colorKey = e.Enabled ? "NavigationTextColor" : "ButtonDisabledColor";
            // If the resource key is missing, both colors stay as they were; the cast expects the
            // resource to hold a Color.
            if (Application.Current.Resources.TryGetValue(colorKey, out object color)) { 
                ActionButtonControl.TextColor = (Color)color;
                ActionButtonControl.BorderColor = (Color)color;
            }
        }

        public void Entry_Focussed(object sender, EventArgs e)
        {
            // Keyboard state goes to the main page view model from Factory, not to this view's
            // binding context.
            Factory.GetMainPageViewModel().SetKeyboardActive(true);
        }

        public void Entry_Unfocussed(object sender, EventArgs e)
        {
            Factory.GetMainPageViewModel().SetKeyboardActive(false);
        }

        /// <summary>
        /// Passes null as the command parameter; the `as` cast gives null if the binding context is
        /// no longer an ActionBarViewModel.
        /// </summary>
        public void DoComplete(object sender, EventArgs e)
        {
            (BindingContext as ActionBarViewModel).EntryCommand.Execute(null);
        }

        public void ToggleFunctions(object sender, EventArgs e)
        {
            (BindingContext as ActionBarViewModel).ToggleFunctionCommand.Execute(null);
        }
    }
}
