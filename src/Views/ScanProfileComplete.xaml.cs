/*
 * Builds the page from scanned key-value pairs, which a new ScanProfileViewModel receives and
 * exposes as the binding context for the XAML.
 */
using System.Collections.Specialized;
using Authenticator.ViewModels;
using Xamarin.Forms;

namespace Authenticator.Views
{
    public partial class ScanProfileComplete : ContentPage
    {
        public ScanProfileComplete(NameValueCollection values)
        {
            InitializeComponent();
            BindingContext = new ScanProfileViewModel(values);
        }
    }
}
