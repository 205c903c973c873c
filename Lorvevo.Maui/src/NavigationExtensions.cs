/*
 * Navigation helpers: one unwinds the page stack to a page of a given type with a single animated
 * pop, the other reads a bindable's binding context as a given type, or null.
 */
using Microsoft.Maui.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lorvevo
{
    public static class NavigationExtensions
    {
        // Revient à la dernière page de type pageType de la pile (une seule animation)
        public static async Task PopUntilDestination(this INavigation navigation, Type pageType)
        {
            var stack = navigation.NavigationStack.ToList();
            // The last match, nearest the top, is chosen; subclasses count as a match.
            int destination = stack.FindLastIndex(p => p != null && pageType.IsInstanceOfType(p));
            if (destination < 0 || destination == stack.Count - 1)
                return;

            // With stack A,B,C,D and B wanted, C is removed here, then D is popped.
            for (int i = stack.Count - 2; i > destination; i--)
            {
                navigation.RemovePage(stack[i]);
            }

            await navigation.PopAsync();
        }

        public static T BindingContext<T>(this BindableObject bindable) where T : class
        {
            return bindable?.BindingContext as T;
        }
    }
}
