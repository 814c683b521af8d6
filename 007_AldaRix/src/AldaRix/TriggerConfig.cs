namespace AldaRix
{
    /// <summary>
    /// Settings of the trigger engine named by the index (from 1), passed by reference to the
    /// native CsGet and CsSet. Field order and widths define the native layout.
    /// </summary>
    public struct TriggerConfig
    {
        uint u32Size;
        uint u32TriggerIndex;
        /// <summary>
        /// A channel number, or NorrevelDefines.TrigSourceDisable / TrigSourceExternal.
        /// </summary>
        int i32Source;
    }
}
