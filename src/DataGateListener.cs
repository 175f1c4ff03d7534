/*
 * Binds a DataGate object to program identity settings and passes its DataRead events to a fresh
 * SAPProcessor. The constructor copies the company, product, program and version fields onto the
 * DataGate object. ListenForSapApplications subscribes HandleReadEvent to DataRead, and
 * StopListening removes that same stored delegate. The authentication manager must be set before
 * events arrive, because each new-document event hands it, with the email settings, to the
 * processor.
 */
using System;
using GALRENO.UniformAppServices.LogService;
using DataGate;
using GALRENO.CentralServices.SC.Authentication;

namespace GALRENO.Connectors.SubmitAPlanConnector
{
	/// <summary>
	/// Summary description for DataGateListener.
	/// </summary>
	public class DataGateListener
	{
		private DataGate.DGateClass mDataGate;
		/// <summary>
		/// Kept in a field so StopListening can unsubscribe the exact delegate instance that was
		/// added.
		/// </summary>
		private DataGate.__DGate_DataReadEventHandler mReadDelegate;
		private GALRENO.CentralServices.SC.Authentication.UniformAuthenticationManager m_uniformAuthManager;
		private EmailNotificationSettingsType _emailConfig;
		
		#region Properties
		/// <summary>
		/// Write-only; SAPCommand assigns it just before it starts listening.
		/// </summary>
		public GALRENO.CentralServices.SC.Authentication.UniformAuthenticationManager AuthenticationManager
		{
			set
			{
				m_uniformAuthManager = value;
			}
		}
		#endregion

		#region class DataGateSettingsType
		/// <summary>
		/// Filled by XML deserialization from the DataGateSettings element of the connector's
		/// configuration section.
		/// </summary>
		public class DataGateSettingsType
		{
			public string CompanyName;
			public string ProductName;
			public string ProgramName;
			public short  ProgramVersionMajor;
			public short  ProgramVersionMinor;
		}
		#endregion

		#region constructor
		/// <summary>
		/// Construct DataGate object instance
		/// </summary>
		/// <param name="config">configuration info</param>
		/// <param name="emailConfig">email config</param>
		public DataGateListener( DataGateSettingsType config, EmailNotificationSettingsType emailConfig )
		{
			// Any failure while creating or configuring the DataGate object is logged and rethrown
			// as a UniformException, so the constructor of SAPCommand fails as well.
			try
			{
				_emailConfig = emailConfig;
				mDataGate = new DataGate.DGateClass();

				ProcessScopedLog.Debug("....Setting BindingInfo.");
				ProcessScopedLog.Debug("......CompanyName " + config.CompanyName);
				ProcessScopedLog.Debug("......ProductName " + config.ProductName);
				ProcessScopedLog.Debug("......ProgramName " + config.ProgramName);
				ProcessScopedLog.Debug("......ProgramVersionMajor " + config.ProgramVersionMajor);
				ProcessScopedLog.Debug("......ProgramVersionMinor " + config.ProgramVersionMinor);

				mDataGate.CompanyName		= config.CompanyName;
				mDataGate.ProductName 		= config.ProductName;
				mDataGate.ProgramName 		= config.ProgramName;
				mDataGate.ProgramVersionMajor = config.ProgramVersionMajor;
				mDataGate.ProgramVersionMinor = config.ProgramVersionMinor;
			
				ProcessScopedLog.Debug("....BindingInfo set.");
			}
			catch (Exception ex)
			{
				ProcessScopedLog.Error("An error occurred initializing DataGate with BindingInfo", ex);
				throw new UniformAppServices.UniformException("An error occurred initializing DataGate with BindingInfo", ex);
			}
		}
		#endregion


		public void ListenForSapApplications()
		{
			ProcessScopedLog.Debug("....Starting DataGate Listener.");
			mReadDelegate = new DataGate.__DGate_DataReadEventHandler(HandleReadEvent);
			mDataGate.DataRead += mReadDelegate;
			ProcessScopedLog.Debug("....DataGate Listener was started.");
		}

		public void StopListening()
		{
			try
			{
				ProcessScopedLog.Debug("....Stopping DataGate Listener.");
				// Removing works only with the delegate stored by ListenForSapApplications; any
				// exception here is wrapped in a UniformException without being logged first.
				mDataGate.DataRead -= mReadDelegate;
				ProcessScopedLog.Debug("....DataGate Listener was stopped.");
			}
			catch (Exception ex)
			{
				throw new UniformAppServices.UniformException("An error occurred whilst trying to remove delegate from the event handler", ex);
			}
		}

		/// <summary>
		/// Supplant the listen approach with a direct call.
		/// </summary>
		/// <param name="dataGateXmlObject"></param>
		public void HandleReadEvent(ref DataGate.DGXML dataGateXmlObject, DataGate.DGateRequest dataGateRequest, ref DataGate.DGateResult dgRes)
		{
			try
			{
				ProcessScopedLog.Debug("....DataGate Read Event triggered.");
				// Only DGREQ_NEW requests are processed; for any other kind of request the event
				// is logged and dgRes is left as DataGate passed it.
				if ( dataGateRequest == DataGate.DGateRequest.DGREQ_NEW )
				{
					// A new processor is created for each event, sharing this listener's
					// authentication manager and email settings.
					SAPProcessor sapProcessor = new SAPProcessor(ref m_uniformAuthManager, ref _emailConfig);
					sapProcessor.Process(ref dataGateXmlObject, dataGateRequest, ref dgRes);
				}
				ProcessScopedLog.Debug("....DataGate Read Event complete.");
			}
			catch (Exception ex)
			{
				ProcessScopedLog.Error("An error occurred whilst handling a new read event", ex);
				// Errors inside Process are handled by the processor itself, so this mostly
				// carries failures from building the processor back to DataGate.
				throw new UniformAppServices.UniformException("An error occurred whilst handling a new read event", ex);
			}
		}
	}

}
