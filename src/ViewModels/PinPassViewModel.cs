using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

namespace Authenticator.ViewModels
{
    /// <summary>
    /// The PINpass token: a one-time code of the profile's code length, bound to the transaction
    /// text while one is verified.
    /// </summary>
    public class PinPassViewModel : TokenViewModel
    {
        private PinPass _pinPass;
        private string _oneTimeCode = string.Empty;

        public PinPassViewModel()
        {
            _pinPass = new PinPass();

            LoadTimer();
        }

        public string OneTimeCode
        {
            get
            {
                return _oneTimeCode;
            }
            set
            {
                SetProperty(ref _oneTimeCode, value);
            }
        }

        /// <summary>
        /// Computes the code. A new code is handed to the action bar while the PINpass view is in
        /// front, as a move of the carousel does.
        /// </summary>
        public override void GetTokenValues()
        {
            var profile = Factory.GetProfile();
            var crypto = Factory.GetCrypto();
            var seed = crypto.GetSeed(profile);

            ShowTransaction = !String.IsNullOrEmpty(TransactionText);
            if (ShowTransaction)
            {
                seed = crypto.GetTransactionSeed(seed, Encoding.UTF8.GetBytes(TransactionText.Trim()));
            }

            var code = _pinPass.GetTOTPToken(seed, _pinPass.GetMessage(Crypto.TimeStep), profile.PinPassRowSize);
            if (code == OneTimeCode)
            {
                return;
            }

            OneTimeCode = code;
            if (Factory.GetMainPageViewModel().IsPinPassPosition())
            {
                var actionBar = Factory.GetActionBarViewModel();
                actionBar.UnsetCopyText();
                actionBar.SetCopyText(code);
            }
        }

        public override void UpdateToken()
        {
            GetTokenValues();

            if (ChildElementCollection.Count > 0)
            {
                ((Label)ChildElementCollection[0]).Text = SecureMode ? "" : OneTimeCode;
            }
        }

        public override void DrawToken()
        {
            GetTokenValues();

            var width = Math.Min(GetDeviceWidth(), PinPass.PinPassMaxWidth) - 2 * PinPass.PinPassSidePadding;
            var code = new Label
            {
                Text = SecureMode ? "" : OneTimeCode,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                // Leaves room for eight digits at the widest code length.
                FontSize = Math.Max(width / 8, 12),
                FontFamily = GetFontFamily(),
                Padding = PinPass.PinPassPadding
            };
            code.SetDynamicResource(Label.TextColorProperty, "SettingsTextColor");

            ChildElementCollection = new List<View> { code };
        }
    }
}
