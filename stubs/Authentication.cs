// Plain stand-in for the back-office system's sign-in service: it refuses a log-on whose alias, user
// name or password is empty, takes any other, and holds the credentials until logout.
using GALRENO.UniformAppServices;
using GALRENO.UniformAppServices.Emissaries.DataAccess;

namespace GALRENO.CentralServices.SC.Authentication
{
	public enum LogoutLogType
	{
		Normal
	}

	public class LoginResponse
	{
		public bool LogonSuccessful;
		public string Reason;

		public override string ToString()
		{
			return Reason;
		}
	}

	public class UniformAuthenticationManager
	{
		private UniformCredentials m_credentials;

		public UniformCredentials CurrentCredentials
		{
			get
			{
				return m_credentials;
			}
		}

		public bool CredentialsExist()
		{
			return m_credentials != null;
		}

		public LoginResponse LoginToUniform(string dbAlias, string userName, string password, bool allowObscureDbAliases)
		{
			LoginResponse response = new LoginResponse();
			if (StringUtils.StringIsNullOrEmpty(dbAlias) || StringUtils.StringIsNullOrEmpty(userName) || StringUtils.StringIsNullOrEmpty(password))
			{
				response.Reason = "The database alias, user name and password must all be given.";
				return response;
			}
			m_credentials = new UniformCredentials();
			m_credentials.DbAliasID = dbAlias;
			m_credentials.UserName = userName;
			response.LogonSuccessful = true;
			response.Reason = "Logged on as " + userName + " to " + dbAlias + ".";
			return response;
		}

		public void LogoutFromUniform(LogoutLogType logType)
		{
			m_credentials = null;
		}
	}
}
