/*
 * Covers the two tokens on the main page, the PIN grid and the PINpass code, and the action bar
 * that copies the code or verifies a value against the tokens. Each test sets up a profile by
 * hand, waits for a fresh period where values are compared, and reads the tokens through the
 * Tokens helpers while time moves through phone.Run and RunUntil. Secure mode and sleep must blank
 * the tokens, and resume must bring them back. A new time step or a verified value must change
 * them. ProgressBarMarginAfterTurning lays a view out at two widths to read the progress bar
 * margin.
 */
using System;
using System.Linq;
using Authenticator.Models;
using Authenticator.Views;
using Xamarin.Forms;
using Xunit;

namespace Authenticator.Tests
{
    public class TokenTests
    {
        [Fact]
        public void PinGrid_HoldsEachDigitSizeTimesInQuadrantColoursAndIsBlankWhileSecure()
        {
            using var phone = new Phone();
            phone.SetUpByHand();

            // The default 6 x 6 grid has 36 tiles, and each digit from 0 to 5 must appear six
            // times.
            var tiles = Tokens.GridTiles();
            Assert.Equal(36, tiles.Count);
            Assert.All(Enumerable.Range(0, 6), digit => Assert.Equal(6, tiles.Count(tile => tile.Text == digit.ToString())));
            var resources = Application.Current.Resources;
            // Corners of the 6 x 6 grid are index 0 at top left, 5 at top right, 30 (5 * 6) at
            // bottom left and 35 at bottom right, each in its own quarter's theme colour.
            Assert.Equal(resources["QuarterOneColor"], tiles[0].BackgroundColor);
            Assert.Equal(resources["QuarterTwoColor"], tiles[5].BackgroundColor);
            Assert.Equal(resources["QuarterThreeColor"], tiles[30].BackgroundColor);
            Assert.Equal(resources["QuarterFourColor"], tiles[35].BackgroundColor);
            // After half a second of running, Progress must lie between 0 and 1 and the bar must
            // be visible.
            phone.Run(0.5);
            Assert.InRange(Factory.GetPinGridViewModel().Progress, 0, 1);
            Assert.True(Factory.GetPinGridViewModel().ProgressVisible);
            // After the wide and then narrow layout, the grid's margin is expected as 20, 10, 20,
            // 0; the PINpass view below expects a top of 20 instead.
            Assert.Equal(new Thickness(20, 10, 20, 0), ProgressBarMarginAfterTurning(new PinGridView()));

            // Secure mode must empty every tile's text and colour and the code, and hide the
            // progress bar.
            App.SetSecureMode(true);

            Assert.All(Tokens.GridTiles(), tile => Assert.Equal(("", Color.Default), (tile.Text, tile.BackgroundColor)));
            Assert.Equal("", Tokens.PinPassText());
            Assert.False(Factory.GetPinGridViewModel().ProgressVisible);
        }

        [Fact]
        public void PinPass_IsACodeOfTheProfileCodeLength()
        {
            using var phone = new Phone();
            phone.SetUpByHand("SEED777777");
            var settings = phone.OpenSettings();
            phone.Tap(settings, "Code Length");
            // Picking 7 goes back to Settings by itself.
            phone.Tap(phone.WaitFor<ProfileRowSizePage>(), "7");
            phone.WaitFor<SettingsPage>();
            phone.Back();
            Tokens.WaitForFreshPeriod(phone);

            var profile = Factory.GetProfile();
            var pinPass = new PinPass();
            // The expected code uses Crypto.GetSeed for the profile, the message for the current
            // time step and length 7.
            var expected = pinPass.GetTOTPToken(Factory.GetCrypto().GetSeed(profile), pinPass.GetMessage(Crypto.TimeStep), 7);
            Assert.Equal(7, profile.PinPassRowSize);
            Assert.Matches("^[0-9]{7}$", Tokens.PinPassText());
            Assert.Equal(expected, Tokens.PinPassText());
            Assert.Equal(new Thickness(20, 20, 20, 0), ProgressBarMarginAfterTurning(new PinPassView()));
        }

        /// <summary>
        /// Lays the token view out wide, as a tablet in landscape, then narrow, as in portrait.
        /// </summary>
        static Thickness ProgressBarMarginAfterTurning(View token)
        {
            // The view is laid out at 1000 x 600 and then at 360 x 600, and only the margin after
            // the second layout is returned.
            token.Layout(new Rectangle(0, 0, 1000, 600));
            token.Layout(new Rectangle(0, 0, 360, 600));
            return token.FindByName<ProgressBar>("ProgressBar").Margin;
        }

        [Fact]
        public void Copy_PutsThePinPassCodeOnTheClipboardAndEmptiesTheEntry()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            Tokens.WaitForFreshPeriod(phone);

            // After swiping to position 1, the entry is expected to hold the PINpass code and be
            // read-only.
            Tokens.Swipe(1);
            var code = Factory.GetPinPassViewModel().OneTimeCode;
            Assert.Equal((code, true), (Tokens.Entry.Text, Tokens.Entry.IsReadOnly));
            // Pressing the action must copy the code and then clear the entry.
            Tokens.PressAction(phone);

            Assert.Equal(code, phone.Platform.ClipboardText);
            Assert.Equal("", Tokens.Entry.Text);
        }

        [Fact]
        public void EmptyEntry_NeitherCopiesNorSigns()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            Tokens.WaitForFreshPeriod(phone);
            // A known clipboard value shows whether anything was copied.
            phone.Platform.CopyToClipboard("before");
            var grid = Tokens.GridValues();
            var code = Tokens.PinPassText();

            Assert.Equal("", Tokens.Entry.Text);
            // Action in copy mode, then toggle, then action in verify mode, all with an empty
            // entry, and none of them may copy, sign or change the tokens.
            Tokens.PressAction(phone);
            Tokens.PressToggle(phone);
            Tokens.PressAction(phone);

            Assert.Equal("before", phone.Platform.ClipboardText);
            Assert.False(Factory.GetActionBarViewModel().SigningActive);
            Assert.Equal(grid, Tokens.GridValues());
            Assert.Equal(code, Tokens.PinPassText());
        }

        [Fact]
        public void Verify_BindsBothTokensToTheValueAndClearRestoresThem()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            Tokens.WaitForFreshPeriod(phone);
            var grid = Tokens.GridValues();
            var code = Tokens.PinPassText();

            // Toggle must switch to transaction mode before any value is typed.
            Tokens.PressToggle(phone);
            Assert.True(Factory.GetActionBarViewModel().TransactionActive);
            Tokens.Entry.Text = "100 EUR";
            Tokens.PressAction(phone);

            // The grid after verifying must equal PinGrid.GetGridArray for this profile and value,
            // and both tokens must differ from their unbound values.
            var bound = new PinGrid().GetGridArray(Factory.GetProfile(), "100 EUR");
            Assert.Equal(bound, Tokens.GridValues());
            Assert.NotEqual(grid, Tokens.GridValues());
            Assert.NotEqual(code, Tokens.PinPassText());
            // The verifying label is the only label with formatted text in the first item, and the
            // frame around it must be visible.
            var verifying = Phone.Tree(Factory.GetMainPageViewModel().ItemCollection[0]).OfType<Label>().Single(label => label.FormattedText != null);
            Assert.Equal("Verifying 100 EUR", verifying.FormattedText.ToString());
            Assert.True(((Frame)verifying.Parent).IsVisible);
            Assert.True(Factory.GetPinPassViewModel().ShowTransaction);

            // A second action press must clear the verification and give back the tokens for the
            // current period.
            Tokens.PressAction(phone);

            Assert.Equal(grid, Tokens.GridValues());
            Assert.Equal(code, Tokens.PinPassText());
            Assert.False(Factory.GetPinGridViewModel().ShowTransaction);
            Tokens.PressToggle(phone);
            Assert.Equal("Copy", Factory.GetActionBarViewModel().ButtonText);

            // Signed, back in copy mode, then Transaction Verification turned off in Settings.
            Tokens.PressToggle(phone);
            Tokens.Entry.Text = "100 EUR";
            Tokens.PressAction(phone);
            Tokens.PressToggle(phone);
            var settings = phone.OpenSettings();
            // Turning Transaction Verification off must end signing and give back the unbound
            // tokens.
            phone.SwitchOf(settings, "Transaction Verification").IsToggled = false;
            phone.Back();

            Assert.False(Factory.GetActionBarViewModel().SigningActive);
            Assert.Equal(grid, Tokens.GridValues());
            Assert.Equal(code, Tokens.PinPassText());
            Assert.False(Factory.GetPinPassViewModel().ShowTransaction);
        }

        [Fact]
        public void NewPeriod_ChangesBothTokens()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            Tokens.WaitForFreshPeriod(phone);
            // The current period index is Unix seconds divided by Crypto.TimeStep.
            var period = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / Crypto.TimeStep;
            var grid = Tokens.GridValues();
            var code = Tokens.PinPassText();

            // The test waits at most one step plus two seconds for the index to change, then runs
            // half a second more before reading the new tokens.
            phone.RunUntil(() => DateTimeOffset.UtcNow.ToUnixTimeSeconds() / Crypto.TimeStep != period, Crypto.TimeStep + 2);
            phone.Run(0.5);

            Assert.NotEqual(grid, Tokens.GridValues());
            Assert.NotEqual(code, Tokens.PinPassText());
            Assert.Equal(Factory.GetPinPassViewModel().OneTimeCode, Tokens.PinPassText());
        }

        [Fact]
        public void SleepAndResume_BlankAndRedrawTheTokensAndLockAfterTheTimeout()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            Tokens.Swipe(1);

            phone.App.SendSleep();
            // The test waits until sleep has emptied the code, and the position 1 swiped to must
            // by then be saved in the settings.
            phone.RunUntil(() => Tokens.PinPassText() == "");

            Assert.Equal(1, Factory.GetDatabase().GetSettings().TokenPosition);
            Assert.All(Tokens.GridValues(), value => Assert.Equal("", value));
            Assert.Equal("", Tokens.PinPassText());

            phone.App.SendResume();
            // Resume is followed by OnPostResume and a Run before the tokens are expected back.
            App.OnPostResume();
            phone.Run();

            Assert.Equal(36, Tokens.GridValues().Count(value => value.Length == 1));
            Assert.Equal(Factory.GetPinPassViewModel().OneTimeCode, Tokens.PinPassText());

            var settings = phone.OpenSettings();
            phone.SwitchOf(settings, "Fingerprint").IsToggled = true;
            phone.Run();
            phone.App.SendSleep();
            phone.RunUntil(() => Tokens.PinPassText() == "");
            // LastSleepTime is moved one second past SleepTimeout, so with the lock turned on the
            // resume must ask for unlocking.
            App.LastSleepTime = DateTime.Now - App.SleepTimeout - TimeSpan.FromSeconds(1);
            phone.App.SendResume();
            App.OnPostResume();
            phone.WaitFor<MainPage>();

            Assert.Contains("Unlock your phone to continue.", phone.Output);
            Assert.True(App.InMainPage);
            Assert.Equal(Factory.GetPinPassViewModel().OneTimeCode, Tokens.PinPassText());
        }
    }
}
