/*
 * Drives an action bar that has one text entry and one button, working in either a copy mode for a
 * one-time code or a transaction mode that verifies a typed value. ConfigureFromSettings decides
 * which modes the settings allow. ToggleFunction flips the mode, and SetToggleValues then rewrites
 * the entry, button and icon for it. A button press goes through AssessAndCall to CopyData,
 * SignTransaction or ClearTransaction. Signing and clearing push the transaction text into the pin
 * grid and pin pass view models from Factory and have them recompute their tokens. ButtonChanged
 * reports the button's enabled state each time it may have changed, including when the entry goes
 * between empty and non-empty.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Authenticator.Interfaces;
using Authenticator.Models;
using Xamarin.Forms;

namespace Authenticator.ViewModels
{
    public class ActionBarViewModel : BaseViewModel
    {
        /// <summary>
        /// True while the bar is in transaction mode, false in copy mode.
        /// </summary>
        bool _transactionActive = false;
        /// <summary>
        /// True once a transaction value has been applied to the tokens; only SignTransaction sets
        /// it and only ClearTransaction resets it.
        /// </summary>
        bool _signingActive = false;
        bool _transactionEnabled = true;
        bool _copyEnabled = true;
        bool _showControls = true;
        bool _canToggleFunctions = false;
        string _functionToggleAutomationName = string.Empty;
        string _entryText = string.Empty;
        string _entryPlaceholder = string.Empty;
        ImageSource _activeImageSource;
        Keyboard _entryKeyboard = Keyboard.Default;
        bool _entryReadOnly = false;
        Color _entryTextColor = Color.Black;
        Color _entryBackgroundColor = Color.White;
        /// <summary>
        /// Holds the value last applied to the tokens, so SetToggleValues can show it again when
        /// switching back to transaction mode.
        /// </summary>
        string _transactionText = string.Empty;
        /// <summary>
        /// Keeps the copy-mode entry text while the entry shows transaction text.
        /// </summary>
        string _copyText = string.Empty;
        string _buttonText = string.Empty;
        bool _buttonEnabled = false;

        public delegate void ButtonChangedHandler(object sender, ButtonChangedEventArgs e);
        public event ButtonChangedHandler ButtonChanged;

        public ICommand EntryCommand { get; private set; }
        public ICommand ToggleFunctionCommand { get; private set; }

        public ActionBarViewModel()
        {
            // The single entry button runs AssessAndCall, which picks the action from the current
            // mode flags.
            EntryCommand = new Command(AssessAndCall);
            ToggleFunctionCommand = new Command(ToggleFunction);

            // Setting this here runs the setter, which reads the entry colours from
            // Application.Current.Resources, so the application resources must be loaded before
            // this view model is built.
            EntryReadOnly = false;
        }

        public bool TransactionActive 
        { 
            get 
            {
                return _transactionActive;
            }
            set 
            {
                SetProperty(ref _transactionActive, value);
            }
        }

        public bool SigningActive
        {
            get
            {
                return _signingActive;
            }
            set
            {
                SetProperty(ref _signingActive, value);
            }
        }

        public bool TransactionEnabled
        {
            get
            {
                return _transactionEnabled;
            }
            set
            {
                SetProperty(ref _transactionEnabled, value);
            }
        }

        public bool CopyEnabled
        {
            get
            {
                return _copyEnabled;
            }
            set
            {
                SetProperty(ref _copyEnabled, value);
            }
        }

        public bool ShowControls
        {
            get
            {
                return _showControls;
            }
            set
            {
                SetProperty(ref _showControls, value);
            }
        }

        public bool CanToggleFunctions
        {
            get
            {
                return _canToggleFunctions;
            }
            set
            {
                SetProperty(ref _canToggleFunctions, value);
            }
        }

        public string FunctionToggleAutomationName
        {
            get
            {
                return _functionToggleAutomationName;
            }
            set
            {
                SetProperty(ref _functionToggleAutomationName, value);
            }
        }

        public ImageSource ActiveImageSource
        {
            get
            {
                return _activeImageSource;
            }
            set
            {
                SetProperty(ref _activeImageSource, value);
            }
        }

        public string TransactionText
        {
            get
            {
                return _transactionText;
            }
            set
            {
                SetProperty(ref _transactionText, value);
            }
        }

        public string CopyText
        {
            get
            {
                return _copyText;
            }
            set
            {
                SetProperty(ref _copyText, value);
            }
        }

        public string EntryText
        {
            get
            {
                return _entryText;
            }
            set
            {
                if(value != _entryText)
                {
                    // Raised before the new value is stored, so ButtonChanged handlers still read
                    // the old EntryText.
                    TextChanged(_entryText, value);
                    SetProperty(ref _entryText, value);
                }
            }
        }

        public string EntryPlaceholder
        {
            get
            {
                return _entryPlaceholder;
            }
            set
            {
                SetProperty(ref _entryPlaceholder, value);
            }
        }

        public bool EntryReadOnly
        {
            get
            {
                return _entryReadOnly;
            }
            set
            {
                // Both colours are updated before the flag is stored; a missing resource key makes
                // the Color cast throw.
                EntryTextColor = (Color)Application.Current.Resources[value
                    ? "EntryDisabledTextColor" : "EntryTextColor"];
                EntryBackgroundColor = (Color)Application.Current.Resources[value
                    ? "EntryDisabledBackgroundColor" : "EntryBackgroundColor"];
                SetProperty(ref _entryReadOnly, value);
            }
        }

        public Keyboard EntryKeyboard
        {
            get
            {
                return _entryKeyboard;
            }
            set
            {
                SetProperty(ref _entryKeyboard, value);
            }
        }

        public Color EntryTextColor
        {
            get
            {
                return _entryTextColor;
            }
            set
            {
                SetProperty(ref _entryTextColor, value);
            }
        }

        public Color EntryBackgroundColor
        {
            get
            {
                return _entryBackgroundColor;
            }
            set
            {
                SetProperty(ref _entryBackgroundColor, value);
            }
        }

        public string ButtonText
        {
            get
            {
                return _buttonText;
            }
            set
            {
                SetProperty(ref _buttonText, value);
            }
        }

        public bool ButtonEnabled
        {
            get
            {
                return _buttonEnabled;
            }
            set
            {
                SetProperty(ref _buttonEnabled, value);
            }
        }

        /// <summary>
        /// Transaction mode clears an applied value or signs a new one; copy mode copies the entry.
        /// </summary>
        public void AssessAndCall()
        {
            if(TransactionActive)
            {
                if(SigningActive)
                {
                    ClearTransaction();
                }
                else
                {
                    SignTransaction();
                }
            }
            else
            {
                CopyData();
            }
        }

        public void ConfigureFromSettings(Settings settings)
        {
            // ShowKeyboard controls whether copy mode is available.
            CopyEnabled = settings.ShowKeyboard;
            TransactionEnabled = settings.ShowTransactionSigning;

            // Toggling is offered only when both modes exist, and the bar is hidden when neither
            // does. For example, with copy off and signing on, toggling is off and the bar stays
            // visible.
            CanToggleFunctions = CopyEnabled && TransactionEnabled;
            ShowControls = CopyEnabled || TransactionEnabled;

            // With signing turned off nothing could clear a signed value later, so it is cleared
            // now and the tokens go back to their plain values.
            if (SigningActive && !TransactionEnabled)
            {
                ClearTransaction();
            }

            // Transaction mode is kept if it is still allowed, so an active transaction survives a
            // settings change.
            if(TransactionActive && TransactionEnabled)
            {
                return;
            }

            // Transaction mode is forced only when it is the sole mode available; every other case
            // falls back to copy mode. Only the flag changes here, and the entry and button are
            // updated by SetToggleValues.
            if (!CopyEnabled && TransactionEnabled)
            {
                TransactionActive = true;
            }
            else
            {
                TransactionActive = false;
            }
        }

        public void SetToggleValues()
        {
            if (TransactionActive)
            {
                // Saves the copy-mode text before the entry is overwritten with the transaction
                // text.
                CopyText = EntryText;
                EntryText = TransactionText;
                EntryReadOnly = SigningActive;
                EntryPlaceholder = SigningActive ? "" : "Transaction value";
                ButtonText = SigningActive ? "Clear" : "Verify";
                EntryKeyboard = Keyboard.Default;
                // The icon and automation name describe the mode the toggle would switch to, not
                // the current one.
                ActiveImageSource = ImageSource.FromFile("copyicon.png");
                FunctionToggleAutomationName = "Toggle One Time Code Copy";
                // The button stays enabled while a value is signed, so Clear can be pressed, or
                // when there is text to verify.
                ButtonChanged?.Invoke(this, new ButtonChangedEventArgs(SigningActive || EntryText != ""));
            }
            else
            {
                var mainVm = Factory.GetMainPageViewModel();
                var pinPass = Factory.GetPinPassViewModel();
                // When the carousel shows the pin pass, its one-time code is shown read-only;
                // otherwise the stashed copy text returns.
                EntryText = mainVm.IsPinPassPosition() ? pinPass.OneTimeCode : CopyText;
                EntryReadOnly = mainVm.IsPinPassPosition();
                EntryPlaceholder = "One time code";
                ButtonText = "Copy";
                EntryKeyboard = Keyboard.Numeric;
                ActiveImageSource = ImageSource.FromFile("signicon.png");
                FunctionToggleAutomationName = "Toggle Transaction Verification";
                ButtonChanged?.Invoke(this, new ButtonChangedEventArgs(!string.IsNullOrEmpty(EntryText)));
            }
        }

        public void SetCopyText(string text)
        {
            // Fills only when nothing is stored or typed, so user input and an existing code are
            // never overwritten.
            if (string.IsNullOrEmpty(CopyText) && string.IsNullOrEmpty(EntryText))
            {
                CopyText = text;
                // ButtonText "Copy" is the check for copy mode; in transaction mode only the stash
                // is updated.
                if (ButtonText == "Copy")
                {
                    EntryText = text;
                    EntryReadOnly = true;
                }
            }
        }

        public void UnsetCopyText()
        {
            CopyText = "";

            // In copy mode the entry is cleared and made editable again; in transaction mode the
            // entry is left alone.
            if (ButtonText == "Copy")
            {
                EntryReadOnly = false;
                EntryText = "";
            }
        }

        void SignTransaction()
        {
            // Nothing is signed for an empty entry.
            if(string.IsNullOrEmpty(EntryText))
            {
                return;
            }

            var pinGrid = Factory.GetPinGridViewModel();
            var pinPass = Factory.GetPinPassViewModel();
            // Both token view models get the same text before recomputing, so both show tokens
            // derived from it.
            pinGrid.TransactionText = EntryText;
            pinGrid.UpdateToken();
            pinPass.TransactionText = EntryText;
            pinPass.UpdateToken();
            TransactionText = EntryText;
            EntryPlaceholder = "";
            EntryReadOnly = true;
            ButtonText = "Clear";
            // The stashed one-time code is dropped once the tokens are signed.
            CopyText = "";
            // SigningActive is set last, after the entry and button already show the signed state.
            SigningActive = true;
            ButtonChanged?.Invoke(this, new ButtonChangedEventArgs(true));
        }

        void ClearTransaction()
        {
            var pinGrid = Factory.GetPinGridViewModel();
            var pinPass = Factory.GetPinPassViewModel();
            // Empty transaction text returns both token view models to their plain codes.
            pinGrid.TransactionText = "";
            pinGrid.UpdateToken();
            pinPass.TransactionText = "";
            pinPass.UpdateToken();
            EntryPlaceholder = "Transaction value";
            EntryReadOnly = false;
            EntryText = "";
            ButtonText = "Verify";
            TransactionText = "";
            SigningActive = false;
            // The button is disabled because the entry has just been emptied.
            ButtonChanged?.Invoke(this, new ButtonChangedEventArgs(false));
        }

        void ToggleFunction()
        {
            // Flipping the flag alone changes nothing visible; SetToggleValues must follow it.
            TransactionActive = !TransactionActive;
            SetToggleValues();
        }

        void TextChanged(string oldValue, string newValue)
        {
            var oldHasText = !string.IsNullOrEmpty(oldValue);
            var newHasText = !string.IsNullOrEmpty(newValue);

            // An event is raised only when the text crosses between empty and non-empty, and null
            // counts as empty. For example, "" to "1" raises true, and "1" to "12" raises nothing.
            if((oldHasText && !newHasText) || (!oldHasText && newHasText))
            {
                ButtonChanged?.Invoke(this, new ButtonChangedEventArgs(newHasText));
            }
        }

        /// <summary>
        /// A blank entry is ignored. A successful copy empties the entry. A false result or a
        /// thrown exception shows the same alert.
        /// </summary>
        async void CopyData()
        {
            if(string.IsNullOrEmpty(EntryText))
            {
                return;
            }

            try
            {
                if (DependencyService.Get<IPlatformService>().CopyToClipboard(EntryText))
                {
                    EntryText = string.Empty;
                    return;
                }

                await Application.Current.MainPage.DisplayAlert("Error",
                    "There was a problem copying your data to the clipboard.", "Ok");
            }
            catch
            {
                await Application.Current.MainPage.DisplayAlert("Error",
                    "There was a problem copying your data to the clipboard.", "Ok"); 
            }
        }
    }

    /// <summary>
    /// Carries whether the action bar's button should be enabled.
    /// </summary>
    public class ButtonChangedEventArgs : EventArgs
    {
        public bool Enabled { get; set; }

        public ButtonChangedEventArgs(bool enabled)
        {
            Enabled = enabled;
        }
    }
}
