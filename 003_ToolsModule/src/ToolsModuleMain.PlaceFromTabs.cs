/*
 * Place from tabs: opens the modeless dialog that places the other open documents into the active
 * assembly, or brings the open one forward with a fresh list.
 */
using ToolsModule.UI;

namespace ToolsModule;

public sealed partial class ToolsModuleMain
{
    private PlaceFromTabsDialog m_placeFromTabsDialog;

    private void PlaceFromTabs()
    {
        if (m_placeFromTabsDialog is { IsDisposed: false })
        {
            m_placeFromTabsDialog.RefreshItems();
            m_placeFromTabsDialog.Activate();
            return;
        }

        m_placeFromTabsDialog = new PlaceFromTabsDialog(m_host.InventorApp, message => m_host.Log(message));
        m_placeFromTabsDialog.Show();
    }
}
