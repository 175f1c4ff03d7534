/*
 * Drives the connector's listener, its start and stop, and its command through whole submissions,
 * then checks the mails and the XML they leave. Each test gets its own temporary inbox through
 * DATAGATE_INBOX, while one SMTP listener, shared by all tests, gathers the mails and is emptied
 * as each test starts. handle builds a freshly logged-on listener for each call and feeds it one
 * document. submission builds the documents with an empty APPNO, and appNo reads back whatever
 * number the connector wrote there.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using DataGate;
using GALRENO.CentralServices.SC.Authentication;
using GALRENO.Connectors.SubmitAPlanConnector.CommandInvokers;
using GALRENO.UniformAppServices;
using Xunit;

namespace GALRENO.Connectors.SubmitAPlanConnector.Tests
{
	/// <summary>
	/// The connector's jobs through its own classes, over the stand-ins, with the settings of this
	/// assembly's config. One class, so that the tests run one at a time.
	/// </summary>
	public class ConnectorTests
	{
		/// <summary>
		/// Static, so the port is bound once for the whole run; a second listener on the same
		/// address and port would fail to start.
		/// </summary>
		private static SmtpListener m_smtp = new SmtpListener();
		private SubmitAPlanConnectorSettings m_settings = (SubmitAPlanConnectorSettings)ConfigurationManager.GetSection("GALRENO.Uniform/SubmitAPlanConnectorSection");
		/// <summary>
		/// A fresh GUID for each instance gives every test its own inbox, so one test's files
		/// aren't picked up by another test's poller.
		/// </summary>
		private string m_inbox = Path.Combine(Path.GetTempPath(), "SubmitAPlanConnectorTests-" + Guid.NewGuid().ToString());

		public ConnectorTests()
		{
			// DGateClass reads this variable in its constructor, so it must be set before one is
			// created; any created afterwards polls this test's folder.
			Environment.SetEnvironmentVariable("DATAGATE_INBOX", m_inbox);
			// The tests index Mails from zero, so mails from earlier tests must go first.
			m_smtp.Mails.Clear();
		}

		/// <summary>
		/// Leaves out SUBID or APP_ADDRESS when it is given null; for example, submission("R", "7",
		/// null) gives
		/// &lt;R&gt;&lt;SUBID&gt;7&lt;/SUBID&gt;&lt;UNIQUEIDENTIFIER&gt;PP-7&lt;/UNIQUEIDENTIFIER&gt;…&lt;APPNO&gt;&lt;/APPNO&gt;&lt;/R&gt;,
		/// and the empty APPNO is where the connector writes the number.
		/// </summary>
		private static string submission(string root, string subId, string address)
		{
			string xml = "<" + root + ">";
			if (subId != null)
			{
				xml += "<SUBID>" + subId + "</SUBID>";
			}
			if (address != null)
			{
				xml += "<APP_ADDRESS>" + address + "</APP_ADDRESS>";
			}
			return xml + "<UNIQUEIDENTIFIER>PP-" + subId + "</UNIQUEIDENTIFIER><DATETIMERECEIVED>2026-12-13T09:30:00</DATETIMERECEIVED><APPNO></APPNO></" + root + ">";
		}

		/// <summary>
		/// Returns the text of the first APPNO element, which is "" while no number has been
		/// written.
		/// </summary>
		private static string appNo(string xml)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			return document.GetElementsByTagName("APPNO")[0].InnerText;
		}

		/// <summary>
		/// Hands one submission to a listener logged on as SAPCommand does, and returns the result.
		/// </summary>
		private DGateResult handle(ref DGXML xml, DGateRequest request)
		{
			UniformAuthenticationManager authManager = new UniformAuthenticationManager();
			authManager.LoginToUniform(m_settings.UniformCredentials.UniformDbAliasID, m_settings.UniformCredentials.UniformUserName, m_settings.UniformCredentials.UniformUserPassword, true);
			DataGateListener listener = new DataGateListener(m_settings.DataGateSettings, m_settings.EmailNotificationSettings);
			listener.AuthenticationManager = authManager;
			// Starts as unchanged, so a handler that leaves result alone reports the document as
			// untouched.
			DGateResult result = DGateResult.DGRES_UNCHANGED;
			listener.HandleReadEvent(ref xml, request, ref result);
			return result;
		}

		[Fact]
		public void StartTakesSubmissionsAndStopEndsTheSessionAndListening()
		{
			RunOnceInvoker invoker = new RunOnceInvoker();
			Thread thread = InvokerThreadController.StartInvokerThread(invoker);
			File.WriteAllText(Path.Combine(m_inbox, "first.xml"), submission("DGSAPApplication1_0", Guid.NewGuid().ToString(), "1 Mill Lane"));
			string done = Path.Combine(Path.Combine(m_inbox, "done"), "first.xml");
			// The poller waits a second between scans, so this allows up to 100 × 100 ms = 10 s
			// for the file to be handled and moved to done.
			for (int i = 0; i < 100 && !File.Exists(done); i++)
			{
				Thread.Sleep(100);
			}
			// DataGate writes the file back only when the handler reports a change, so a filled
			// APPNO in the moved file shows that the number was saved.
			Assert.NotEqual("", appNo(File.ReadAllText(done)));

			InvokerThreadController.StopInvokerThread(thread, invoker);
			string late = Path.Combine(m_inbox, "late.xml");
			File.WriteAllText(late, submission("DGSAPApplication1_0", Guid.NewGuid().ToString(), "1 Mill Lane"));
			// 2.5 s covers at least two poll intervals of 1 s, so the file still being in the
			// inbox shows that no handler took it after the stop.
			Thread.Sleep(2500);
			Assert.True(File.Exists(late));
			// The invoker's command and its sign-in manager are private, so reflection reads them
			// to check that stopping also logged out.
			object command = typeof(SAPCommandInvoker).GetField("m_sapCommand", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(invoker);
			UniformAuthenticationManager authManager = (UniformAuthenticationManager)typeof(SAPCommand).GetField("m_uniformAuthManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(command);
			Assert.False(authManager.CredentialsExist());
		}

		[Fact]
		public void NewSubmissionGetsItsNumberAndOneMail()
		{
			// The tabs and newline in the address should reach the mail collapsed to single
			// spaces, which NormalizeString produces.
			DGXML xml = new DGXML(submission("DGSAPApplication1_0", Guid.NewGuid().ToString(), "12 High Street\n\t\tAnytown"));
			Assert.Equal(DGateResult.DGRES_CHANGED, handle(ref xml, DGateRequest.DGREQ_NEW));
			string number = appNo(xml.XML);
			Assert.NotEqual("", number);
			Assert.Single(m_smtp.Mails);
			// The mail quotes the new number in two places.
			Assert.Contains("(UNI-form Ref: " + number + ")\n", m_smtp.Mails[0]);
			Assert.Contains("UNI-form Reference Number: " + number + "\n", m_smtp.Mails[0]);
			Assert.Contains("Address: 12 High Street Anytown\n", m_smtp.Mails[0]);

			// A submission with no APP_ADDRESS still succeeds, and its mail says NOT GIVEN in
			// place of the address.
			xml = new DGXML(submission("DGSAPBuildingNotice1_0", Guid.NewGuid().ToString(), null));
			Assert.Equal(DGateResult.DGRES_CHANGED, handle(ref xml, DGateRequest.DGREQ_NEW));
			Assert.Contains("Address: NOT GIVEN\n", m_smtp.Mails[1]);
		}

		[Fact]
		public void RefusedSubmissionsAreLeftAsTheyAreAndMailedAsErrors()
		{
			string subId = Guid.NewGuid().ToString();
			DGXML first = new DGXML(submission("DGSAPApplication1_0", subId, null));
			// Handling this first takes the SUBID, so the first case below is a duplicate; its
			// mail is cleared so that the counts start at zero.
			handle(ref first, DGateRequest.DGREQ_NEW);
			m_smtp.Mails.Clear();
			string[,] cases = new string[,]
			{
				{ submission("DGSAPApplication1_0", subId, null), "Unable to create new SAP Application due to SUBID " + subId + " already being in use" },
				{ submission("DGSAPPlanningPermit1_0", Guid.NewGuid().ToString(), null), "Requested value 'DGSAPPlanningPermit1_0' was not found." },
				{ submission("DGSAPApplication1_0", null, null), "Unable to extract detail from Submit-A-Plan XML" }
			};
			// Each refusal must leave the XML exactly as given, report unchanged and add exactly
			// one mail whose error line matches.
			for (int i = 0; i < cases.GetLength(0); i++)
			{
				DGXML xml = new DGXML(cases[i, 0]);
				Assert.Equal(DGateResult.DGRES_UNCHANGED, handle(ref xml, DGateRequest.DGREQ_NEW));
				Assert.Equal(cases[i, 0], xml.XML);
				Assert.Equal(i + 1, m_smtp.Mails.Count);
				Assert.Contains("Error Message: " + cases[i, 1] + "\n", m_smtp.Mails[i]);
			}
		}

		[Fact]
		public void OtherRequestsPassThroughUntouched()
		{
			string subId = Guid.NewGuid().ToString();
			DGXML xml = new DGXML(submission("DGSAPApplication1_0", subId, null));
			// Any request other than DGREQ_NEW, here 0, gets no number and no mail.
			Assert.Equal(DGateResult.DGRES_UNCHANGED, handle(ref xml, (DGateRequest)0));
			Assert.Equal("", appNo(xml.XML));
			Assert.Empty(m_smtp.Mails);

			// The same document is then accepted as new, which shows that the earlier call took no
			// SUBID.
			Assert.Equal(DGateResult.DGRES_CHANGED, handle(ref xml, DGateRequest.DGREQ_NEW));
		}

		[Fact]
		public void FailedLogOnStopsExecute()
		{
			SAPCommand command = new SAPCommand();
			// Reads the command's private settings by reflection; an empty password makes
			// LoginToUniform refuse the log-on, and execute is expected to throw
			// UniformSecurityException for it.
			SubmitAPlanConnectorSettings settings = (SubmitAPlanConnectorSettings)typeof(SAPCommand).GetField("m_config", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(command);
			settings.UniformCredentials.UniformUserPassword = "";
			Assert.Throws<UniformSecurityException>(new Action(command.execute));
		}
	}
}
