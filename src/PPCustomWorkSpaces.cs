namespace SetupPagesLib
{
    /// <summary>
    /// The custom workspaces page, which a layout may add; the pages that offer it do nothing
    /// while it is absent.
    /// </summary>
    internal static class PPCustomWorkSpaces
    {
        /// <summary>
        /// Name of the page's root Grid.
        /// </summary>
        public const string CUSTOM_WORKSPACE_PAGE_NAME = "CustomWorkSpacesPage";
    }
}
