/*
 * Invokers run one shared SAP command when a subclass's trigger check passes. Enable clears the
 * command's TimeToDie flag and runs it. Disable sets the flag and terminates the command.
 * RunOnceInvoker's check always passes, so its Enable runs the command once.
 */
using System.Threading;
using GALRENO.UniformAppServices.LogService;

namespace GALRENO.Connectors.SubmitAPlanConnector.CommandInvokers
{
	/// <summary>
	/// Summary description for SAPCommandInvoker.
	/// </summary>
	public abstract class SAPCommandInvoker
	{

		/// <summary>
		/// Written only through InternalEnabled, so subclasses can change it while outside callers
		/// can only read Enabled.
		/// </summary>
		private bool m_bEnabled;

		public bool Enabled
		{
			get
			{
				return m_bEnabled;
			}
		}

		protected bool InternalEnabled
		{
			get
			{
				return m_bEnabled;
			}

			set
			{
				m_bEnabled = value;
			}
		}

		/// <summary>
		/// Building the command reads configuration and creates the DataGate listener, so a failure
		/// there surfaces when the invoker is constructed.
		/// </summary>
		protected SAPCommand m_sapCommand = new SAPCommand();

		public SAPCommandInvoker()
		{
		}

		public void Enable()
		{
			InternalEnabled = true;
			m_sapCommand.TimeToDie = false;
			ProcessScopedLog.Debug("Invoker enabled.");

			if ( Enabled )
			{
				try
				{
					if ( checkInvocationTriggers() )
					{
						ProcessScopedLog.Debug("Invocation triggered.");
						m_sapCommand.execute();
					}
				}
				catch ( ThreadInterruptedException )
				{
					// An interrupt sent by the thread controller ends the run and clears the
					// enabled flag instead of propagating.
					ProcessScopedLog.Debug("Thread interrupted.");
					InternalEnabled = false;
				}
			}
		}

		public void Disable()
		{
			ProcessScopedLog.Debug("Invoker disabled.");
			InternalEnabled = false;
			m_sapCommand.TimeToDie = true;
			m_sapCommand.terminate();
		}

		protected abstract bool checkInvocationTriggers();
	}

	/// <summary>
	/// This invoker object will run the SAP command once.
	/// </summary>
	public class RunOnceInvoker : SAPCommandInvoker
	{

		public RunOnceInvoker()
		{
			ProcessScopedLog.Debug("RunOnceInvoker created.");
		}


		protected override bool checkInvocationTriggers()
		{
			return true;
		}
	}
}
