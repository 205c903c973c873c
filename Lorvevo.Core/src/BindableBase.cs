using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorvevo
{
    // Base des modèles observables (SetProperty / OnPropertyChanged)
    public abstract class BindableBase : ObservableObject
    {
    }
}
