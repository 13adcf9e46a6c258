using System;
using System.Runtime.InteropServices;
using Extensibility;
using System.Resources;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex
{
	/// <summary>
	/// The object for implementing an Add-in.
	/// </summary>
	[GuidAttribute("396091CB-4553-43D8-B67D-E2C47D0B7A4E"), ProgId("EvbeDex.Connect")]
	public class Connect : Object, Extensibility.IDTExtensibility2
	{
        /// <summary>
        /// The add-in is created on connection, initialized once startup completes, and disposed
        /// when shutdown begins.
        /// </summary>
        EditGridExcelAddin addin;


		public Connect()
		{
		}

		/// <summary>
		///		Implements the OnConnection method of the IDTExtensibility2 interface.
		///		Receives notification that the Add-in is being loaded.
		/// </summary>
		/// <param name='application'>
		///		Root object of the host application.
		/// </param>
		/// <param name='connectMode'>
		///		Describes how the Add-in is being loaded.
		/// </param>
		/// <param name='addInInst'>
		///		Object representing this Add-in.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
            // The host passes its Excel Application object here, and it is cast directly.
            addin = new EditGridExcelAddin((Excel.Application) application);
        }

		/// <summary>
		///		Implements the OnStartupComplete method of the IDTExtensibility2 interface.
		///		Receives notification that the host application has completed loading.
		/// </summary>
		/// <param name='custom'>
		///		Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
           
            // Initialization waits until this point because the host has finished loading only
            // now.
            addin.Init();
        }

		/// <summary>
		///		Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
		///		Receives notification that the host application is being unloaded.
		/// </summary>
		/// <param name='custom'>
		///		Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
            // Disposal runs at the start of shutdown, which fires the OnDispose handlers, such as
            // the one that deletes temporary workbook files.
            addin.Dispose();
        }
        
		/// <summary>
		///		Implements the OnDisconnection method of the IDTExtensibility2 interface.
		///		Receives notification that the Add-in is being unloaded.
		/// </summary>
		/// <param name='disconnectMode'>
		///		Describes how the Add-in is being unloaded.
		/// </param>
		/// <param name='custom'>
		///		Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        /// <summary>
        /// Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
        /// Receives notification that the collection of Add-ins has changed.
        /// </summary>
        /// <param name="custom">Array of parameters that are host application specific.</param>
        /// <seealso class="IDTExtensibility2" />		
        public void OnAddInsUpdate(ref Array custom)
        {
        }
    }
}
