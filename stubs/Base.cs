// Stand-in for the remote Base web services and their entities: users are kept in App_Data/users.xml,
// read and written on each call, and mail goes out through SmtpClient as web.config sets it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Web;
using System.Xml.Serialization;
using Base.Business.Entities;
using Project948.Business.Entities;
using Welravia.Library;
using Welravia.Library.Objects;
using Welravia.Web.Utils;

namespace Base.Business.Entities
{
	public class CEUser
	{
		public int UserID { get; set; }
		public string Username { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public string PasswordEncrypted { get; set; }
		public bool IsLocked { get; set; }
		public bool IsDeleted { get; set; }
	}

	public class CLoginActionResult
	{
	}

	public class CUserValidationSetting
	{
		public string Password { get; set; }
		public string ConfirmPassword { get; set; }
		public string CurrentPassword { get; set; }
		public bool IsRestrictUsernameEmailFormat { get; set; }
		public bool IsValidatePassword { get; set; }
	}
}

namespace Base.Service.Client
{
	public class CUserRecord
	{
		public CEUser User;
		public CEUserDetail948 Detail;
		public string ResetCode;
	}

	public static class CUserStore
	{
		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<CUserRecord>));
		private static string FilePath { get { return HttpRuntime.AppDomainAppPath + "App_Data/users.xml"; } }

		public static List<CUserRecord> Load()
		{
			if (!File.Exists(FilePath))
			{
				return new List<CUserRecord>();
			}
			using (var stream = File.OpenRead(FilePath))
			{
				return (List<CUserRecord>)Serializer.Deserialize(stream);
			}
		}

		public static void Save(List<CUserRecord> records)
		{
			using (var stream = File.Create(FilePath))
			{
				Serializer.Serialize(stream, records);
			}
		}

		public static CUserRecord Find(Predicate<CUserRecord> match, Action<CUserRecord> change = null)
		{
			List<CUserRecord> records = Load();
			CUserRecord record = records.Find(match);
			if (record != null && change != null)
			{
				change(record);
				Save(records);
			}
			return record;
		}

		public static bool Matches(CUserRecord record, string username, string password)
		{
			return record.User.Username.Equals(username, StringComparison.OrdinalIgnoreCase) && CUtils.Decrypt(record.User.PasswordEncrypted) == password;
		}

		public static string PasswordError(string password, string confirmPassword)
		{
			return String.IsNullOrEmpty(password) ? "A password is required." : password != confirmPassword ? "The passwords do not match." : null;
		}

		public static string NewCode()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		public static void Mail(string to, string subject, string text, string query)
		{
			var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
			var smtp = new SmtpClient();
			smtp.DeliveryMethod = settings.DeliveryMethod;
			if (smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
			{
				Directory.CreateDirectory(smtp.PickupDirectoryLocation = Path.Combine(HttpRuntime.AppDomainAppPath, settings.SpecifiedPickupDirectory.PickupDirectoryLocation));
			}
			smtp.Send(CAppManager.AppSettings["AdminEmail"], to, subject, text + "\n" + CAppManager.SiteURL + query);
		}
	}

	public class CSCUser
	{
		public static CSCUser Instance()
		{
			return new CSCUser();
		}

		public CEUser GetByPrimaryKey(int userId)
		{
			return CUserStore.Find(r => r.User.UserID == userId)?.User;
		}
	}

	public class wsGlobal
	{
		public void LoginUser(string username, string password, bool rememberMe, bool keepMeLoggedIn)
		{
			HttpContext.Current.Session["MyUser"] = CUserStore.Find(r => CUserStore.Matches(r, username, password))?.User;
		}

		public void EmailForgotPassword(string email)
		{
			CUserRecord record = CUserStore.Find(r => email.Equals(r.User.Email, StringComparison.OrdinalIgnoreCase), r => r.ResetCode = CUserStore.NewCode());
			CUserStore.Mail(email, "Password reset", "Your reset code is " + record.ResetCode + ", to enter with a new password at:", "?uid=" + record.User.UserID);
		}

		public CServiceResult UserResetPassword(int userId, string code, string password1, string password2)
		{
			List<CUserRecord> records = CUserStore.Load();
			CUserRecord record = records.Find(r => r.User.UserID == userId);
			var result = new CServiceResult();
			result.ErrorMessage = record == null || record.ResetCode != code ? "The reset code is incorrect." : CUserStore.PasswordError(password1, password2);
			if (result.ErrorMessage == null)
			{
				record.User.PasswordEncrypted = CUtils.Encrypt(password1);
				record.ResetCode = null;
				CUserStore.Save(records);
			}
			return result;
		}
	}
}
