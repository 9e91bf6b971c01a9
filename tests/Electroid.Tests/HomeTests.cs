/// <summary>
/// Checks that Index links to the admin login and that About and Contact show their texts.
/// </summary>
public class HomeTests
{
    [Fact]
    public void HomePagesAnswer()
    {
        var web = new Web();
        Assert.Contains("Admin/Login", web.Get("Home/Index"));
        Assert.Contains("Your application description page.", web.Get("Home/About"));
        Assert.Contains("Your contact page.", web.Get("Home/Contact"));
    }
}
