using Lorvevo.GestureRecognizers;
using Lorvevo.Models;
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;
using System;

namespace Lorvevo.Views;

public partial class MyGalleryPage : BaseContentPage
{
    public MyGalleryPage()
    {
        InitializeComponent();
    }

    // Comme une cellule de la grille native : en sélection multiple le toucher coche ou décoche la photo
    void OnPhotoTapped(object sender, EventArgs e)
    {
        var vm = (MyGalleryViewModel)BindingContext;
        var photo = (Media)((BindableObject)sender).BindingContext;
        if (vm.MultiSelectOn)
            photo.Selected = !photo.Selected;
        vm.ItemTappedCommand.Execute(new TapLongTapCommandArgs(photo, false));
    }

    // Appui long : passage en sélection multiple avec la photo cochée
    void OnPhotoLongPressed(object sender, EventArgs e)
    {
        var vm = (MyGalleryViewModel)BindingContext;
        var photo = (Media)((BindableObject)sender).BindingContext;
        if (vm.MultiSelectOn)
            return;
        // The true call starts multi-select. The photo is then toggled and sent again as a normal
        // tap.
        vm.ItemTappedCommand.Execute(new TapLongTapCommandArgs(photo, true));
        photo.Selected = !photo.Selected;
        vm.ItemTappedCommand.Execute(new TapLongTapCommandArgs(photo, false));
    }
}
