/*
 * Registration page code-behind: on load it copies the ReturnUrl query value into the wizard's
 * continue URL, and after a user is created it issues a non-persistent forms-authentication cookie
 * and redirects to that URL.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Security;

namespace TestEzAPI.Account
{
    public partial class Register : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.CreateUserWizard RegisterUser;
        protected System.Web.UI.WebControls.CreateUserWizardStep RegisterUserWizardStep;

        protected void Page_Load(object sender, EventArgs e)
        {
            // This value is null when the query string has no ReturnUrl, which the created-user
            // handler then replaces with ~/.
            RegisterUser.ContinueDestinationPageUrl = Request.QueryString["ReturnUrl"];
        }

        protected void RegisterUser_CreatedUser(object sender, EventArgs e)
        {
            FormsAuthentication.SetAuthCookie(RegisterUser.UserName, false /* createPersistentCookie */);

            string continueUrl = RegisterUser.ContinueDestinationPageUrl;
            if (String.IsNullOrEmpty(continueUrl) || !(continueUrl.StartsWith("~/") || continueUrl.StartsWith("/") && !continueUrl.StartsWith("//") && !continueUrl.StartsWith("/\\")))
            {
                continueUrl = "~/";
            }
            Response.Redirect(continueUrl);
        }
    }
}
