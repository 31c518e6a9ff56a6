using Microsoft.Office.Interop.Word;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Docking and side-bar operations of the add-in (implemented by Dockable in the Word container).
    /// </summary>
    public interface IDockable
    {
        void DockApplication(string identifier = null);

        void HideContainer();

        void OpenFeatureInContainer(string returnUrl, string feature);

        void SetContainerInFocus();

        void SpawnApplication(bool docked = true);

        void UndockApplication(string identifier = null);

        void ToggleActiveSideBar(bool showJalsalixSidebar);

        void ToggleSideBar(Window window, bool show);

        bool GetSideBarVisibility(object taskPane);
    }
}
