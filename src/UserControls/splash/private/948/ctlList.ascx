<%@ Control Language="C#" AutoEventWireup="true" CodeFile="ctlList.ascx.cs" Inherits="modules_UserControls_splash_private_948_ctlList" %>
<h2><span id="spLabel" runat="server">Login</span></h2>
<input type="text" id="tbUsername" runat="server" placeholder="Username" />
<input type="text" id="tbPassword" runat="server" class="field" placeholder="Password" />
<input type="text" id="tbResetCode" runat="server" placeholder="Reset code" />
<input type="password" id="tbPassword1" runat="server" placeholder="New password" />
<input type="password" id="tbPassword2" runat="server" placeholder="Confirm new password" />
<asp:Button ID="btnLogin" runat="server" Text="Log in" />
<asp:Button ID="btnResetPassword" runat="server" Text="Reset password" />
<div id="login_settings" runat="server">
    <label><input type="checkbox" id="cbRememberMe" runat="server" /> Remember me</label>
    <label><input type="checkbox" id="cbLoggedIn" runat="server" /> Keep me logged in</label>
</div>
<div id="reset_password_ctl" runat="server">
    <input type="text" id="tbResetEmail" runat="server" placeholder="E-mail" />
    <asp:LinkButton ID="clResetPassword" runat="server" Text="Forgot password" />
</div>
<a href="javascript:toggleRegistrationPage()">Register</a>
<div id="registration" style="display: none">
    <input type="text" id="tbRegisterFirstName" runat="server" placeholder="First name" />
    <input type="text" id="tbRegisterLastName" runat="server" placeholder="Last name" />
    <input type="text" id="tbRegisterEmail" runat="server" placeholder="E-mail" />
    <input type="password" id="tbRegisterPassword" runat="server" placeholder="Password" />
    <input type="password" id="tbRegisterConfirmPassword" runat="server" placeholder="Confirm password" />
    <asp:LinkButton ID="clRegisterUser" runat="server" Text="Register" />
</div>
