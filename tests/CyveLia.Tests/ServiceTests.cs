/*
 * Runs the printer service end to end over HTTP, both as the built executable under mono-service
 * and as an in-process ManagementSocet listener. The service test gives each run its own temp
 * folder for the lock file and the Mono event log. It waits for the listening entry, sends two
 * requests, stops the process with SIGTERM, and then checks the responses and the log. The
 * listener test checks which Origin headers are served and how bad requests are answered. WaitFor
 * and Send are shared helpers, and WaitFor is also used by PrintingTests. Parallel runs are
 * disabled for the assembly because both files use fixed ports, one CUPS queue and one output
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CyveLia.Enum;
using CyveLia.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyveLia.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void Service_AnswersOverHttpAndStopsOnSigterm()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyveLiaPrinterServise.exe");
            // --no-daemon keeps mono-service in the foreground, so this Process is the service
            // itself and its Id can be signalled; the per-run lock file keeps a lock from another
            // run from blocking the start.
            var start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(folder, "lock") + " " + exe) { UseShellExecute = false };
            // With a local: event log type, Mono writes EventLog entries as files under that
            // folder, which EventLog below reads from its Application subfolder.
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + folder;
            using (Process service = Process.Start(start))
            {
                try
                {
                    // Requests are sent only after the listening entry appears; sending earlier
                    // could be refused while the port is not yet open.
                    WaitFor(() => EventLog(folder).Contains("Log Zeus Printer : Servise Connected : Port 8084 : Listening..."));
                    var printers = Send("http://127.0.0.1:8084/Getprinters", "https://pos.shopfront.example");
                    var printed = Send("http://127.0.0.1:8084/PrintDocument", "https://kiosk-b.shopfront.example:8443",
                        "{\"IdRequest\":7,\"CommandTypeEnum\":1,\"PrinterName\":\"Receipt:80mm\",\"PrinterData\":\"Hello till\"}");
                    // SIGTERM asks mono-service to stop the service, which must leave exactly one
                    // stop entry in the log, as checked at the end.
                    Process.Start("kill", "-TERM " + service.Id).WaitForExit();

                    // The exit is awaited for up to 20 seconds before the responses are checked,
                    // so a hang on stop fails the test.
                    Assert.True(service.WaitForExit(20000));
                    Assert.Equal(200, printers.Item1);
                    Assert.Contains("{\"PrinterName\":\"Receipt\",\"PortName\":\"file:///var/tmp/receipt.ps\",\"PrinterStatus\":1}", printers.Item2);
                    Assert.Equal(Tuple.Create(200, "{\"IdRequest\":7,\"ResultStatusType\":1,\"ResultData\":\"Printed\"}"), printed);
                }
                finally
                {
                    // On a failed assertion the service is killed so it does not keep port 8084
                    // and the lock for later tests.
                    if (!service.HasExited) service.Kill();
                }
            }
            // The log is read after the process has ended, so it includes the entries written on
            // stop.
            string log = EventLog(folder);
            Assert.Contains("Log Zeus Printer : Servise : Request a printer list and Send printer list", log);
            Assert.Single(Regex.Matches(log, "Servise Disconnect : Stop Service"));
        }

        [Fact]
        public void Listener_ServesApprovedOriginsAndRefusesTheRest()
        {
            var connected = new ManualResetEvent(false);
            // The callback sets the event only for the Connected log type, so the test waits until
            // the listener is up rather than racing its start.
            var socet = new ManagementSocet("127.0.0.1", 8094, data => { if (data.printerLog == HttpListenerLogTypeEnum.Connected) connected.Set(); });
            socet.RunService();
            Assert.True(connected.WaitOne(10000));
            try
            {
                string url = "http://127.0.0.1:8094/";
                Assert.Equal(200, Send(url + "Getprinters", "https://pos.shopfront.example").Item1);
                Assert.Equal(200, Send(url + "Getprinters", "https://kiosk.shopfront.example:8443").Item1);
                // A request without an Origin header is refused with 403 and this exact body.
                Assert.Equal(Tuple.Create(403, "Error 403 Access Denied"), Send(url + "Getprinters", null));
                Assert.Equal(403, Send(url + "Getprinters", "https://other.example").Item1);
                // A host that only begins with an approved host is refused, so an origin must
                // match in full rather than by prefix.
                Assert.Equal(403, Send(url + "Getprinters", "https://pos.shopfront.example.evil.test").Item1);
                Assert.Equal(Tuple.Create(404, "Error Request not defined"), Send(url + "Nothing", "https://pos.shopfront.example"));
                // A PrintDocument body that is not JSON gets the same 404 answer as an unknown
                // path.
                Assert.Equal(Tuple.Create(404, "Error Request not defined"), Send(url + "PrintDocument", "https://pos.shopfront.example", "not json"));
                // A final request checks that the listener still serves after the refused and
                // failed requests.
                Assert.Equal(200, Send(url + "Getprinters", "https://pos.shopfront.example").Item1);
            }
            finally
            {
                // The listener is stopped even when an assertion fails, freeing port 8094.
                socet.StopService();
            }
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // This polls up to 300 times at 100 ms, about 30 seconds, and the final assert
            // evaluates the condition once more so a timeout fails the test.
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        private static string EventLog(string folder)
        {
            string entries = Path.Combine(folder, "Application");
            // A missing folder gives an empty string, so WaitFor keeps polling until the first
            // entry has been written; all .log files are joined into one text.
            return Directory.Exists(entries) ? string.Concat(Directory.GetFiles(entries, "*.log").Select(File.ReadAllText)) : "";
        }

        private static Tuple<int, string> Send(string url, string origin, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // A null origin leaves the header out entirely, which is how the refusal of requests
            // without an Origin is tested.
            if (origin != null) request.Headers["Origin"] = origin;
            if (body != null)
            {
                request.Method = "POST";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return Tuple.Create((int)response.StatusCode, reader.ReadToEnd());
        }
    }
}
