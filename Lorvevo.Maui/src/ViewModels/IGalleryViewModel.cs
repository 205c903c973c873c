using Lorvevo.GestureRecognizers;
using Lorvevo.Models;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;

namespace Lorvevo.ViewModels
{
    // Ce que la liste native de la galerie lit de son view model
    public interface IGalleryViewModel
    {
        event EventHandler DataChanged;

        /// <summary>
        /// The bool argument is the new mode, so handlers can use it without reading MultiSelectOn
        /// back.
        /// </summary>
        event EventHandler<bool> MultiSelectModeChanged;

        event EventHandler Appearing;

        List<MediaRowList> Photos { get; }

        bool MultiSelectOn { get; }

        Command<TapLongTapCommandArgs> ItemTappedCommand { get; }

        void SetNeedsReload();
    }
}
