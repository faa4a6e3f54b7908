/*
 * Exposes the fixed title, action label, button width and action command for a navigation title
 * bar. Every value is set in the constructor and none can change afterwards.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Authenticator.ViewModels
{
    public class NavigationTitleViewModel : BaseViewModel
    {
        string _actionName;
        Action<object, EventArgs> _action;
        ICommand _actionCommand;
        int _buttonWidth;

        public NavigationTitleViewModel(string title, string actionName, Action<object, EventArgs> action, int buttonWidth)
        {
            Title = title;
            _actionName = actionName;
            _action = action;
            // The command hands the action this view model as the sender and the command parameter
            // as the event arguments.
            _actionCommand = new Command<EventArgs>((e) => {
                action(this, e);
            });
            _buttonWidth = buttonWidth;
        }

        public string ActionName
        {
            get
            {
                return _actionName;
            }
        }

        public ICommand ActionCommand
        {
            get
            {
                return _actionCommand;
            }
        }

        public int ButtonWidthRequest
        {
            get
            {
                return _buttonWidth;
            }
        }
    }
}
