/*
 * Tests for the product price group page. The constructor empties the price tables and sets the
 * feature property before each test. Each test seeds rows with Sql, loads the page with Get and
 * posts it back with Click or PostBack, reusing the hidden fields of the page it fetched. It then
 * checks the HTML and the stored rows read through Rows. Parallel runs are turned off because
 * every test shares one database and one property row.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test sets up the database the site reads, then drives the served page over HTTP as a browser would.
public class PriceGroupPageTests
{
    const string Url = "http://127.0.0.1:8080/Preferences/listNewProductGroupPrice.aspx";
    /// <summary>
    /// The error label renders empty, so finding this exact markup means no error text was shown.
    /// </summary>
    const string NoError = "<span id=\"lbError\"></span>";
    /// <summary>
    /// There are four price rows. Rows 1 to 3 run from yesterday to tomorrow, so they are current.
    /// Row 4 ended yesterday, so its 99 must never be copied. Current prices are product 1 at 10
    /// and product 2 at 20 in sale mode 1, and product 1 at 12 in sale mode 2.
    /// </summary>
    const string Prices = "INSERT INTO salemode VALUES (1,0),(2,0); INSERT INTO products VALUES (1,0),(2,0);"
        + " INSERT INTO productprice VALUES (1,1,10,1,1,NULL,0,0,CURDATE()-INTERVAL 1 DAY,CURDATE()+INTERVAL 1 DAY),"
        + " (2,1,12,1,2,NULL,0,0,CURDATE()-INTERVAL 1 DAY,CURDATE()+INTERVAL 1 DAY),"
        + " (3,2,20,1,1,NULL,0,0,CURDATE()-INTERVAL 1 DAY,CURDATE()+INTERVAL 1 DAY),"
        + " (4,2,99,1,1,NULL,0,0,CURDATE()-INTERVAL 9 DAY,CURDATE()-INTERVAL 1 DAY);";
    /// <summary>
    /// {0} is the PriceGroupID. The ORDER BY makes the joined string deterministic. Each row reads
    /// "period product salemode price", for example "0 1 2 12.00".
    /// </summary>
    const string GroupData = "SELECT CONCAT_WS(' ',PriceGroupDateID,ProductID,SaleMode,ProductPrice) FROM productpricegroupdata WHERE PriceGroupID={0} ORDER BY PriceGroupDateID,SaleMode,ProductID";

    /// <summary>
    /// AppContext.BaseDirectory is the test output folder, such as tests/bin/Debug/net8.0/. Four
    /// ".." steps lead to the repository root. The first &lt;add&gt; element must hold the site's
    /// connection string, so the tests and the page use the same database.
    /// </summary>
    static readonly string ConnectionString = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "../../../../src/Web/web.config"))
        .Descendants("add").First().Attribute("connectionString")!.Value;

    /// <summary>
    /// Redirects are not followed so that CancelGoesBackToTheList can read the 302 status and its
    /// Location header.
    /// </summary>
    readonly HttpClient web = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts from empty tables with the
    /// property set to "2".
    /// </summary>
    public PriceGroupPageTests()
    {
        Sql("DELETE FROM salemode; DELETE FROM products; DELETE FROM productprice; DELETE FROM productpricegroup;"
            + " DELETE FROM productpricegroupdate; DELETE FROM productpricegroupdata; DELETE FROM productpricegroupshop;");
        Setting("2");
    }

    /// <summary>
    /// Each call opens its own connection. Seed strings rely on several ";"-separated statements
    /// running in one command.
    /// </summary>
    static void Sql(string text)
    {
        using var conn = new MySqlConnection(ConnectionString);
        conn.Open();
        new MySqlCommand(text, conn).ExecuteNonQuery();
    }

    /// <summary>
    /// In these tests, "0" makes the page report that the feature is not open. "1" shows the list
    /// without the sale-mode button, and "2" also shows the button.
    /// </summary>
    static void Setting(string value) => Sql("UPDATE ProgramPropertyValue SET PropertyValue='" + value + "' WHERE ProgramTypeID=2 AND PropertyID=14 AND KeyID=1");

    // The first column of each row, joined with '|'.
    static string Rows(string query)
    {
        using var conn = new MySqlConnection(ConnectionString);
        conn.Open();
        using var reader = new MySqlCommand(query, conn).ExecuteReader();
        var rows = new List<string>();
        while (reader.Read()) rows.Add(Convert.ToString(reader[0])!);
        // No rows gives an empty string. One row has no separator, so COUNT(*) compares as plain
        // "0".
        return string.Join("|", rows);
    }

    string Get(string query = "") => web.GetStringAsync(Url + query).Result;

    // Posts the page back with its hidden fields and the given controls' values, as a click on a button does.
    HttpResponseMessage PostBack(string query, string page, params string[] fields)
    {
        // Collects every hidden input whose name starts with "__" from the earlier response. The
        // values are HTML-decoded because the page encoded them. The pattern needs the attributes
        // in the order type, name, id, value.
        var form = Regex.Matches(page, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        // Fields are name/value pairs, and a later pair overwrites an earlier one. Posting a
        // button's name with its text tells the page which button was clicked.
        for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
        // The query string is posted again so edit mode stays in effect.
        return web.PostAsync(Url + query, new FormUrlEncodedContent(form)).Result;
    }

    string Click(string query, string page, params string[] fields) => PostBack(query, page, fields).Content.ReadAsStringAsync().Result;

    [Fact]
    public void ListsNonDeletedGroupsOnlyWhenTheFeatureIsOpen()
    {
        // Group 2 is marked deleted. Group 4's name holds markup to check that it is HTML-encoded.
        Sql("INSERT INTO productpricegroup VALUES (1,'Retail',0),(2,'Closed',1),(3,'Wholesale',0),(4,'<b>A&B</b>',0)");

        string page = Get();
        Assert.Contains("<td align='left'>Retail</td>", page);
        Assert.Contains("<td align='left'>&lt;b&gt;A&amp;B&lt;/b&gt;</td>", page);
        Assert.Contains("<td align='left'>Wholesale</td>", page);
        Assert.DoesNotContain("Closed", page);
        // The base-on list starts with -1 "Product Price", then Retail and Wholesale next to each
        // other, with deleted group 2 absent.
        Assert.Matches("value=\"-1\">Product Price</option>\\s*<option value=\"1\">Retail</option>\\s*<option value=\"3\">Wholesale</option>", page);
        Assert.Contains(NoError, page);

        Setting("0");
        page = Get();
        Assert.Contains("This feature is not open.", page);
        Assert.DoesNotContain("txtPriceGroupName", page);
    }

    [Fact]
    public void AddFromProductPriceCopiesEachCurrentPriceInItsSaleMode()
    {
        Sql(Prices);
        string page = Get();

        Assert.Contains("alert('Please insert Product Price Group Name')", Click("", page, "txtPriceGroupName", "", "btnAdd", "Add"));
        Assert.Equal("0", Rows("SELECT COUNT(*) FROM productpricegroup"));

        // Posts from the first page again, so the failed attempt's response is not needed.
        page = Click("", page, "txtPriceGroupName", "Retail", "btnAdd", "Add");
        Assert.Contains("alert('Add data success.')", page);
        Assert.Contains(NoError, page);
        Assert.Equal("1 Retail 0", Rows("SELECT CONCAT_WS(' ',PriceGroupID,PriceGroupName,Deleted) FROM productpricegroup"));
        // Only the three current prices are copied, all with period 0. The expired 99 is left out.
        Assert.Equal("0 1 1 10.00|0 2 1 20.00|0 1 2 12.00", Rows(string.Format(GroupData, 1)));
    }

    [Fact]
    public void AddWithPricePeriodsCopiesEachPeriodAndEachPriceInItsSaleMode()
    {
        Sql(Prices + " INSERT INTO productpricegroup VALUES (1,'Retail',0);"
            + " INSERT INTO productpricegroupdate VALUES (1,1,'2026-01-01','2026-06-30',0),(2,1,'2026-07-01','2026-12-31',0);");

        // "-1" selects Product Price as the base. The new group gets ID 2.
        string page = Click("", Get(), "txtPriceGroupName", "Wholesale", "ddListBaseOn", "-1", "btnAdd", "Add");
        Assert.Contains("alert('Add data success.')", page);
        Assert.Contains(NoError, page);
        // Group 2 gets the same two periods as group 1.
        Assert.Equal("1 2026-01-01 2026-06-30 0|2 2026-07-01 2026-12-31 0",
            Rows("SELECT CONCAT_WS(' ',PriceGroupDateID,FromDate,ToDate,Deleted) FROM productpricegroupdate WHERE PriceGroupID=2 ORDER BY PriceGroupDateID"));
        // Each period holds all three current prices, so six rows in all.
        Assert.Equal("1 1 1 10.00|1 2 1 20.00|1 1 2 12.00|2 1 1 10.00|2 2 1 20.00|2 1 2 12.00", Rows(string.Format(GroupData, 2)));

        // Based on a group, each period gets that group's rows of the same period only.
        Assert.Contains(NoError, Click("", Get(), "txtPriceGroupName", "Copy", "ddListBaseOn", "2", "btnAdd", "Add"));
        Assert.Equal(Rows(string.Format(GroupData, 2)), Rows(string.Format(GroupData, 3)));
    }

    [Fact]
    public void AddBasedOnAnotherGroupCopiesItsRows()
    {
        // Group 1 has two rows, with ProductPriceID 1 and 2, holding prices that differ from
        // productprice.
        Sql(Prices + " INSERT INTO productpricegroup VALUES (1,'Retail',0);"
            + " INSERT INTO productpricegroupdata VALUES (0,1,1,1,15,1,1,NULL,0,0),(0,1,2,2,25,1,2,NULL,0,0);");

        string page = Click("", Get(), "txtPriceGroupName", "Copy", "ddListBaseOn", "1", "btnAdd", "Add");
        Assert.Contains("alert('Add data success.')", page);
        Assert.Contains(NoError, page);
        Assert.Equal("0 1 1 15.00|0 2 2 25.00", Rows(string.Format(GroupData, 2)));
        // The copied rows get new ProductPriceIDs 3 and 4 instead of reusing 1 and 2.
        Assert.Equal("1|2|3|4", Rows("SELECT ProductPriceID FROM productpricegroupdata ORDER BY ProductPriceID"));
    }

    [Fact]
    public void EditSavesTheNameAsTypedAndRefusesAnEmptyOne()
    {
        Sql("INSERT INTO productpricegroup VALUES (1,'Retail',0)");

        string page = Get("?edit=1");
        Assert.Contains("value=\"Retail\" name=\"txtPriceGroupName\"", page);
        Assert.Contains("name=\"btnEdit\"", page);
        Assert.Contains("name=\"btnCancel\"", page);
        Assert.DoesNotContain("name=\"btnAdd\"", page);
        // In edit mode the base-on choice is disabled, so only the name can change.
        Assert.Matches("<select name=\"ddListBaseOn\"[^>]*disabled", page);

        Assert.Contains("alert('Please insert Product Price Group Name')", Click("?edit=1", page, "txtPriceGroupName", "", "btnEdit", "Edit"));
        Assert.Equal("Retail", Rows("SELECT PriceGroupName FROM productpricegroup"));

        // The apostrophe must be stored exactly as typed.
        string edited = Click("?edit=1", page, "txtPriceGroupName", "Joe's", "btnEdit", "Edit");
        Assert.Contains("alert('Edit success.')", edited);
        Assert.Contains(NoError, edited);
        Assert.Equal("Joe's", Rows("SELECT PriceGroupName FROM productpricegroup"));
    }

    [Fact]
    public void DeleteMarksTheGroupDeletedAndRemovesItsShops()
    {
        // Group 1 has two shop rows and group 2 has one.
        Sql("INSERT INTO productpricegroup VALUES (1,'Retail',0),(2,'Wholesale',0); INSERT INTO productpricegroupshop VALUES (1),(1),(2)");

        string page = Get("?del=1");
        Assert.Contains("alert('Delete Success.')", page);
        Assert.Contains(NoError, page);
        Assert.DoesNotContain("Retail", page);
        // Deleting sets the Deleted flag to 1 and keeps the row.
        Assert.Equal("1 1|2 0", Rows("SELECT CONCAT_WS(' ',PriceGroupID,Deleted) FROM productpricegroup ORDER BY PriceGroupID"));
        Assert.Equal("2", Rows("SELECT PriceGroupID FROM productpricegroupshop"));
    }

    [Fact]
    public void AddMissingSaleModesCopiesSaleModeOneRowsWhereTheSettingAllowsIt()
    {
        // Group 1 has rows for sale modes 1 and 2 only, while group 2 has rows for all three
        // modes.
        Sql("INSERT INTO salemode VALUES (1,0),(2,0),(3,0); INSERT INTO productpricegroup VALUES (1,'Retail',0),(2,'Wholesale',0);"
            + " INSERT INTO productpricegroupdata VALUES (0,1,1,1,10,1,1,NULL,0,0),(0,1,2,2,20,1,1,NULL,0,0),(0,1,3,1,12,1,2,NULL,0,0),"
            + " (0,2,4,1,30,1,1,NULL,0,0),(0,2,5,1,31,1,2,NULL,0,0),(0,2,6,1,32,1,3,NULL,0,0);");

        // With the property at "1", the button stays hidden even though group 1 lacks sale mode 3.
        Setting("1");
        Assert.DoesNotContain("name=\"btnSaleMode\"", Get());
        Setting("2");
        string page = Get();
        Assert.Contains("name=\"btnSaleMode\"", page);

        page = Click("", page, "btnSaleMode", "Add new sale mode");
        Assert.Contains("alert('Add new sale mode success.')", page);
        Assert.Contains(NoError, page);
        // Group 1's missing mode 3 gets copies of its mode 1 rows (10 and 20), not the mode 2
        // price of 12.
        Assert.Equal("0 1 1 10.00|0 2 1 20.00|0 1 2 12.00|0 1 3 10.00|0 2 3 20.00", Rows(string.Format(GroupData, 1)));
        // Group 2 already covers every sale mode, so it is unchanged.
        Assert.Equal("0 1 1 30.00|0 1 2 31.00|0 1 3 32.00", Rows(string.Format(GroupData, 2)));
        // The two new rows continue the ProductPriceID sequence after the highest existing value,
        // 6.
        Assert.Equal("7|8", Rows("SELECT ProductPriceID FROM productpricegroupdata WHERE ProductPriceID > 6 ORDER BY ProductPriceID"));
        // Once the copy is done, the button is no longer shown.
        Assert.DoesNotContain("name=\"btnSaleMode\"", Get());
    }

    [Fact]
    public void CancelGoesBackToTheList()
    {
        Sql("INSERT INTO productpricegroup VALUES (1,'Retail',0)");

        // Cancel answers 302 Found with a Location that points to the list without "?edit=1".
        var answer = PostBack("?edit=1", Get("?edit=1"), "txtPriceGroupName", "Retail", "btnCancel", "Cancel");
        Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
        Assert.EndsWith("/Preferences/listNewProductGroupPrice.aspx", answer.Headers.Location!.ToString());
    }
}
