/*
 * An Entry subclass that adds no members and inherits all behaviour from Entry.
 */
namespace Lorvevo.Views.CustomViews
{
    public class BorderlessEntry : Microsoft.Maui.Controls.Entry
    { 
        
    }
}
