// Stand-in for the remote 948 web service, its generated client and entities, over the users of Base.Service.Client.CUserStore.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Base.Business.Entities;
using Base.Service.Client;
using Project948.Business.Entities;
using Welravia.Library;
using Welravia.Library.Objects;
using Welravia.Web.Utils;

namespace Project948.Business.Entities
{
	public class CEUserDetail948
	{
		public int UserID { get; set; }
		public string VerificationCode { get; set; }
		public DateTime? LastActivated { get; set; }
		public bool IsApproved { get; set; }
	}
}

namespace Project948.Service.Client
{
	public class CSCUserDetail948
	{
		public static CSCUserDetail948 Instance()
		{
			return new CSCUserDetail948();
		}

		public CEUserDetail948 GetByPrimaryKey(int userId)
		{
			return CUserStore.Find(r => r.User.UserID == userId)?.Detail;
		}

		public CEUserDetail948 Save(NameValueCollection settings, CEUserDetail948 detail, string comment)
		{
			CUserStore.Find(r => r.User.UserID == detail.UserID, r => r.Detail = detail);
			return detail;
		}
	}
}

namespace Project948.Service.Client.Generated
{
	public class CUserHandler
	{
		public CEUser UserByLoginCredentials(string username, string password)
		{
			return CUserStore.Find(r => CUserStore.Matches(r, username, password))?.User ?? new CEUser();
		}

		public bool ProcessLogin(ref CLoginActionResult result, CEUser user)
		{
			CEUserDetail948 detail = CSCUserDetail948.Instance().GetByPrimaryKey(user.UserID);
			return detail != null && !user.IsLocked && !user.IsDeleted && detail.IsApproved && detail.LastActivated > DateTime.Now.AddDays(-90);
		}

		public CEUser UserByEmail(string email)
		{
			return CUserStore.Find(r => email.Equals(r.User.Email, StringComparison.OrdinalIgnoreCase))?.User;
		}

		public void Save(CEUser user, string comment)
		{
			CUserStore.Find(r => r.User.UserID == user.UserID, r => r.User = user);
		}
	}

	public class ws948
	{
		public CUserHandler UserHandler = new CUserHandler();

		public bool IsUserAccountActivation(string username, string password)
		{
			CUserRecord record = CUserStore.Find(r => CUserStore.Matches(r, username, password), r => { r.User.IsLocked = true; r.Detail.VerificationCode = CUserStore.NewCode(); });
			if (record != null)
			{
				CUserStore.Mail(record.User.Email, "Account reactivation", "Reactivate your account:", "?uid=" + record.User.UserID + "&vc=" + record.Detail.VerificationCode);
			}
			return record != null;
		}

		public CServiceResult RegisterNewUser(CEUser user, CUserValidationSetting settings)
		{
			List<CUserRecord> records = CUserStore.Load();
			var result = new CServiceResult();
			result.ErrorMessage = settings.IsValidatePassword ? CUserStore.PasswordError(settings.Password, settings.ConfirmPassword) : null;
			if (String.IsNullOrEmpty(user.FirstName) || String.IsNullOrEmpty(user.LastName) || String.IsNullOrEmpty(user.Username))
			{
				result.ErrorMessage = "First name, last name and e-mail are required.";
			}
			else if (settings.IsRestrictUsernameEmailFormat && !Regex.IsMatch(user.Username, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$"))
			{
				result.ErrorMessage = "The username must be an e-mail address.";
			}
			else if (records.Exists(r => r.User.Username.Equals(user.Username, StringComparison.OrdinalIgnoreCase)))
			{
				result.ErrorMessage = "The username is already taken.";
			}
			if (result.ErrorMessage == null)
			{
				user.UserID = records.Count + 1;
				user.PasswordEncrypted = CUtils.Encrypt(settings.Password);
				var detail = new CEUserDetail948 { UserID = user.UserID, VerificationCode = CUserStore.NewCode() };
				records.Add(new CUserRecord { User = user, Detail = detail });
				CUserStore.Save(records);
				CUserStore.Mail(CAppManager.AppSettings["AdminEmail"], "Registration request", user.FirstName + " " + user.LastName + " <" + user.Email + "> asks for access:", "?uid=" + user.UserID + "&vc=" + detail.VerificationCode);
			}
			return result;
		}
	}
}
