namespace LordaLin.Imms.ViewModels
{
    /// <summary>
    /// Tab container whose position can be set before or after the view binds.
    /// </summary>
    public interface ITabContainerViewModel
    {
        bool HasTabs { get; }

        /// <summary>
        /// Sometimes tabs are added before the view is constructed. This
        /// allows us to set the position before the view is bound to the
        /// view model.
        /// </summary>
        int CurrentTabPosition { get; set; }

        /// <summary>
        /// Updates the current tab position AFTER the view is constructed
        /// </summary>
        void UpdateCurrentTabPosition(int position);
    }
}
