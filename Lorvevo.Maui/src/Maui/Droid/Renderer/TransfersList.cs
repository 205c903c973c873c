using System.Collections.Generic;
using Lorvevo.Models.Database;

namespace Lorvevo.Maui.Droid.Renderer
{
    // Une ligne de la liste des transferts : en-tête de section, grille de 6 vignettes ou un transfert
    public class TransfersList : List<TransferItemExt>
    {
    }

    /// <summary>
    /// The values must stay 0 to 2. They are what GetItemViewType returns and must fit within
    /// ViewTypeCount.
    /// </summary>
    public enum TransferViewType
    {
        Header = 0,
        Grid = 1,
        Row = 2
    }
}
