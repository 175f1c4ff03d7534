/*
 * Runs a command invoker on its own named background thread and shuts it down later. Start hands
 * the invoker's Enable method to a new thread. Stop interrupts the thread if it is blocked,
 * disables the invoker and then waits for the thread to end.
 */
using System;
using System.Threading;
using GALRENO.Connectors.SubmitAPlanConnector.CommandInvokers;
using GALRENO.UniformAppServices;
using GALRENO.UniformAppServices.LogService;

namespace GALRENO.Connectors.SubmitAPlanConnector.CommandInvokers
{
	/// <summary>
	/// Summary description for InvokerThreadController.
	/// </summary>
	public class InvokerThreadController
	{
		/// <summary>
		/// Incremented on every start and never reset, so the first thread is named
		/// SAP_CMDINVOKER_1, the second SAP_CMDINVOKER_2, and so on.
		/// </summary>
		private static int m_iInvokerThreadCount;

		private InvokerThreadController()
		{
			
		}


		public static Thread StartInvokerThread( SAPCommandInvoker commandInvoker )
		{
			m_iInvokerThreadCount++;
			string threadName = String.Concat("SAP_CMDINVOKER_", m_iInvokerThreadCount);
			ThreadStart threadStart = new ThreadStart( commandInvoker.Enable );
			Thread opThread = new Thread( threadStart );
			opThread.Name = threadName;
			opThread.IsBackground = true;
			opThread.Start();
			
			ProcessScopedLog.Debug(String.Concat("Invoker thread \"",threadName,"\" started."));
			return opThread;
		}

		public static void StopInvokerThread( Thread invokerSvcThread, SAPCommandInvoker commandInvoker )
		{
			string name = invokerSvcThread.Name;
			// Interrupt is sent only when the thread is waiting, sleeping or joining; Enable
			// catches the resulting ThreadInterruptedException.
			if ( (invokerSvcThread.ThreadState & ThreadState.WaitSleepJoin) != 0 )
				invokerSvcThread.Interrupt();

			commandInvoker.Disable();
			// Blocks the caller until Enable returns on the worker thread.
			invokerSvcThread.Join();
			ProcessScopedLog.Debug(String.Concat("Invoker thread \"",name, "\" destroyed."));
		}
	}
}
