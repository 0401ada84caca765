namespace TripsNMilesHost.RAPI
{
    /// <summary>
    /// CeFindAllFiles' filter flags; FindAllFiles ORs in 0xff, which asks for every field.
    /// </summary>
    public enum FindAllOption : uint
    {
        None = 0,
        FoldersOnly = 0x4000    // FAF_FOLDERS_ONLY
    }
}
