/*
 * Drives a site already served from the src folder at Site over HTTP by posting back its form
 * controls, and checks the results in the response and in files the site writes under
 * src/App_Data: the mail folder and users.xml. Send is the only route to the site; Login and
 * Register build its posts, and Mail and Link read the mailed links that the tests then open. Each
 * test instance gets a fresh address, so mails and records left by earlier runs don't get in the
 * way.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

public class SplashTests
{
	const string Site = "http://127.0.0.1:8080/";
	/// <summary>
	/// Goes four levels up from the build output folder (bin/Debug/&lt;framework&gt; under the test
	/// project), then into the sibling src folder.
	/// </summary>
	static readonly string Src = AppContext.BaseDirectory + "../../../../src/";
	/// <summary>
	/// Redirects are not followed, so a successful login or a forced-SSL answer comes back as
	/// Redirect, with its Location header kept in page.
	/// </summary>
	readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
	readonly string email = Guid.NewGuid().ToString("N") + "@example.com";
	string page;

	HttpStatusCode Send(string query, string target = null, params string[] fields)
	{
		HttpResponseMessage response = client.GetAsync(Site + query).Result;
		if (target != null)
		{
			// Copies the page's hidden __ fields, such as the view state, so the post is taken as
			// a postback of that page; the pattern only matches name, id and value in that order.
			var form = Regex.Matches(response.Content.ReadAsStringAsync().Result, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
			form["__EVENTTARGET"] = "ctlList$" + target;
			// fields holds name and value pairs, each posted under the ctlList$ prefix; an odd
			// count throws.
			for (int i = 0; i < fields.Length; i += 2)
			{
				form["ctlList$" + fields[i]] = fields[i + 1];
			}
			response = client.PostAsync(Site + query, new FormUrlEncodedContent(form)).Result;
		}
		// Location, body and headers are joined so a single Contains can search any of them,
		// including Set-Cookie lines.
		page = response.Headers.Location + response.Content.ReadAsStringAsync().Result + response.Headers;
		return response.StatusCode;
	}

	HttpStatusCode Login(string username, string password, string remember = "")
	{
		// "on" is what a browser posts for a ticked box, and the same value goes to both boxes.
		return Send("", "btnLogin", "tbUsername", username, "tbPassword", password, "cbRememberMe", remember, "cbLoggedIn", remember);
	}

	void Register(string username, string password = "secret", string confirmPassword = "secret", string firstName = "Ann")
	{
		Send("", "clRegisterUser", "tbRegisterFirstName", firstName, "tbRegisterLastName", "Lee", "tbRegisterEmail", username, "tbRegisterPassword", password, "tbRegisterConfirmPassword", confirmPassword);
	}

	string Mail(string to)
	{
		// Single needs exactly one mail to that recipient that mentions this test's address, so a
		// second such mail within one test makes it throw.
		return Directory.GetFiles(Src + "App_Data/mail").Select(File.ReadAllText).Single(m => m.Contains("To: " + to) && m.Contains(email));
	}

	string Link(string to)
	{
		// Returns what follows Site in the mail's first link, for example "?uid=3&vc=ab12cd34",
		// ready to pass back to Send.
		return Regex.Match(Mail(to), Site + "(\\S+)").Groups[1].Value;
	}

	void RegisterAndActivate()
	{
		Register(email);
		Send(Link("admin@localhost"));
	}

	[Fact]
	public void FirstViewRestoresTheRememberedLogin()
	{
		RegisterAndActivate();
		Login(email, "secret", "on");
		Send("");
		Assert.Contains("ClearMessages()", page);
		Assert.Contains("value=\"" + email + "\"", page);
		Assert.Equal(2, Regex.Matches(page, "checkbox\" checked").Count);
	}

	[Fact]
	public void LoginSignsInSetsCookiesAndGoesHome()
	{
		RegisterAndActivate();
		Login("", "secret");
		Assert.Contains("No Username was provided", page);
		Login(email, "wrong");
		Assert.Contains("Login failed for user", page);
		Login(email, "secret");
		Assert.StartsWith(Site, page);
		// No cookie may carry a non-empty Password value.
		Assert.DoesNotMatch("Password=[^;]", page);
		Send("");
		Assert.Contains("Signed in as " + email, page);
		Assert.Equal(2, Regex.Matches(page, "checkbox\" />").Count);
	}

	[Fact]
	public void LoginToAnUnapprovedAccountSaysSo()
	{
		Register(email);
		Login(email, "secret");
		Assert.Contains("account has not yet been activated.", page);
	}

	[Fact]
	public void LoginAfterNinetyDaysMailsAReactivationLinkAndLocksTheAccount()
	{
		RegisterAndActivate();
		string users = Src + "App_Data/users.xml";
		// Moves this user's LastActivated back to 2000, past the 90-day limit; the lazy match
		// stops at the first LastActivated after the username.
		File.WriteAllText(users, Regex.Replace(File.ReadAllText(users), "(" + email + "</Username>[\\s\\S]*?<LastActivated>)[^<]*", "${1}2000-01-01T00:00:00"));
		Login(email, "secret");
		Assert.Contains("requires reactivation", page);
		Send("", "clResetPassword", "tbResetEmail", email);
		// Once reactivation is required, the reset form refuses even this known address.
		Assert.Contains("Email specified is invalid.", page);
		Send(Link(email));
		Assert.Equal(HttpStatusCode.Redirect, Login(email, "secret"));
	}

	[Fact]
	public void ActivationLinkApprovesOnlyWithTheRightCode()
	{
		Register(email);
		Send(Link("admin@localhost") + "0");
		Assert.Contains("Account reactivation failure", page);
		Send(Link("admin@localhost"));
		Assert.Matches("ClearMessages\\(\\);addMessage\\('Account successfully reactivated.", page);
		Assert.Equal(HttpStatusCode.Redirect, Login(email, "secret"));
	}

	[Fact]
	public void ForgotPasswordMailsAResetCodeToKnownAddressesOnly()
	{
		Register(email);
		Send("", "clResetPassword", "tbResetEmail", "nobody@example.com");
		Assert.Contains("Email specified is invalid.", page);
		Send("", "clResetPassword", "tbResetEmail", email);
		Assert.Contains("Reset Email has been sent", page);
		Assert.Matches("code is \\w+.*\\n" + Site + "\\?uid=\\d+", Mail(email));
	}

	[Fact]
	public void ResetByCodeSetsTheNewPasswordOnce()
	{
		RegisterAndActivate();
		Send("", "clResetPassword", "tbResetEmail", email);
		string code = Regex.Match(Mail(email), "code is (\\w+)").Groups[1].Value;
		// Each attempt is "code password1 password2": a wrong code, then mismatched passwords,
		// then the valid set, then the spent code again, which must fail.
		foreach (string attempt in new[] { "wrong new new", code + " new other", code + " new new", code + " x x" })
		{
			string[] values = attempt.Split(' ');
			Send(Link(email), "btnResetPassword", "tbResetCode", values[0], "tbPassword1", values[1], "tbPassword2", values[2]);
			Assert.Contains(attempt == code + " new new" ? "Password has been successfully updated." : "User Error", page);
		}
		Assert.Equal(HttpStatusCode.Redirect, Login(email, "new"));
	}

	[Fact]
	public void RegistrationChecksTheRequestThenMailsTheAdministrator()
	{
		Register(email);
		Assert.Contains("You have been successfully registered", page);
		Assert.Matches("\\?uid=\\d+&vc=\\w+", Mail("admin@localhost"));
		// Each request is "username password confirm firstName"; the cases are an empty first
		// name, a username that is not an address, empty passwords, mismatched passwords and a
		// taken username.
		foreach (string request in new[] { "0@a.b secret secret ", "no.address secret secret Ann", "0@a.b   Ann", "0@a.b secret other Ann", email + " secret secret Ann" })
		{
			string[] values = request.Split(' ');
			Register(values[0], values[1], values[2], values[3]);
			Assert.Contains("Registration Error", page);
			Assert.Contains("toggleRegistrationPage()", page);
		}
	}

	[Fact]
	public void ForcedSslRedirectsPlainHttpToTheSite()
	{
		string config = File.ReadAllText(Src + "web.config");
		try
		{
			File.WriteAllText(Src + "web.config", config.Replace("\"IsForceSSL\" value=\"false", "\"IsForceSSL\" value=\"true"));
			// Editing web.config restarts the site, so this polls up to 60 times, 500 ms apart,
			// until the redirect appears.
			for (int i = 0; i < 60 && Send("") != HttpStatusCode.Redirect; i++, Thread.Sleep(500)) ;
			Assert.StartsWith(Site, page);
		}
		finally
		{
			File.WriteAllText(Src + "web.config", config);
			// Restores the file and waits for a normal OK page, so later tests meet the usual
			// site.
			for (int i = 0; i < 60 && Send("") != HttpStatusCode.OK; i++, Thread.Sleep(500)) ;
		}
	}
}
