using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Authenticator.ViewModels
{
    /// <summary>
    /// Base of the token view models. The token's views are ChildElementCollection; a timer moves
    /// Progress through each period and updates the token when a new period begins. While
    /// SecureMode is on the token is drawn blank, and it starts on until the app shows the tokens.
    /// </summary>
    public abstract class TokenViewModel : BaseViewModel
    {
        List<View> _childElementCollection = new List<View>();
        double _progress;
        bool _progressVisible;
        bool _secureMode = true;
        string _transactionText = string.Empty;
        bool _showTransaction;

        public List<View> ChildElementCollection
        {
            get
            {
                return _childElementCollection;
            }
            set
            {
                SetProperty(ref _childElementCollection, value);
            }
        }

        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                SetProperty(ref _progress, value);
            }
        }

        public bool ProgressVisible
        {
            get
            {
                return _progressVisible;
            }
            set
            {
                SetProperty(ref _progressVisible, value);
            }
        }

        public bool SecureMode
        {
            get
            {
                return _secureMode;
            }
            private set
            {
                SetProperty(ref _secureMode, value);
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

        public bool ShowTransaction
        {
            get
            {
                return _showTransaction;
            }
            set
            {
                SetProperty(ref _showTransaction, value);
            }
        }

        /// <summary>
        /// Computes the token's values from the current profile and time.
        /// </summary>
        public abstract void GetTokenValues();

        /// <summary>
        /// Puts new values into the views that DrawToken built.
        /// </summary>
        public abstract void UpdateToken();

        /// <summary>
        /// Builds the token's views with new values.
        /// </summary>
        public abstract void DrawToken();

        /// <summary>
        /// A change redraws the token: blank when on, with its values when off.
        /// </summary>
        public void SetSecure(bool value)
        {
            if (SecureMode == value)
                return;

            SecureMode = value;
            ProgressVisible = !value;
            DrawToken();
        }

        /// <summary>
        /// Starts the one timer of this token.
        /// </summary>
        protected void LoadTimer()
        {
            var period = GetPeriod();
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                Progress = GetPeriodProgress();
                var current = GetPeriod();
                if (current != period)
                {
                    period = current;
                    if (!SecureMode)
                        UpdateToken();
                }
                return true;
            });
        }

        public double GetDeviceWidth()
        {
            return App.DisplayScreenWidth;
        }

        public string GetFontFamily()
        {
            return Device.RuntimePlatform == Device.iOS ? "Menlo" : "monospace";
        }

        static long GetPeriod()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds() / Crypto.TimeStep;
        }

        static double GetPeriodProgress()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % (Crypto.TimeStep * 1000) / (Crypto.TimeStep * 1000.0);
        }
    }
}
