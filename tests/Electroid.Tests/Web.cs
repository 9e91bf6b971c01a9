using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A browser-like client (session cookie) or a device's client, talking to the running program on 127.0.0.1.
public class Web
{
    /// <summary>
    /// Paths are relative, so the base must end in '/'.
    /// </summary>
    public static readonly string Base = Environment.GetEnvironmentVariable("ELECTROID_URL") ?? "http://127.0.0.1:8080/";
    /// <summary>
    /// Eight hex characters of a new Guid.
    /// </summary>
    public static string Unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 8);
    readonly HttpClient http;

    public Web(bool redirects = true)
    {
        // Each client keeps its own cookies, so its own session. Followed redirects make Get and
        // Post answer the landed page.
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = redirects }) { BaseAddress = new Uri(Base) };
    }

    public HttpResponseMessage Send(HttpMethod method, string path, object json = null)
    {
        var request = new HttpRequestMessage(method, path);
        if (json != null) request.Content = JsonContent.Create(json);
        // The status is not checked here; callers decide.
        return http.Send(request);
    }

    public string Get(string path) => Text(Send(HttpMethod.Get, path));

    /// <summary>
    /// Goes through Get, so a failing status fails before parsing.
    /// </summary>
    public JsonElement Json(string path) => JsonDocument.Parse(Get(path)).RootElement;

    /// <summary>
    /// No status check.
    /// </summary>
    public byte[] Bytes(string path) => Send(HttpMethod.Get, path).Content.ReadAsByteArrayAsync().Result;

    // Posts a form as a browser does; answers the page it lands on.
    public string Post(string path, Dictionary<string, string> form) =>
        Text(http.PostAsync(path, new FormUrlEncodedContent(form)).Result);

    // Finds the id of the one row of an API list whose property has the value.
    public int Id(string list, string property, string value) =>
        Json(list).EnumerateArray().Single(x => x.GetProperty(property).ToString() == value).GetProperty("Id").GetInt32();

    // Adds a row through the API; answers the id of the list's one row whose property has the value.
    public int Add(string api, object body, string property, string value)
    {
        // Only 201 Created counts as added.
        Assert.Equal(HttpStatusCode.Created, Send(HttpMethod.Post, api, body).StatusCode);
        return Id(api, property, value);
    }

    // Adds a user of the type (of the house) through the API and signs in as it, landing on
    // the houses (master admin) or the user's rooms; answers its id.
    public int SignIn(string type = "MasterAdmin", int? house = null)
    {
        string name = Unique(type);
        // A master admin is added with a null house.
        int id = Add("api/User", new { Name = name, Password = "pw", Type = type, Status = "Active", Age = 40, Gender = "F", HouseId = house }, "Name", name);
        // The landed page tells the type apart: houses for the master admin, the user's rooms
        // otherwise.
        Assert.Contains(type == "MasterAdmin" ? "enterHouse" : "Rooms of " + name, Post("Admin/LoginCheck", new() { ["Name"] = name, ["Password"] = "pw" }));
        return id;
    }

    static string Text(HttpResponseMessage response)
    {
        string body = response.Content.ReadAsStringAsync().Result;
        // The failure message carries the status code and body.
        Assert.True(response.IsSuccessStatusCode, (int)response.StatusCode + " " + body);
        return body;
    }
}
