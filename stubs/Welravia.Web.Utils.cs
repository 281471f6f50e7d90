// Stand-in for the maker's Welravia.Web.Utils framework: the base page and control, cookies, encoding and the cipher.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;
using Base.Business.Entities;
using Welravia.Library;
using Welravia.Library.Objects;
using Welravia.Library.Utils;

namespace Welravia.Web.Utils
{
	public static class CUtils
	{
		public static string JSEncodeV2(string text)
		{
			return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("<", "\\x3C");
		}

		public static string URLEncode(string text)
		{
			return HttpUtility.UrlEncode(text);
		}

		public static T ForceValidEnumValue<T>(string value)
		{
			int number = CLibraryUtils.ForceInt(value);
			return Enum.IsDefined(typeof(T), number) ? (T)Enum.ToObject(typeof(T), number) : default(T);
		}

		public static enCETriState ForceTriState(string value)
		{
			return ForceValidEnumValue<enCETriState>(value);
		}

		public static string Encrypt(string text)
		{
			Aes aes = Cipher();
			byte[] data = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)).ToArray());
		}

		public static string Decrypt(string text)
		{
			byte[] data = Convert.FromBase64String(text);
			Aes aes = Cipher();
			aes.IV = data.Take(16).ToArray();
			return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
		}

		private static Aes Cipher()
		{
			Aes aes = Aes.Create();
			aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(CAppManager.AppSettings["EncryptionKey"]));
			return aes;
		}
	}

	public class BasePage : Page
	{
		public CEUser MyUser { get { return Session["MyUser"] as CEUser; } }

		public void ScriptExecute(string key, string script, bool addScriptTags)
		{
			ClientScript.RegisterStartupScript(GetType(), key, script + (addScriptTags ? ";" : ""), addScriptTags);
		}

		public void GoToHome()
		{
			Response.Redirect(CAppManager.SiteURL);
		}

		public static HttpCookie GetCookie(string name, HttpRequest request, HttpResponse response)
		{
			return request.Cookies[name];
		}

		public static HttpCookie GetCookie(string name, bool create, HttpRequest request, HttpResponse response)
		{
			return GetCookie(name, request, response) ?? (create ? new HttpCookie(name) : null);
		}

		public static string GetCookieValue(HttpCookie cookie)
		{
			return cookie == null ? null : HttpUtility.UrlDecode(cookie.Value);
		}

		public static void ConfigureCookie(HttpCookie cookie, string value, bool secure)
		{
			cookie.Value = value;
			cookie.Secure = secure;
			cookie.Expires = DateTime.Now.AddYears(1);
		}

		public static void SetCookie(HttpCookie cookie, HttpResponse response)
		{
			response.Cookies.Set(cookie);
		}
	}

	public class BaseUserControl : UserControl
	{
		public new BasePage Page { get { return (BasePage)base.Page; } }
	}
}
