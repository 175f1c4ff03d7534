// Stand-in for the back-office system's module for these applications: it reads a submission's
// details from its XML and keeps the created applications in memory, one store for the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using GALRENO.UniformAppServices.Emissaries.DataAccess;

namespace GALRENO.Modules.SAP
{
	public class SAPApplication
	{
		public string SubID;
		public string UniqueIdentifier;
		public string ReferenceValue;
		public string APP_ADDRESS;
		public DateTime DATETIMERECEIVED;

		/// <summary>
		/// Reads SUBID, UNIQUEIDENTIFIER, APP_ADDRESS and DATETIMERECEIVED; null when there is no SUBID.
		/// </summary>
		public static SAPApplication CreateFromXML(string xml, int documentType)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			SAPApplication app = new SAPApplication();
			app.SubID = elementText(document, "SUBID");
			if (app.SubID == null)
			{
				return null;
			}
			app.UniqueIdentifier = elementText(document, "UNIQUEIDENTIFIER");
			app.APP_ADDRESS = elementText(document, "APP_ADDRESS");
			string received = elementText(document, "DATETIMERECEIVED");
			if (received != null)
			{
				app.DATETIMERECEIVED = DateTime.Parse(received, CultureInfo.InvariantCulture);
			}
			return app;
		}

		private static string elementText(XmlDocument document, string name)
		{
			XmlNodeList elements = document.GetElementsByTagName(name);
			if (elements.Count == 0)
			{
				return null;
			}
			return elements[0].InnerText;
		}
	}

	public class SAPManager : IDisposable
	{
		private static Dictionary<string, SAPApplication> m_applications = new Dictionary<string, SAPApplication>();
		private static int m_lastNumber;

		public SAPManager(UniformCredentials credentials)
		{
		}

		public SAPApplication GetSAPApplicationBySubID(string subId)
		{
			lock (m_applications)
			{
				SAPApplication app;
				m_applications.TryGetValue(subId, out app);
				return app;
			}
		}

		/// <summary>
		/// Stores the application under the next application number and returns that number.
		/// </summary>
		public string CreateSAPApplication(SAPApplication app)
		{
			lock (m_applications)
			{
				m_lastNumber++;
				app.ReferenceValue = m_lastNumber.ToString();
				m_applications[app.SubID] = app;
				return app.ReferenceValue;
			}
		}

		public void Dispose()
		{
		}
	}
}
