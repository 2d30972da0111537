/*
 * End-to-end tests drive the running site over HTTP the way a browser would. The RunningSite
 * fixture starts run.sh once for the class, polls the home page until it answers, and kills the
 * process tree afterwards. Each test fetches a page, then posts its form back through Submit,
 * which scrapes the page's input tags. Follow-up requests see the signed-in state because each
 * HttpClient keeps its own CookieContainer. Tests register fresh random user names, so they do not
 * collide in the shared user store or with earlier runs.
 */
using System.Diagnostics;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace TestEzAPI.Tests;

// Starts run.sh once for all the tests and ends its whole process tree when they are done.
public sealed class RunningSite : IDisposable
{
    /// <summary>
    /// The bash process running run.sh; killing its entire tree in Dispose also ends processes the
    /// script started, which a plain Kill would leave running.
    /// </summary>
    private readonly Process run;

    public RunningSite()
    {
        // Walks up from the test output folder until a folder holding run.sh is found; if none has
        // it, root turns null above the filesystem root and Path.Combine throws.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "run.sh"))) root = Path.GetDirectoryName(root)!;
        // The working directory makes the relative "run.sh" resolve in the folder that was found.
        run = Process.Start(new ProcessStartInfo("bash", "run.sh") { WorkingDirectory = root })!;
        using var client = new HttpClient();
        // Polls once a second for up to five minutes; the loop ends only by a break on a 2xx
        // answer from "/", or by throwing if run.sh has exited or time ran out.
        for (DateTime until = DateTime.Now.AddMinutes(5); ; Thread.Sleep(1000))
        {
            if (run.HasExited || DateTime.Now > until) throw new InvalidOperationException("the site did not start");
            // While the server is still starting, a refused connection surfaces from .Result as an
            // AggregateException and is swallowed, so polling goes on.
            try { if (client.GetAsync(SiteTests.Site + "/").Result.IsSuccessStatusCode) break; }
            catch (AggregateException) { }
        }
    }

    public void Dispose() => run.Kill(entireProcessTree: true);
}

/// <summary>
/// IClassFixture makes xUnit build one RunningSite before the first test here and dispose it after
/// the last.
/// </summary>
public class SiteTests : IClassFixture<RunningSite>
{
    public const string Site = "http://127.0.0.1:8080";

    /// <summary>
    /// HttpClientHandler follows redirects, so a response's RequestMessage.RequestUri is the final
    /// URL, which the tests check; a client given no container starts signed out.
    /// </summary>
    private static HttpClient Client(CookieContainer? cookies = null) => new(new HttpClientHandler { CookieContainer = cookies ?? new() });

    /// <summary>
    /// Ten hex characters of a new GUID give a name unlikely to exist already.
    /// </summary>
    private static string NewName() => "user" + Guid.NewGuid().ToString("N")[..10];

    // Posts back the form of a page as a browser does: its hidden fields, the given fields and the given button
    // (a null value keeps the button's own), matched by the end of their names.
    private static async Task<HttpResponseMessage> Submit(HttpClient client, HttpResponseMessage page, params (string Field, string? Value)[] fields)
    {
        var form = new List<KeyValuePair<string, string>>();
        // Only double-quoted attributes are read; an input without a value attribute contributes
        // an empty string.
        foreach (Match input in Regex.Matches(await page.Content.ReadAsStringAsync(), "<input [^>]*>"))
        {
            string name = Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value;
            string value = WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            // ASP.NET prefixes names with their naming containers, as in a$b$UserName, so the
            // match is by the "$"-prefixed suffix and the first matching entry wins; other
            // non-hidden inputs, buttons included, are left out, so only the named button counts
            // as clicked.
            int field = Array.FindIndex(fields, f => name.EndsWith("$" + f.Field));
            if (field >= 0) form.Add(new(name, fields[field].Value ?? value));
            else if (input.Value.Contains("type=\"hidden\"")) form.Add(new(name, value));
        }
        // Posting to the URL the page finally came from keeps its query, such as ReturnUrl.
        return await client.PostAsync(page.RequestMessage!.RequestUri, new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// returnUrl must already be URL-encoded because it is appended raw; the default decodes to
    /// /About.aspx.
    /// </summary>
    private static async Task<HttpResponseMessage> Register(HttpClient client, string name, string password, string returnUrl = "%2fAbout.aspx") =>
        await Submit(client, await client.GetAsync(Site + "/Account/Register.aspx?ReturnUrl=" + returnUrl),
            ("UserName", name), ("Password", password), ("ConfirmPassword", password), ("Email", name + "@example.com"), ("StepNextButtonButton", null));

    private static async Task<HttpResponseMessage> LogIn(HttpClient client, string name, string password) =>
        await Submit(client, await client.GetAsync(Site + "/Account/Login.aspx?ReturnUrl=%2fAbout.aspx"),
            ("UserName", name), ("Password", password), ("LoginButton", null));

    /// <summary>
    /// A new client without cookies fetches each page, so the master's links are checked as seen
    /// when signed out.
    /// </summary>
    [Theory]
    [InlineData("/", "Welcome to TestEzAPI")]
    [InlineData("/About.aspx", "<h2>About</h2>")]
    public async Task PageComesBackThroughTheMaster(string page, string content)
    {
        string html = await new HttpClient().GetStringAsync(Site + page);
        Assert.Contains(content, html);
        Assert.Contains("href=\"Default.aspx\">Home</a>", html);
        Assert.Contains("href=\"About.aspx\">About</a>", html);
        Assert.Contains("href=\"Account/Login.aspx\">Log In</a>", html);
    }

    [Fact]
    public async Task RegisterSignsTheNewUserInStaysOnTheSiteAndRefusesATakenName()
    {
        string name = NewName();
        var cookies = new CookieContainer();
        var response = await Register(Client(cookies), name, "secret1");
        Assert.Equal("/About.aspx", response.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains(cookies.GetAllCookies(), cookie => cookie.Name == ".MONOAUTH");
        Assert.Contains($"Welcome <span>{name}</span>", await response.Content.ReadAsStringAsync());

        response = await Register(Client(), NewName(), "secret1", "http%3a%2f%2fexample.org%2f");
        Assert.Equal(Site + "/", response.RequestMessage!.RequestUri!.ToString());

        // A fresh client re-registers the first name, which must be refused as taken.
        response = await Register(Client(), name, "secret2");
        Assert.Contains("Please enter a different user name.", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task LogInRefusesAWrongPasswordAndGoesOnToTheReturnUrl()
    {
        string name = NewName();
        await Register(Client(), name, "secret1");
        var client = Client();
        var response = await LogIn(client, name, "wrong1");
        string html = await response.Content.ReadAsStringAsync();
        Assert.Equal("/Account/Login.aspx", response.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("Your login attempt was not successful", html);
        // The register link on the failed login page is expected to carry the ReturnUrl.
        Assert.Contains("href=\"Register.aspx?ReturnUrl=%2fAbout.aspx\"", html);

        // The same client then logs in, so a failed attempt must not block a later correct one.
        response = await LogIn(client, name, "secret1");
        Assert.Equal("/About.aspx", response.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains($"Welcome <span>{name}</span>", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ChangePasswordIsForSignedInUsersAndOnlyTheNewPasswordLogsIn()
    {
        var client = Client();
        // Signed out, the page is expected to redirect to Login.aspx with itself as ReturnUrl.
        var response = await client.GetAsync(Site + "/Account/ChangePassword.aspx");
        Assert.Equal("/Account/Login.aspx", response.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("ReturnUrl=%2fAccount%2fChangePassword.aspx", response.RequestMessage.RequestUri.Query);

        string name = NewName();
        // Registering on the same client signs it in, so the next request reaches the
        // change-password form.
        await Register(client, name, "secret1");
        response = await Submit(client, await client.GetAsync(Site + "/Account/ChangePassword.aspx"),
            ("CurrentPassword", "secret1"), ("NewPassword", "secret2"), ("ConfirmNewPassword", "secret2"), ("ChangePasswordPushButton", null));
        // The continue button is clicked on the page returned by the password change itself.
        response = await Submit(client, response, ("ContinuePushButton", null));
        Assert.Equal("/Account/ChangePasswordSuccess.aspx", response.RequestMessage!.RequestUri!.AbsolutePath);

        // Fresh clients carry no auth cookie, so only the stored password decides these logins.
        response = await LogIn(Client(), name, "secret1");
        Assert.Equal("/Account/Login.aspx", response.RequestMessage!.RequestUri!.AbsolutePath);
        response = await LogIn(Client(), name, "secret2");
        Assert.Equal("/About.aspx", response.RequestMessage!.RequestUri!.AbsolutePath);
    }

    [Fact]
    public async Task ButtonSendsTheSampleOrderAndAnswersTheApisJson()
    {
        var client = Client();
        // No fields are given, so only hidden inputs are posted and no button name; the test
        // expects the order to be sent anyway.
        var response = await Submit(client, await client.GetAsync(Site + "/1webTest.aspx"));
        // The page is expected to answer text/json, not the application/json the order API sends.
        Assert.Equal("text/json", response.Content.Headers.ContentType!.MediaType);
        var message = JsonDocument.Parse(await response.Content.ReadAsByteArrayAsync()).RootElement.GetProperty("Message")[0];
        Assert.Equal("OK", message.GetProperty("Status").GetString());
        Assert.StartsWith("EZ", message.GetProperty("OrderEZID").GetString());
        Assert.Equal("Order of 王小明 received: 3 lines, total 2098", message.GetProperty("Message").GetString());
    }

    [Fact]
    public async Task GetShowsTheFormAndSendsNothing()
    {
        var response = await Client().GetAsync(Site + "/1webTest.aspx");
        Assert.Equal("text/html", response.Content.Headers.ContentType!.MediaType);
        Assert.Contains("id=\"form1\"", await response.Content.ReadAsStringAsync());
    }
}
