namespace Sig.DeviceAPI
{
    /// <summary>
    /// Minimal efforts and it's not elegant
    /// </summary>
    public class ButtonEventArgs
    {
        /// <summary>
        /// Holds the button that raised the event; it is set only in the constructor.
        /// </summary>
        private ButtonKind eventId;
        /// <summary>
        /// Identifier for the button
        /// </summary>
        public ButtonKind ButtonKind
        {
            get { return eventId; }
        }
        
        public ButtonEventArgs(ButtonKind eventId) => this.eventId = eventId;
    }
}
