/*
 * Print request body parsed from JSON: an id echoed back, the command kind, the target printer and
 * the payload (base64 image or text).
 */
using CyveLia.Enum;

namespace CyveLia.Model
{
    public class RequestModel
    {
        public int IdRequest { get; set; }
        public CommandTypeEnum CommandTypeEnum { get; set; }
        public string PrinterName { get; set; }
        public string PrinterData { get; set; }
     

    }
}
