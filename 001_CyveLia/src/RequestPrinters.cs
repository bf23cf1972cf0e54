/*
 * Lists local printers by querying the WMI Win32_Printer class and turns each one into a
 * PrinterModel. GetPrinters returns every printer. CheckStatusPrinter filters by name and falls
 * back to a NotFound model, which the print path uses to decide whether to print.
 */
using CyveLia.Enum;
using CyveLia.Model;
using System;
using System.Collections.Generic;
using System.Management;
namespace CyveLia
{
    public class RequestPrinters
    {
        public RequestPrinters()
        {

        }
      
        public List<PrinterModel> GetPrinters()
        {
            return getPrinter("");
        }

        public PrinterModel CheckStatusPrinter(string printerName)
        {
            List<PrinterModel> printerModelsList = getPrinter(printerName);
            // Returns the first name match, or a NotFound model carrying the requested name when
            // nothing matches.
            if (printerModelsList.Count == 0) return new PrinterModel { PrinterName = printerName, PrinterStatus = PrinterStatusTypeEnum.NotFound }; else return printerModelsList[0];
        }
        private List<PrinterModel> getPrinter(string printerName)
        {
            List <PrinterModel> printerModels = new List<PrinterModel>();

            ManagementScope oMs = new ManagementScope(@"\\.\root\cimv2");
            oMs.Connect();
            ObjectQuery oQuery = new ObjectQuery("SELECT * FROM Win32_Printer");

            using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oQuery))
            using (ManagementObjectCollection oReturnCollection = oSearcher.Get())
            foreach (ManagementObject oReturn in oReturnCollection)
            {
                string printName = oReturn["Name"].ToString();
                string portName = oReturn["PortName"].ToString().ToLower();
                PrinterStatusTypeEnum status;
                // WorkOffline is compared as text, so the boolean True becomes "true" after
                // lowercasing and marks the printer Inactive; every other printer counts as
                // Active.
                if (oReturn["WorkOffline"].ToString().ToLower().Equals("true"))
                {
                    status = PrinterStatusTypeEnum.Inactive;

                }
                else
                {
                    status = PrinterStatusTypeEnum.Active;
                }
                // An empty name means no filter; otherwise names match case-insensitively, e.g.
                // "receipt01" finds "Receipt01".
                if(printerName == "" || oReturn["Name"].ToString().ToLower() == printerName.ToLower())
                {
                    printerModels.Add(new PrinterModel { PrinterName = printName, PortName = portName, PrinterStatus = status });
                }
                oReturn.Dispose();
                
            }
           return printerModels;
        }

    }
}
