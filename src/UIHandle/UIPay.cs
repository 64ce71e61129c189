namespace ValdeTec.UIHandle
{
    /// <summary>
    /// Region checks used by sharing: whether this computer counts as being in the home region,
    /// which is the region of the local culture.
    /// </summary>
    public static class UIPay
    {
        private static bool? isHome;

        /// <summary>
        /// With isCache the first answer is kept for the rest of the process, so both ends of a
        /// share see the same value during a session; without it the culture is read again.
        /// </summary>
        public static bool GetIsHomeBack(bool isCache)
        {
            if (!isCache || isHome == null)
            {
                isHome = PublicVar.IsLocalByCurrentCulture();
            }
            return isHome.Value;
        }
    }
}
