/*
 * Holds the main page state: a carousel of token views chosen by the profile, the header logo or
 * profile name, and the flags that hide the carousel while the keyboard is open. LoadCarouselItems
 * rebuilds all of this from Factory's profile and settings and selects the saved token position.
 * Setting CurrentItem runs ChangeCurrentItem, which resets the action bar's copy text and, on the
 * pin pass, gives it the current one-time code. GetItemPosition, IsPinGridPosition and
 * IsPinPassPosition map the shown carousel item to a token type for this class and the action bar.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Authenticator.Models;
using Authenticator.Views;
using Xamarin.Forms;

namespace Authenticator.ViewModels
{
    public class MainPageViewModel : BaseViewModel
    {
        View _currentItem;
        bool _carouselActive;
        bool _indicatorActive;
        int _indicatorHeight;
        bool _biometricsActive = false;
        bool _addProfileActive = false;
        bool _keyboardActive = false;
        ObservableCollection<View> _itemCollection = new ObservableCollection<View>();
        ImageSource _imageSource;
        string _imageDescription;
        bool _isLogoVisible;
        bool _isProfileNameVisible;
        string _profileName;

        public MainPageViewModel()
        {
            // 30 is the indicator height that SetKeyboardActive restores when the keyboard closes.
            _indicatorHeight = 30;
            _indicatorActive = true;
            _isLogoVisible = true;
        }

        public ObservableCollection<View> ItemCollection
        {
            get
            {
                return _itemCollection;
            }
            set
            {
                SetProperty(ref _itemCollection, value);
            }
        }

        public View CurrentItem
        {
            get
            {
                return _currentItem;
            }
            set
            {
                // The change hook runs only for a new item, and only after the value is stored, so
                // the position checks in ChangeCurrentItem see the new item.
                if (value != _currentItem)
                {
                    SetProperty(ref _currentItem, value);
                    ChangeCurrentItem();
                }
            }
        }

        public ImageSource LogoImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                SetProperty(ref _imageSource, value);
            }
        }

        public string LogoImageDescription
        {
            get
            {
                return _imageDescription;
            }
            set
            {
                SetProperty(ref _imageDescription, value);
            }
        }

        public bool IsLogoVisible
        {
            get
            {
                return _isLogoVisible;
            }
            set
            {
                SetProperty(ref _isLogoVisible, value);
            }
        }

        public bool IsProfileNameVisible
        {
            get
            {
                return _isProfileNameVisible;
            }
            set
            {
                SetProperty(ref _isProfileNameVisible, value);
            }
        }

        public string ProfileName
        {
            get
            {
                return _profileName;
            }
            set
            {
                SetProperty(ref _profileName, value);
            }
        }

        public bool CarouselActive
        {
            get
            {
                return _carouselActive;
            }
            set
            {
                SetProperty(ref _carouselActive, value);
            }
        }

        public bool IndicatorActive
        {
            get
            {
                return _indicatorActive;
            }
            set
            {
                SetProperty(ref _indicatorActive, value);
            }
        }

        public int IndicatorHeight
        {
            get
            {
                return _indicatorHeight;
            }
            set
            {
                SetProperty(ref _indicatorHeight, value);
            }
        }

        public bool BiometricsActive
        {
            get
            {
                return _biometricsActive;
            }
            set
            {
                SetProperty(ref _biometricsActive, value);
            }
        }

        public bool AddProfileActive
        {
            get
            {
                return _addProfileActive;
            }
            set
            {
                SetProperty(ref _addProfileActive, value);
            }
        }

        public bool KeyboardActive
        {
            get
            {
                return _keyboardActive;
            }
            set
            {
                SetProperty(ref _keyboardActive, value);
            }
        }

        /// <summary>
        /// An open keyboard hides the carousel and collapses the indicator to zero height; closing
        /// it restores both.
        /// </summary>
        public void SetKeyboardActive(bool value)
        {
            KeyboardActive = value;
            CarouselActive = !value;
            IndicatorActive = !value;
            IndicatorHeight = value ? 0 : 30;
        }

        public void LoadCarouselItems()
        {
            Profile profile = Factory.GetProfile();
            Settings settings = Factory.GetSettings();

            var tempCollection = new ObservableCollection<View>();

            // Without a custom logo, the default profile shows the bundled logo and other profiles
            // show their name instead.
            if (profile.CustomLogoImage == null)
            {
                if (profile.IsDefaultProfile())
                {
                    IsLogoVisible = true;
                    IsProfileNameVisible = false;
                    LogoImageSource = ImageSource.FromFile("logowhite.png");
                    LogoImageDescription = "Fenrirex";
                }
                else
                {
                    IsLogoVisible = false;
                    IsProfileNameVisible = true;
                    ProfileName = profile.Name;
                }
            }
            else
            {
                // The custom logo is stored as Base64 and decoded once. Invalid text throws
                // FormatException here. The stream factory creates a new MemoryStream over the
                // same bytes each time it is called.
                var imageAsBytes = Convert.FromBase64String(profile.CustomLogoImage);
                IsLogoVisible = true;
                IsProfileNameVisible = false;
                LogoImageSource = ImageSource.FromStream(() => {
                    return new MemoryStream(imageAsBytes);
                });
                LogoImageDescription = profile.CustomLogoDescription;
            }

            // Empties the old collection in place before the new one replaces it through
            // ItemCollection.
            _itemCollection.Clear();

            if (profile.ShowPinGrid)
            {
                // The pin grid is always added before the pin pass; GetItemPosition relies on this
                // order.
                tempCollection.Add(new PinGridView());
            }

            if (profile.ShowPinPass)
            {
                tempCollection.Add(new PinPassView());
            }

            // Runs after the views are created and draws only the token view models that Factory
            // reports as existing.
            DrawTokens();

            int index = settings.TokenPosition;
            // A saved position beyond the shown items falls back to the first. For example,
            // TokenPosition 1 with only the pin grid shown gives index 0.
            if (index >= tempCollection.Count)
            {
                index = 0;
            }

            CarouselActive = true;
            // The collection is assigned before CurrentItem so the selected view is already in it.
            // With no views shown, CurrentItem keeps its previous value.
            ItemCollection = tempCollection;
            if(tempCollection.Count > 0)
            {
                CurrentItem = tempCollection[index];
            }
        }

        public void DrawTokens()
        {
            if (Factory.HasPinGridViewModel())
            {
                Factory.GetPinGridViewModel().DrawToken();
            }

            if (Factory.HasPinPassViewModel())
            {
                Factory.GetPinPassViewModel().DrawToken();
            }
        }

        public int GetItemPosition()
        {
            // With fewer than two views there is only position 0.
            if (ItemCollection.Count < 2)
            {
                return 0;
            }

            // Any item that is not the pin grid counts as position 1, the pin pass.
            return CurrentItem is PinGridView ? 0 : 1;
        }

        public bool IsPinGridPosition()
        {
            Profile profile = Factory.GetProfile();
            var itemPosition = GetItemPosition();

            // With both views shown the position decides; with only the grid shown it is always
            // the grid.
            if (profile.ShowPinGrid && profile.ShowPinPass)
            {
                return itemPosition == 0;
            }

            if (profile.ShowPinGrid)
            {
                return true;
            }

            return false;
        }

        public bool IsPinPassPosition()
        {
            Profile profile = Factory.GetProfile();
            var itemPosition = GetItemPosition();

            // With both views shown the position decides; with only the pin pass shown it is
            // always the pin pass.
            if (profile.ShowPinGrid && profile.ShowPinPass)
            {
                return itemPosition == 1;
            }

            if (profile.ShowPinPass)
            {
                return true;
            }

            return false;
        }

        void ChangeCurrentItem()
        {
            var actionBar = Factory.GetActionBarViewModel();

            // Cleared first so the empty checks in SetCopyText can pass. In transaction mode the
            // entry keeps its text, so the code is only stashed there.
            actionBar.UnsetCopyText();

            if (IsPinPassPosition())
            {
                var pinPassVm = Factory.GetPinPassViewModel();
                actionBar.SetCopyText(pinPassVm.OneTimeCode);
            }
        }
    }
}
