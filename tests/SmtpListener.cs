/*
 * Runs a minimal SMTP server on a background thread that takes one connection at a time, answers
 * every command with success and keeps the text sent after each DATA, one string per mail with its
 * lines joined by "\n". The tests read Mails from their own thread, so the server adds to it under
 * a lock on the list.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GALRENO.Connectors.SubmitAPlanConnector.Tests
{
	/// <summary>
	/// A small SMTP server on 127.0.0.2:25 that keeps the text of each mail it is sent.
	/// </summary>
	public class SmtpListener
	{
		private TcpListener m_listener = new TcpListener(IPAddress.Parse("127.0.0.2"), 25);
		public List<string> Mails = new List<string>();

		public SmtpListener()
		{
			m_listener.Start();
			Thread server = new Thread(new ThreadStart(serve));
			server.IsBackground = true;
			server.Start();
		}

		private void serve()
		{
			while (true)
			{
				// Clients are served one after another, and the using closes each connection after
				// QUIT or at the end of input.
				using (TcpClient client = m_listener.AcceptTcpClient())
				{
					StreamReader reader = new StreamReader(client.GetStream());
					StreamWriter writer = new StreamWriter(client.GetStream());
					writer.AutoFlush = true;
					writer.Write("220 ready\r\n");
					string line;
					// Commands other than DATA and QUIT are not checked; each gets 250.
					while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT"))
					{
						if (line.StartsWith("DATA"))
						{
							writer.Write("354 go on\r\n");
							StringBuilder mail = new StringBuilder();
							// Collects the headers and body up to the line holding only a dot,
							// which ends the mail in SMTP.
							while ((line = reader.ReadLine()) != ".")
							{
								mail.Append(line + "\n");
							}
							lock (Mails)
							{
								Mails.Add(mail.ToString());
							}
						}
						// After DATA, this acknowledges the finished mail.
						writer.Write("250 ok\r\n");
					}
					writer.Write("221 bye\r\n");
				}
			}
		}
	}
}
