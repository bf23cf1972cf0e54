using CyveLia.Model;
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace CyveLiaPrinter.Servise
{
    public class Service1 : ServiceBase
    {
        ManagementSocet managementSocet = null;
        private IContainer components = null;
        public Service1()
        {
            InitializeComponent();
        }
        public static string PathFile = "";
        protected override void OnStart(string[] args)
        {
            // The instance is kept across restarts in the same process, so a later OnStart reuses
            // it rather than building another.
            if (managementSocet == null)
                managementSocet = new
                ManagementSocet("127.0.0.1", 8084, SocetLog);
            managementSocet.RunService();
        }

        protected override void OnStop()
        {
            managementSocet.StopService();
        }

        /// <summary>
        /// Callback handed to ManagementSocet; it maps each log type to a prefixed event log entry,
        /// and any other type is dropped without a record.
        /// </summary>
        private void SocetLog(HttpListenerLogModel data)
        {
            switch (data.printerLog)
            {
                case CyveLia.Enum.HttpListenerLogTypeEnum.Connected:

                    Log.SaveLog("Servise Connected : " + data.Description);
                    break;
                // A disconnect stops the whole service: Stop runs OnStop at once, and a stop already
                // under way returns from StopService.
                case CyveLia.Enum.HttpListenerLogTypeEnum.Disconnect:
                    Log.SaveLog("Servise Disconnect : " + data.Description);
                    Stop();

                    break;
                case CyveLia.Enum.HttpListenerLogTypeEnum.Log:
                    Log.SaveLog("Servise : " + data.Description);

                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "Service1";
        }
    }
}
