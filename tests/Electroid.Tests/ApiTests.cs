/*
 * Runs the Web API over HTTP through one shared Web client. Helper methods create rows with POST
 * and read back each new id by looking up a unique property value. Parents are made before their
 * children: bill type, then house, then room; the room and an appliance are needed before a
 * device. Each CRUD test reads its row, then UpdateAndDelete checks the PUT and the DELETE. The
 * last test builds a whole house with slabs, taxes and device usage, and checks the report strings
 * against numbers worked out by hand.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;

// The Web API as the room devices and the phone app call it.
public class ApiTests
{
    /// <summary>
    /// xUnit makes a new ApiTests instance for every test, so each test gets its own client and
    /// cookie container.
    /// </summary>
    readonly Web web = new Web();

    // PUT shows in the list; DELETE takes the row out of it.
    void UpdateAndDelete(string api, int id, object changed, string property, string value)
    {
        Assert.True(web.Send(HttpMethod.Put, api + "/" + id, changed).IsSuccessStatusCode);
        Assert.Equal(id, web.Id(api, property, value));
        Assert.True(web.Send(HttpMethod.Delete, api + "/" + id).IsSuccessStatusCode);
        Assert.DoesNotContain(web.Json(api).EnumerateArray(), x => x.GetProperty("Id").GetInt32() == id);
    }

    /// <summary>
    /// Reads one field of a row through GET api/x/{id}; it reads Name unless another property is
    /// given.
    /// </summary>
    string Name(string api, int id, string property = "Name") => web.Json(api + "/" + id).GetProperty(property).GetString();

    /// <summary>
    /// The Type gets a unique suffix because Add finds the new row by that value. The default month
    /// string is fixed, and the reports test passes the current month instead.
    /// </summary>
    int BillType(string month = "March:2020")
    {
        string type = Web.Unique("Domestic");
        return web.Add("api/BillType", new { Type = type, Area = "North", Month = month }, "Type", type);
    }

    /// <summary>
    /// HouseSize and ArduinoId are fixed, and only the address is unique, so the address is the
    /// lookup key.
    /// </summary>
    int House(int billType)
    {
        string address = Web.Unique("Street ");
        return web.Add("api/House", new { Address = address, PhoneNumber = "555", BillType = billType, HouseSize = 5, ArduinoId = 1 }, "Address", address);
    }

    /// <summary>
    /// The room is found in the full api/Room list by RoomName, so the caller must pass a unique
    /// name.
    /// </summary>
    int Room(int house, string name) => web.Add("api/Room", new { HouseId = house, ArduinoId = 1, RoomName = name, IPAddress = "127.0.0.1", RoomId = 1 }, "RoomName", name);

    int Appliance(string name) => web.Add("api/Appliance", new { Name = name }, "Name", name);

    /// <summary>
    /// Status, Watt and the device numbers are fixed; the reports test depends on Watt = 1000,
    /// since that makes one hour equal one unit.
    /// </summary>
    int Device(int room, int appliance, string name) =>
        web.Add("api/Device", new { RoomId = room, ApplianceId = appliance, ArduinoId = 1, Name = name, Status = "Off", Watt = 1000, DeviceId = 1 }, "Name", name);

    [Fact]
    public void ApplianceCrud()
    {
        string name = Web.Unique("Fan");
        int id = Appliance(name);
        Assert.Equal(name, Name("api/Appliance", id));
        UpdateAndDelete("api/Appliance", id, new { Id = id, Name = name + "x" }, "Name", name + "x");
    }

    [Fact]
    public void HouseCrud()
    {
        int billType = BillType();
        int id = House(billType);
        // A house's BillType field holds the bill type's id, not its name.
        Assert.Equal(billType, web.Json("api/House/" + id).GetProperty("BillType").GetInt32());
        UpdateAndDelete("api/House", id, new { Id = id, Address = "Moved " + id, PhoneNumber = "1", BillType = billType, HouseSize = 2, ArduinoId = 1 }, "Address", "Moved " + id);
    }

    [Fact]
    public void RoomCrud()
    {
        int house = House(BillType());
        string name = Web.Unique("Hall");
        int id = Room(house, name);
        // GET api/Room/{id} takes a house id and returns an array of that house's rooms. A new
        // house has one room, so Single succeeds.
        Assert.Equal(name, web.Json("api/Room/" + house).EnumerateArray().Single().GetProperty("RoomName").GetString());
        UpdateAndDelete("api/Room", id, new { Id = id, HouseId = house, ArduinoId = 2, RoomName = name + "x", IPAddress = "127.0.0.1", RoomId = 1 }, "RoomName", name + "x");
    }

    [Fact]
    public void DeviceCrud()
    {
        int room = Room(House(BillType()), Web.Unique("Hall"));
        int appliance = Appliance(Web.Unique("Light"));
        string name = Web.Unique("Lamp");
        int id = Device(room, appliance, name);
        // api/Device/{id} is keyed the same way, by room id, and returns that room's devices.
        Assert.Equal(name, web.Json("api/Device/" + room).EnumerateArray().Single().GetProperty("Name").GetString());
        UpdateAndDelete("api/Device", id, new { Id = id, RoomId = room, ApplianceId = appliance, ArduinoId = 1, Name = name + "x", Status = "On", Watt = 60, DeviceId = 1 }, "Name", name + "x");
    }

    [Fact]
    public void UserCrudAndLogin()
    {
        string name = Web.Unique("user");
        int id = web.Add("api/User", new { Name = name, Password = "pw", Status = "Active", Type = "User", Age = 30, Gender = "M" }, "Name", name);
        // Login is a GET that takes the name and password in the query string, and it answers the
        // user's row.
        JsonElement login = web.Json($"api/User?name={name}&password=pw");
        Assert.Equal(id, login.GetProperty("Id").GetInt32());
        // Neither the login nor the list gives a password away.
        Assert.Equal(JsonValueKind.Null, login.GetProperty("Password").ValueKind);
        Assert.All(web.Json("api/User").EnumerateArray(), x => Assert.Equal(JsonValueKind.Null, x.GetProperty("Password").ValueKind));
        // A wrong password still gets a success status, because Get asserts one, and the body is
        // the JSON literal null.
        Assert.Equal("null", web.Get($"api/User?name={name}&password=wrong"));
        UpdateAndDelete("api/User", id, new { Id = id, Name = name + "x", Password = "pw", Status = "Active", Type = "Admin", Age = 31, Gender = "M" }, "Name", name + "x");
    }

    [Fact]
    public void BillTypeCrud()
    {
        int id = BillType();
        Assert.Equal("North", Name("api/BillType", id, "Area"));
        UpdateAndDelete("api/BillType", id, new { Id = id, Type = "Commercial" + id, Area = "South", Month = "April:2020" }, "Type", "Commercial" + id);
    }

    [Fact]
    public void SlabTaxationAndOtherTaxCrud()
    {
        int billType = BillType();
        // Id compares the property's JSON text, so a number is matched by its digits; 7777 is
        // matched as "7777".
        int slab = web.Add("api/SlabDetail", new { BillTypeId = billType, StartingLimit = 0, EndingLimit = 7777, Charges = 4.5 }, "EndingLimit", "7777");
        // Charges is a fractional value, so reading back 4.5 proves the API does not round it.
        Assert.Equal(4.5, web.Json("api/SlabDetail/" + slab).GetProperty("Charges").GetDouble());
        UpdateAndDelete("api/SlabDetail", slab, new { Id = slab, BillTypeId = billType, StartingLimit = 0, EndingLimit = 7778, Charges = 5 }, "EndingLimit", "7778");

        string tax = Web.Unique("GST");
        int taxation = web.Add("api/TaxationDetail", new { Name = tax, Percentage = 0.17, BillTypeId = billType }, "Name", tax);
        Assert.Equal(tax, Name("api/TaxationDetail", taxation));
        UpdateAndDelete("api/TaxationDetail", taxation, new { Id = taxation, Name = tax + "x", Percentage = 0.1, BillTypeId = billType }, "Name", tax + "x");

        string other = Web.Unique("TV fee");
        int otherTax = web.Add("api/OtherTax", new { Name = other, Amount = 35, BillTypeId = billType }, "Name", other);
        Assert.Equal(other, Name("api/OtherTax", otherTax));
        UpdateAndDelete("api/OtherTax", otherTax, new { Id = otherTax, Name = other + "x", Amount = 40, BillTypeId = billType }, "Name", other + "x");
        // The bill type is still readable after its slab, taxation and other-tax rows were
        // deleted.
        Assert.Equal("North", Name("api/BillType", billType, "Area"));
    }

    [Fact]
    public void BillAndDeviceBillCrud()
    {
        int billType = BillType();
        int house = House(billType);
        int device = Device(Room(house, Web.Unique("Hall")), Appliance(Web.Unique("Iron")), Web.Unique("Iron"));
        string month = Web.Unique("May:");
        int bill = web.Add("api/Bill", new { BillingMonth = month, HouseId = house, BillingTypeId = billType, Amount = 120 }, "BillingMonth", month);
        Assert.Equal(month, Name("api/Bill", bill, "BillingMonth"));

        // A new device has only this one device bill, so DeviceId is enough to find it.
        int deviceBill = web.Add("api/DeviceBill", new { UnitsConsumed = 12.5, DeviceId = device, BillId = bill, Amount = 61 }, "DeviceId", device.ToString());
        Assert.Equal(12.5, web.Json("api/DeviceBill/" + deviceBill).GetProperty("UnitsConsumed").GetDouble());
        // The lookup is on the JSON text of Amount, so 9.25 must come back exactly as "9.25".
        UpdateAndDelete("api/DeviceBill", deviceBill, new { Id = deviceBill, UnitsConsumed = 3, DeviceId = device, BillId = bill, Amount = 9.25 }, "Amount", "9.25");

        // The bill is deleted only after its device bill is gone.
        UpdateAndDelete("api/Bill", bill, new { Id = bill, BillingMonth = month + "x", HouseId = house, BillingTypeId = billType, Amount = 99 }, "BillingMonth", month + "x");
        Assert.Equal("North", Name("api/BillType", billType, "Area"));
    }

    [Fact]
    public void DeviceStatusLoggingAndCrud()
    {
        // n is a multiple of ten between 100000 and 999990, so n + 1 to n + 4 are four different
        // device numbers that pick out this test's rows.
        int n = Random.Shared.Next(10000, 99999) * 10;
        // Devices log a period with a GET whose value field holds, split by semicolons, the device
        // number, start time, end time, user, house and room. The answer is 201 Created, just as
        // it is for a POST.
        Assert.Equal(HttpStatusCode.Created, web.Send(HttpMethod.Get, $"api/DeviceStatus?value={n + 1};2021-01-05 10:00;2021-01-05 12:00;1;1;1").StatusCode);
        Assert.Equal(HttpStatusCode.Created, web.Send(HttpMethod.Post, $"api/DeviceStatus?value={n + 2};2021-01-05 10:00;2021-01-05 13:00;1;1;1").StatusCode);
        // A value whose time cannot be parsed is answered with 400 and logs nothing.
        Assert.Equal(HttpStatusCode.BadRequest, web.Send(HttpMethod.Get, $"api/DeviceStatus?value={n + 3};not a time").StatusCode);
        int id = web.Id("api/DeviceStatus", "NonPrimaryDeviceId", (n + 1).ToString());
        // The POST form logs exactly one row.
        Assert.Equal(1, web.Json("api/DeviceStatus").EnumerateArray().Count(x => x.GetProperty("NonPrimaryDeviceId").GetInt32() == n + 2));
        // The PUT body takes ISO times and named fields, unlike the semicolon form used for
        // logging.
        UpdateAndDelete("api/DeviceStatus", id, new { Id = id, NonPrimaryDeviceId = n + 4, StartingTime = "2021-01-05T10:00:00", EndingTime = "2021-01-05T11:00:00", UserId = 1, HouseId = 1, RoomId = 1 }, "NonPrimaryDeviceId", (n + 4).ToString());
    }

    // Bill estimation, device analysis, device details and room detail on one house, worked out by hand from BillEstimation's formulas:
    // a 1000 W device on twice for 2 hours is 4 units; at 5 a unit in the slabs 0-2 and 3-1000 that is
    // 10 + 5 = 15 (the third unit lies between the slabs and carries no charge), then taxation 10% of 15
    // and an other tax of 10 make the bill 26.5. The device also has a bill of an earlier bill type.
    [Fact]
    public void BillEstimationDeviceAndRoomReports()
    {
        DateTime now = DateTime.Now;
        // The bill type's Month is the current month's English name, with February written as
        // "Feburary", then a colon and the year, so the reports find this bill type for the
        // queried month.
        string month = new DateTime(2000, now.Month, 1).ToString("MMMM", CultureInfo.InvariantCulture).Replace("February", "Feburary") + ":" + now.Year;
        int billType = BillType(month);
        // These are the two slabs of the worked example; units 0–2 and 3–1000 are each charged 5.
        foreach (var slab in new[] { new { StartingLimit = 0, EndingLimit = 2 }, new { StartingLimit = 3, EndingLimit = 1000 } })
            Assert.Equal(HttpStatusCode.Created, web.Send(HttpMethod.Post, "api/SlabDetail", new { BillTypeId = billType, slab.StartingLimit, slab.EndingLimit, Charges = 5 }).StatusCode);
        // A new bill type has one taxation row and one other-tax row, so BillTypeId is enough to
        // find each.
        web.Add("api/TaxationDetail", new { Name = "tax", Percentage = 0.1, BillTypeId = billType }, "BillTypeId", billType.ToString());
        web.Add("api/OtherTax", new { Name = "fee", Amount = 10, BillTypeId = billType }, "BillTypeId", billType.ToString());
        int house = House(billType);
        string room = Web.Unique("Hall"), device = Web.Unique("Lamp");
        int deviceId = Device(Room(house, room), Appliance(Web.Unique("Light")), device);
        string earlier = Web.Unique("March:");
        // This older bill and its zero-unit device bill sit on a different bill type and month.
        // The device and room reports below still show 4 units and 15, so the older bill is not
        // counted.
        int oldBill = web.Add("api/Bill", new { BillingMonth = earlier, HouseId = house, BillingTypeId = BillType(earlier), Amount = 0 }, "BillingMonth", earlier);
        web.Add("api/DeviceBill", new { UnitsConsumed = 0, DeviceId = deviceId, BillId = oldBill, Amount = 0 }, "DeviceId", deviceId.ToString());
        string start = new DateTime(now.Year, now.Month, 1).ToString("yyyy-MM-dd");
        // There are two periods of 2 hours each on the first of the current month, for house
        // `house`. At 1000 W each period is 2 units, 4 in all.
        foreach (string period in new[] { $"{start} 00:00;{start} 02:00", $"{start} 03:00;{start} 05:00" })
            Assert.Equal(HttpStatusCode.Created, web.Send(HttpMethod.Get, $"api/DeviceStatus?value=1;{period};1;{house};1").StatusCode);
        string query = $"?houseId={house}&monthNo={now.Month}&yearNo={now.Year}";

        // The estimate is one JSON string of "label:value" parts split by ';': current units,
        // current amount, projected units, projected amount.
        string[] estimate = JsonSerializer.Deserialize<string>(web.Get("api/BillEstimation" + query)).Split(';');
        Assert.Equal(new[] { "Current Units:4", "Current Amount :26.5" }, estimate.Take(2));
        // The projection scales the 4 units from the days gone to the whole month. For example, on
        // day 10 of a 30-day month it is 4 / 10 × 30 = 12.
        double expectedUnits = 4.0 / now.Day * DateTime.DaysInMonth(now.Year, now.Month);
        Assert.Equal(expectedUnits, double.Parse(estimate[2].Split(':')[1], CultureInfo.InvariantCulture), 2);
        // Every unit but one is charged 5, then 10% tax and the fee of 10 are added. At 4 units
        // that is 1.1 × 5 × 3 + 10 = 26.5; at 12 units it is 70.5. The comparison uses one decimal
        // place.
        Assert.Equal(1.1 * 5 * (expectedUnits - 1) + 10, double.Parse(estimate[3].Split(':')[1], CultureInfo.InvariantCulture), 1);
        // A month and year with no usage give a two-part answer of zeros. The month number wraps,
        // so December gives 1.
        Assert.Equal("Total Units:0;Bill:0", JsonSerializer.Deserialize<string>(web.Get($"api/BillEstimation?houseId={house}&monthNo={now.Month % 12 + 1}&yearNo=1999")));

        // A device's amount is the slab charge alone, 15, without the taxation and fee that make
        // up the 26.5 bill.
        Assert.Equal(new[] { $"Device Name :{device};Amount :15;Units :4;Room :{room}" }, JsonSerializer.Deserialize<string[]>(web.Get("api/DeviceDetails" + query)));
        string[] rooms = { $"Room Name:{room};Units:4;Amount:15" };
        Assert.Equal(rooms, JsonSerializer.Deserialize<string[]>(web.Get("api/RoomDetail" + query)));
        // The analysis list is searched for this device's line with Units:1, not compared whole.
        Assert.Contains($"Device Name:{device};Units:1", JsonSerializer.Deserialize<string[]>(web.Get("api/DeviceAnalysis" + query)));
        Assert.Equal(rooms, JsonSerializer.Deserialize<string[]>(web.Get("api/RoomDetail" + query))); // DeviceAnalysis leaves the bill as it found it
    }
}
