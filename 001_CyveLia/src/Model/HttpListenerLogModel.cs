/*
 * One log entry handed to the listener's logging callback: its kind and its message text.
 */
using CyveLia.Enum;

namespace CyveLia.Model
{
    public class HttpListenerLogModel
    {
        public HttpListenerLogTypeEnum printerLog { get; set; }

        public string Description { get; set; }

    }
}
