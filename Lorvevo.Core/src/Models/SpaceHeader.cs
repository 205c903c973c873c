/*
 * Backs a collapsible section header whose two commands toggle the collapsed state and forward
 * taps to callbacks supplied by the owner.
 */
using Microsoft.Maui.Controls;

namespace Lorvevo.Models
{
    public class SpaceHeader : BindableBase
    {
        private System.Action _collapsedCallback;
        private System.Action _sortCallback;

        public Command CollapseCommand { get; private set; }

        public Command SortCommand { get; private set; }

        public string Title { get; set; }

        private bool _isCollapsed;
        public bool IsCollapsed
        {
            get => _isCollapsed;
            set => SetProperty(ref _isCollapsed, value);
        }

        public SpaceHeader(string title, bool isCollapsed, System.Action collapsedCallback, System.Action sortCallback)
        {
            Title = title;
            CollapseCommand = new Command(OnCollapse);
            SortCommand = new Command(OnSort);
            // Sets the field directly rather than through SetProperty, so the initial state does
            // not go through the change path of IsCollapsed.
            _isCollapsed = isCollapsed;
            _collapsedCallback = collapsedCallback;
            _sortCallback = sortCallback;
        }

        /// <summary>
        /// Toggles first, so the callback already sees the new IsCollapsed value; a null callback
        /// is skipped.
        /// </summary>
        private void OnCollapse()
        {
            IsCollapsed = !IsCollapsed;
            _collapsedCallback?.Invoke();
        }

        private void OnSort()
        {
            _sortCallback?.Invoke();
        }
    }
}
