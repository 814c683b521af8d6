namespace AldaRix
{
    /// <summary>
    /// Passed by reference as the extended transfer result of CsTransferEx. No member is read or set by this library or its programs,
    /// so it holds none.
    /// </summary>
    public struct OutParamsTransferDataEx
    {
    }
}
