/*
 * Turns one incoming Submit-A-Plan document into a stored SAP application. Process maps the
 * document's root element name to a document type and builds an application from the XML. It
 * inserts the application unless its SubID is already stored, writes the returned number into the
 * APPNO element, marks the result changed and sends a new-application email. Failures inside the
 * try are logged and reported by error email instead of being thrown.
 */
using System;
using DataGate;
using GALRENO.UniformAppServices;
using GALRENO.UniformAppServices.LogService;
using GALRENO.CentralServices.SC.Authentication;
using GALRENO.Modules.SAP;

namespace GALRENO.Connectors.SubmitAPlanConnector
{
	/// <summary>
	/// Summary description for SAPProcessor.
	/// </summary>
	public class SAPProcessor
	{
		private SAPEmailNotificationHelper m_emailHelper;
		private UniformAuthenticationManager m_uniformAuthManager;

		public SAPProcessor 
			(ref UniformAuthenticationManager ufAuthMgr, ref EmailNotificationSettingsType emailConfig)
		{
			m_uniformAuthManager = ufAuthMgr;
			m_emailHelper = new SAPEmailNotificationHelper(emailConfig);
		}

		/// <summary>
		/// Member names must match the document's root element name; the numeric value is what
		/// CreateFromXML receives.
		/// </summary>
		enum SAPDocumentType
		{
			DGSAPApplication1_0 = 1,
			DGSAPBuildingNotice1_0 = 2,
			DGSAPRegularisationCertificate1_0 = 3,
			DGSAPReplacementDoorsAndWindows1_0 = 4
		}

		/// <summary>
		/// INCOMING when "watching" or direct call
		/// </summary>
		/// <param name="dataGateXmlObject"></param>
		/// <param name="dataGateRequest"></param>
		/// <param name="dgRes"></param>
		public void Process(ref DGXML dataGateXmlObject, DGateRequest dataGateRequest, ref DGateResult dgRes)
		{
			try
			{
				using (SAPManager dm = new SAPManager(m_uniformAuthManager.CurrentCredentials))
				{
					// For example, the root element DGSAPBuildingNotice1_0 parses to 2; an unknown
					// name makes Enum.Parse throw, and that ends in the error email.
					SAPDocumentType sapDocType = (SAPDocumentType)Enum.Parse(typeof(SAPDocumentType), dataGateXmlObject.DocumentElement);

					SAPApplication sapApp = SAPApplication.CreateFromXML(
						dataGateXmlObject.XML, (int)sapDocType);

					if (sapApp != null)
					{
						//check whether there is already inserted SAP app for sub-id in order to prevent reinsertion (change of url)
						if (dm.GetSAPApplicationBySubID(sapApp.SubID) == null)
						{
							string insertedApp_ApplNum = dm.CreateSAPApplication(sapApp);
							if (insertedApp_ApplNum != String.Empty)
							{
								dataGateXmlObject.set_Values(dataGateXmlObject.ElementID("APPNO"), insertedApp_ApplNum);
								
								// DGRES_CHANGED tells DataGate the XML was modified, here with the
								// new APPNO value.
								dgRes = DGateResult.DGRES_CHANGED; //Will attempt to set the new XML still
								this.m_emailHelper.SendNewApplicationNotification(sapApp);

							}
							else
							{
								throw new UniformException("Unable to create new SAP Application for SUBID "+sapApp.SubID);
							}
						}
						else
						{
							throw new UniformException("Unable to create new SAP Application due to SUBID "+sapApp.SubID+" already being in use");
						}
						return;
					}
					else
					{
						throw new UniformException("Unable to extract detail from Submit-A-Plan XML");
					}
				}
			}
			catch (Exception ex)
			{
				ProcessScopedLog.Error(ex.Message);
				m_emailHelper.SendErrorNotification(ex);
			}
		}
	}


}
