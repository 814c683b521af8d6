namespace AldaRix
{
    /// <summary>
    /// Passed by reference as the SIG header fields CsConvertToSigHeader and CsConvertFromSigHeader convert. No member is read or set by this library or its programs,
    /// so it holds none.
    /// </summary>
    public struct SigStruct
    {
    }
}
