/*
 * Runs the master admin's and house users' web pages as a browser would: each Web client keeps its
 * own session cookie and follows redirects. Rows are made through the API, with Make and
 * Web.SignIn, and pages are then fetched as HTML. Submit fills in and posts a page's form by
 * scraping it with regular expressions, and the tests check table cells on the page the post lands
 * on. Deletes post the page's own form with its anti-forgery token. A request without a valid
 * session lands on the home page, recognised by "Home electricity". Charts are checked by the PNG
 * width and height and by their JSON data endpoints.
 */
using System.Buffers.Binary;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

// The web pages of the master admin and of house users, through the running program.
public class PortalTests
{
    /// <summary>
    /// Holds the ids of the rows Make creates, in creation order, plus the unique prefix n used in
    /// their names.
    /// </summary>
    record Place(int BillType, int House, int Room, int Appliance, int Device, int Bill, string Name);

    // A bill type with a house, its room (RoomName Name+"r") holding a device (Name+"d") of a new appliance (Name+"a"),
    // a bill, and, when units > 0, a device bill of those units; all made through the API.
    static Place Make(Web w, double units = 0)
    {
        // Every name is built from this one unique prefix, so each row can be found by a value no
        // other row has.
        string n = Web.Unique("p");
        int bt = w.Add("api/BillType", new { Type = n, Area = "North", Month = "January" }, "Type", n);
        int h = w.Add("api/House", new { Address = n, PhoneNumber = "555", BillType = bt, HouseSize = 3, ArduinoId = 1 }, "Address", n);
        int a = w.Add("api/Appliance", new { Name = n + "a" }, "Name", n + "a");
        int r = w.Add("api/Room", new { HouseId = h, RoomName = n + "r", RoomId = 1, ArduinoId = 1, IPAddress = "10.0.0.1" }, "RoomName", n + "r");
        int d = w.Add("api/Device", new { RoomId = r, ApplianceId = a, Name = n + "d", Status = "On", Watt = 100, DeviceId = 1, ArduinoId = 1 }, "Name", n + "d");
        // The new house has only this bill, so HouseId is enough to find it.
        int b = w.Add("api/Bill", new { BillingMonth = "January", HouseId = h, BillingTypeId = bt, Amount = 0 }, "HouseId", h.ToString());
        // Each unit costs 10, so Make(w, 7) gives a device bill of 7 units and 70.
        if (units > 0) w.Add("api/DeviceBill", new { DeviceId = d, BillId = b, UnitsConsumed = units, Amount = 10 * units }, "DeviceId", d.ToString());
        return new Place(bt, h, r, a, d, b, n);
    }

    /// <summary>
    /// Splits "a=b&amp;c=d" into fields. Only the first '=' splits a pair, so a value may contain
    /// '='. There is no URL decoding, "HouseId=" gives an empty value, and a repeated key makes
    /// ToDictionary throw.
    /// </summary>
    static Dictionary<string, string> F(string fields) => fields.Split('&').Select(f => f.Split('=', 2)).ToDictionary(f => f[0], f => f[1]);

    /// <summary>
    /// A new client gives each signed-in user a separate cookie session.
    /// </summary>
    static (Web, int) SignInUser(string type, int? house)
    {
        var w = new Web();
        return (w, w.SignIn(type, house));
    }

    // Fills in the page's form as a browser does (inputs' values, selects' chosen or first options),
    // changes the named fields, which must be in the form, and posts it to its action; answers the landed page.
    static string Submit(Web w, string page, string changes)
    {
        // The name may come before or after the type, and the value must come right after both. An
        // input with no value attribute gets "", and HtmlDecode turns entities back into text. Two
        // inputs with the same name make ToDictionary throw.
        var form = Regex.Matches(page, "<input(?: type=\"\\w+\")? name=\"(\\w+)\"(?: type=\"\\w+\")?(?: value=\"([^\"]*)\")?")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        // Without Singleline, `.` stops at line breaks, so a select and its options must sit on
        // one line. A selected option is sorted first, otherwise the first option wins. Its value
        // attribute is used, or else its text, and a select with no options gives "".
        foreach (Match s in Regex.Matches(page, "<select name=\"(\\w+)\">(.*?)</select>"))
            form[s.Groups[1].Value] = Regex.Matches(s.Groups[2].Value, "<option(?: value=\"([^\"]*)\")?( selected)?[^>]*>([^<]*)")
                .OrderBy(o => o.Groups[2].Success ? 0 : 1).Select(o => o.Groups[o.Groups[1].Success ? 1 : 3].Value).FirstOrDefault() ?? "";
        // A change to a field the form lacks fails the test, with the field name as the message,
        // and is never posted.
        foreach (var c in F(changes)) { Assert.True(form.ContainsKey(c.Key), c.Key); form[c.Key] = c.Value; }
        // Posts to the first form with method="post"; Web.Post follows the redirect and asserts
        // success.
        return w.Post(Regex.Match(page, "<form method=\"post\" action=\"([^\"]+)\"").Groups[1].Value, form);
    }

    // Posts the page's delete form for the path, as its button does; answers the landed page.
    static string Delete(Web w, string page, string path) =>
        w.Post(path, new() { ["__RequestVerificationToken"] = Regex.Match(page, $"action=\"/{path}\">[^>]*value=\"([^\"]*)\"").Groups[1].Value });

    /// <summary>
    /// A PNG starts with an 8-byte signature whose bytes 1–3 are "PNG". Then come the IHDR chunk's
    /// length and type, so the width and height are big-endian 32-bit numbers at offsets 16 and 20.
    /// </summary>
    static void Png(byte[] png, int width, int height)
    {
        Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(png, 1, 3));
        Assert.Equal((width, height), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
    }

    // The number field of the one row of a JSON list whose key field is the name.
    static int Value(JsonElement list, string key, string name, string field) =>
        list.EnumerateArray().Single(x => x.GetProperty(key).GetString() == name).GetProperty(field).GetInt32();

    [Fact]
    public void SignInLeadsEachTypeToItsPagesAndLogoutEndsTheSession()
    {
        var w = new Web();
        // The login page's form posts to Admin/LoginCheck.
        Assert.Contains("action=\"/Admin/LoginCheck\"", w.Get("Admin/Login"));
        int master = w.SignIn();
        // This user has type Admin but no house. Only the MasterAdmin type reaches the admin
        // pages.
        var (admin, id) = SignInUser("Admin", null);
        // Get asserts success, so these are redirects to the home page, not errors. They cover the
        // master admin pages and another user's profile and rooms.
        foreach (string path in new[] { "Admin/viewUsers", "Admin/houseAnalysisGraph", $"UserPanel/viewProfile/{master}", $"UserPanel/roomsView/{master}" })
            Assert.Contains("Home electricity", admin.Get(path));
        Assert.Contains("Home electricity", admin.Get("UserPanel/logout"));
        // After logout the session is gone, so even the user's own rooms page leads home.
        Assert.Contains("Home electricity", admin.Get("UserPanel/roomsView/" + id));
    }

    [Fact]
    public void WrongLoginShowsTheFormAgainAndPagesWithoutSessionLeadHome()
    {
        var w = new Web();
        // A wrong name or password shows the login form again with "Not Valid User".
        string page = w.Post("Admin/LoginCheck", F("Name=nobody&Password=wrong"));
        Assert.Contains("Not Valid User", page);
        Assert.Contains("action=\"/Admin/LoginCheck\"", page);
        // Without a session even the JSON and chart endpoints lead home.
        foreach (string path in new[] { "Admin/viewInfo", "Admin/viewUsers", "UserPanel/roomsView/1", "UserPanel/roomGraph",
            "Admin/devicesAnalysisGraph", "Admin/CheckUserEmail?UserName=x", "UserPanel/pieChart/1", "UserPanel/columnChart/1" })
            Assert.Contains("Home electricity", w.Get(path));
    }

    [Fact]
    public void MasterAdminAddsViewsUpdatesAndDeletesAHouse()
    {
        var w = new Web();
        w.SignIn();
        var p = Make(w);
        string a = Web.Unique("street");
        // The page after posting the form lists the new address.
        Assert.Contains(a, Submit(w, w.Get("Admin/enterHouse"), $"Address={a}&PhoneNumber=555&BillType={p.BillType}&HouseSize=4&ArduinoId=9"));
        int h = w.Id("api/House", "Address", a);
        Assert.Contains($"/Admin/addRoom/{h}\"", w.Get("Admin/viewHouse/" + h));
        // The row shows Address, PhoneNumber, BillType, HouseSize and ArduinoId. Only the address
        // was changed, so the other cells prove the update form comes filled with the house's
        // values.
        Assert.Contains($"<td>{a}b</td><td>555</td><td>{p.BillType}</td><td>4</td><td>9</td>", Submit(w, w.Get("Admin/updateHouse/" + h), $"Address={a}b"));
        // The delete form is taken from the viewInfo page, which the post also lands on.
        Assert.DoesNotContain(a, Delete(w, w.Get("Admin/viewInfo"), "Admin/deleteHouse/" + h));
    }

    [Fact]
    public void MasterAdminAddsUpdatesChecksAndDeletesAUser()
    {
        var w = new Web();
        w.SignIn();
        var p = Make(w);
        string n = Web.Unique("user");
        Submit(w, w.Get("Admin/addUser"), $"Name={n}&Password=pw&Status=Active&Type=User&Age=20&Gender=M&HouseId={p.House}");
        Assert.Contains($"<td>{n}</td>", w.Get("Admin/viewUsers"));
        int id = w.Id("api/User", "Name", n);
        // The row shows Name, Type, Status, HouseId, Age and Gender; Type, Status and HouseId come
        // from the filled-in form.
        Assert.Contains($"<td>{n}b</td><td>User</td><td>Active</td><td>{p.House}</td><td>21</td><td>M</td>", Submit(w, w.Get("Admin/updateUser/" + id), $"Name={n}b&Age=21"));
        // The answer is "true" for a name a user has, the renamed one, and "false" for the old
        // name that no user has now.
        Assert.Equal("true", w.Get($"Admin/CheckUserEmail?UserName={n}b"));
        Assert.Equal("false", w.Get($"Admin/CheckUserEmail?UserName={n}"));
        // Only the page's own form deletes: not a link, nor a post from another site.
        Assert.Equal(HttpStatusCode.NotFound, w.Send(HttpMethod.Get, "Admin/deleteUser/" + id).StatusCode);
        // A POST with no anti-forgery token is refused.
        Assert.False(w.Send(HttpMethod.Post, "Admin/deleteUser/" + id).IsSuccessStatusCode);
        Assert.DoesNotContain(n, Delete(w, w.Get("Admin/viewUsers"), "Admin/deleteUser/" + id));
    }

    [Fact]
    public void MasterAdminUpdatesOwnProfile()
    {
        var w = new Web();
        int id = w.SignIn();
        Assert.Contains($"/Admin/viewMasterAdminProfile/{id}\"", w.Get("Admin/viewInfo"));
        Assert.Contains($"/Admin/updateMasterAdmin/{id}\"", w.Get("Admin/viewMasterAdminProfile/" + id));
        string n = Web.Unique("boss");
        // The profile heading shows the new name, and the type, status and age follow it.
        Assert.Contains($"<h1>{n}</h1><p>MasterAdmin, status Active, age 41", Submit(w, w.Get("Admin/updateMasterAdmin/" + id), $"Name={n}&Age=41"));
        // A fresh client signs in with the new name and the unchanged password "pw" and lands on
        // the master admin's page.
        Assert.Contains("enterHouse", new Web().Post("Admin/LoginCheck", F($"Name={n}&Password=pw")));
    }

    [Fact]
    public void MasterAdminAddsViewsUpdatesAndDeletesARoom()
    {
        var w = new Web();
        w.SignIn();
        var p = Make(w);
        string add = w.Get($"Admin/addRoom/{p.House}"), n = Web.Unique("room");
        // addRoom/{house} preselects that house in its select, so Submit posts that house id.
        Assert.Contains($"value=\"{p.House}\" selected=\"selected\"", add);
        Assert.Contains(n, Submit(w, add, $"RoomName={n}&RoomId=2&ArduinoId=3&IPAddress=10.0.0.2"));
        // api/Room/{house} lists only that house's rooms.
        int r = w.Id($"api/Room/{p.House}", "RoomName", n);
        Assert.Contains($"/Admin/addDevice/{r}\"", w.Get($"Admin/viewRoom/{r}"));
        // The row shows RoomName, RoomId, ArduinoId and IPAddress after only the name was changed.
        Assert.Contains($"<td>{n}b</td><td>2</td><td>3</td><td>10.0.0.2</td>", Submit(w, w.Get($"Admin/updateRoom/{r}"), $"RoomName={n}b"));
        Assert.DoesNotContain(n, Delete(w, w.Get($"Admin/viewHouse/{p.House}"), $"Admin/deleteRoom/{r}"));
    }

    [Fact]
    public void MasterAdminAddsViewsUpdatesAndDeletesADevice()
    {
        var w = new Web();
        w.SignIn();
        var p = Make(w);
        string add = w.Get($"Admin/addDevice/{p.Room}"), n = Web.Unique("lamp");
        // addDevice/{room} preselects the room in the same way.
        Assert.Contains($"value=\"{p.Room}\" selected=\"selected\"", add);
        Assert.Contains(n, Submit(w, add, $"ApplianceId={p.Appliance}&Name={n}&DeviceId=2&ArduinoId=3&Status=Off&Watt=60"));
        int d = w.Id($"api/Device/{p.Room}", "Name", n);
        // The device page shows its appliance's name, not just the id.
        Assert.Contains(p.Name + "a", w.Get($"Admin/viewDevice/{d}"));
        string update = w.Get($"Admin/updateDevice/{d}");
        // The update page preselects the device's own appliance, so posting the form keeps it.
        Assert.Contains($"value=\"{p.Appliance}\" selected=\"selected\"", update);
        // The row shows Name, DeviceId, ApplianceId, ArduinoId, Status and Watt.
        Assert.Contains($"<td>{n}b</td><td>2</td><td>{p.Appliance}</td><td>3</td><td>Off</td><td>60</td>", Submit(w, update, $"Name={n}b"));
        // The room page is fetched again after the delete instead of checking the page the delete
        // lands on.
        Delete(w, w.Get($"Admin/viewRoom/{p.Room}"), $"Admin/deleteDevice/{d}");
        Assert.DoesNotContain(n, w.Get($"Admin/viewRoom/{p.Room}"));
    }

    [Fact]
    public void MasterAdminAddsUpdatesAndDeletesAnAppliance()
    {
        var w = new Web();
        w.SignIn();
        string n = Web.Unique("fan");
        Assert.Contains(n, Submit(w, w.Get("Admin/addAppliance"), "Name=" + n));
        int a = w.Id("api/Appliance", "Name", n);
        Assert.Contains($"<td>{n}b</td>", Submit(w, w.Get($"Admin/updateAppliance/{a}"), $"Name={n}b"));
        Assert.DoesNotContain(n, Delete(w, w.Get("Admin/viewAppliances"), $"Admin/deleteAppliance/{a}"));
    }

    [Fact]
    public void MasterAdminAddsViewsUpdatesAndDeletesATaxationDetail()
    {
        var w = new Web();
        w.SignIn();
        var p = Make(w);
        string n = Web.Unique("gst");
        Assert.Contains(n, Submit(w, w.Get("Admin/addTaxationDetail"), $"Name={n}&Percentage=0.05&BillTypeId={p.BillType}"));
        int t = w.Id("api/TaxationDetail", "Name", n);
        // The detail page shows the stored fraction as a percentage, so 0.05 becomes "5 %".
        Assert.Contains($"<p>5 % on bill type {p.BillType}", w.Get($"Admin/viewTaxationDetail/{t}"));
        // The list table shows the stored Percentage as it is, so posting 7 shows 7.
        Assert.Contains($"<td>{n}</td><td>7</td><td>{p.BillType}</td>", Submit(w, w.Get($"Admin/updateTaxationDetail/{t}"), "Percentage=7"));
        Assert.DoesNotContain(n, Delete(w, w.Get("Admin/viewAllTaxationDetails"), $"Admin/deleteTaxationDetail/{t}"));
    }

    [Fact]
    public void MasterAdminAddsADeviceBillAndADeviceStatus()
    {
        var w = new Web();
        int id = w.SignIn();
        var p = Make(w);
        Submit(w, w.Get("Admin/addDeviceBill"), $"DeviceId={p.Device}&BillId={p.Bill}&UnitsConsumed=12&Amount=120");
        // The device page lists its bills as BillId, UnitsConsumed and Amount.
        Assert.Contains($"<td>{p.Bill}</td><td>12</td><td>120</td>", w.Get($"Admin/viewDevice/{p.Device}"));
        // The form takes times as "yyyy-MM-dd HH:mm". The pattern below allows any date format
        // around 10:00 and 12:00, then expects user, house and room.
        Submit(w, w.Get("Admin/addDeviceStatus"), $"NonPrimaryDeviceId=1&StartingTime=2024-01-05 10:00&EndingTime=2024-01-05 12:00&UserId={id}&HouseId={p.House}&RoomId=1");
        Assert.Matches($"10:00[^<]*</td><td>[^<]*12:00[^<]*</td><td>{id}</td><td>{p.House}</td><td>1</td>", w.Get("Admin/viewAllDevicesStatus"));
    }

    [Fact]
    public void AdminAnalysisChartsTheUnitsOfEachApplianceAndHouse()
    {
        var w = new Web();
        w.SignIn();
        var p = Make(w, 7);
        // The analysis pages embed their charts as images served by separate actions.
        Assert.Contains("src=\"/Admin/makeGraph\"", w.Get("Admin/graphs"));
        Assert.Contains("src=\"/Admin/houseGraph\"", w.Get("Admin/houseAnalysis"));
        // A house's chart page embeds the user panel's room and device charts for that house.
        string chart = w.Get($"Admin/showChart?HouseId={p.House}");
        Assert.Contains($"src=\"/UserPanel/roomAnalysis/{p.House}\"", chart);
        Assert.Contains($"src=\"/UserPanel/devicesAnalysis/{p.House}\"", chart);
        // Each chart has a fixed size, checked here from the PNG header.
        Png(w.Bytes("Admin/makeGraph"), 600, 400);
        Png(w.Bytes("Admin/houseGraph"), 1000, 500);
        // Each entry totals the device-bill units of one appliance; the new appliance has only
        // this one bill of 7.
        Assert.Equal(7, Value(w.Json("Admin/devicesAnalysisGraph"), "applianceName", p.Name + "a", "deviceBill"));
        // houseAnalysisGraph shows every house, each with the units of its devices' bills.
        Assert.Equal(w.Json("api/House").GetArrayLength(), w.Json("Admin/houseAnalysisGraph").GetArrayLength());
        // Maps each room id to its house id, so the next line can map each device id to its house
        // id as text.
        var rooms = w.Json("api/Room").EnumerateArray().ToDictionary(r => r.GetProperty("Id").GetInt32(), r => r.GetProperty("HouseId").GetInt32());
        var houseOf = w.Json("api/Device").EnumerateArray().ToDictionary(d => d.GetProperty("Id").GetInt32(), d => rooms[d.GetProperty("RoomId").GetInt32()].ToString());
        var bills = w.Json("api/DeviceBill").EnumerateArray().ToList();
        // Each house's units are the sum of UnitsConsumed over bills of devices in that house, cut
        // to an int. They are compared with the "untis" field, where "houseName" holds the house
        // id as text.
        foreach (var h in w.Json("Admin/houseAnalysisGraph").EnumerateArray())
            Assert.Equal((int)bills.Where(b => houseOf[b.GetProperty("DeviceId").GetInt32()] == h.GetProperty("houseName").GetString()).Sum(b => b.GetProperty("UnitsConsumed").GetDouble()), h.GetProperty("untis").GetInt32());
    }

    [Fact]
    public void UserWalksFromRoomsToDevicesToDeviceBills()
    {
        // The rows are made on one client, and the user signs in on another whose session then
        // belongs to that user.
        var p = Make(new Web(), 7);
        var (w, id) = SignInUser("User", p.House);
        // The rooms page links each room to its devices and the user to the profile.
        string rooms = w.Get($"UserPanel/roomsView/{id}");
        Assert.Contains($"/UserPanel/devicesView/{p.Room}\">{p.Name}r<", rooms);
        Assert.Contains($"/UserPanel/viewProfile/{id}\"", rooms);
        Assert.Contains($"/UserPanel/deviceInfo/{p.Device}\">{p.Name}d<", w.Get($"UserPanel/devicesView/{p.Room}"));
        string info = w.Get($"UserPanel/deviceInfo/{p.Device}");
        Assert.Contains(p.Name + "a", info);
        // The device bill from Make shows 7 units and 10 × 7 = 70.
        Assert.Contains($"<td>{p.Bill}</td><td>7</td><td>70</td>", info);
    }

    [Fact]
    public void UserUpdatesOwnProfile()
    {
        var p = Make(new Web());
        var (w, id) = SignInUser("User", p.House);
        Assert.Contains($"/UserPanel/updateUserInfo/{id}\"", w.Get($"UserPanel/viewProfile/{id}"));
        // The user's own form changes neither the user's type and house, nor another user.
        Assert.Contains($"<p>User, house {p.House}, status Active, age 33, gender F</p>", Submit(w, w.Get($"UserPanel/updateUserInfo/{id}"), "Age=33&Gender=F&Type=MasterAdmin&HouseId="));
        var (other, otherId) = SignInUser("User", p.House);
        // Posting the form with another user's Id leads home instead of saving.
        Assert.Contains("Home electricity", Submit(w, w.Get($"UserPanel/updateUserInfo/{id}"), $"Id={otherId}&Name=x"));
        // The other user's name was not changed to x.
        Assert.DoesNotContain("<h1>x</h1>", other.Get($"UserPanel/viewProfile/{otherId}"));
    }

    [Fact]
    public void UserAnalysisChartsTheUnitsOfEachRoomAndAppliance()
    {
        var p = Make(new Web(), 7);
        var (w, _) = SignInUser("User", p.House);
        // These pages embed chart images for the signed-in user's house.
        Assert.Contains($"src=\"/UserPanel/roomAnalysis/{p.House}\"", w.Get("UserPanel/roomGraph"));
        Assert.Contains($"src=\"/UserPanel/devicesAnalysis/{p.House}\"", w.Get("UserPanel/devicesGraph"));
        Png(w.Bytes($"UserPanel/roomAnalysis/{p.House}"), 1000, 400);
        Png(w.Bytes($"UserPanel/devicesAnalysis/{p.House}"), 1000, 500);
        // The pie data totals units per room, and the column data totals units per appliance; each
        // has only Make's 7 units here.
        Assert.Equal(7, Value(w.Json($"UserPanel/pieChart/{p.House}"), "RoomName", p.Name + "r", "Units"));
        Assert.Equal(7, Value(w.Json($"UserPanel/columnChart/{p.House}"), "applianceName", p.Name + "a", "deviceBill"));
    }
}
