<%-- Stand-in for the sign-in page of the larger drains-and-canals system, which is not part of this
     project: it checks no password, sets the session that dataentryeditcanalmaster.aspx reads and goes there. --%>
<%@ Page Language="C#" %>
<script runat="server">
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        Session["username"] = txtusername.Text;
        Session["userlevel"] = ddluserlevel.SelectedValue;
        Session["ulb"] = txtulb.Text;
        Response.Redirect("dataentryeditcanalmaster.aspx");
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Sign in</title></head>
<body>
    <form id="form1" runat="server">
        User name: <asp:TextBox ID="txtusername" runat="server" /><br />
        User level: <asp:DropDownList ID="ddluserlevel" runat="server">
            <asp:ListItem Text="UD" />
            <asp:ListItem Text="SUA" />
            <asp:ListItem Text="KMDA" />
            <asp:ListItem Text="ULB user" Value="ULB" />
        </asp:DropDownList><br />
        ULB: <asp:TextBox ID="txtulb" runat="server" /><br />
        <asp:Button ID="btnLogin" runat="server" Text="Sign in" OnClick="btnLogin_Click" />
    </form>
</body>
</html>
