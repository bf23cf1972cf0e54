/*
 * Reply serialized to JSON for a print request: the request id, the outcome code and its text.
 */
using CyveLia.Enum;

namespace CyveLia.Model
{
    public class ResultPrintModel
    {
      
        public int IdRequest { get; set; }
        public ResultStatusTypeEnum ResultStatusType { get; set; }

        public string ResultData { get; set; }

 



    }
}
