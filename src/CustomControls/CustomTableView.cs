/*
 * Builds a one-section table from a comma-separated string. The row equal to SelectedValue is
 * marked through the cell's StyleId, and a tap reports the row's text through OnValueSelected.
 * Setting either CustomValues or SelectedValue rebuilds every row, so moving the mark means
 * setting SelectedValue again.
 */
using System;
using Xamarin.Forms;

namespace Authenticator.CustomControls
{
    /// <summary>
    /// A table with one row for each of the comma-separated CustomValues. The SelectedValue row is
    /// marked, and a tap on a row raises OnValueSelected with its value.
    /// </summary>
    public class CustomTableView : TableView
    {
        public static readonly BindableProperty CustomValuesProperty = BindableProperty.Create(
            nameof(CustomValues), typeof(string), typeof(CustomTableView),
            propertyChanged: (bindable, oldValue, newValue) => ((CustomTableView)bindable).LoadRows());

        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(
            nameof(SelectedValue), typeof(string), typeof(CustomTableView),
            propertyChanged: (bindable, oldValue, newValue) => ((CustomTableView)bindable).LoadRows());

        public event EventHandler<ValueSelectedEventArgs> OnValueSelected;

        public string CustomValues
        {
            get { return (string)GetValue(CustomValuesProperty); }
            set { SetValue(CustomValuesProperty, value); }
        }

        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>
        /// Example: CustomValues "6,7,8" with SelectedValue "7" gives three rows, and only the
        /// middle one gets "checkmark". Empty pieces, as in "6,,8", are dropped, and null gives no
        /// rows. Pieces are not trimmed, so "6, 7" makes a row " 7" that never matches "7".
        /// </summary>
        void LoadRows()
        {
            var section = new TableSection();
            foreach (var value in (CustomValues ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var label = new Label { Text = value, VerticalOptions = LayoutOptions.Center };
                label.SetDynamicResource(StyleProperty, "SettingsViewCellStyle");

                var cell = new CustomViewCell
                {
                    StyleId = value == SelectedValue ? "checkmark" : "none",
                    View = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { label } }
                };
                // Each lambda captures its own loop value, so a tap reports that row's text. With
                // no handler attached, a tap does nothing.
                cell.Tapped += (sender, e) => OnValueSelected?.Invoke(this, new ValueSelectedEventArgs(value));
                section.Add(cell);
            }
            // Replacing Root drops the old cells together with their Tapped handlers.
            Root = new TableRoot { section };
        }
    }
}

namespace Authenticator
{
    /// <summary>
    /// Carries the text of the tapped row to OnValueSelected handlers.
    /// </summary>
    public class ValueSelectedEventArgs : EventArgs
    {
        public ValueSelectedEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
