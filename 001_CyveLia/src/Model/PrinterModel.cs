/*
 * Describes one system printer by name, lowercased port and online status; serialized into the
 * printer list.
 */
using CyveLia.Enum;

namespace CyveLia.Model
{
    public class PrinterModel
    {

        public string PrinterName { set; get; }
        public string PortName { get; set; }

        public PrinterStatusTypeEnum PrinterStatus { get; set; }
    }
}
