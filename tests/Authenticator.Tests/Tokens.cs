using System;
using System.Collections.Generic;
using System.Linq;
using Authenticator.Views;
using Xamarin.Forms;

namespace Authenticator.Tests
{
    /// <summary>
    /// What the token views and the action bar show, and what a finger does to them.
    /// </summary>
    public static class Tokens
    {
        public static List<Label> GridTiles()
        {
            return Factory.GetPinGridViewModel().ChildElementCollection.SelectMany(row => ((StackLayout)row).Children).Cast<Label>().ToList();
        }

        public static string[] GridValues() => GridTiles().Select(tile => tile.Text).ToArray();

        public static string PinPassText() => ((Label)Factory.GetPinPassViewModel().ChildElementCollection[0]).Text;

        public static ActionBarView ActionBar => Factory.GetMainPage().FindByName<ActionBarView>("ActionBar");

        public static Entry Entry => ActionBar.FindByName<Entry>("BottomBarEntryControl");

        public static void PressAction(Phone phone)
        {
            ((IButtonController)ActionBar.FindByName<Button>("ActionButtonControl")).SendClicked();
            phone.Run(0.1);
        }

        public static void PressToggle(Phone phone)
        {
            ((IButtonController)ActionBar.FindByName<ImageButton>("FunctionToggleControl")).SendClicked();
            phone.Run(0.1);
        }

        /// <summary>
        /// Swipes the carousel to the token view at the position.
        /// </summary>
        public static void Swipe(int position)
        {
            var carousel = Factory.GetMainPage().FindByName<CarouselView>("CarouselViewControl");
            carousel.CurrentItem = Factory.GetMainPageViewModel().ItemCollection[position];
        }

        /// <summary>
        /// Waits, where the period is about to end or has just begun, until the tokens show the new
        /// period's values, which then stay the same for a few seconds.
        /// </summary>
        public static void WaitForFreshPeriod(Phone phone)
        {
            double secondsIntoPeriod() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % (Crypto.TimeStep * 1000) / 1000.0;
            if (secondsIntoPeriod() is < 1 or > Crypto.TimeStep - 5)
                phone.RunUntil(() => secondsIntoPeriod() is > 1 and < 5);
        }
    }
}
