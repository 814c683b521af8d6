namespace AldaRix
{
    /// <summary>
    /// Passed by reference as the disk streaming settings CsExpertCall takes. No member is read or set by this library or its programs,
    /// so it holds none.
    /// </summary>
    public struct DiskStreamConfigParams
    {
    }
}
