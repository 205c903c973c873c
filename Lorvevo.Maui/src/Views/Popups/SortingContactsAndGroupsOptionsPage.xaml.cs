/*
 * Popup page loaded from its XAML that exposes one two-way bindable flag, GroupsAllowed, backed by
 * GroupsAllowedProperty.
 */
using Microsoft.Maui.Controls;

namespace Lorvevo.Views.Popups {
    public partial class SortingContactsAndGroupsOptionsPage : BasePopupPage {
        public SortingContactsAndGroupsOptionsPage() {
            InitializeComponent();
            // Set after InitializeComponent, overriding the registered default of false, so new
            // pages start with it true.
            GroupsAllowed = true;
        }

        /// <summary>
        /// TwoWay mode lets bindings push changes made on the page back to their source.
        /// </summary>
        public static readonly BindableProperty GroupsAllowedProperty = BindableProperty.Create(nameof(GroupsAllowed), typeof(bool), typeof(SortingContactsAndGroupsOptionsPage), false, BindingMode.TwoWay, propertyChanged: OnGroupsAllowedPropertyChanged);
        private static void OnGroupsAllowedPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            if (newValue != oldValue && newValue is bool) {
                ((bindable as SortingContactsAndGroupsOptionsPage)!).GroupsAllowed = (bool)newValue;
            }
        }

        public bool GroupsAllowed
        {
            get => (bool)GetValue(GroupsAllowedProperty);
            set => SetValue(GroupsAllowedProperty, value);
        }
    }
}
