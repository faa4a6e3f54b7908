/*
 * Mirrors a sequence of views into the layout's children. Each new ItemsSource value rebuilds the
 * children from scratch.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Authenticator.CustomControls
{
    /// <summary>
    /// A stack layout whose children are the views of ItemsSource.
    /// </summary>
    public class BindableStackLayout : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable<View>), typeof(BindableStackLayout),
            propertyChanged: (bindable, oldValue, newValue) => ((BindableStackLayout)bindable).LoadItems());

        public IEnumerable<View> ItemsSource
        {
            get { return (IEnumerable<View>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Clears first, so old views never stay beside new ones, and a null source leaves the
        /// layout empty. Only a different ItemsSource value reruns this; adding views to the same
        /// collection does not.
        /// </summary>
        void LoadItems()
        {
            Children.Clear();
            if (ItemsSource == null)
                return;

            foreach (var view in ItemsSource)
                Children.Add(view);
        }
    }
}
