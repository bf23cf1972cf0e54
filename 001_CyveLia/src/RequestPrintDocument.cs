/*
 * Turns a parsed print request into a printed page on a named system printer and reports the
 * outcome. RequestPrint dispatches by command, and PrintImage and PrintText look the printer up
 * through RequestPrinters and print only when it is online. printImage decodes base64 into a
 * bitmap, while printText wraps the text with FormatString and renders it with CreateBitmapImage.
 * Both reduce the bitmap to black and white with make_bw and print it through PrintDocument. The
 * bitmap and page size live in fields because pd_PrintPage reads them during Print, so one
 * instance must not run two jobs at once.
 */
using CyveLia.Model;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using CyveLia.Enum;
using System.Drawing.Printing;

namespace CyveLia
{
    public class RequestPrintDocument
    {

        /// <summary>
        /// Shared with pd_PrintPage: printImage or printText sets it right before pd.Print, and
        /// pd_PrintPage draws it during that call.
        /// </summary>
        private Bitmap myBitmap;
        /// <summary>
        /// width and height give both the paper size and the drawing rectangle, so the image fills
        /// the page exactly.
        /// </summary>
        private int width;
        private int height;

        public RequestPrintDocument()
        {
           

        }

        /// <summary>
        /// Dispatches by CommandTypeEnum, then stamps the caller's IdRequest on whichever result
        /// came back, including the unknown-command one, so the client can match replies to
        /// requests.
        /// </summary>
        public ResultPrintModel RequestPrint(RequestModel requestModel)
        {
            ResultPrintModel resultPrintModel = new ResultPrintModel();     
            switch (requestModel.CommandTypeEnum)
            {
                case CommandTypeEnum.PrintImage:
                    resultPrintModel = PrintImage(requestModel);
                    break;
                case CommandTypeEnum.PrintText:
                    resultPrintModel = PrintText(requestModel);
                    break;
                // Any command value other than the two members yields UnknownPrinterFileType
                // without touching a printer.
                default: resultPrintModel.ResultStatusType = ResultStatusTypeEnum.UnknownPrinterFileType; resultPrintModel.ResultData = ResultStatusTypeEnum.UnknownPrinterFileType.ToString();
                    break;
            }
            resultPrintModel.IdRequest = requestModel.IdRequest;
            return resultPrintModel;
        }

        /// <summary>
        /// Only an online printer gets printed; an offline one gives PrinterDeviceOff and an absent
        /// one gives PrintNotFound.
        /// </summary>
        private ResultPrintModel PrintImage( RequestModel requestModel)
        {
            ResultPrintModel resultPrintModel = new ResultPrintModel();
            RequestPrinters requestPrinters = new RequestPrinters();
            // Only the trimmed text before the first ':' is used as the printer name, e.g.
            // "Receipt01 : USB" looks up "Receipt01"; a null PrinterName throws to the caller.
            PrinterModel printer = requestPrinters.CheckStatusPrinter(requestModel.PrinterName.Split(':')[0].Trim());
            switch (printer.PrinterStatus)
            {
                case PrinterStatusTypeEnum.Inactive: resultPrintModel.ResultStatusType = ResultStatusTypeEnum.PrinterDeviceOff; resultPrintModel.ResultData = ResultStatusTypeEnum.PrinterDeviceOff.ToString();
                    break;
                case PrinterStatusTypeEnum.Active: resultPrintModel = printImage(requestModel.PrinterData.Trim(), printer);
                    break;
                case PrinterStatusTypeEnum.NotFound: resultPrintModel.ResultStatusType = ResultStatusTypeEnum.PrintNotFound; resultPrintModel.ResultData = ResultStatusTypeEnum.PrintNotFound.ToString();
                    break;
            }

            return resultPrintModel;
        }

        /// <summary>
        /// Same status handling as PrintImage, but the payload goes to printText as plain text.
        /// </summary>
        private ResultPrintModel PrintText(RequestModel requestModel)
        {
            ResultPrintModel resultPrintModel = new ResultPrintModel();

            RequestPrinters requestPrinters = new RequestPrinters();
            PrinterModel printer = requestPrinters.CheckStatusPrinter(requestModel.PrinterName.Split(':')[0].Trim());
            switch (printer.PrinterStatus)
            {
                case PrinterStatusTypeEnum.Inactive:
                    resultPrintModel.ResultStatusType = ResultStatusTypeEnum.PrinterDeviceOff;
                    resultPrintModel.ResultData = ResultStatusTypeEnum.PrinterDeviceOff.ToString();
                    break;
                case PrinterStatusTypeEnum.Active:
                    resultPrintModel = printText(requestModel.PrinterData.Trim(), printer);
                    break;
                case PrinterStatusTypeEnum.NotFound: resultPrintModel.ResultStatusType = ResultStatusTypeEnum.PrintNotFound;
                    resultPrintModel.ResultData = ResultStatusTypeEnum.PrintNotFound.ToString();
                    break;
            }
            return resultPrintModel;
        }

        /// <summary>
        /// Any failure, such as bad base64, an unreadable image or a printer error, is caught and
        /// reported as UnknownError rather than thrown.
        /// </summary>
        private ResultPrintModel printImage(string imgBase64, PrinterModel printer)
        {
            ResultPrintModel resultPrintModel = new ResultPrintModel();
            try
            {

                byte[] imageBytes = Convert.FromBase64String(imgBase64);
                using (MemoryStream ms = new MemoryStream(imageBytes))
                {
                    // Copying into a new Bitmap inside the using leaves an image that no longer
                    // depends on the stream once it is disposed.
                    Image image = Image.FromStream(ms);
                    myBitmap = new Bitmap(image);
                }

                width = 284;
                // Keeps the aspect ratio at a fixed width of 284, multiplying before dividing to
                // keep integer precision: a 568x400 image gives 400*284/568 = 200.
                height = myBitmap.Height * width / myBitmap.Width;
                // make_bw works at the source size; scaling to width x height happens later in the
                // DrawImage call in pd_PrintPage.
                myBitmap = make_bw(myBitmap);

                System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();


            

                pd.PrinterSettings.PrinterName = printer.PrinterName;
  

                // Print raises PrintPage, and pd_PrintPage never sets HasMorePages, so each job is
                // exactly one page.
                pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
                
                // StandardPrintController prints without showing a status dialog.
                pd.PrintController = new StandardPrintController();

                // PaperSize takes hundredths of an inch, the unit the printer Graphics uses by
                // default. With zero margins, the rectangle drawn in pd_PrintPage therefore covers
                // the custom page from its corner.
                pd.DefaultPageSettings.PaperSize = new PaperSize("custom", width, height);
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                pd.PrinterSettings.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

                pd.Print();
                resultPrintModel.ResultStatusType = ResultStatusTypeEnum.Printed;
                resultPrintModel.ResultData = ResultStatusTypeEnum.Printed.ToString();

            }
            catch (Exception)
            {
                resultPrintModel.ResultStatusType = ResultStatusTypeEnum.UnknownError;
                resultPrintModel.ResultData = ResultStatusTypeEnum.UnknownError.ToString();
            }
            return resultPrintModel;
        }


        /// <summary>
        /// Wraps the text, renders it to a 284-wide bitmap, thresholds it and prints it just like
        /// printImage; any exception becomes UnknownError.
        /// </summary>
        private ResultPrintModel printText(string text, PrinterModel printer)
        {
            ResultPrintModel resultPrintModel = new ResultPrintModel();
            try
            {
                string formatString =  FormatString(text);

                 myBitmap = CreateBitmapImage(formatString);
                
                width = 284;
                // CreateBitmapImage always makes a 284-wide bitmap, so the divisor is 284/284 = 1
                // and height is simply the rendered text height, e.g. 120 stays 120.
                height = myBitmap.Height/ (myBitmap.Width / width);
                myBitmap = make_bw(myBitmap);


                PrintDocument pd = new PrintDocument();

                pd.PrinterSettings.PrinterName = printer.PrinterName;

                pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);

                pd.PrintController = new StandardPrintController();

                pd.DefaultPageSettings.PaperSize = new PaperSize("custom", width, height);
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                pd.PrinterSettings.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

                pd.Print();
                resultPrintModel.ResultStatusType = ResultStatusTypeEnum.Printed;
                resultPrintModel.ResultData = ResultStatusTypeEnum.Printed.ToString();

            }
            catch (Exception)
            {
                resultPrintModel.ResultStatusType = ResultStatusTypeEnum.UnknownError;
                resultPrintModel.ResultData = ResultStatusTypeEnum.UnknownError.ToString();
            }
            return resultPrintModel;
        }
        /// <summary>
        /// Draws the stored bitmap stretched into width x height at the page origin. It reads
        /// fields set before Print, so it only works inside a print started by printImage or
        /// printText.
        /// </summary>
        private void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            Rectangle loc = new Rectangle(0, 0, width, height);
            e.Graphics.DrawImage(myBitmap, loc);
        }


        /// <summary>
        /// Thresholds each pixel by the integer mean of R, G and B: below 200 becomes black,
        /// anything else white. For example, (150,160,170) averages 160 and turns black, and the
        /// grey 102 text from CreateBitmapImage also turns black.
        /// </summary>
        private Bitmap make_bw(Bitmap original)
        {
            Bitmap newbmp = new Bitmap(original.Width, original.Height);
           for (int x = 0; x < original.Width; x++)
            {
                for (int y = 0; y < original.Height; y++)
                {
                    Color mycolor = original.GetPixel(x, y);
                    int avg = (mycolor.R + mycolor.B + mycolor.G) / 3;
                    if (avg < 200) newbmp.SetPixel(x, y, Color.Black);
                    else newbmp.SetPixel(x, y, Color.White);
                }
            }
            return newbmp;
        }


        /// <summary>
        /// Hard-wraps text: the counter resets on each newline, and a newline is inserted after
        /// every 25th character of a line. A 30-character line becomes 25 characters, a newline,
        /// then 5; empty input returns an empty string.
        /// </summary>
        private String FormatString(String text)
        {
            int stride = 0;
            string newtext = "";
           for( int i = 0; i < text.Length; i++)
            {
                stride++;
                if (text[i] == '\n') stride = 0;
                // About 25 characters of the 20 pixel font fit in the 284 pixel wide bitmap.
                if (stride < 25)
                {
                    newtext =newtext + text[i];
                }
                else
                {
                    newtext = newtext + text[i]+"\n";
                    stride = 0;
                }
            }
            return newtext;
        }

        /// <summary>
        /// Renders the text in 20-pixel bold Arial on a white bitmap that is 284 wide and as tall
        /// as MeasureString reports, truncated to int.
        /// </summary>
        private Bitmap CreateBitmapImage(string sImageText)
        {

          
                // The 1x1 bitmap only supplies a Graphics for measuring before the real size is
                // known.
                Bitmap objBmpImage = new Bitmap(1, 1);
                int intWidth = 0;
                int intHeight = 0;
                //Create the Font object for the image text drawing.


                System.Drawing.Font objFont = new System.Drawing.Font("Arial", 20, FontStyle.Bold, GraphicsUnit.Pixel);

            // Create a graphics object to measure the text's width and height.  
            Graphics objGraphics = Graphics.FromImage(objBmpImage);
                // This is where the bitmap size is determined.
             
                intWidth = 284;
                // Only the height comes from measuring; the width stays fixed, so anything wider
                // than 284 pixels after wrapping is cut off at the right edge.
                intHeight = (int)objGraphics.MeasureString(sImageText, objFont).Height;
                // Create the bmpImage again with the correct size for the text and font.
              
                objBmpImage = new Bitmap(objBmpImage, new Size(intWidth, intHeight));

                objGraphics = Graphics.FromImage(objBmpImage);

                /* Add the colors to the new bitmap. */
                objGraphics.Clear(Color.White);
                // Draws in mid grey (102,102,102), which make_bw later maps to pure black because
                // its average is below 200.
                objGraphics.DrawString(sImageText, objFont, new SolidBrush(Color.FromArgb(102, 102, 102)), 0, 0);
                objGraphics.Flush();
            return objBmpImage;
        }
    }
}
