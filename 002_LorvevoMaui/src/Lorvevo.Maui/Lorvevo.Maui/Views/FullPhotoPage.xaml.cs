using System.Runtime.CompilerServices;
using Lorvevo.Views.Base;

namespace Lorvevo.Views;

public partial class FullPhotoPage : NoStatusBarPage
{
    private sealed partial class df
    {
        public df()
        {
        }
    }
}
