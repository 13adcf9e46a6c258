/*
 * Collects log4net events in memory and shows them in this form's read-only text box. The
 * constructor makes a MemoryAppender the root appender and starts a background thread. Every 500
 * ms that thread pops pending events, formats them, appends them under a lock to a shared
 * StringBuilder, and posts the new text to the UI thread. Once the buffer passes 30000 characters
 * it drops its oldest lines and posts a full redraw instead. Closing the window only hides it
 * until Shutdown has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;

namespace EvbeDex
{
    public partial class ActivityDialog : Form
    {
		private delegate void UpdateLogDelegate(string block);

		private delegate void UpdateWholeLogDelegate();


        private bool shutdown = false;
		MemoryAppender memoryAppender;
        Thread logWatcher;
		private bool logWatching = true; // Initialized to true.
		private StringBuilder debugLog =
			new StringBuilder(32767);
		private readonly object padlock = new object();
        public ActivityDialog()
        {
            InitializeComponent();
            
            this.Closing += new CancelEventHandler(DebugLog_Closing);

            memoryAppender = new MemoryAppender();
            log4net.Layout.PatternLayout patternLayout = new PatternLayout();
            // Level padded to five characters, the last part of the logger name, the message and a
            // newline, e.g. "DEBUG [ConfigTable]: text".
            patternLayout.ConversionPattern = "%-5p [%c{1}]: %m%n";
            patternLayout.ActivateOptions();
            memoryAppender.Layout = patternLayout;
            // Configuring log4net with this appender makes events from loggers in the default
            // repository reach it.
            BasicConfigurator.Configure(memoryAppender);
            


            logWatcher = new Thread(new ThreadStart(LogWatcher));
            logWatcher.Start();
        }

        /// <summary>
        /// Unless Shutdown has set the flag, the close is cancelled and the form is hidden. The
        /// form keeps its window handle, so it can be shown again while the watcher goes on posting
        /// to it.
        /// </summary>
        private void DebugLog_Closing(object sender, CancelEventArgs e)
        {
            if (!shutdown)
            {
                Hide();
                e.Cancel = true;
            }
        }

        public void Shutdown()
        {
            shutdown = true;
            // The flag is cleared before Close, and Join waits up to one 500 ms sleep for the
            // watcher loop to exit, so it posts nothing to the closed window.
            logWatching = false;
            logWatcher.Join();
            this.Close();
        }
    
		private void LogWatcher()
		{
			while (logWatching)
			{
                LoggingEvent[] logBlock = memoryAppender.PopAllEvents();
				if (logBlock != null && logBlock.Length > 0)
				{
					// The appender is emptied by the same read, so only new events are formatted on
					// the next pass.
					StringBuilder formattedBlock = new StringBuilder();
					
                    foreach (LoggingEvent ev in logBlock)
                    {
                        StringWriter sw = new StringWriter();
                        memoryAppender.Layout.Format(sw, ev);
                        formattedBlock.Append(sw.ToString());
                    }
					lock (padlock)
					{
						debugLog.Append(formattedBlock);
					}

					// Make sure the log doesn't grow too big:
					if (debugLog.Length > 30000)
					{
						lock (padlock)
						{
							// Cuts the front at the first carriage return at or after index 5000,
							// plus one character for the line feed, so whole lines go. E.g. with
							// 30,120 characters and that return at 5,030, 5,032 are dropped and
							// 25,088 kept. With no return there, IndexOf gives -1 and one
							// character is removed.
							debugLog.Remove(0,
								debugLog.ToString().IndexOf('\r', 5000) + 2);
						}
						// BeginInvoke needs a window handle. Before one exists the text stays only
						// in debugLog and appears at the next full redraw.
						if (this.IsHandleCreated)
						{
							// After a trim the box is rebuilt from the buffer rather than appended
							// to, so removed lines leave the display too.
							this.BeginInvoke(new UpdateWholeLogDelegate
								(UpdateWholeLog), null);
						}
					}
					else
					{
						if (this.IsHandleCreated)
						{
							this.BeginInvoke(new UpdateLogDelegate(UpdateLog),
								new object[] { formattedBlock.ToString() });
						}
					}
				}
				Thread.Sleep(500);

			}
		}

		private void UpdateLog(string block)
		{
			ActivityLog.AppendText(block);
		}

		private void UpdateWholeLog()
		{
			ActivityLog.Clear();
			lock (padlock)
			{
				ActivityLog.AppendText(debugLog.ToString());
			}
		}

		private void DebugLog_Load(object sender, EventArgs e)
		{
			this.Invoke(
				new UpdateWholeLogDelegate(UpdateWholeLog), null);
		}

        private void richTextBox1_TextChanged(object sender, EventArgs e)
        {

        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void splitContainer1_Panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void splitContainer1_Panel2_Paint(object sender, PaintEventArgs e)
        {

        }
        
    }
}
