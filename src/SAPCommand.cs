/*
 * Manages one connector session. The constructor loads the connector configuration section and
 * builds a DataGateListener from it. execute logs in with the configured credentials if none exist
 * yet and then starts listening. terminate stops listening and logs out. TimeToDie is only stored
 * and logged here; the invokers set it when they enable and disable.
 */
using System;
using System.Configuration;
using GALRENO.UniformAppServices;
using GALRENO.UniformAppServices.Emissaries.DataAccess;
using GALRENO.UniformAppServices.LogService;
using GALRENO.Modules.SAP;
using GALRENO.CentralServices.SC;
using GALRENO.CentralServices.SC.Authentication;

namespace GALRENO.Connectors.SubmitAPlanConnector
{
	/// <summary>
	/// Summary description for SAPCommand.
	/// </summary>
	public class SAPCommand
	{
		private SubmitAPlanConnectorSettings m_config;
		private DataGateListener			m_dgListener;
		private bool m_bTimeToDie = false;
		/// <summary>
		/// Created with the command; execute lends this same instance to the listener, so each
		/// processor works with its CurrentCredentials.
		/// </summary>
		private UniformAuthenticationManager m_uniformAuthManager = new UniformAuthenticationManager();

		public SAPCommand()
		{
			ProcessScopedLog.Debug("..Initializing SAPCommand.");
			configure();

			ProcessScopedLog.Debug("....Initializing DataGate.");
			m_dgListener = new DataGateListener(m_config.DataGateSettings, m_config.EmailNotificationSettings);
			ProcessScopedLog.Debug("....DataGate initialized.");

			ProcessScopedLog.Debug("..SAPCommand initialized.");
		}

		/// <summary>
		/// uses the .NET Framework configuration file mechanism to get an instance
		/// of the SubmitAPlanConnectorSettings object populated with config params
		/// </summary>
		private void configure()
		{
			// The configured section handler deserializes the named section into
			// SubmitAPlanConnectorSettings; if the section is absent, m_config is null and the
			// constructor fails when it reads the settings.
			m_config = (SubmitAPlanConnectorSettings)ConfigurationSettings.GetConfig("GALRENO.Uniform/SubmitAPlanConnectorSection");
		}

		public bool TimeToDie
		{
			get
			{
				return m_bTimeToDie;
			}

			set
			{
				ProcessScopedLog.Debug("TimeToDie flag set on SAPCommand: " + value.ToString());
				m_bTimeToDie = value;
			}
		}

		/// <summary>
		/// carry out 
		/// </summary>
		public void execute()
		{
			try
			{
				// Logs in before subscribing, so the first incoming document already finds
				// credentials available.
				checkloggedOnToUniform();

				ProcessScopedLog.Info("Beginning Connector session with DataGate.");
				m_dgListener.AuthenticationManager = m_uniformAuthManager;
				m_dgListener.ListenForSapApplications();
			}
			catch (Exception ex)
			{
				ProcessScopedLog.Error("An error occured", ex);
				// Rethrown after logging, so it reaches Enable, which catches only
				// ThreadInterruptedException.
				throw;
			}
		}

		public void terminate()
		{
			try
			{
				ProcessScopedLog.Info("Stopping Connector session with DataGate.");

				// If unsubscribing throws, logout is skipped and the exception is logged and
				// rethrown.
				m_dgListener.StopListening();
				ProcessScopedLog.Info("Completed Connector session with DataGate.");
				logoutFromUniform();
			}
			catch (Exception ex)
			{
				ProcessScopedLog.Error("An error occured", ex);
				throw;
			}
		}

		#region Helpers

		/// <summary>
		/// Logs in only when CredentialsExist reports none, so repeated execute calls reuse the
		/// session; a failed login throws UniformSecurityException, which stops execute before
		/// listening starts.
		/// </summary>
		private void checkloggedOnToUniform()
		{
			//do not (re)login if already logged in
			if (!m_uniformAuthManager.CredentialsExist())
			{
				ProcessScopedLog.Info("Portal Connector is attempting to log into to UNI-form using the supplied credentials.");

				GALRENO.CentralServices.SC.Authentication.LoginResponse loginResponse = 
					m_uniformAuthManager.LoginToUniform(
					m_config.UniformCredentials.UniformDbAliasID,
					m_config.UniformCredentials.UniformUserName,
					m_config.UniformCredentials.UniformUserPassword,
					/*allowObscureDbAliases*/true);

				if ( loginResponse.LogonSuccessful )
				{
					ProcessScopedLog.Info("Portal Connector successfully logged on to UNI-form.");
				}
				else
				{
					//cannot log in; bail
					throw new UniformSecurityException("The Portal Connector failed to log on to UNI-form.  Check the Connector configuration.  The message was: " + loginResponse);
				}
			}
		}

		private void logoutFromUniform()
		{
			ProcessScopedLog.Info("Logging out from UNI-form...");
			try
			{
				m_uniformAuthManager.LogoutFromUniform(LogoutLogType.Normal);
				ProcessScopedLog.Info("Logout complete.");
			}
			catch (Exception ex)
			{
				// Logout errors are logged at info level and swallowed, so terminate still
				// completes after a successful unsubscribe.
				ProcessScopedLog.Info("An error occured during an attempt to logout from UNI-form.", ex);
			}
		}
		#endregion
	}
}
