/*
 * Adds an attached "Command" property that lets XAML attach an ICommand to any view. Tap reads
 * that command from the given view and executes it with a TapLongTapCommandArgs holding the sender
 * and whether the tap was long.
 */
using Microsoft.Maui.Controls;
using System.ComponentModel;
using System.Windows.Input;

namespace Lorvevo.GestureRecognizers
{
    public class TapAndLongTapRecognizer : Element, IGestureRecognizer, INotifyPropertyChanged
    {
        public void Tap(BindableObject view, object sender, bool longTap)
        {
            // The view must have a Command attached; the property's default is null, and Execute
            // is called on the result without a check.
            GetCommand(view).Execute(new TapLongTapCommandArgs(sender, longTap));
        }

        #region etc binding magic
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TapAndLongTapRecognizer), null);

        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(CommandProperty);
        }
        #endregion
    }
}
