// Small working replacement for the shared application services that the connector links against:
// logging to the console, the exception types, string helpers and e-mail through System.Web.Mail.
using System;
using System.Text.RegularExpressions;
using System.Web.Mail;

namespace GALRENO.UniformAppServices
{
	public class UniformException : Exception
	{
		public UniformException(string message) : base(message)
		{
		}

		public UniformException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	public class UniformSecurityException : UniformException
	{
		public UniformSecurityException(string message) : base(message)
		{
		}
	}

	public class StringUtils
	{
		public static bool StringIsNullOrEmpty(string s)
		{
			return s == null || s.Length == 0;
		}

		/// <summary>
		/// Puts the text on one line: line breaks and runs of white space become one space, trimmed.
		/// </summary>
		public static string NormalizeString(string s)
		{
			return Regex.Replace(s, "\\s+", " ").Trim();
		}
	}
}

namespace GALRENO.UniformAppServices.LogService
{
	/// <summary>
	/// Writes a time-stamped line with its level to the console, the exception after it.
	/// </summary>
	public class ProcessScopedLog
	{
		public static void Debug(string message)
		{
			write("DEBUG", message, null);
		}

		public static void Info(string message)
		{
			write("INFO", message, null);
		}

		public static void Info(string message, Exception ex)
		{
			write("INFO", message, ex);
		}

		public static void Error(string message)
		{
			write("ERROR", message, null);
		}

		public static void Error(string message, Exception ex)
		{
			write("ERROR", message, ex);
		}

		private static void write(string level, string message, Exception ex)
		{
			Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message);
			if (ex != null)
			{
				Console.WriteLine(ex.ToString());
			}
		}
	}
}

namespace GALRENO.UniformAppServices.Emissaries.DataAccess
{
	/// <summary>
	/// The database alias and user of a log-on.
	/// </summary>
	public class UniformCredentials
	{
		public string DbAliasID;
		public string UserName;
	}
}

namespace GALRENO.UniformAppServices.Email
{
	/// <summary>
	/// A mail's addresses and subject, as read from the app config.
	/// </summary>
	public class SerializableMailMessage
	{
		public string From;
		public string To;
		public string Subject;

		public MailMessage MakeCDOMailMessage()
		{
			MailMessage msg = new MailMessage();
			msg.From = From;
			msg.To = To;
			msg.Subject = Subject;
			return msg;
		}
	}

	public class EmailNotificationHelperBase
	{
		public string ApplicationName;
		public string SmtpServer = "localhost";

		protected void sendMail(MailMessage msg)
		{
			SmtpMail.SmtpServer = SmtpServer;
			SmtpMail.Send(msg);
		}

		protected string makeFooter()
		{
			return "This message was sent by the " + ApplicationName + ".\n";
		}
	}
}
