/*
 * Builds one sample order as a DataSet, posts it as JSON to a remote order-import endpoint, and
 * returns that endpoint's reply as this page's output. The work happens only on a postback:
 * Page_Load adds the Message, Order and OrderDetails tables and fills one header row and three
 * detail rows with fixed values. It then serializes the DataSet and sends it as a form-urlencoded
 * POST together with customer ID and password fields. The raw response body is written out as
 * text/json and the response is ended. On a first GET nothing is sent and the page renders its
 * markup normally.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Collections.Specialized;
using Newtonsoft.Json;

namespace TestEzAPI
{
    public partial class _1webTest : System.Web.UI.Page
    {
        protected HtmlForm form1;

        /// <summary>
        /// Controls both the send and the raw-output step; it is overwritten from IsPostBack before
        /// either check, so its initial true value is never read.
        /// </summary>
        private bool leOK = true;
        /// <summary>
        /// A new page instance is created for each request, so the tables below are added to an
        /// empty DataSet on every postback and table names never collide.
        /// </summary>
        private DataSet dtSet = new DataSet(); //建立 EZAPI 單張訂單 DataSet 物件

        protected void Page_Load(object sender, EventArgs e)
        {

            leOK = IsPostBack; //予非回傳值，則leOK=false 故在 IF 外，代表此頁非單獨存取。

            // Holds the remote reply body; it stays empty unless the request completes.
            string Return = "";

            if (leOK)
            {
                //接收訂單來源，建立TABLE結構

                //傳回的訊息
                dtSet.Tables.Add("Message");
                // The Message table only gets its schema and no rows, so it goes into the JSON as
                // an empty array next to the order tables.
                dtSet.Tables["Message"].Columns.Add("Status", typeof(string));
                dtSet.Tables["Message"].Columns.Add("OrderEZID", typeof(string));
                dtSet.Tables["Message"].Columns.Add("Message", typeof(string));

                try
                {
                    #region "EASY--START 開始加入訂單資訊- 訂單單頭部份"
                    //訂單單頭部份
                    dtSet.Tables.Add("Order");
                    // Every column is typed string, so dates and amounts travel as text, e.g.
                    // "2019/12/31" rather than a DateTime value.
                    dtSet.Tables["Order"].Columns.Add("OrderDate", typeof(string)); //訂單日期(YYYY/MM/DD)
                    dtSet.Tables["Order"].Columns.Add("Orderer", typeof(string));   //訂購人
                    dtSet.Tables["Order"].Columns.Add("OrdererMobilePhone", typeof(string));  //訂購人行動電話
                    dtSet.Tables["Order"].Columns.Add("OrdererPhone", typeof(string));  //訂購人市話
                    dtSet.Tables["Order"].Columns.Add("Recipient", typeof(string));  //收貨人
                    dtSet.Tables["Order"].Columns.Add("RecipientMobilePhone", typeof(string));  //收貨人行動電話
                    dtSet.Tables["Order"].Columns.Add("RecipientPhone", typeof(string)); //收貨人市話
                    dtSet.Tables["Order"].Columns.Add("ZIP", typeof(string)); //郵遞區號
                    dtSet.Tables["Order"].Columns.Add("RecipientAddress", typeof(string)); //收貨人地址
                    dtSet.Tables["Order"].Columns.Add("DocumentCreator", typeof(string));  //單據開立人人代號(不可有雙引號)
                    dtSet.Tables["Order"].Columns.Add("Deposit", typeof(string));  //付款訂金
                    dtSet.Tables["Order"].Columns.Add("Freight", typeof(string));  //物流運費
                    dtSet.Tables["Order"].Columns.Add("discount", typeof(string));  //優惠折抵
                    dtSet.Tables["Order"].Columns.Add("Remarks", typeof(string));  //訂單附註
                    dtSet.Tables["Order"].Columns.Add("LogisticsName", typeof(string));  //物流單位名稱，需與本處物流別對應
                    dtSet.Tables["Order"].Columns.Add("UniformNumbers", typeof(string));  //訂購統一編號
                    dtSet.Tables["Order"].Columns.Add("Invoice", typeof(string));  //訂單發票抬頭
                    dtSet.Tables["Order"].Columns.Add("PaymentMethodName", typeof(string));  //結算方式名稱，需與本處結算方式對應
                    dtSet.Tables["Order"].Columns.Add("Email", typeof(string)); //訂購人Email
                    dtSet.Tables["Order"].Columns.Add("ShipDate", typeof(string)); //出貨日期(YYYY/MM/DD)
                    dtSet.Tables["Order"].Columns.Add("ShipmentNumber", typeof(string)); //物流單號
                    dtSet.Tables["Order"].Columns.Add("BaseCode", typeof(string));  //GPS基地代號
                    dtSet.Tables["Order"].Columns.Add("LogisticsNote1", typeof(string));  //超商/低溫冷凍專用配送類別
                    dtSet.Tables["Order"].Columns.Add("LogisticsNote2", typeof(string));  //供應商代號/溫層代號

                    #endregion


                    #region "EASY--START 開始加入訂單資訊- 訂單明細部份"


                    dtSet.Tables.Add("OrderDetails");
                    // No key column or DataRelation ties detail rows to the header, so these rows
                    // are grouped with the single Order row only by being in the same DataSet.
                    dtSet.Tables["OrderDetails"].Columns.Add("ItemEZID", typeof(string));  //EZ商品ID(若無法得知則填空白)
                    dtSet.Tables["OrderDetails"].Columns.Add("ItemName", typeof(string));  //品名規格(若無法得知則填空白)
                    dtSet.Tables["OrderDetails"].Columns.Add("Qty", typeof(string));  //數量(不可為負數)
                    dtSet.Tables["OrderDetails"].Columns.Add("UnitPrice", typeof(string)); //單價(不可為負數)


                    #endregion


                    #region "EASY--START 插入第1筆訂單資料 / 訂單單頭部份"


                    //插入訂單單頭
                    DataRow drOrder = dtSet.Tables["Order"].NewRow();
                    // NewRow gives a detached row with the table's columns; it joins the table
                    // only at Rows.Add. Unused fields get empty strings, so they serialize as ""
                    // instead of null.
                    drOrder["OrderDate"] = "2019/12/31";
                    drOrder["Orderer"] = "王小明";
                    drOrder["OrdererMobilePhone"] = "0900000000";
                    drOrder["OrdererPhone"] = string.Empty;
                    drOrder["Recipient"] = String.Empty;
                    drOrder["RecipientMobilePhone"] = String.Empty;
                    drOrder["RecipientPhone"] = String.Empty;
                    drOrder["ZIP"] = "733";
                    drOrder["RecipientAddress"] = "範例市示範區測試路1號";
                    drOrder["DocumentCreator"] = "A001";
                    drOrder["Deposit"] = String.Empty;
                    drOrder["Freight"] = String.Empty;
                    drOrder["discount"] = String.Empty;
                    drOrder["Remarks"] = "【API匯入測試】尚未聯繫";
                    drOrder["LogisticsName"] = "7-ELEVEN取貨付款";
                    drOrder["UniformNumbers"] = String.Empty;
                    drOrder["Invoice"] = String.Empty;
                    drOrder["PaymentMethodName"] = "應收帳款";
                    drOrder["Email"] = String.Empty;
                    drOrder["ShipDate"] = String.Empty;
                    drOrder["ShipmentNumber"] = String.Empty;
                    drOrder["BaseCode"] = "10010";
                    drOrder["LogisticsNote1"] = String.Empty;
                    drOrder["LogisticsNote2"] = String.Empty;
                    dtSet.Tables["Order"].Rows.Add(drOrder);



                    //插入訂單明細
                    DataRow drOrderDetails1 = dtSet.Tables["OrderDetails"].NewRow();
                    // ItemName is left empty while ItemEZID carries the item identity.
                    drOrderDetails1["ItemEZID"] = "1059";
                    drOrderDetails1["ItemName"] = "";
                    drOrderDetails1["Qty"] = "1";
                    drOrderDetails1["UnitPrice"] = "520";
                    dtSet.Tables["OrderDetails"].Rows.Add(drOrderDetails1);

                    DataRow drOrderDetails2 = dtSet.Tables["OrderDetails"].NewRow();
                    drOrderDetails2["ItemEZID"] = "17610315";
                    drOrderDetails2["ItemName"] = "";
                    drOrderDetails2["Qty"] = "2";
                    // With the quantities and prices as given, the priced lines come to 1×520 +
                    // 2×789 = 2098 before any freight, deposit or discount.
                    drOrderDetails2["UnitPrice"] = "789";
                    dtSet.Tables["OrderDetails"].Rows.Add(drOrderDetails2);


                    //插入贈品，單價用 0 代表
                    DataRow drOrderDetails3 = dtSet.Tables["OrderDetails"].NewRow();
                    drOrderDetails3["ItemEZID"] = "1103";
                    drOrderDetails3["ItemName"] = string.Empty;
                    drOrderDetails3["Qty"] = "1";
                    drOrderDetails3["UnitPrice"] = "0";
                    dtSet.Tables["OrderDetails"].Rows.Add(drOrderDetails3);


                    #endregion


                    #region "EASY--Start 執行訂單轉換-整個訂單"

                    //http://api.eztool.com.tw/CustGetPOST/InOrder.aspx
                    //http://rp.eztool.com.tw/CustGetPOST/InOrder.aspx    //測試環境-新系統
                    //http://api.eztool.com.tw/ReceiveOther.aspx   //正式環境-舊系統，使用 CustOrderGet 不可使用以下寫法
                    //http://rp.eztool.com.tw/ReceiveOther.aspx    //測試環境-舊系統

                    const string url = "http://rp.eztool.com.tw/CustGetPOST/InOrder.aspx";

                    //建立驗證Webrequest物件
                    HttpWebRequest request = HttpWebRequest.Create(url) as HttpWebRequest;
                    // Method and ContentType must be set before GetRequestStream, because the
                    // headers are sent once the body stream is opened.
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";


                    //使用PostData方式傳送Form
                    NameValueCollection data = HttpUtility.ParseQueryString(string.Empty);
                    // ParseQueryString(string.Empty) returns a collection whose ToString emits
                    // URL-encoded key=value pairs joined by &, which gives the form body built
                    // below.
                    data.Add("CustID", "YOUR_CUST_ID");
                    data.Add("CustPW", "YOUR_CUST_PASSWORD");


                    //DataSet 轉 JSON 字串 (需調用 Newtonsoft.Json.Formatting )
                    string jsonData = JsonConvert.SerializeObject(dtSet, Formatting.Indented);
                    data.Add("JsonData", jsonData);

                    // The encoded form string is pure ASCII after URL-encoding, so UTF-8 here
                    // yields the same bytes the server decodes.
                    byte[] postData = System.Text.Encoding.UTF8.GetBytes(data.ToString());

                    using (var stream = request.GetRequestStream())
                    {
                        // Disposing the stream at the end of this using completes the request body
                        // before GetResponse is called.
                        stream.Write(postData, 0, postData.Length);
                    }


                    // GetResponse throws a WebException on an error HTTP status or a network
                    // failure, which reaches the catch below.
                    using (WebResponse response = request.GetResponse())
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                        {
                            //保存為明朗格式回傳值
                            Return = reader.ReadToEnd();
                            // leOK is already true on this path; this keeps it true for the output
                            // step.
                            leOK = true;
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Callers get an ArgumentException carrying only the original message text;
                    // the original exception is not attached as an inner exception.
                    throw new ArgumentException(ex.Message);
                }
                finally
                {

                }

            }

            if (leOK)
            {
                // Sets the reply's content type to text/json before the body is written.
                Response.AddHeader("Content-type", "text/json");

                Response.Write(Return);
                // Response.End stops the page lifecycle, so no page markup is appended after the
                // JSON; it runs outside the try, so the catch does not wrap it.
                Response.End();
            }
            else
            {
                // A GET (non-postback) reaches here and falls through to normal page rendering.
                ;
            }
        }
    }
}
