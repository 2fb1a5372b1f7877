namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// Command names of the map tools.
    /// </summary>
    internal static class CommandConstants
    {
        /// <summary>
        /// The command under which a tool binds itself to its UI control.
        /// </summary>
        public const string BindingControlEvent = "BindingControlEvent";
    }
}
