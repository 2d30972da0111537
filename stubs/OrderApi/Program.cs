// Stand-in for the remote order API that 1webTest.aspx posts its order to, which these machines cannot reach.
// It takes POST /CustGetPOST/InOrder.aspx with CustID, CustPW and JsonData (the page's DataSet as JSON),
// checks the account and the order's rules, and answers a DataSet with one table Message.
using System.Data;
using System.Globalization;
using Newtonsoft.Json;

var app = WebApplication.Create(args);
int lastOrderEZID = 0;

app.MapPost("/CustGetPOST/InOrder.aspx", (HttpRequest request) =>
{
    var form = request.Form;
    var answer = new DataSet();
    DataTable message = answer.Tables.Add("Message");
    message.Columns.Add("Status");
    message.Columns.Add("OrderEZID");
    message.Columns.Add("Message");
    string error = form["CustID"] != app.Configuration["CustID"] || form["CustPW"] != app.Configuration["CustPW"]
        ? "Unknown account or wrong password" : null;
    if (error == null)
    {
        var order = JsonConvert.DeserializeObject<DataSet>(form["JsonData"].ToString());
        DataRow head = order.Tables["Order"].Rows[0];
        decimal total = 0;
        if (!DateTime.TryParseExact((string)head["OrderDate"], "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            error = "OrderDate must be YYYY/MM/DD";
        else if (((string)head["DocumentCreator"]).Contains('"'))
            error = "DocumentCreator must not hold double quotes";
        foreach (DataRow line in order.Tables["OrderDetails"].Rows)
        {
            if (!decimal.TryParse((string)line["Qty"], CultureInfo.InvariantCulture, out decimal qty) || qty < 0
                || !decimal.TryParse((string)line["UnitPrice"], CultureInfo.InvariantCulture, out decimal price) || price < 0)
                error ??= "Qty and UnitPrice must be numbers that are not negative";
            else
                total += qty * price;
        }
        if (error == null)
            message.Rows.Add("OK", "EZ" + Interlocked.Increment(ref lastOrderEZID).ToString("D6"),
                $"Order of {head["Orderer"]} received: {order.Tables["OrderDetails"].Rows.Count} lines, total {total}");
    }
    if (error != null)
        message.Rows.Add("Error", null, error);
    return Results.Text(JsonConvert.SerializeObject(answer), "application/json");
});

app.Run();
