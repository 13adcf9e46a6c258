// Plays Excel's part in loading the add-in, with the Excel stand-in: records the install folder
// as the installer does, loads EvbeDex.Connect, runs the stand-in's window and unloads the
// add-in when the window closes.
// Run (with the service replacement started first): MONO_IOMAP=all xvfb-run -a mono ExcelHost.exe
using System;
using System.IO;
using Extensibility;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The install folder is the add-in's folder, where its build copies log4net.config,
            // HELP and STAMP.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EditGridExcelPlus");
            key.SetValue("InstallDir", Path.GetDirectoryName(typeof(EvbeDex.Connect).Assembly.Location));
            key.Close();

            Excel.Application excel = new Excel.Application();
            EvbeDex.Connect addin = new EvbeDex.Connect();
            Array custom = new object[0];
            addin.OnConnection(excel, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            addin.OnStartupComplete(ref custom);

            excel.Run();

            addin.OnBeginShutdown(ref custom);
            addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }
    }
}
