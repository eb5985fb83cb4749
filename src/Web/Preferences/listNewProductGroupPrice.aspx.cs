/*
 * Manages product price groups on one web page: it lists the active groups, creates a group by
 * copying either current product prices or another group's price rows, renames groups, marks them
 * deleted, and adds price rows for sale modes a group lacks. Page_Load runs the rest of the page
 * only when a program property is not "0". Every query goes through CDBUtil on one connection that
 * Page_Load opens and Page_Unload closes, so the button handlers, which ASP.NET runs after
 * Page_Load, depend on it. The generated table's links carry the del and edit query strings, and
 * the handlers report back through a startup-script alert that usually reloads the page.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI;

using MySql.Data.MySqlClient;

using POSMySQL.POSControl;
using ClsService;

public partial class Preferences_listNewProductGroupPrice : System.Web.UI.Page
{
    /// <summary>
    /// Replaced by the connection from db.EstablishConnection in Page_Load; every helper below
    /// reuses this field instead of opening its own.
    /// </summary>
    MySqlConnection conn = new MySqlConnection();
    CDBUtil db = new CDBUtil();
    PropertyService property = new PropertyService();

    /// <summary>
    /// Background colour of the header row that createProductPriceGroupTable builds.
    /// </summary>
    public string columnHeaderColor = "#507093";
    public string summaryColor = "#EBEBEB";

    protected void Page_Load(object sender, EventArgs e)
    {
        // Defaults to language 2, which createProductPriceGroupTable uses to pick its alternate
        // no-data text.
        if (Session["LangID"] == null)
        {
            Session["LangID"] = 2;
        }

        try
        {
            int lang = Convert.ToInt32(Session["LangID"]);
            string id = "0";
            string qry = "";
            int cntIsNotSameSaleMode = 0;

            DataTable rs = new DataTable();
            DataTable rsSaleMode = new DataTable();
            DataTable rsGroupSaleMode = new DataTable();

            // Default button layout for list/add mode; the edit branch below swaps it, and the
            // sale-mode button is shown only when the checks further down pass.
            btnAdd.Visible = true;
            btnEdit.Visible = false;
            btnCancel.Visible = false;
            btnSaleMode.Visible = false;

            conn = db.EstablishConnection();

            // Reads the feature switch; if no row matches, none of the branches below run and the
            // page stays without a table or message.
            qry = "SELECT * FROM ProgramPropertyValue WHERE ProgramtypeID = 2 AND PropertyID =14 AND KeyID = 1";
            rs = db.List(qry, conn);
            if (rs.Rows.Count > 0)
            {
                // Any value other than "0" turns the feature on; the value "2" also enables the
                // sale-mode repair button below.
                if (rs.Rows[0]["PropertyValue"].ToString() != "0")
                {
                    chkPermission.Visible = true;

                    qry = "SELECT COUNT(*) AS Count_Mode FROM salemode WHERE deleted=0";
                    rsSaleMode = db.List(qry, conn);

                    // Counts distinct sale modes per group and date period, e.g. with 3 active
                    // sale modes a group/period holding only modes 1 and 2 yields Count_Mode 2 and
                    // is counted as incomplete.
                    qry = "SELECT PriceGroupID,PriceGroupDateID,COUNT(DISTINCT SaleMode) AS Count_Mode FROM productpricegroupdata GROUP BY PriceGroupID,PriceGroupDateID ORDER BY PriceGroupID,PriceGroupDateID";
                    rsGroupSaleMode = db.List(qry, conn);

                    for (int i = 0; i < rsGroupSaleMode.Rows.Count; i++)
                    {
                        // Reads row 0 without a row check, which holds because COUNT(*) with no
                        // GROUP BY returns exactly one row.
                        if (Convert.ToInt32(rsGroupSaleMode.Rows[i]["Count_Mode"]) < Convert.ToInt32(rsSaleMode.Rows[0]["Count_Mode"]))
                        {
                            cntIsNotSameSaleMode++;
                        }
                    }

                    if (cntIsNotSameSaleMode != 0 && rs.Rows[0]["PropertyValue"].ToString() == "2")
                    {
                        btnSaleMode.Visible = true;
                    }

                    // Runs on every request that carries del, postbacks included; the script
                    // registered by the delete reloads the page without the query string, so it
                    // does not repeat.
                    if (Request.QueryString.Get("del") != null)
                    {
                        id = Request.QueryString.Get("del");
                        deleteProductPriceGroupData(id);
                    }

                    // The dropdown, edit fields and table are built only on the first load so a
                    // postback keeps the values the user typed and the button handlers read them.
                    if (!this.Page.IsPostBack)
                    {
                        createDDListBaseOn();

                        if (Request.QueryString.Get("edit") != null)
                        {
                            btnAdd.Visible = false;
                            btnEdit.Visible = true;
                            btnCancel.Visible = true;

                            // A group's source is fixed when it is created, so edit mode only
                            // allows renaming.
                            ddListBaseOn.Enabled = false;

                            id = Request.QueryString.Get("edit");
                            rs = getProductPriceGroupData(id);
                            setProductPriceGroup(rs);
                        }

                        // Passing "-1" makes getProductPriceGroupData skip the id filter and
                        // return every group not marked deleted.
                        rs = getProductPriceGroupData("-1");
                        lbTable.Text = createProductPriceGroupTable(rs,lang);
                    }
                }
                else
                {
                    chkPermission.Visible = false;
                    lbPermission.Text = "This feature is not open.";
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure in the load sequence is shown on the page instead of being thrown,
            // leaving the controls in whatever state was reached.
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    protected void Page_Unload(object sender, EventArgs e)
    {
        // Closes the shared connection after the whole request, including any button handler, has
        // finished using it.
        conn.Close();
    }

    //======================= [Set Template] =======================//

    protected void createDDListBaseOn()
    {
        try
        {
            // Lists only groups not marked deleted as sources a new group can be copied from.
            string qry = "SELECT * FROM productpricegroup WHERE deleted=0";
            DataTable rs = db.List(qry, conn);
            ddListBaseOn.DataSource = rs;
            ddListBaseOn.DataTextField = "PriceGroupName";
            ddListBaseOn.DataValueField = "PriceGroupID";
            ddListBaseOn.DataBind();
            // Item 0 always has value "-1", which insertProductPriceGroupData reads as copying
            // current product prices rather than an existing group.
            if (rs.Rows.Count == 0)
            {
                ddListBaseOn.Items.Insert(0, "No default data.");
                ddListBaseOn.Items[0].Value = "-1";
                // With no groups to copy, the list is locked so "-1" is the only value a new group
                // can use.
                ddListBaseOn.Enabled = false;
            }
            else
            {
                ddListBaseOn.Items.Insert(0, "Product Price");
                ddListBaseOn.Items[0].Value = "-1";
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    //======================= [Get Data,Use to Set Template] =======================//

    protected DataTable getProductPriceGroupData(string id)
    {
        DataTable rs = new DataTable();
        try
        {
            string qry = "SELECT * FROM productpricegroup WHERE deleted=0";
            // An empty id or "-1" returns every active group; any other id must parse as an
            // integer or an empty table comes back without querying, e.g. "7" filters on
            // PriceGroupID 7 while "7a" yields no rows.
            if (id != "" && id != "-1")
            {
                int idValue;
                if (!int.TryParse(id, out idValue))
                {
                    return rs;
                }
                qry += " AND PriceGroupID IN(" + idValue + ")";
            }
            rs = db.List(qry, conn);
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
        return rs;
    }

    protected DataTable getNewProductPriceGroupID()
    {
        DataTable rs = new DataTable();
        try
        {
            // Counts every row, including ones marked deleted, and adds one: with 3 rows in the
            // table the new id is 4.
            string qry = "SELECT (COUNT(*)+1) AS NewPriceGroupID FROM productpricegroup";
            rs = db.List(qry, conn);
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        return rs;
    }

    //======================= [Set Value to User Control] =======================//

    protected void setProductPriceGroup(DataTable rs)
    {
        if (rs.Rows.Count > 0)
        {
            txtPriceGroupName.Text = rs.Rows[0]["PriceGroupName"].ToString();
        }
    }

    //======================= [Save Data to Database] =======================//

    protected void insertProductPriceGroupData(string id, string baseOn)
    {
        string qry = "";
        int maxPriceGroupData = 0;
        int cntLine = 0;

        StringBuilder sbSqlInsert = new StringBuilder();
        StringBuilder sbSqlInsertPack = new StringBuilder();

        DataTable rs = new DataTable();
        DataTable rsPriceGroupDate = new DataTable();
        DataTable rsMaxPriceGroupData = new DataTable();

        try
        {
            // An empty id does nothing, so no price rows are written without a target group.
            if (id != "")
            {
                // "-1" copies the price each non-deleted product has in the productprice row valid
                // right now; any other value copies every row of that existing group across all
                // its periods.
                if (baseOn == "-1")
                {
                    qry = "SELECT p.ProductID,pp.ProductPriceID,pp.ProductPrice,pp.MainPrice,pp.SaleMode,pp.PriceRemark,pp.PrepaidPrice,pp.AddingFromBranch";
                    qry += "\r\n FROM products AS p";
                    qry += "\r\n JOIN productprice AS pp ON(p.ProductID=pp.ProductID AND pp.FromDate<=NOW() AND pp.ToDate>=NOW())";
                    qry += "\r\n WHERE p.Deleted=0";

                    rs = db.List(qry, conn);
                }
                else
                {
                    qry = "SELECT * FROM productpricegroupdata WHERE PriceGroupID = " + baseOn;
                    rs = db.List(qry, conn);
                }

                //================ FromDate,ToDate use from productpricegroupdate	
                qry = "SELECT DISTINCT PriceGroupDateID,FromDate,ToDate FROM productpricegroupdate WHERE deleted=0";
                // Date periods come from every active group, deduplicated on the id and both dates
                // together, and each one is recreated for the new group in the else branch below.
                rsPriceGroupDate = db.List(qry, conn);

                qry = "SELECT MAX(ProductPriceID) AS MaxProductPriceID FROM productpricegroupdata";
                rsMaxPriceGroupData = db.List(qry, conn);

                // MAX over an empty table gives NULL, which ToString turns into "", so numbering
                // then starts from 0 and the first row written gets ProductPriceID 1.
                if (rsMaxPriceGroupData.Rows[0]["MaxProductPriceID"].ToString() != "")
                {
                    maxPriceGroupData = Convert.ToInt32(rsMaxPriceGroupData.Rows[0]["MaxProductPriceID"]);
                }

                // With no periods defined, every row goes in under PriceGroupDateID 0.
                if (rsPriceGroupDate.Rows.Count == 0)
                {
                    sbSqlInsert = new StringBuilder();
                    for (int i = 0; i < rs.Rows.Count; i++)
                    {
                        maxPriceGroupData++;

                        // Starts a new multi-row INSERT every 1000 rows: 2500 rows give statements
                        // for rows 0-999, 1000-1999 and 2000-2499.
                        if ((i % 1000) == 0)
                        {
                            cntLine = 0;
                            sbSqlInsert.Append("\r\n INSERT INTO productpricegroupdata(PriceGroupDateID,PriceGroupID,ProductPriceID,ProductID,ProductPrice,MainPrice,SaleMode,PriceRemark,PrepaidPrice,AddingFromBranch)");
                            sbSqlInsert.Append("\r\n VALUES");
                        }

                        if (cntLine != 0)
                        {
                            // The comma goes before every row except the first of a statement, so
                            // the VALUES list never starts or ends with a separator.
                            sbSqlInsert.Append("\r\n ,");
                        }
                        // Only ProductID, ProductPrice and SaleMode come from the source row;
                        // MainPrice is always 1, PriceRemark NULL, PrepaidPrice and
                        // AddingFromBranch 0, and a blank price becomes SQL NULL.
                        sbSqlInsert.Append("(" + "0" + "," + id + "," + maxPriceGroupData + "," + rs.Rows[i]["ProductID"].ToString() + "," + (rs.Rows[i]["ProductPrice"].ToString() == "" ? "NULL" : rs.Rows[i]["ProductPrice"].ToString()) + "," + "1" + "," + rs.Rows[i]["SaleMode"].ToString() + "," + "NULL" + "," + "0" + "," + "0" + ")");

                        // Ends the statement after the 1000th row of a block or after the last
                        // row, matching where the next header starts.
                        if ((i != 0 && (i % 1000) == 999) || i == (rs.Rows.Count - 1))
                        {
                            sbSqlInsert.Append("\r\n ;");
                        }
                        cntLine++;
                    }
                }
                else
                {
                    sbSqlInsert = new StringBuilder();
                    sbSqlInsertPack = new StringBuilder();

                    for (int j = 0; j < rsPriceGroupDate.Rows.Count; j++)
                    {
                        // When copying a group, the source rows are reloaded for each period so
                        // each period keeps its own prices; when copying current prices, the same
                        // rows are written into every period.
                        if (baseOn != "-1")
                        {
                            qry = "SELECT * FROM productpricegroupdata WHERE PriceGroupID = " + baseOn + " AND PriceGroupDateID = " + rsPriceGroupDate.Rows[j]["PriceGroupDateID"].ToString();
                            rs = db.List(qry, conn);
                        }

                        for (int k = 0; k < rs.Rows.Count; k++)
                        {
                            maxPriceGroupData++;

                            // The batch counter k restarts for each period, so each period's rows
                            // begin a new INSERT statement.
                            if ((k % 1000) == 0)
                            {
                                cntLine = 0;
                                sbSqlInsert.Append("\r\n INSERT INTO productpricegroupdata(PriceGroupDateID,PriceGroupID,ProductPriceID,ProductID,ProductPrice,MainPrice,SaleMode,PriceRemark,PrepaidPrice,AddingFromBranch)");
                                sbSqlInsert.Append("\r\n VALUES");
                            }

                            if (cntLine != 0)
                            {
                                sbSqlInsert.Append("\r\n ,");
                            }
                            sbSqlInsert.Append("(" + rsPriceGroupDate.Rows[j]["PriceGroupDateID"].ToString() + "," + id + "," + maxPriceGroupData + "," + rs.Rows[k]["ProductID"].ToString() + "," + (rs.Rows[k]["ProductPrice"].ToString() == "" ? "NULL" : rs.Rows[k]["ProductPrice"].ToString()) + "," + "1" + "," + rs.Rows[k]["SaleMode"].ToString() + "," + "NULL" + "," + "0" + "," + "0" + ")");

                            if ((k != 0 && (k % 1000) == 999) || k == (rs.Rows.Count - 1))
                            {
                                sbSqlInsert.Append("\r\n ;");
                            }
                            cntLine++;
                        }
                        //=================== Pack Date ===================//	
                        sbSqlInsertPack.Append("\r\n INSERT INTO productpricegroupdate(PriceGroupDateID,PriceGroupID,FromDate,ToDate,Deleted)");
                        // Dates are formatted as yyyy-MM-dd with a fixed culture so the literal
                        // MySQL receives does not depend on the server's regional settings.
                        sbSqlInsertPack.Append("\r\n VALUES(" + rsPriceGroupDate.Rows[j]["PriceGroupDateID"].ToString() + "," + id + ",'" + Convert.ToDateTime(rsPriceGroupDate.Rows[j]["FromDate"]).ToString("yyyy-MM-dd", new System.Globalization.CultureInfo("en-GB")) + "','" + Convert.ToDateTime(rsPriceGroupDate.Rows[j]["ToDate"]).ToString("yyyy-MM-dd", new System.Globalization.CultureInfo("en-GB")) + "',0);");
                    }

                    //=================== Date ===================//
                    db.sqlExecute(sbSqlInsertPack.ToString(), conn);
                }

                //=================== Data ===================//
                db.sqlExecute(sbSqlInsert.ToString(), conn);
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    protected void deleteProductPriceGroupData(string id)
    {
        string qry = "";
        string result = "";

        try
        {
            int idValue;
            // A non-integer id skips both statements and leaves result empty, so the script
            // registered below shows nothing.
            if (id != "" && int.TryParse(id, out idValue))
            {
                // The group row is kept and only flagged, so it drops out of every list on this
                // page, while its price and date rows stay in place.
                qry = "UPDATE productpricegroup SET Deleted=1 WHERE PriceGroupID=" + idValue + ";";
                db.sqlExecute(qry, conn);

                // Branch assignments are removed outright rather than flagged.
                qry = "DELETE FROM productpricegroupshop WHERE PriceGroupID=" + idValue + ";";
                db.sqlExecute(qry, conn);

                result = "alert('Delete Success.');location.replace('listNewProductGroupPrice.aspx');";
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", result, true);
    }

    protected void btnAdd_Click(object sender, EventArgs e)
    {
        // Single quotes are stripped from the name before it is put into the INSERT below.
        string desc = txtPriceGroupName.Text;
        // "-1" means copy current product prices, otherwise the id of the group to copy.
        string baseOn = ddListBaseOn.SelectedValue;

        string qry = "";
        string result = "";
        int newPriceGroupID = 0;

        DataTable rs = new DataTable();

        try
        {
            if (desc != "")
            {
                // The header row is written before its price rows, using the next id from
                // getNewProductPriceGroupID.
                rs = getNewProductPriceGroupID();
                if (rs.Rows.Count > 0)
                {
                    newPriceGroupID = Convert.ToInt32(rs.Rows[0]["NewPriceGroupID"]);

                    qry = "INSERT INTO productpricegroup(PriceGroupID,PriceGroupName,Deleted) VALUES(" + newPriceGroupID + ",'" + desc.Replace("'", "") + "',0);";
                    db.sqlExecute(qry, conn);

                    insertProductPriceGroupData(newPriceGroupID.ToString(), baseOn);
                }

                // The success alert is set whenever the name is not empty, even if the id query
                // returned no rows and nothing was written.
                result = "alert('Add data success.');location.replace('listNewProductGroupPrice.aspx');";
            }
            else
            {
                // Without a location.replace, the page keeps what the user entered.
                result= "alert('Please insert Product Price Group Name');";
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", result, true);
    }

    protected void btnEdit_Click(object sender, EventArgs e)
    {
        string desc = txtPriceGroupName.Text;
        string qry = "";
        string result = "";
        string id = "0";

        try
        {
            if (desc != "")
            {
                // If the edit id is missing or not an integer, result stays empty and the click
                // ends with no message.
                if (Request.QueryString.Get("edit") != null)
                {
                    id = Request.QueryString.Get("edit");

                    int idValue;
                    if (int.TryParse(id, out idValue))
                    {
                        // Unlike the add path, the name is escaped with MySqlHelper.EscapeString,
                        // so quotes are kept in the stored name.
                        qry = "UPDATE productpricegroup SET PriceGroupName='" + MySqlHelper.EscapeString(desc) + "' WHERE PriceGroupID=" + idValue + ";";
                        db.sqlExecute(qry, conn);

                        result = "alert('Edit success.');location.replace('listNewProductGroupPrice.aspx');";
                    }
                }
            }
            else
            {
                result = "alert('Please insert Product Price Group Name');";
            }         
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", result, true);
    }

    protected void btnSaleMode_Click(object sender, EventArgs e)
    {
        string qry = "";
        string result = "";
        string filter = "";
        string[] split = null;
        int cntIsNotSameSaleMode = 0;
        int cntIsNotSameSaleModeSuccess = 0;
        int maxPriceGroupData = 0;
        int cntLine = 0;

        StringBuilder sbSqlInsert = new StringBuilder();

        DataTable rs = new DataTable();
        DataTable rsDataGroupSaleMode = new DataTable();
        DataTable rsProductPriceGroupData = new DataTable();
        DataTable rsMaxPriceGroupData = new DataTable();

        DataRow[] rsCheckSaleMode = null;
        DataRow[] rsInsertNewSaleMode = null;

        try
        {
            // Active sale modes ordered by id; the DataTable.Select below finds which of them a
            // group/period does not yet have.
            qry = "SELECT * FROM salemode WHERE deleted=0 ORDER BY SaleModeID";
            rs = db.List(qry, conn);

            // Lists each group/period's distinct sale modes as a comma-separated string, e.g.
            // "1,3".
            qry = "SELECT PriceGroupID,PriceGroupDateID,GROUP_CONCAT(DISTINCT CAST(SaleMode AS CHAR)) AS Group_Mode FROM productpricegroupdata GROUP BY PriceGroupID,PriceGroupDateID ORDER BY PriceGroupID,PriceGroupDateID";
            rsDataGroupSaleMode = db.List(qry, conn);

            // Sale mode 1 rows, from every group and period, are the template copied for each
            // missing mode.
            qry = "SELECT * FROM productpricegroupdata WHERE SaleMode=1";
            rsProductPriceGroupData = db.List(qry, conn);

            qry = "SELECT MAX(ProductPriceID) AS MaxProductPriceID FROM productpricegroupdata";
            rsMaxPriceGroupData = db.List(qry, conn);

            // A NULL maximum from an empty table leaves numbering at 0, the same rule
            // insertProductPriceGroupData uses.
            if (rsMaxPriceGroupData.Rows[0]["MaxProductPriceID"].ToString() != "")
            {
                maxPriceGroupData = Convert.ToInt32(rsMaxPriceGroupData.Rows[0]["MaxProductPriceID"]);
            }

            for (int i = 0; i < rsDataGroupSaleMode.Rows.Count; i++)
            {
                // Each group/period gets its own batch, so the success count below counts each
                // group/period at most once.
                sbSqlInsert = new StringBuilder();

                //================ Check data ในแต่ละ Group SaleMode ว่ามี SaleMode ที่ไม่เท่ากับ Default หรือไม่ 
                split = rsDataGroupSaleMode.Rows[i]["Group_Mode"].ToString().Split(',');

                filter = "";

                for (int j = 0; j < split.Length; j++)
                {
                    if (j != 0)
                    {
                        filter += " AND ";
                    }

                    // For "1,3" the filter becomes "SaleModeID <> 1 AND SaleModeID <> 3", so the
                    // Select returns only modes this group/period is missing.
                    filter += "SaleModeID <> " + split[j];
                }
                rsCheckSaleMode = rs.Select(filter);
                //====================================================================================== Check data ในแต่ละ Group SaleMode ว่ามี SaleMode ที่ไม่เท่ากับ Default หรือไม่ 


                //================ filter data ที่จะใช้ Insert  ในแต่ละ Group SaleMode
                filter = "PriceGroupID = " + rsDataGroupSaleMode.Rows[i]["PriceGroupID"].ToString();
                filter += " AND PriceGroupDateID = " + rsDataGroupSaleMode.Rows[i]["PriceGroupDateID"].ToString();

                // Narrows the mode 1 template rows to this group and period.
                rsInsertNewSaleMode = rsProductPriceGroupData.Select(filter);
                //====================================================================== filter data ที่จะใช้ Insert

                if (rsCheckSaleMode.GetUpperBound(0) >= 0)
                {
                    cntIsNotSameSaleMode++;

                    if (rsInsertNewSaleMode.GetUpperBound(0) >= 0)
                    {
                        // Writes one copy of every template row for each missing mode, e.g. 2
                        // missing modes and 1500 template rows give 3000 rows.
                        for (int k = 0; k < rsCheckSaleMode.Length; k++)
                        {
                            for (int l = 0; l < rsInsertNewSaleMode.Length; l++)
                            {
                                maxPriceGroupData++;

                                // The batch counter l restarts for each missing mode, so 1500
                                // template rows become two INSERT statements per missing mode.
                                if ((l % 1000) == 0)
                                {
                                    cntLine = 0;
                                    sbSqlInsert.Append("\r\n INSERT INTO productpricegroupdata(PriceGroupDateID,PriceGroupID,ProductPriceID,ProductID,ProductPrice,MainPrice,SaleMode,PriceRemark,PrepaidPrice,AddingFromBranch)");
                                    sbSqlInsert.Append("\r\n VALUES");
                                }
                                
                                if (cntLine != 0)
                                {
                                    sbSqlInsert.Append("\r\n ,");
                                }
                                // Only the SaleMode value changes from the template row, set to
                                // the missing mode's SaleModeID; the fixed columns match the
                                // values insertProductPriceGroupData writes.
                                sbSqlInsert.Append("(" + rsDataGroupSaleMode.Rows[i]["PriceGroupDateID"].ToString() + "," + rsDataGroupSaleMode.Rows[i]["PriceGroupID"].ToString() + "," + maxPriceGroupData + "," + rsInsertNewSaleMode[l]["ProductID"].ToString() + "," + (rsInsertNewSaleMode[l]["ProductPrice"].ToString() == "" ? "NULL" : rsInsertNewSaleMode[l]["ProductPrice"].ToString()) + "," + "1" + "," + rsCheckSaleMode[k]["SaleModeID"].ToString() + "," + "NULL" + "," + "0" + "," + "0" + ")");
             
                                if ((l != 0 && (l % 1000) == 999) || l == (rsInsertNewSaleMode.Length - 1))
                                {
                                    sbSqlInsert.Append("\r\n ;");
                                }
                                cntLine++;
                            }
                        }
                    }
                    else
                    {
                        // This and the "No new sale mode" alert are replaced by the final result
                        // below once the loop finishes; they remain only if an exception stops the
                        // loop.
                        result = "alert('No product price group data.');";
                    }
                }
                else
                {
                    result = "alert('No new sale mode.');";
                }

                // A group/period is counted as done only when it produced SQL, so one missing
                // modes but lacking mode 1 rows makes the totals differ.
                if (sbSqlInsert.ToString() != "")
                {
                    db.sqlExecute(sbSqlInsert.ToString(), conn);
                    cntIsNotSameSaleModeSuccess++;
                }

            }

            // Both counts are 0 when no group/period is missing a mode, which also reports
            // success.
            if (cntIsNotSameSaleMode == cntIsNotSameSaleModeSuccess)
            {
                result = "alert('Add new sale mode success.');location.replace('listNewProductGroupPrice.aspx');";
            }
            else
            {
                result = "alert('Incomplete add new sale mode.Please update again.');location.replace('listNewProductGroupPrice.aspx');";
            }
        
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", result, true);
        
    }

    protected void btnCancel_Click(object sender, EventArgs e)
    {
        // Redirecting drops the edit query string, so the page reloads in add mode with default
        // buttons.
        Response.Redirect("listNewProductGroupPrice.aspx");
    }

    protected string createProductPriceGroupTable(DataTable rs, int lang)
    {
        string result = "";
        string msgNodata = "No data.";
        try
        {
            // Language 2 swaps in the alternate no-data text; every other value keeps the English
            // one.
            if (lang == 2)
            {
                msgNodata = "ไม่มีข้อมูล";
            }

            result += "<table>";
            result += "<tr class='smallTdHeader' style='min-width: 980px; color: White; background-color: " + columnHeaderColor + ";font-weight: bold; height: 40px;'>";
            result += "<th align='center' style='min-width: 60px;'>#</th>";
            result += "<th align='center' style='min-width: 150px;'>Price Group Name</th>";
            result += "<th align='center' style='min-width: 80px;'>Set Branch</th>";
            result += "<th align='center' style='min-width: 60px;'>Edit</th>";
            result += "<th align='center' style='min-width: 60px;'>Delete</th>";
            result += "</tr>";

            // The empty-table row spans all five columns of the header.
            if (rs.Rows.Count == 0)
            {
                result += "<tr style='min-width:980px;height: 23px;'>";
                result += "<td colspan='5' align='center'>" + msgNodata + "</td>";
                result += "</tr>";
            }
            else
            {
                for (int i = 0; i < rs.Rows.Count; i++)
                {
                    result += "<tr>";
                    result += "<td align='center' style='padding-left:10px;'>" + rs.Rows[i]["PriceGroupID"].ToString() + "</td>";
                    // Names are HTML-encoded because users enter them; the id columns are written
                    // as read.
                    result += "<td align='left'>" + Server.HtmlEncode(rs.Rows[i]["PriceGroupName"].ToString()) + "</td>";
                    // Each row links to the branch assignment page and back to this page with edit
                    // or del, which Page_Load acts on.
                    result += "<td align='center' style='padding-left:10px;'><a href='addNewProductGroupPriceShopLink.aspx?id=" + rs.Rows[i]["PriceGroupID"].ToString() + "'>Set Branch</a></td>";
                    result += "<td align='center' style='padding-left:10px;'><a href='listNewProductGroupPrice.aspx?edit=" + rs.Rows[i]["PriceGroupID"].ToString() + "'>Edit</a></td>";
                    // The delete link asks for confirmation in the browser before the del request
                    // is sent.
                    result += "<td align='center' style='padding-left:10px;'><a href='listNewProductGroupPrice.aspx?del=" + rs.Rows[i]["PriceGroupID"].ToString() + "' OnClick='return confirm(\"Do you want to delete?\");'>Delete</a></td>";
                    result += "</tr>";
                }
            }

            result += "</table>";
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
        // If building fails, the partial markup is returned and the error shows in lbError.
        return result;
    }
}
