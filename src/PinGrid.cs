/*
 * Builds the digits of a square PIN grid and picks each cell's colour by which quarter of the grid
 * it falls in. GetGridArray derives a code string from the profile's seed, the current message and
 * optional transaction text. GenerateCAP then spreads it so that each symbol 0 to n-1 fills n of
 * the n×n cells, and the cells are returned row by row. The colours live in a static array shared
 * by all callers, so SetQuadrantColors must run before GetQuadrantColor, or the lookup indexes a
 * null array.
 */
using Authenticator.Models;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

namespace Authenticator
{
    public class PinGrid
    {
        public static Thickness PinGridVerticalAdditionalMargin = new Thickness
        {
            Left = 0,
            Top = 0,
            Right = 3,
            Bottom = 0
        };

        public static Thickness PinGridHorizontalAdditionalMargin = new Thickness
        {
            Left = 0,
            Top = 0,
            Right = 0,
            Bottom = 3
        };

        public static double PinGridLeftRightMargin = 20;
        public static double PinGridPadding = 2;
        public static double PinGridGutter = 5;
        public static double PinGridMaxWidth = 414;

        private static Color[] _quadrantColors;

        /// <summary>
        /// One and Two share x &lt; bound, and Three and Four share x &gt;= bound; in each pair the
        /// lower y comes first. An unlisted enum value matches no cell.
        /// </summary>
        public static bool IsQuadrant(int x, int y, int bound, PinGridQuadrants quadrant)
        {
            switch (quadrant)
            {
                case PinGridQuadrants.One:
                    return x < bound && y < bound;
                case PinGridQuadrants.Two:
                    return x < bound && !(y < bound);
                case PinGridQuadrants.Three:
                    return x >= bound && y < bound;
                case PinGridQuadrants.Four:
                    return x >= bound && !(y < bound);
                default:
                    return false;
            }
        }

        public static void SetQuadrantColors(Profile profile)
        {
            // The theme colours are loaded first, so any failure below still leaves a full set.
            _quadrantColors = new Color[4] {
                (Color)Application.Current.Resources["QuarterOneColor"],
                (Color)Application.Current.Resources["QuarterTwoColor"],
                (Color)Application.Current.Resources["QuarterThreeColor"],
                (Color)Application.Current.Resources["QuarterFourColor"]
            };

            // CustomColors holds comma-separated hex values without '#'. The array is replaced
            // only after all four are built, so too few entries or any exception keeps the
            // defaults; entries past the fourth are ignored.
            try
            {
                if (!String.IsNullOrEmpty(profile.CustomColors))
                {
                    string[] colors = profile.CustomColors.Split(',');
                    _quadrantColors = new Color[4]
                    {
                        Color.FromHex("#" + colors[0]),
                        Color.FromHex("#" + colors[1]),
                        Color.FromHex("#" + colors[2]),
                        Color.FromHex("#" + colors[3])
                    };
                }
            }
            catch
            {//Use the default values
            }
        }

        public static Color GetQuadrantColor(int x, int y, PinGridMatrixSizes matrixSize)
        {
            // Any size other than Six is split at 4. Example: on a 6×6 grid, cell x = 2, y = 4 has
            // x below 3 but y not, so it is quadrant Two and gets colour index 1.
            int sizeDividedByTwo = matrixSize == PinGridMatrixSizes.Six ? 3 : 4;

            if (IsQuadrant(x, y, sizeDividedByTwo, PinGridQuadrants.One))
                return _quadrantColors[0];
            else if (IsQuadrant(x, y, sizeDividedByTwo, PinGridQuadrants.Two))
                return _quadrantColors[1];
            else if (IsQuadrant(x, y, sizeDividedByTwo, PinGridQuadrants.Three))
                return _quadrantColors[2];
            else return _quadrantColors[3];
        }

        public string[] GetGridArray(Profile profile, String transactionText)
        {
            int x = profile.PinGridMatrixSize;
            Crypto crypto = Factory.GetCrypto();
            Byte[] byteMessage = crypto.GetMessage();
            Byte[] byteSeed = crypto.GetSeed(profile);
            String s;

            // Trimmed, UTF-8 encoded transaction text is mixed into the seed, so the grid also
            // depends on that text.
            if (!String.IsNullOrEmpty(transactionText))
            {
                String transaction = transactionText.Trim();
                byteSeed = crypto.GetTransactionSeed(byteSeed, System.Text.Encoding.UTF8.GetBytes(transaction));
            }

            String codeString = crypto.GenerateCodeString(byteMessage, byteSeed);
            String capString = GenerateCAP(x, codeString);
            int placement = 0;

            List<String> retVal = new List<string>();

            // Cell (row, col) takes character row*x + col of capString, which GenerateCAP makes
            // exactly x*x long.
            for (int row = 0; row < x; row++)
            {
                for (int col = 0; col < x; col++)
                {
                    if (capString.Length > 0)
                    {
                        s = capString.Substring(placement, 1);
                    }
                    else
                    {
                        s = "";
                    }
                    placement++;
                    retVal.Add(s);
                }
            }
            return retVal.ToArray();

        }

        public static String GenerateCAP(int matrixSize, String codeString)
        {
            // Each symbol must end up in exactly matrixSize of the matrixMax cells.
            int matrixMax = matrixSize * matrixSize;
            int arrMin = matrixSize;
            int i = 0;
            // Each missing symbol is appended so that it occurs at least once. This lets every
            // pass of the while loop raise some count that is still below arrMin.
            for (; i < matrixSize; i++)
            {
                if (!codeString.Contains(i.ToString()))
                {
                    codeString = codeString + i.ToString();
                }
            }
            int counter = 0;
            int count = 0;
            int[] arrPopulatedValues = new int[matrixSize];
            String[] cellValues = new String[matrixMax];
            // Cells fill in strided passes: positions 0, stride, 2*stride and so on, then the same
            // run shifted one to the right.
            int stride = matrixSize / 2;
            String cap = "";
            i = 0;
            int indexOffset;
            while (counter < matrixMax)
            {
                foreach (char c in codeString)
                {
                    // c - 48 gives a digit character's value. Larger values and symbols already
                    // used arrMin times are skipped, and codeString is reread until every cell is
                    // filled.
                    if ((c - 48 < matrixSize) && ((arrPopulatedValues[c - 48]) < arrMin))
                    {
                        if (!MinimumValuesHit(arrPopulatedValues, arrMin))
                        {
                            indexOffset = c - 48;
                            (arrPopulatedValues[indexOffset])++;
                            // Example for size 6, with stride 3 and 36 cells: 0, 3, …, 33, then 1,
                            // 4, …, 34, then 2, 5, …, 35.
                            if (i * stride >= matrixMax)
                            {
                                count++;
                                i = 0;
                            }
                            cellValues[i * stride + count] = c.ToString();
                            i++;
                            counter++;
                        }
                        else
                        {
                            // Every symbol has its full count, so this ends the while loop.
                            counter = matrixMax;
                        }
                    }
                }
            }
            i = 0;
            for (; i < cellValues.Length; i++)
            {
                cap += cellValues[i];
            }
            return cap.Substring(0, matrixMax);
        }

        /// <summary>
        /// Returns true only when every entry has reached the count; an empty array counts as done.
        /// </summary>
        private static bool MinimumValuesHit(int[] arrPopulatedValues, int minAndMaxSymbolCount)
        {
            for (int i = 0; i < arrPopulatedValues.Length; i++)
            {
                if (arrPopulatedValues[i] < minAndMaxSymbolCount)
                    return false;
            }
            return true;
        }
    }
}
