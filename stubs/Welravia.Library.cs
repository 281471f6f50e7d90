// Stand-in for the maker's Welravia.Library framework: site settings from web.config, shared types and conversions.
using System.Collections.Specialized;
using System.Configuration;

namespace Welravia.Library
{
	public static class CAppManager
	{
		public static NameValueCollection AppSettings { get { return ConfigurationManager.AppSettings; } }
		public static bool IsForceSSL { get { return bool.Parse(AppSettings["IsForceSSL"]); } }
		public static string SiteURL { get { return AppSettings["SiteURL"]; } }
		public static string AppName { get { return AppSettings["AppName"]; } }
	}
}

namespace Welravia.Library.Objects
{
	public enum enCETriState
	{
		NO = 0,
		YES = 1
	}

	public class CServiceResult
	{
		public string ErrorMessage { get; set; }
	}
}

namespace Welravia.Library.Utils
{
	public static class CLibraryUtils
	{
		public static string ForceString(object value)
		{
			return value == null ? "" : value.ToString();
		}

		public static int ForceInt(object value)
		{
			int result;
			int.TryParse(ForceString(value), out result);
			return result;
		}
	}
}
