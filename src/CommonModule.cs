using System;
using System.Windows.Media;
using System.Xml;

// The front end's shared module, which is not in this repository: only the members the back end
// uses. What the front end must act on reaches it through static events.
namespace CommonModule
{
    /// <summary>
    /// The IC the front end works on. CurrentIC exists from the start, so the back end works
    /// before a front end loads an IC.
    /// </summary>
    public class ICModel
    {
        public static ICModel CurrentIC { get; set; } = new ICModel();

        public bool StopTryingComms { get; set; }
        public bool DoListen { get; set; }
        public int ReportInterval_ms { get; set; }
        public XmlDocument ICDocument { get; set; }
    }

    public static class StopGUIClass
    {
        /// <summary>
        /// Raised when the front end must stop its work after a comms failure.
        /// </summary>
        public static event EventHandler GUIStopRequested;

        public static void StopGUI()
        {
            GUIStopRequested?.Invoke(null, EventArgs.Empty);
        }
    }

    public static class MessageClass
    {
        /// <summary>
        /// Raised with each message and the colour the front end shows it in.
        /// </summary>
        public static event Action<string, Brush> MessagePublished;

        public static void PublishMessage(string message, Brush colour)
        {
            MessagePublished?.Invoke(message, colour);
        }
    }
}
