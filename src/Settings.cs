public static class Settings
{
    /// <summary>
    /// When true, ads are hidden without touching the stored value.
    /// </summary>
    public static bool DEBUG_ADS_REMOVED = false;
}
