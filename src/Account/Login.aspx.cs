/*
 * Login page code-behind that, on each load, points the register link at Register.aspx and passes
 * along the incoming ReturnUrl query value in URL-encoded form.
 */
using System;
using System.Web;
using System.Web.UI;

namespace TestEzAPI.Account
{
    public partial class Login : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.HyperLink RegisterHyperLink;
        protected System.Web.UI.WebControls.Login LoginUser;

        protected void Page_Load(object sender, EventArgs e)
        {
            // 將 HyperLink 加入登入頁面。
            RegisterHyperLink.NavigateUrl =
                "Register.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.QueryString["ReturnUrl"]);
        }
    }
}
