using Microsoft.Maui.Controls;

namespace Lorvevo.Views;

// Les deux moitiés de la page : la mise en page (SyncSettingsPage.xaml.cs) et le modèle des lignes de dossiers (SyncSettingsPage.FolderRows.cs)
public partial class SyncSettingsPage
{
	private SyncSettingsPage MySyncSettingsPage;

	private object LoadDataTemplate()
	{
		// Builds a new template object per row. parentValues holds the page, so resource and name
		// lookups start from it.
		return new FolderRowTemplate { parentValues = new object[] { this } }.LoadDataTemplate();
	}

	private sealed partial class FolderRowTemplate
	{
		internal object[] parentValues;
	}
}
