<%@ Page Language="C#" Inherits="Welravia.Web.Utils.BasePage" %>
<%@ Register TagPrefix="uc" TagName="Splash" Src="~/UserControls/splash/private/948/ctlList.ascx" %>
<!DOCTYPE html>
<html>
<head>
    <title><%: Welravia.Library.CAppManager.AppName %></title>
    <script>
        function addMessage(message, heading) {
            var p = document.createElement("p");
            p.textContent = heading + ": " + message;
            document.getElementById("messages").appendChild(p);
        }
        function ClearMessages() {
            document.getElementById("messages").innerHTML = "";
        }
        function toggleRegistrationPage() {
            var block = document.getElementById("registration");
            block.style.display = block.style.display == "none" ? "" : "none";
        }
    </script>
</head>
<body>
    <form runat="server">
        <div id="messages"></div>
        <% if (MyUser != null) { %><p>Signed in as <%: MyUser.Username %></p><% } %>
        <uc:Splash ID="ctlList" runat="server" />
    </form>
</body>
</html>
