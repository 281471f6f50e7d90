/*
 * A login panel that picks one of three views from the query string on each load: a plain login
 * form, an account reactivation check when a "vc" code is present, or a password reset form when
 * only "uid" is present. The first load also fills the username, password and checkbox states from
 * cookies. Login, forgot-password and registration clicks go through the 948 web service and the
 * global service, and results reach the browser as queued addMessage script calls. Page_Load sets
 * the service clients and query values as fields, so the click handlers depend on it having run
 * earlier in the same request.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using Welravia.Library;
using Base.Service.Client;
using Base.Business.Entities;
using Project948.Service.Client;
using Welravia.Library.Objects;
using Welravia.Library.Utils;
using Welravia.Web.Utils;
using Project948.Business.Entities;
using Project948.Service.Client.Generated;

public partial class modules_UserControls_splash_private_948_ctlList : BaseUserControl
{
	#region vars
    /// <summary>
    /// Holds the "vc" query value. When it is empty, the control takes the reset-password path or
    /// stays on plain login.
    /// </summary>
    private string VerificationCode = "";
    private wsGlobal GlobalService;
    /// <summary>
    /// Forced to an int from "uid". It is set again on every request, so btnResetPassword_Click
    /// reads the value from the same postback.
    /// </summary>
    private int UserID;
    private ws948 WebService;
	#endregion

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        // The true argument ends the response, so no load logic runs on an insecure request while
        // SSL is forced.
        if (CAppManager.IsForceSSL && !Request.IsSecureConnection)
        {
            Response.Redirect(CAppManager.SiteURL, true);
        }
    }

    #region events
    protected void Page_Load(object sender, EventArgs e)
    {
        WebService = new ws948();
        // Handlers are attached on every request because ASP.NET raises postback click events
        // after Page_Load, and only to handlers registered by then.
        this.btnLogin.Click += new EventHandler(this.OnBtnLogin_Click);
        this.clResetPassword.Click += new EventHandler(this.clResetPassword_Click);
        this.clRegisterUser.Click += new EventHandler(this.clRegisterUser_Click);

        GlobalService = new wsGlobal();

        // The reset inputs start hidden on each request. Only the uid-without-code branch below
        // shows them again.
        tbResetCode.Visible = btnResetPassword.Visible = false;
        tbPassword1.Visible = tbPassword2.Visible = false;

        String queryString = Page.ClientQueryString;
        // Cookie prefill runs only on the first load, so values the user typed are not overwritten
        // on a postback.
        if (!Page.IsPostBack)
        {
            configureViewFromCookies();
            Page.ScriptExecute("ClearMessages", "ClearMessages()", true);
        }
        // The query string is also checked on postbacks, which keeps a reset page in reset mode
        // when its button posts back.
        if (queryString.Length > 0)
        {
            UserID = CLibraryUtils.ForceInt(Request.QueryString["uid"]);
            VerificationCode = CLibraryUtils.ForceString(Request.QueryString["vc"]);
            if (VerificationCode != "")
            {
                CEUser user = null;
                // The detail lookup runs even when UserID is 0. A missing record is replaced by a
                // new one, so cur is never null when the condition below reads it.
                CEUserDetail948 cur = CSCUserDetail948.Instance().GetByPrimaryKey(UserID);
                if (UserID != 0)
                {
                    user = CSCUser.Instance().GetByPrimaryKey(UserID);
                }
                if (cur == null) 
                {
                    cur = new CEUserDetail948();
                }
                // Reactivation needs an existing user, a detail record with a nonzero UserID, and
                // an exact, case-sensitive code match. For example, vc=abc against a stored "ABC"
                // fails.
                if(user != null && user.UserID != 0 && cur.UserID != 0 && VerificationCode.Equals(cur.VerificationCode, StringComparison.InvariantCulture))
                {
                    user.IsLocked = false;
                    WebService.UserHandler.Save(user, "user reactivated");
                    // Clearing the code keeps the same link from reactivating twice. LastActivated
                    // restarts the 90-day window that OnBtnLogin_Click checks.
                    cur.VerificationCode = null;
                    cur.LastActivated = DateTime.Now;
                    cur.IsApproved = true;
                    cur = CSCUserDetail948.Instance().Save(CAppManager.AppSettings, cur, "Account Reactivated");
                    Page.ScriptExecute("AddMessage", "addMessage('Account successfully reactivated.', 'Account Reactivation')", true);
                }
                else
                {
                    Page.ScriptExecute("AddMessage", "addMessage('Account reactivation failure. Verification code is incorrect. (If you have attempted to log in multiple times while account is deactivated, ensure you are using the latest verification code sent to your email)', 'Account Reactivation')", true);
                }
            }
            else if (UserID != 0)
            {
                // A uid without a code switches to reset mode. The two new-password fields copy
                // the password box's CSS class, and the reset button's handler is wired only on
                // this path.
                spLabel.InnerText = "Reset Password";
                tbUsername.Visible = tbPassword.Visible = false;
                tbPassword1.Visible = tbPassword2.Visible = true;
                tbPassword1.Attributes["class"] = tbPassword2.Attributes["class"] = tbPassword.Attributes["class"];
                login_settings.Visible = reset_password_ctl.Visible = btnLogin.Visible = false;
                tbResetCode.Visible = btnResetPassword.Visible = true;
                btnResetPassword.Click += new EventHandler(this.btnResetPassword_Click);
            }
        }
    }

    void configureViewFromCookies()
    {
        var rememberMeCookie = BasePage.GetCookie("RememberMe", Request, Response);
        enCETriState result = CUtils.ForceTriState(CLibraryUtils.ForceString(BasePage.GetCookieValue(rememberMeCookie)));

        // Credentials are filled only when the RememberMe cookie reads as YES. Each decrypt has
        // its own try block, so a bad password cookie still lets the username fill, and a failed
        // password decrypt leaves that field blank.
        if (result == enCETriState.YES)
        {
            try
            {
                string username = String.Empty;
                var cookie = BasePage.GetCookie("Username", Request, Response);
                if (cookie != null)
                {
                    username = CUtils.Decrypt(CLibraryUtils.ForceString(BasePage.GetCookieValue(cookie)));    
                }
                tbUsername.Value = username;

            }
            catch (Exception) { }

            try
            {
                string password = String.Empty;
                var cookie = BasePage.GetCookie("Password", Request, Response);
                if (cookie != null)
                {
                    password = CUtils.Decrypt(CLibraryUtils.ForceString(BasePage.GetCookieValue(cookie)));    
                }
                tbPassword.Value = password;
            }
            catch (Exception) { tbPassword.Value = ""; }
        }
        // Setting the type here renders any decrypted password masked.
        tbPassword.Attributes["type"] = "password";

        var checkboxCookies = new Dictionary<string, HtmlInputCheckBox>();

        checkboxCookies.Add("KeepMeLoggedIn", cbLoggedIn);
        checkboxCookies.Add("RememberMe", cbRememberMe);

        foreach (var elemKey in checkboxCookies.Keys)
        {
            var cookie = BasePage.GetCookie(elemKey, Request, Response);
            // A missing cookie leaves the box unchecked. Otherwise the box is checked only when
            // the cookie value converts to YES.
            checkboxCookies[elemKey].Checked = cookie == null ? false : 
                CUtils.ForceValidEnumValue<enCETriState>(BasePage.GetCookieValue(cookie)) == enCETriState.YES;
        }
    }

    private void btnResetPassword_Click(Object sender, EventArgs e)
    {
        string resetCode = tbResetCode.Value.Trim();

        try
        {
            // A non-empty ErrorMessage is thrown so that service errors and local exceptions share
            // the catch below. A null result counts as success, which clears the fields and
            // schedules the redirect.
            CServiceResult svr_result = GlobalService.UserResetPassword(UserID, resetCode, tbPassword1.Value, tbPassword2.Value);
            if (svr_result != null && !String.IsNullOrEmpty(CLibraryUtils.ForceString(svr_result.ErrorMessage)))
            {
                throw new Exception(svr_result.ErrorMessage);
            }
            tbResetCode.Value = "";
            tbPassword1.Value = "";
            tbPassword2.Value = "";
            setMessage("Password has been successfully updated. Please wait while redirecting to the login page...", "Password Reset");
            jsRedirectURL();
        }
        catch (Exception ex)
        {
            setMessage(ex.Message, "User Error");
        }
    }

    private void setMessage(string msg, string heading)
    {
        // Both strings pass through JSEncodeV2 and have newlines turned into spaces before being
        // placed between single quotes in the addMessage call.
        msg = CUtils.JSEncodeV2(msg).Replace("\n", " ").Trim();
        heading = CUtils.JSEncodeV2(heading).Replace("\n", " ").Trim();
        Page.ScriptExecute("AddMessage", "addMessage('" + msg + "', '" + heading + "');", true);
    }

    private void jsRedirectURL()
    {
        // The 4500 ms delay leaves the success message on screen before navigating to the site
        // URL.
        Page.ScriptExecute("Redirect", "setTimeout(function(){ window.location.href = '" + CAppManager.SiteURL + "'; }, 4500);", true);
    }

    private void OnBtnLogin_Click(Object sender, EventArgs e)
    {
        string password = tbPassword.Value;
        string username = tbUsername.Value.Trim();

        // An empty username stops the login before any service call. The password, unlike the
        // username, is not trimmed.
        if (username == "")
        {
            Page.ScriptExecute("AddMessage", "addMessage('No Username was provided', 'Username field Empty')", true);
            return;
        }
        CEUser user = WebService.UserHandler.UserByLoginCredentials(username, password);
        CEUserDetail948 ud = CSCUserDetail948.Instance().GetByPrimaryKey(user.UserID);

        var logResult = new CLoginActionResult();
        // ProcessLogin alone decides the success branch. The detail record ud is read beforehand
        // so the failure branch can explain why.
        bool success = WebService.UserHandler.ProcessLogin(ref logResult, user);

        if (success)
        {
            try
            {
                // Any exception while logging in or writing cookies is swallowed, and the user is
                // still sent home.
                this.GlobalService.LoginUser(username, password, cbRememberMe.Checked, cbLoggedIn.Checked);

                var usernameCookie = 
                    BasePage.GetCookie("Username", true, Request, Response);
                var passwordCookie = 
                    BasePage.GetCookie("Password", true, Request, Response);
                var rememberMeCookie = 
                    BasePage.GetCookie("RememberMe", true, Request, Response);
                var keepMeLoggedInCookie = 
                    BasePage.GetCookie("KeepMeLoggedIn", true, Request, Response);

                // Page.MyUser replaces the looked-up user, so the Username cookie stores the
                // logged-in account's name rather than the typed text.
                user = Page.MyUser;

                // The username is stored encrypted and URL-encoded, and the password cookie is
                // overwritten with an empty value. Checkbox states are stored as "1" or "0".
                BasePage.ConfigureCookie(usernameCookie, CUtils.URLEncode(CUtils.Encrypt(user.Username)), false);
                BasePage.ConfigureCookie(passwordCookie, String.Empty, false);
                BasePage.ConfigureCookie(rememberMeCookie, (cbRememberMe.Checked == true ? 1 : 0).ToString(), false);
                BasePage.ConfigureCookie(keepMeLoggedInCookie, (cbLoggedIn.Checked == true ? 1 : 0).ToString(), false);

                BasePage.SetCookie(usernameCookie, Response);
                BasePage.SetCookie(passwordCookie, Response);
                BasePage.SetCookie(rememberMeCookie, Response);
                BasePage.SetCookie(keepMeLoggedInCookie, Response);
            }
            catch (Exception) { }
            
            Page.GoToHome();
        }
        else
        {
            // The generic message is replaced for an unapproved account. For an approved account
            // whose last activation is at least 90 days old and whose typed password matches the
            // decrypted stored one, a reactivation request is sent. For example, 100 days with the
            // correct password triggers the email, while 30 days keeps the generic text.
            string msg = "Login failed for user \"" + username + "\"";
            
            if (ud != null)
            {
                if (!ud.IsApproved)
                {
                    msg = "\"" + username + "\" account has not yet been activated.";
                }
                else if (ud.LastActivated != null)
                {
                    TimeSpan diff = DateTime.Now.Subtract(ud.LastActivated.Value);
                    if (diff.TotalDays >= 90)
                    {
                        if (CUtils.Decrypt(user.PasswordEncrypted).Equals(password, StringComparison.InvariantCulture))
                        {
                            msg = "The account specified requires reactivation in order for continued access to the tool. An e-mail regarding the reactivation process has been sent to your e-mail address (" + username + ")";
                            WebService.IsUserAccountActivation(username, password);
                        }
                    }
                }
            }

            this.setMessage(msg, "Login Failure");
        }
    }

    private void clResetPassword_Click(object sender, EventArgs e)
    {
        string strUsername = this.tbResetEmail.Value.Trim();
        // The lookup runs before the emptiness check. The request is refused when the email is
        // empty, no user is found, or the user is deleted or locked.
        CEUser user = this.WebService.UserHandler.UserByEmail(strUsername);

        if (strUsername.Length == 0 || user == null || user.IsDeleted || user.IsLocked)
        {
            this.Page.ScriptExecute("AddMessage", "addMessage('Email specified is invalid.', 'User Error')", true);
        }
        else
        {
            this.GlobalService.EmailForgotPassword(strUsername);
            this.Page.ScriptExecute("AddMessage", "addMessage('Reset Email has been sent to \"" + strUsername + "\"', 'Reset Password')", true);
        }
    }

    private void clRegisterUser_Click(object sender, EventArgs e)
    {
        string firstName = this.tbRegisterFirstName.Value;
        string lastName = this.tbRegisterLastName.Value;
        string password = this.tbRegisterPassword.Value;
        string confirmPassword = this.tbRegisterConfirmPassword.Value;
        // The email field supplies both Username and Email, and the validation settings ask for an
        // email-format username and a password check.
        string username = this.tbRegisterEmail.Value;

        var user = new CEUser();
        user.Username = username;
        user.FirstName = firstName;
        user.LastName = lastName;
        user.Email = username;

        var validationSettings = new CUserValidationSetting();
        validationSettings.CurrentPassword = password;
        validationSettings.ConfirmPassword = confirmPassword;
        validationSettings.Password = password;
        validationSettings.IsRestrictUsernameEmailFormat = true;
        validationSettings.IsValidatePassword = true;

        CServiceResult svrresult = WebService.RegisterNewUser(user, validationSettings);
        if (!String.IsNullOrEmpty(CLibraryUtils.ForceString(svrresult.ErrorMessage)))
        {
            setMessage(svrresult.ErrorMessage, "Registration Error");
            // On a registration error, the message is shown and toggleRegistrationPage is called
            // on the client. On success, every registration input is cleared.
            Page.ScriptExecute("RegistrationToggle", "toggleRegistrationPage()", true);
        }
        else
        {
            setMessage("You have been successfully registered and a confirmation e-mail has been sent to the Administrator. Following your verification and approval by the Administrator, you will receive an e-mail indicating your access to the " + CAppManager.AppName + ".", "Registration Request");

            this.tbRegisterFirstName.Value = "";
            this.tbRegisterLastName.Value = "";
            this.tbRegisterPassword.Value = "";
            this.tbRegisterConfirmPassword.Value = "";
            this.tbRegisterEmail.Value = "";
        }
    }
	#endregion
}
