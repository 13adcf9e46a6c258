using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// Job 10: Excel (the stand-in) loads the add-in through Connect; it connects to the service
        /// replacement and shows the EditGrid menu, captioned, connected and logged out.
        /// </summary>
        [Fact]
        public void AddinLoadedByExcelConnectsAndShowsItsMenu()
        {
            // The add-in's paths use backslashes; without the mapping it would stop at a message box.
            Assert.True(Environment.GetEnvironmentVariable("MONO_IOMAP") == "all", "run the tests with MONO_IOMAP=all");
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            TcpListener probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Process server = Process.Start(new ProcessStartInfo("mono", "RenleTecServer.exe " + port) { WorkingDirectory = dir, UseShellExecute = false });
            Connect addin = new Connect();
            Array custom = new object[0];
            try
            {
                for (int i = 0; !Listening(port); i++)
                {
                    Assert.True(i < 100, "the service replacement did not start");
                    Thread.Sleep(100);
                }
                // The installer's part: the install folder is the add-in's, and the settings point
                // at the replacement's port.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EditGridExcelPlus"))
                    key.SetValue("InstallDir", dir);
                foreach (string name in new[] { "EditGridURL", "EditGridSslURL", "EventdURL", "VersionCheckingURL" })
                    Properties.Settings.Default[name] = new UriBuilder((string)Properties.Settings.Default[name]) { Port = port }.Uri.ToString();
                Properties.Settings.Default.EditGridAuthKey = "";

                Excel.Application excel = new Excel.Application();
                addin.OnConnection(excel, ext_ConnectMode.ext_cm_Startup, null, ref custom);
                addin.OnStartupComplete(ref custom);

                Assert.True(EditGridExcelAddin.Session.Connected);
                CommandBarPopup menu = (CommandBarPopup)excel.CommandBars["Worksheet Menu Bar"].FindControl(MsoControlType.msoControlPopup, Type.Missing, "EditGridMenu", Type.Missing, false);
                Assert.Equal("EditGrid", menu.Caption);
                List<string> shown = new List<string>();
                foreach (CommandBarControl control in menu.Controls)
                    if (control.Visible)
                        shown.Add(control.Caption);
                Assert.Equal(new[] { "Connected", "Login", "Open Workbook", "Save Workbook", "Subscribe Sheet", "Publish",
                    "Sync Region", "Manage Mappings", "About", "Help" }, shown);
                Assert.NotNull(excel.CommandBars["EditGrid"]);
                Assert.True(File.Exists(Path.Combine(System.Windows.Forms.Application.LocalUserAppDataPath, "excelplus.STAMP")));
            }
            finally
            {
                if (EditGridExcelAddin.Session != null)
                {
                    addin.OnBeginShutdown(ref custom);
                    addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
                }
                server.Kill();
            }
        }

        private static bool Listening(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(System.Net.IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
