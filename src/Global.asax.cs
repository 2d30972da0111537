using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace TestEzAPI
{
    /// <summary>
    /// ASP.NET binds these handlers by name. None of them does any work.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {

        void Application_Start(object sender, EventArgs e)
        {
            // 應用程式啟動時執行的程式碼

        }

        void Application_End(object sender, EventArgs e)
        {
            //  應用程式關閉時執行的程式碼

        }

        /// <summary>
        /// Unhandled errors, including the test page's ArgumentException, are neither logged nor
        /// cleared here.
        /// </summary>
        void Application_Error(object sender, EventArgs e)
        {
            // 發生未處理錯誤時執行的程式碼

        }

        void Session_Start(object sender, EventArgs e)
        {
            // 啟動新工作階段時執行的程式碼

        }

        void Session_End(object sender, EventArgs e)
        {
            // 工作階段結束時執行的程式碼。 
            // 注意: 只有在 Web.config 檔將 sessionstate 模式設定為 InProc 時，才會引發 Session_End 事件。
            // 如果將 sessionstate 模式設定為 StateServer 或 SQLServer，事件就不會引發。

        }
    }
}
