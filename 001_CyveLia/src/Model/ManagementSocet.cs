/*
 * Runs a small HTTP service on a background thread that lets approved web origins list local
 * printers and submit print jobs. RunService starts Run on a new thread. Run builds the prefix
 * from ip and port, starts an HttpListener and handles one request at a time in an endless loop.
 * Each request is checked against an origin allowlist, then routed by exact URL to RequestPrinters
 * or RequestPrintDocument, and the result is written back as JSON. Every notable event, including
 * errors, goes to the socetLog callback supplied to the constructor.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;

using CyveLia.Enum;
using Newtonsoft.Json;

namespace CyveLia.Model
{
    public class ManagementSocet
    {

      

        /// <summary>
        /// Run invokes this from the listener thread, while StopService invokes it from whatever
        /// thread calls StopService.
        /// </summary>
        public delegate void SocetLog(HttpListenerLogModel data);
        private SocetLog socetLog;
        private string ip;
        private int port;
        private HttpListener listener;
        private Thread mainThread;
        /// <summary>
        /// Set in Run and reused there to match request URLs, so routing depends on the exact ip
        /// text given to the constructor.
        /// </summary>
        private string urlListener = "";
        public ManagementSocet(string ip, int port, SocetLog socetLog)
        {
            this.ip = ip;
            this.port = port;
            this.socetLog = socetLog;
        }

        /// <summary>
        /// Returns immediately; listener is created on the new thread, so it can still be null
        /// right after this call.
        /// </summary>
        public void RunService()
        {
            mainThread = new Thread(Run);
            mainThread.Start();

        }
        /// <summary>
        /// Needs Run to have created listener first. Stop unblocks the pending GetContext with an
        /// exception, so the loop in Run leaves through its outer catch before or while the thread
        /// is aborted.
        /// </summary>
        public void StopService()
        {
            if (!listener.IsListening) return;
            listener.Stop();

            mainThread.Abort();
            socetLog(new HttpListenerLogModel { Description = "Stop Service  ", printerLog = HttpListenerLogTypeEnum.Disconnect });
        }
        private void Run()
        {
           
                urlListener = "http://" + ip + ":" + port + "/";
                listener = new HttpListener();
            


            //Setup a listener
            listener.Prefixes.Add(urlListener);
            // Accepts both Negotiate and anonymous clients, so browser requests without
            // credentials are still served.
            listener.AuthenticationSchemes = AuthenticationSchemes.Negotiate | AuthenticationSchemes.Anonymous;
            try
            {
                listener.Start();
                socetLog(new HttpListenerLogModel {  Description = "Port " + port + " : Listening... ", printerLog = HttpListenerLogTypeEnum.Connected});
               // Requests are served strictly one after another, so a long print holds up every
               // later request until it returns.
               while (true)
               {

                    // Blocks until a request arrives; an exception here, as after listener.Stop,
                    // skips the per-request catch and ends the loop in the outer catch.
                    var context = listener.GetContext();
                    HttpListenerRequest request = context.Request;
                    HttpListenerResponse response = context.Response;
                    // These CORS headers are added before the origin check, so even the 403 answer
                    // carries them.
                    response.Headers.Add("Access-Control-Allow-Origin", "*");
                    response.Headers.Add("Access-Control-Allow-Headers", "Content-Type");
                    response.Headers.Add("Access-Control-Allow-Methods", "POST");


                    // Rejects a missing or blank Origin, or one that after lowercasing matches
                    // none of the six approved origins; only approved origins reach the routing
                    // below.
                    if (request.Headers.Get("Origin") == null || request.Headers.Get("Origin").Trim() == "" ||
                        (request.Headers.Get("Origin") != "" && !IsApprovedOrigin(request.Headers.Get("Origin").ToLower(), "https://pos-d.shopfront.example") &&
                        !IsApprovedOrigin(request.Headers.Get("Origin").ToLower(), "https://pos-b.shopfront.example") &&
                        !IsApprovedOrigin(request.Headers.Get("Origin").ToLower(), "https://pos.shopfront.example")
                        && !IsApprovedOrigin(request.Headers.Get("Origin").ToLower(), "https://kiosk-d.shopfront.example") &&
                         !IsApprovedOrigin(request.Headers.Get("Origin").ToLower(), "https://kiosk-b.shopfront.example")&&
                            !IsApprovedOrigin(request.Headers.Get("Origin").ToLower(), "https://kiosk.shopfront.example"))
                             )
                    {
                        string error = "Error 403 Access Denied";
                        context.Response.StatusCode = 403;
                        context.Response.StatusDescription = "Error 403 Access Denied";
                        var buffer = System.Text.Encoding.UTF8.GetBytes(error);
                        response.OutputStream.Write(buffer, 0, buffer.Length);
                        response.OutputStream.Close();
                        socetLog(new HttpListenerLogModel { Description = "Access Denied ", printerLog = HttpListenerLogTypeEnum.Log });

                    }
                    else
                    {
                        try
                        {
                            if (request.Url.ToString() == urlListener + RequestTypeEnum.Getprinters)
                            {
                                RequestPrinters requestPrinters = new RequestPrinters();
                                string result = JsonConvert.SerializeObject(requestPrinters.GetPrinters());
                                context.Response.StatusCode = 200;
                                context.Response.StatusDescription = "OK";
                                var buffer = System.Text.Encoding.UTF8.GetBytes(result);
                                response.OutputStream.Write(buffer, 0, buffer.Length);
                                response.OutputStream.Close();

                                socetLog(new HttpListenerLogModel { Description = "Request a printer list and Send printer list ", printerLog = HttpListenerLogTypeEnum.Log });
                            }
                            else if (request.Url.ToString() == urlListener + RequestTypeEnum.PrintDocument)
                            {
                                socetLog(new HttpListenerLogModel {Description = "1 : ", printerLog = HttpListenerLogTypeEnum.Log});
                                string text = "";
                                // Decodes the body with the encoding the client declared, before
                                // parsing it as RequestModel JSON.
                                using (var reader = new System.IO.StreamReader(request.InputStream,
                                                                     request.ContentEncoding))
                                {
                                    text = reader.ReadToEnd();
                                }
                                socetLog(new HttpListenerLogModel { Description = "text  "+ text, printerLog = HttpListenerLogTypeEnum.Log });
                                socetLog(new HttpListenerLogModel { Description = "text  "+"Length : " + text.Length.ToString(), printerLog = HttpListenerLogTypeEnum.Log });




                                // Malformed JSON, a null model or a failure inside printing throws
                                // into the catch below, which answers 404. Print outcomes such as
                                // printer not found come back as a 200 carrying a status code
                                // instead.
                                RequestModel requestModel = JsonConvert.DeserializeObject<RequestModel>(text);

                                RequestPrintDocument requestPrintDocument = new RequestPrintDocument();
                                ResultPrintModel result = requestPrintDocument.RequestPrint(requestModel);
                                string resultJson = JsonConvert.SerializeObject(result);
                                context.Response.StatusCode = 200;
                                context.Response.StatusDescription = "OK";
                                    var buffer = System.Text.Encoding.UTF8.GetBytes(resultJson);
                                    response.OutputStream.Write(buffer, 0, buffer.Length);
                                    response.OutputStream.Close();


                                socetLog(new HttpListenerLogModel {Description = "Print request And file printing ", printerLog = HttpListenerLogTypeEnum.Log});
                            }
                            else
                            {
                                // Any other path under the prefix gets a 404 with a plain-text
                                // message.
                                string error = "Error Request not defined";
                                context.Response.StatusCode = 404;
                                context.Response.StatusDescription = error;
                                var buffer = System.Text.Encoding.UTF8.GetBytes(error);
                                response.OutputStream.Write(buffer, 0, buffer.Length);
                                response.OutputStream.Close();

                                socetLog(new HttpListenerLogModel { Description = "Incorrect request ", printerLog = HttpListenerLogTypeEnum.Log });

                            }

                        }
                        catch (Exception e)
                        {
                            // Skips the reply when the message is the one Thread.Abort produces,
                            // so stopping the service is not answered or logged as a bad request.
                            if (e.Message != "Thread was being aborted.")
                            {
                                socetLog(new HttpListenerLogModel { Description = "Error Receiving Data : " + e.Message, printerLog = HttpListenerLogTypeEnum.Log });
                                string error = "Error Request not defined";
                                context.Response.StatusCode = 404;
                                context.Response.StatusDescription = error;
                                var buffer = System.Text.Encoding.UTF8.GetBytes(error);
                                response.OutputStream.Write(buffer, 0, buffer.Length);
                                response.OutputStream.Close();

                                socetLog(new HttpListenerLogModel { Description = "Bad Request ", printerLog = HttpListenerLogTypeEnum.Log });
                            }
                         }
                    }
                }

                
               
            }
            catch (Exception ex)
            {
                // Reached when listener.Start fails, e.g. the prefix is in use or access is
                // denied, or when GetContext throws. The loop then ends, and the service stays
                // down until RunService is called again.
                if (ex.Message != "Thread was being aborted.")
                {
                    socetLog(new HttpListenerLogModel {Description= "Difficulty listening to the connection : " + ex.Message, printerLog = HttpListenerLogTypeEnum.Disconnect });
                }
             }


        }

        /// <summary>
        /// Trims spaces and trailing slashes from the already lowercased Origin, then accepts it if
        /// it equals approved or is approved followed by ':' and anything, e.g. approved + ":8443".
        /// </summary>
        private static bool IsApprovedOrigin(string origin, string approved)
        {
            string value = origin.Trim().TrimEnd('/');
            return value == approved || value.StartsWith(approved + ":", StringComparison.Ordinal);
        }

     

    }
}
