using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Win32;
using RenleTec.API.Client;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex.Tests
{
    /// <summary>
    /// Plays Excel's part for a test, as examples/ExcelHost does: starts the service
    /// replacement on a free loopback port, points the add-in's settings at it, loads the add-in
    /// through Connect in the Excel stand-in, and unloads it and stops the replacement on Dispose.
    /// Dialogs shown meanwhile are answered by Dialogs.
    /// </summary>
    public sealed class AddinHost : IDisposable
    {
        public static readonly string Dir = Path.GetDirectoryName(typeof(AddinHost).Assembly.Location);
        public readonly int Port;
        public Excel.Application Excel;
        private Process server;
        private Connect addin;
        private Array custom = new object[0];

        public AddinHost(bool load = true, string seed = null)
        {
            // The add-in's paths use backslashes; without the mapping it stops at a message box.
            Assert.True(Environment.GetEnvironmentVariable("MONO_IOMAP") == "all", "run the tests with MONO_IOMAP=all");
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The installer's part: the install folder is the add-in's, the settings point at the port.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EditGridExcelPlus"))
                key.SetValue("InstallDir", Dir);
            foreach (string name in new[] { "EditGridURL", "EditGridSslURL", "EventdURL", "VersionCheckingURL" })
                Properties.Settings.Default[name] = new UriBuilder((string)Properties.Settings.Default[name]) { Port = Port }.Uri.ToString();
            Dialogs.Reset();
            if (seed != null)
                StartServer(seed);
            else
                StartServer();
            if (load)
                Load();
        }

        public string BaseUrl { get { return "http://" + IPAddress.Loopback + ":" + Port + "/"; } }

        public void StartServer(string seed = null)
        {
            server = Process.Start(new ProcessStartInfo("mono", "RenleTecServer.exe " + Port + (seed == null ? "" : " \"" + seed + "\""))
                { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true });
            Assert.Contains("listening", server.StandardOutput.ReadLine());
        }

        public void StopServer()
        {
            if (server != null && !server.HasExited)
            {
                server.Kill();
                server.WaitForExit();
            }
        }

        /// <summary>Excel loads the add-in at its start.</summary>
        public void Load()
        {
            Excel = new Excel.Application();
            addin = new Connect();
            addin.OnConnection(Excel, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            addin.OnStartupComplete(ref custom);
        }

        /// <summary>Excel's exit: the add-in is told shutdown begins, then disconnected.</summary>
        public void Unload()
        {
            if (addin == null)
                return;
            addin.OnBeginShutdown(ref custom);
            addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            addin = null;
        }

        public CommandBarPopup Menu
        {
            get
            {
                return (CommandBarPopup)Excel.CommandBars["Worksheet Menu Bar"].FindControl(MsoControlType.msoControlPopup, Type.Missing, "EditGridMenu", Type.Missing, false);
            }
        }

        /// <summary>The visible EditGrid menu items' captions, in order.</summary>
        public List<string> Shown()
        {
            List<string> shown = new List<string>();
            foreach (CommandBarControl control in Menu.Controls)
                if (control.Visible)
                    shown.Add(control.Caption);
            return shown;
        }

        /// <summary>Clicks the visible EditGrid menu item whose caption starts with the text.</summary>
        public void Click(string caption)
        {
            foreach (CommandBarControl control in Menu.Controls)
                if (control.Visible && control.Caption.StartsWith(caption))
                {
                    ((CommandBarButton)control).Execute();
                    return;
                }
            throw new InvalidOperationException("no menu item " + caption);
        }

        /// <summary>Logs in through the menu's Login item and LoginForm, as a user does.</summary>
        public void Login(string login, string password, bool remember = false)
        {
            Dialogs.On<AuthenticationForm>(form =>
            {
                form.fillData(login, password, remember);
                Dialogs.Field<Button>(form, "okButton").PerformClick();
            });
            Click("Login");
        }

        /// <summary>The service as another client sees it, through the API client.</summary>
        public RenleTecService Api(string login, string password)
        {
            RenleTecService service = new RenleTecService("tests", new Uri(BaseUrl));
            service.Authenticate(login, password);
            return service;
        }

        /// <summary>Pumps the window messages until the condition holds, or fails after the time-out.</summary>
        public static void WaitFor(Func<bool> condition, string what, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            try
            {
                Unload();
            }
            finally
            {
                StopServer();
                Dialogs.Reset();
                // Forms left undisposed would be finalized at the end of the run, where mono's
                // Form.Dispose fails on its owner's disposed font.
                foreach (Form form in Application.OpenForms)
                    Dialogs.Seen.Add(form);
                Dialogs.Seen.Reverse();
                foreach (Form form in Dialogs.Seen)
                    form.Dispose();
                Dialogs.Seen.Clear();
            }
        }
    }

    /// <summary>
    /// Answers the dialogs that the add-in shows on the test's thread: a handler registered for a
    /// form's type acts on it once it shows; a message box is recorded and answered (its first
    /// button unless an answer is queued). A modal dialog's own loop runs the timer.
    /// </summary>
    public static class Dialogs
    {
        public static readonly List<string> Messages = new List<string>();
        public static readonly Queue<DialogResult> Answers = new Queue<DialogResult>();
        /// <summary>Every form seen open, for the host to dispose.</summary>
        public static readonly List<Form> Seen = new List<Form>();
        private static readonly List<KeyValuePair<Type, Action<Form>>> handlers = new List<KeyValuePair<Type, Action<Form>>>();
        private static readonly HashSet<Form> handled = new HashSet<Form>();
        private static System.Windows.Forms.Timer timer;

        public static void Reset()
        {
            Messages.Clear();
            Answers.Clear();
            handlers.Clear();
            handled.Clear();
            if (timer == null)
            {
                timer = new System.Windows.Forms.Timer();
                timer.Interval = 50;
                timer.Tick += delegate { Tick(); };
                timer.Start();
            }
        }

        /// <summary>Acts on the next form of this type that shows.</summary>
        public static void On<T>(Action<T> act) where T : Form
        {
            handlers.Add(new KeyValuePair<Type, Action<Form>>(typeof(T), form => act((T)form)));
        }

        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        private static void Tick()
        {
            List<Form> open = new List<Form>();
            foreach (Form form in Application.OpenForms)
                open.Add(form);
            foreach (Form form in open)
            {
                if (!Seen.Contains(form))
                    Seen.Add(form);
                if (!form.Visible || handled.Contains(form))
                    continue;
                if (form.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm")
                {
                    handled.Add(form);
                    Messages.Add(Field<string>(form, "msgbox_text"));
                    Button[] buttons = Field<Button[]>(form, "buttons");
                    DialogResult answer = Answers.Count > 0 ? Answers.Dequeue() : DialogResult.None;
                    Button chosen = Array.Find(buttons, b => b != null && b.DialogResult == answer) ?? buttons[0];
                    chosen.PerformClick();
                    return;
                }
                int index = handlers.FindIndex(h => h.Key.IsInstanceOfType(form));
                if (index >= 0)
                {
                    handled.Add(form);
                    Action<Form> act = handlers[index].Value;
                    handlers.RemoveAt(index);
                    act(form);
                    return;
                }
            }
        }
    }
}
