/*
 * Builds and refreshes a square grid of tiles that show pin grid values for the current profile.
 * DrawToken fetches the values, sizes the tiles to the device width (capped at a maximum) and
 * colours them by quadrant. It stores one horizontal StackLayout per row in
 * ChildElementCollection. UpdateToken later rewrites only the label texts in that layout, so
 * DrawToken must run first with the same matrix size. Both methods read _tokenValues row by row,
 * and GetTokenValues refills it on each call.
 */
using System;
using System.Collections.Generic;
using Authenticator.Models;
using Xamarin.Forms;

namespace Authenticator.ViewModels
{
    public class PinGridViewModel : TokenViewModel
    {
        private PinGrid _pinGrid;
        /// <summary>
        /// Flat, row-major array that needs at least matrix × matrix entries for the loops below.
        /// </summary>
        private string[] _tokenValues;


        public PinGridViewModel()
        {
            _pinGrid = new PinGrid();

            LoadTimer();
        }

        /// <summary>
        /// Get the random list of pin grid values
        /// </summary>
        public override void GetTokenValues()
        {
            var profile = Factory.GetProfile();

            ShowTransaction = !String.IsNullOrEmpty(TransactionText);
            // Passes an empty string rather than null when there is no transaction text.
            var transactionValues = ShowTransaction ? TransactionText : "";
            _tokenValues = _pinGrid.GetGridArray(profile, transactionValues);
        }

        /// <summary>
        /// Update the token tile labels with the new random pin grid values
        /// </summary> 
        public override void UpdateToken()
        {
            GetTokenValues();

            var matrix = Factory.GetProfile().PinGridMatrixSize;
            // Walks the flat array row-major, so for a six grid, row 2 column 3 reads index 2*6+3
            // = 15.
            var stackSpot = 0;

            for (var i = 0; i < matrix; i++)
            {
                // Assumes the layout DrawToken built, with one StackLayout of Labels per row.
                var parentStackLayout = (StackLayout)ChildElementCollection[i];

                for (var j = 0; j < matrix; j++)
                {
                    // SecureMode blanks every tile instead of showing its value.
                    var value = SecureMode ? "" : _tokenValues[stackSpot];

                    ((Label)parentStackLayout.Children[j]).Text = value;
                    stackSpot++;
                }
            }
        }

        /// <summary>
        /// Build the layout for a pin matrix that fits in the view port of the
        /// device's width.
        /// </summary>
        public override void DrawToken()
        {
            GetTokenValues();

            var profile = Factory.GetProfile();
            // The enum drives the font, quadrant colours and middle spacing, while the integer
            // below sets the loop counts.
            var requestedPinGridMatrixSize = profile.GetPinGridMatrixSize();
            var matrix = profile.PinGridMatrixSize;
            var newLayout = new List<View>();

            var width = GetDeviceWidth();

            var pinGridMaxWidth = PinGrid.PinGridMaxWidth;
            if (width > pinGridMaxWidth)
            {
                width = pinGridMaxWidth;
            }

            var fontSize = GetFontSize(width, requestedPinGridMatrixSize);

            var baseMargin = PinGrid.PinGridLeftRightMargin;
            var interRowMargin = PinGrid.PinGridPadding;
            var columnGutter = PinGrid.PinGridGutter;
            // Takes off both side margins, one spacing between each pair of adjacent tiles and one
            // gutter, then splits the rest evenly. For example, width 360, margin 10, padding 2,
            // gutter 6 and matrix 6 give (360-20-10-6)/6 = 54.
            var tileDimensions = (width - (2 * baseMargin) - (interRowMargin * (matrix - 1)) - columnGutter) / matrix;

            var tokenValuesSpot = 0;

            // Must run before GetQuadrantColor is called for each tile.
            PinGrid.SetQuadrantColors(profile);

            for (var i = 0; i < matrix; i++)
            {
                var parentStackView = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = interRowMargin
                };

                for (int j = 0; j < matrix; j++)
                {
                    var value = SecureMode ? "" : _tokenValues[tokenValuesSpot];

                    var tile = new Label
                    {
                        Text = value,
                        TextColor = (Color)Application.Current.Resources["PINgridTileTextColor"],
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        WidthRequest = tileDimensions,
                        HeightRequest = tileDimensions,
                        FontSize = fontSize,
                        FontFamily = GetFontFamily()
                    };

                    if (!SecureMode)
                    {
                        tile.BackgroundColor = PinGrid.GetQuadrantColor(i, j, requestedPinGridMatrixSize); 

                    }

                    // Adds extra margin to the last tile before the middle column (index 2 of six,
                    // index 3 of eight), which sets the left and right halves apart.
                    tile.Margin = (requestedPinGridMatrixSize == PinGridMatrixSizes.Six && j == 2) ||
                                  (requestedPinGridMatrixSize == PinGridMatrixSizes.Eight && j == 3)
                        ? PinGrid.PinGridVerticalAdditionalMargin
                        : 0;

                    parentStackView.Children.Add(tile);

                    tokenValuesSpot++;
                }

                // Does the same for the row before the middle, setting the top and bottom halves
                // apart.
                parentStackView.Padding = (requestedPinGridMatrixSize == PinGridMatrixSizes.Six && i == 2) ||
                                          (requestedPinGridMatrixSize == PinGridMatrixSizes.Eight && i == 3)
                    ? PinGrid.PinGridHorizontalAdditionalMargin
                    : 0;

                newLayout.Add(parentStackView);

            }

            // Replaces the whole layout, which UpdateToken then edits in place.
            ChildElementCollection = newLayout;
        }

        /// <summary>
        /// Get base font size for the device
        /// </summary>
        protected virtual int GetFontSize(double width, PinGridMatrixSizes pinGridMatrixSizes)
        {
            // The thresholds are checked in ascending order, so a wider width overrides a narrower
            // one. For example, width 400 on a six grid gives 25. Any size other than Six starts
            // from 18.
            var fontSize = 22;

            if (pinGridMatrixSizes == PinGridMatrixSizes.Six)
            {
                if (width >= 375)
                {
                    fontSize = 25;
                }

                if (width >= 414)
                {
                    fontSize = 28;
                }
            }
            else
            {
                fontSize = 18;

                if (width >= 375)
                {
                    fontSize = 20;
                }

                if (width >= 414)
                {
                    fontSize = 22;
                }
            }

            return fontSize;
        }
    }
}
