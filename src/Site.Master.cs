/*
 * Master page code-behind that declares the controls defined in its markup: head and main content
 * placeholders, a script manager, a login view, and home and about links. Its load handler is
 * empty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace TestEzAPI
{
    public partial class SiteMaster : System.Web.UI.MasterPage
    {
        protected ContentPlaceHolder HeadContent;
        protected ScriptManager MasterPageScriptManager;
        protected LoginView HeadLoginView;
        protected HtmlAnchor HeadHomeLink;
        protected HtmlAnchor HeadAboutLink;
        protected ContentPlaceHolder MainContent;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
