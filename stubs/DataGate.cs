// Stand-in for the DataGate client's COM library, which delivers the submissions. It reads each
// *.xml file from an inbox folder (environment variable DATAGATE_INBOX, default "DataGate" under the
// working folder), raises DataRead for it as a new request and then moves it to done/ in the inbox.
using System;
using System.IO;
using System.Threading;
using System.Xml;

namespace DataGate
{
	public enum DGateRequest
	{
		DGREQ_NEW = 1
	}

	public enum DGateResult
	{
		DGRES_UNCHANGED,
		DGRES_CHANGED
	}

	public delegate void __DGate_DataReadEventHandler(ref DGXML xml, DGateRequest request, ref DGateResult result);

	/// <summary>
	/// One submission's XML document.
	/// </summary>
	public class DGXML
	{
		private XmlDocument m_document = new XmlDocument();

		public DGXML(string xml)
		{
			m_document.PreserveWhitespace = true;
			m_document.LoadXml(xml);
		}

		/// <summary>
		/// The name of the root element.
		/// </summary>
		public string DocumentElement
		{
			get
			{
				return m_document.DocumentElement.Name;
			}
		}

		public string XML
		{
			get
			{
				return m_document.OuterXml;
			}
		}

		/// <summary>
		/// The position of the first element of that name among all the document's elements, or -1.
		/// </summary>
		public int ElementID(string name)
		{
			XmlNodeList elements = m_document.GetElementsByTagName("*");
			for (int i = 0; i < elements.Count; i++)
			{
				if (elements[i].Name == name)
				{
					return i;
				}
			}
			return -1;
		}

		public void set_Values(int elementID, string value)
		{
			m_document.GetElementsByTagName("*")[elementID].InnerText = value;
		}
	}

	/// <summary>
	/// Polls the inbox about once a second and hands each file to the attached read handler.
	/// </summary>
	public class DGateClass
	{
		public string CompanyName;
		public string ProductName;
		public string ProgramName;
		public short ProgramVersionMajor;
		public short ProgramVersionMinor;

		private string m_inbox;
		private object m_lock = new object();
		private __DGate_DataReadEventHandler m_dataRead;

		public DGateClass()
		{
			m_inbox = Environment.GetEnvironmentVariable("DATAGATE_INBOX");
			if (m_inbox == null || m_inbox.Length == 0)
			{
				m_inbox = "DataGate";
			}
			Directory.CreateDirectory(Path.Combine(m_inbox, "done"));
			Thread poller = new Thread(new ThreadStart(poll));
			poller.IsBackground = true;
			poller.Start();
		}

		/// <summary>
		/// Adding and removing wait for a submission being handled, so none is handled after removal.
		/// </summary>
		public event __DGate_DataReadEventHandler DataRead
		{
			add
			{
				lock (m_lock)
				{
					m_dataRead += value;
				}
			}
			remove
			{
				lock (m_lock)
				{
					m_dataRead -= value;
				}
			}
		}

		private void poll()
		{
			while (true)
			{
				Thread.Sleep(1000);
				string[] files = Directory.GetFiles(m_inbox, "*.xml");
				Array.Sort(files);
				foreach (string file in files)
				{
					lock (m_lock)
					{
						if (m_dataRead == null)
						{
							break;
						}
						deliver(file);
					}
				}
			}
		}

		private void deliver(string file)
		{
			DGateResult result = DGateResult.DGRES_UNCHANGED;
			try
			{
				DGXML xml = new DGXML(File.ReadAllText(file));
				m_dataRead(ref xml, DGateRequest.DGREQ_NEW, ref result);
				if (result == DGateResult.DGRES_CHANGED)
				{
					File.WriteAllText(file, xml.XML);
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("DataGate: " + file + ": " + ex.Message);
			}
			string done = Path.Combine(Path.Combine(m_inbox, "done"), Path.GetFileName(file));
			File.Delete(done);
			File.Move(file, done);
		}
	}
}
