using System;
using System.Xml;
using System.Xml.Serialization;
using System.Configuration;
using GALRENO.UniformAppServices.Email;

namespace GALRENO.Connectors.SubmitAPlanConnector
{

	#region Submit A Plan Connector settings class
	/// <summary>
	/// class to deserialise UNI-form Submit A Plan Connector settings from app config
	/// </summary>
	[XmlRoot("SubmitAPlanConnectorSection", Namespace="", IsNullable=false)]
	public class SubmitAPlanConnectorSettings
	{
		/// <summary>
		/// The connector's UNI-form credentials
		/// </summary>
		public UniformCredentialsType UniformCredentials;

		/// <summary>
		/// Email addresses to use for various notifications
		/// </summary>
		public EmailNotificationSettingsType EmailNotificationSettings;

		/// <summary>
		/// datagate binding information
		/// </summary>
		public DataGateListener.DataGateSettingsType DataGateSettings;
	}


	/// <summary>
	/// UNI-form credentials required by the connector to do work
	/// </summary>
	public class UniformCredentialsType
	{
		/// <summary>
		/// The UNI-form dB alias to use during login
		/// </summary>
		public string UniformDbAliasID;
		
		/// <summary>
		/// The name of the UNI-form user to use during login
		/// </summary>
		public string UniformUserName;
		
		/// <summary>
		/// The UNI-form user's password.
		/// </summary>
		public string UniformUserPassword;
	}

	/// <summary>
	/// Settings used for notification emails
	/// </summary>
	public class EmailNotificationSettingsType
	{
		/// <summary>
		/// The name of the smtp server to use for sending email notifications
		/// </summary>
		public string SmtpServerName;

		/// <summary>
		/// Object describing the error notification message to be used
		/// </summary>
		public SerializableMailMessage ErrorNotification;

		/// <summary>
		/// Object describing the new job notification message to be used
		/// </summary>
		public SerializableMailMessage NewApplicationNotification;
	}

	#endregion

	#region IXMLSerializableSectionHandler
	public class SubmitAPlanConnectorSectionHandler : IConfigurationSectionHandler
	{
		/// <summary>
		/// The whole section XML is deserialised into SubmitAPlanConnectorSettings. The root must
		/// be SubmitAPlanConnectorSection with no namespace, and element names must match the
		/// public field names.
		/// </summary>
		public object Create(object parent, object configContext,
			XmlNode section)
		{
			XmlSerializer xs = new XmlSerializer(typeof(SubmitAPlanConnectorSettings));
			// Elements missing from the section leave their fields null. UniformCredentials and
			// DataGateSettings are read without null checks, so both must be present.
			return xs.Deserialize(new XmlNodeReader(section));
		}
	}
	#endregion
}
