/*
 * Lets a logged-in user pick a ULB and a canal, load that canal's record from cdc_canals_mas into
 * an edit form, and save the edited values back. On first load, showULB fills the ULB list
 * according to the session's user level. Show runs showData, which fills the canal list for the
 * chosen ULB and copies the selected canal's row into the text boxes, dropdowns and ward
 * checkboxes. Save reads the stored row into the drow field, compares it with the form, writes one
 * change record to dataupdate_canals for the first column that differs, then runs the update and
 * reloads the form. Every query builds its own connection from the managedrainscanals_SqlDb
 * connection string and depends on the session values username, userlevel and ulb.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

namespace drainscanals
{
    /// <summary>
    /// Code-behind for the canal edit page. The protected fields below are bound by ID to the
    /// page's server controls. The drow field carries the stored row from selectdrowdata to
    /// btnSave_Click within one request.
    /// </summary>
    public class dataentryeditcanalmaster : System.Web.UI.Page
    {
        /// <summary>
        /// Page controls, matched to the page markup by ID. Renaming one of these fields needs the
        /// same change to the control's ID in the page.
        /// </summary>
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected ScriptManager ScriptManager_1;
        protected HtmlGenericControl Span1;
        protected HtmlGenericControl Span2;
        protected Label lblUser;
        protected LinkButton linkLogout;
        protected HtmlAnchor A17;
        protected HtmlAnchor A38;
        protected HtmlAnchor A39;
        protected HtmlAnchor A48;
        protected HtmlGenericControl dd1;
        protected HtmlAnchor A1;
        protected HtmlAnchor A167;
        protected HtmlAnchor A14;
        protected HtmlAnchor A16;
        protected HtmlGenericControl Li1;
        protected HtmlAnchor A2;
        protected HtmlAnchor A3;
        protected HtmlAnchor A4;
        protected HtmlGenericControl Li2;
        protected HtmlAnchor A5;
        protected HtmlAnchor A7;
        protected HtmlGenericControl Li3;
        protected HtmlAnchor A6;
        protected HtmlAnchor A8;
        protected HtmlGenericControl Li5;
        protected HtmlAnchor A11;
        protected HtmlAnchor A13;
        protected HtmlGenericControl Li4;
        protected HtmlAnchor A9;
        protected HtmlAnchor A10;
        protected HtmlAnchor A12;
        protected HtmlAnchor A15;
        protected HtmlGenericControl Li6;
        protected HtmlAnchor A18;
        protected HtmlAnchor A19;
        protected HtmlAnchor A20;
        protected HtmlGenericControl Li7;
        protected HtmlAnchor A21;
        protected HtmlAnchor A22;
        protected HtmlAnchor A23;
        protected UpdatePanel UpdatePanel4;
        /// <summary>
        /// ULB choices filled by showULB. Value and text are both the ULB name. 'All' is a
        /// pseudo-entry that showData and selectdrowdata turn into a real ULB or a search across
        /// ULBs, depending on the user level.
        /// </summary>
        protected DropDownList ddlULB;
        /// <summary>
        /// Distinct canal names for the chosen ULB. The selected item's text is the canal_name key
        /// used both when loading and when saving.
        /// </summary>
        protected DropDownList ddlname_canal;
        protected Button btnShow;
        /// <summary>
        /// Container for the edit form. It stays hidden until Show has run, and its Visible setting
        /// then persists across postbacks through view state.
        /// </summary>
        protected HtmlGenericControl divtrData;
        protected UpdatePanel UpdatePanel1;
        protected TextBox txtfrom_location;
        protected TextBox txtto_location;
        protected TextBox txtlength;
        protected CompareValidator CompareValidator2;
        protected TextBox txtwidth;
        protected CompareValidator CompareValidator3;
        protected TextBox txtdepth;
        protected CompareValidator CompareValidator1;
        /// <summary>
        /// Canal type. Its text decides which of ddlirrig_nonirrig and ddlkma_nonkma is saved with
        /// a value and which is stored as NULL.
        /// </summary>
        protected DropDownList ddltype;
        protected DropDownList ddlirrig_nonirrig;
        protected DropDownList ddlkma_nonkma;
        protected DropDownList ddlmaintd_by;
        protected Panel checkBoxPanel;
        /// <summary>
        /// One checkbox per ward of the loaded row's ULB. The checked values are stored in
        /// wardsCovered as a comma-separated list.
        /// </summary>
        protected CheckBoxList chkwards;
        protected TextBox txtpoints_frqntly_blocked;
        protected DropDownList ddlcleaning_freq;
        protected HtmlGenericControl div3;
        protected AjaxControlToolkit.CalendarExtender CalendarExtender1;
        protected AjaxControlToolkit.TextBoxWatermarkExtender TextBoxWatermarkExtender235;
        protected TextBox txtlast_cleaning_date;
        protected ImageButton ImageButtonDateLastClng;
        protected TextBox txtrepr_ulb;
        protected TextBox txtrepr_ulbcontcno;
        protected TextBox txtrepr_auth;
        protected TextBox txtrepr_authcontcno;
        protected TextBox txtrepr_pwd;
        protected TextBox txtrepr_pwdcontcno;
        protected TextBox txtremarks;
        protected HtmlInputHidden Hidden1;
        protected HtmlInputHidden Hidden2;
        protected HtmlInputHidden Hidden3;
        protected HtmlInputHidden Hidden4;
        protected Button btnSave;
        

        /// <summary>
        /// Response.Redirect ends the request when there is no login, so username is read below
        /// only for a logged-in user. Setting DefaultButton makes Enter inside the form act as Show
        /// rather than Save.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["username"] == null)
            {
                Response.Redirect("login.aspx");
            }
            lblUser.Text = Session["username"].ToString();
            this.Form.DefaultButton = this.btnShow.UniqueID;

            // The ULB list is built only on the first request. On postbacks the dropdown keeps its
            // items and selection through view state, and rebuilding it would reset the user's
            // choice.
            if (!IsPostBack)
            {
                showULB();
            }
        }

        /// <summary>
        /// Fills ddlULB with the ULBs the current user may see. Level UD gets every ULB with
        /// usertypeid 4 plus 'All'. SUA and KMDA get the ULBs in the district of their own session
        /// ULB plus 'All'. Any other level gets only its own ULB, with no 'All' entry.
        /// </summary>
        protected void showULB()
        {
            SqlConnection mycon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["managedrainscanals_SqlDb"].ToString());
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = mycon;

            // Convert.ToString turns a missing session value into an empty string. A session
            // without userlevel therefore takes the last branch and sees only its own ULB.
            if (Convert.ToString(Session["userlevel"]) == "UD")
            {
                cmd.CommandText = "select distinct ulb as sfcode,ulb as sfname from cdc_ulb_mas where usertypeid=4 union all select 'All' as sfcode, 'All' as sfname order by sfcode";
                cmd.CommandType = CommandType.Text;
            }
            else if (Convert.ToString(Session["userlevel"]) == "SUA"|| Convert.ToString(Session["userlevel"]) == "KMDA")
            {
                // The subquery finds the district of the session ULB. For a session ULB in
                // district D, the list holds every usertypeid 4 ULB of D plus 'All'.
                cmd.CommandText = "select distinct ulb as sfcode,ulb as sfname from cdc_ulb_mas where usertypeid=4 and district in(select distinct district from cdc_ulb_mas where usertypeid=4 and ulb=@ulb) union all select 'All' as sfcode, 'All' as sfname order by sfcode";
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.AddWithValue("@ulb", Session["ulb"]);
            }
            else
            {
                cmd.CommandText = "select distinct ulb as sfcode,ulb as sfname from cdc_ulb_mas where  usertypeid=4 and ulb=@ulb";
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.AddWithValue("@ulb", Session["ulb"]);
            }

            // Fill opens the closed connection itself and closes it again when it is done.
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            da.Fill(ds);

            mycon.Close();

            // sfcode and sfname come from the same column, so SelectedValue and SelectedItem.Text
            // hold the same ULB name, or 'All'.
            ddlULB.DataTextField = "sfname";
            ddlULB.DataValueField = "sfcode";
            ddlULB.DataSource = ds;
            ddlULB.DataBind();
        }

        /// <summary>
        /// Rebuilds the canal dropdown for the chosen ULB and keeps the previous canal selected if
        /// it is still listed. When a canal is selected, it then loads that canal's record, the
        /// ULB's ward list and the ward checks into the form. Show calls it, and Save calls it
        /// again after writing so the form shows what is now stored.
        /// </summary>
        protected void showData()
        {
            SqlConnection mycon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["managedrainscanals_SqlDb"].ToString());
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = mycon;
            // Only UD users can list canals across every ULB. For other levels 'All' is narrowed
            // to the session ULB, so a SUA user choosing 'All' sees only their own ULB's canals,
            // not the whole district's.
            if (Convert.ToString(Session["userlevel"]) == "UD")
            {
                if (ddlULB.SelectedValue == "All")
                {
                    cmd.CommandText = "select distinct canal_name as sfcode,canal_name as sfname from cdc_canals_mas order by canal_name";
                    cmd.CommandType = CommandType.Text;
                }
                else
                {
                    cmd.CommandText = "select distinct canal_name as sfcode,canal_name as sfname from cdc_canals_mas where ulb=@ulb order by canal_name";
                    cmd.CommandType = CommandType.Text;

                    cmd.Parameters.AddWithValue("@ulb", ddlULB.SelectedValue);
                }
            }
            else
            {
                cmd.CommandText = "select distinct canal_name as sfcode,canal_name as sfname from cdc_canals_mas where ulb=@ulb order by canal_name";
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.AddWithValue("@ulb", ddlULB.SelectedValue == "All" ? Session["ulb"] : ddlULB.SelectedValue);
            }


            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            da.Fill(ds);

            mycon.Close();

            // The old selection is saved before DataBind replaces the items. Setting SelectedValue
            // to a value not in the list would throw, hence the FindByValue check. When the old
            // canal is no longer listed, the dropdown keeps its first item selected, so switching
            // ULB shows that ULB's first canal.
            string selectedcanal = ddlname_canal.SelectedValue;
            ddlname_canal.DataTextField = "sfname";
            ddlname_canal.DataValueField = "sfcode";
            ddlname_canal.DataSource = ds;
            ddlname_canal.DataBind();
            if (ddlname_canal.Items.FindByValue(selectedcanal) != null)
                ddlname_canal.SelectedValue = selectedcanal;


            // SelectedItem is null when the canal query returned no rows. In that case the form
            // fields are left as they were.
            if (ddlname_canal.SelectedValue != "0" && ddlname_canal.SelectedItem != null)
            {
                SqlCommand cmd1 = new SqlCommand();
                cmd1.Connection = mycon;

                // The canal list is distinct by name, so under 'All' several ULBs may have a canal
                // with this name. The ordering puts the session ULB's row first and the rest by
                // ULB name, and only that first row is shown. For example, a session ULB of B with
                // rows for A and B yields B's row.
                if (ddlULB.SelectedValue == "All")
                {
                    cmd1.CommandText = "select * from cdc_canals_mas where canal_name=@name_canal order by case when ulb=@ulb then 0 else 1 end, ulb";
                    cmd1.CommandType = CommandType.Text;

                    cmd1.Parameters.AddWithValue("@ulb", Session["ulb"]);
                    cmd1.Parameters.AddWithValue("@name_canal", ddlname_canal.SelectedItem.Text);
                }
                else
                {
                    cmd1.CommandText = "select * from cdc_canals_mas where ulb=@ulb and canal_name=@name_canal";
                    cmd1.CommandType = CommandType.Text;

                    cmd1.Parameters.AddWithValue("@ulb", ddlULB.SelectedValue);
                    cmd1.Parameters.AddWithValue("@name_canal", ddlname_canal.SelectedItem.Text);
                }

                SqlDataAdapter da1 = new SqlDataAdapter(cmd1);
                DataSet ds1 = new DataSet();
                da1.Fill(ds1);


                // Every control is filled from row 0 of the result. The same row's ulb column also
                // chooses the ward list below.
                txtfrom_location.Text = ds1.Tables[0].Rows[0]["from_location"].ToString();
                txtto_location.Text = ds1.Tables[0].Rows[0]["to_location"].ToString();

                txtlength.Text = ds1.Tables[0].Rows[0]["length"].ToString();

                txtwidth.Text = ds1.Tables[0].Rows[0]["width"].ToString();
                txtdepth.Text = ds1.Tables[0].Rows[0]["depth"].ToString();

                ddltype.SelectedValue = ds1.Tables[0].Rows[0]["type"].ToString();
                // A NULL column arrives here as an empty string. FindByValue returns null for a
                // value that isn't listed, IndexOf(null) gives -1, and SelectedIndex -1 clears the
                // selection.
                ddlirrig_nonirrig.SelectedIndex = ddlirrig_nonirrig.Items.IndexOf(ddlirrig_nonirrig.Items.FindByValue(ds1.Tables[0].Rows[0]["irrig_nonirrig"].ToString()));
                ddlkma_nonkma.SelectedIndex = ddlkma_nonkma.Items.IndexOf(ddlkma_nonkma.Items.FindByValue(ds1.Tables[0].Rows[0]["kma_nonkma"].ToString()));
                ddlmaintd_by.SelectedValue = ds1.Tables[0].Rows[0]["maintd_by"].ToString();

                txtpoints_frqntly_blocked.Text = ds1.Tables[0].Rows[0]["points_frqntly_blocked"].ToString();

                ddlcleaning_freq.SelectedValue = ds1.Tables[0].Rows[0]["cleaning_freq"].ToString();
                txtlast_cleaning_date.Text = ds1.Tables[0].Rows[0]["last_cleaning_date"].ToString();

                txtrepr_ulb.Text = ds1.Tables[0].Rows[0]["repr_ulb"].ToString();
                txtrepr_ulbcontcno.Text = ds1.Tables[0].Rows[0]["repr_ulbcontcno"].ToString();

                txtrepr_auth.Text = ds1.Tables[0].Rows[0]["repr_auth"].ToString();
                txtrepr_authcontcno.Text = ds1.Tables[0].Rows[0]["repr_authcontcno"].ToString();

                txtrepr_pwd.Text = ds1.Tables[0].Rows[0]["repr_pwd"].ToString();
                txtrepr_pwdcontcno.Text = ds1.Tables[0].Rows[0]["repr_pwdcontcno"].ToString();

                txtremarks.Text = ds1.Tables[0].Rows[0]["remarks"].ToString();

                // Wards come from the ULB of the loaded row, not from the dropdown, so under 'All'
                // the checkboxes belong to the ULB whose record is shown.
                SqlCommand cmd2 = new SqlCommand("select ward_no from cdc_ward_mas where ulb=@ulb order by ward_no", mycon);
                cmd2.Parameters.AddWithValue("@ulb", ds1.Tables[0].Rows[0]["ulb"].ToString());

                SqlDataAdapter da2 = new SqlDataAdapter(cmd2);
                DataSet ds2 = new DataSet();
                da2.Fill(ds2);

                chkwards.DataTextField = "ward_no";
                chkwards.DataValueField = "ward_no";
                chkwards.DataSource = ds2;
                chkwards.DataBind();

                // An item is checked only on an exact string match against the stored list.
                // '3,7,12' checks wards 3, 7 and 12 but not ward 1. A space after a comma, as in
                // '3, 7', stops 7 from matching.
                foreach (ListItem list in chkwards.Items)
                    list.Selected = ds1.Tables[0].Rows[0]["wardsCovered"].ToString().Split(',').Contains(list.Value);


                mycon.Close();
            }

        }

        /// <summary>
        /// Loads the selected canal into the form and shows the form container.
        /// </summary>
        protected void btnShow_Click(object sender, EventArgs e)
        {
            showData();
            divtrData.Visible = true;
        }

        /// <summary>
        /// Saves the form to the canal row, and the order of steps matters. First the update
        /// command gets its parameters. Next selectdrowdata reads the stored row into drow. Then
        /// the first column that differs is logged through a clone of the command, which carries
        /// the same parameters. Only after that does the update run. If no column differs, the
        /// method writes an alert and updates nothing.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // With no canal listed there is no row to load or update.
            if (ddlname_canal.SelectedItem == null)
                return;
            // The client address and a single timestamp are added as parameters later. Only the
            // change-log insert uses them.
            string v_ip = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"].ToString();
            DateTime clock = DateTime.Now;

            SqlConnection mycon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["managedrainscanals_SqlDb"].ToString());
            // The where clause matches both the canal name and @ulb1. @ulb1 is taken from the
            // stored row, so only that ULB's record changes even when several ULBs have a canal
            // with this name.
            string sql_update = "Update cdc_canals_mas set from_location=@from_location, to_location=@to_location, length=@length, width=@width, depth=@depth, type =@type, irrig_nonirrig=@irrig_nonirrig, kma_nonkma=@kma_nonkma, maintd_by=@maintd_by,wardsCovered=@wardsCovered,points_frqntly_blocked=@points_frqntly_blocked,cleaning_freq=@cleaning_freq,	last_cleaning_date=@last_cleaning_date, repr_ulb=@repr_ulb, repr_ulbcontcno=@repr_ulbcontcno, repr_auth=@repr_auth,repr_authcontcno=@repr_authcontcno, repr_pwd=@repr_pwd, repr_pwdcontcno=@repr_pwdcontcno,remarks=@remarks where canal_name=@name_canal and	ulb=@ulb1";

            SqlCommand cmd = new SqlCommand(sql_update, mycon);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@name_canal", ddlname_canal.SelectedItem.Text);
            cmd.Parameters.AddWithValue("@from_location", txtfrom_location.Text.ToString());
            cmd.Parameters.AddWithValue("@to_location", txtto_location.Text.ToString());
            // Length, width and depth are sent as the box text, and the database converts them to
            // the column types.
            cmd.Parameters.AddWithValue("@length", txtlength.Text.ToString());
            cmd.Parameters.AddWithValue("@width", txtwidth.Text.ToString());
            cmd.Parameters.AddWithValue("@depth", txtdepth.Text.ToString());

            // The type's text is stored, while showData selects the type dropdown by value. Item
            // text and value must be the same for a saved type to appear selected when the canal
            // is loaded again.
            cmd.Parameters.AddWithValue("@type", ddltype.SelectedItem.Text.ToString());
            // Only the attribute that belongs to the type is kept. Irrigation stores kma_nonkma
            // and sets irrig_nonirrig to NULL. Non Irrigation does the reverse. Any other type
            // sets both to NULL.
            if (ddltype.SelectedItem.Text.ToString() == "Irrigation")
            {
                cmd.Parameters.AddWithValue("@irrig_nonirrig", DBNull.Value);
                cmd.Parameters.AddWithValue("@kma_nonkma", ddlkma_nonkma.SelectedItem.Text.ToString());
            }
            else if(ddltype.SelectedItem.Text.ToString() == "Non Irrigation")
            {
                cmd.Parameters.AddWithValue("@irrig_nonirrig", ddlirrig_nonirrig.SelectedItem.Text.ToString());
                cmd.Parameters.AddWithValue("@kma_nonkma", DBNull.Value);
            }
            else
            {
                cmd.Parameters.AddWithValue("@irrig_nonirrig", DBNull.Value);
                cmd.Parameters.AddWithValue("@kma_nonkma", DBNull.Value);
            }

            cmd.Parameters.AddWithValue("@maintd_by", ddlmaintd_by.SelectedItem.Text.ToString());

            // Builds the checked wards, in list order, as a comma-separated string. With wards 3
            // and 7 checked the loop gives '3,7,', and the trim below makes it '3,7'. With nothing
            // checked the string stays empty, and an empty string is stored.
            string Selectedlist = "";
            foreach (ListItem list in chkwards.Items)
                if (list.Selected)
                    Selectedlist += list.Value + ",";
            if (Selectedlist.EndsWith(","))
                Selectedlist = Selectedlist.Substring(0, Selectedlist.Length - 1);

            cmd.Parameters.AddWithValue("@wardsCovered", Selectedlist);

            cmd.Parameters.AddWithValue("@points_frqntly_blocked", txtpoints_frqntly_blocked.Text.ToString());
            cmd.Parameters.AddWithValue("@cleaning_freq", ddlcleaning_freq.SelectedItem.Text.ToString());
            cmd.Parameters.AddWithValue("@last_cleaning_date", txtlast_cleaning_date.Text.ToString());
            cmd.Parameters.AddWithValue("@repr_ulb", txtrepr_ulb.Text.ToString());
            cmd.Parameters.AddWithValue("@repr_ulbcontcno", txtrepr_ulbcontcno.Text.ToString());
            cmd.Parameters.AddWithValue("@repr_auth", txtrepr_auth.Text.ToString());
            cmd.Parameters.AddWithValue("@repr_authcontcno", txtrepr_authcontcno.Text.ToString());
            cmd.Parameters.AddWithValue("@repr_pwd", txtrepr_pwd.Text.ToString());
            cmd.Parameters.AddWithValue("@repr_pwdcontcno", txtrepr_pwdcontcno.Text.ToString());
            cmd.Parameters.AddWithValue("@remarks", txtremarks.Text.ToString());

            // The update text doesn't use these three parameters. They are added so that each
            // clone made for the change-log insert carries them. SQL Server accepts the extra
            // parameters on the update.
            cmd.Parameters.AddWithValue("@userid", Convert.ToString(Session["username"]));
            cmd.Parameters.AddWithValue("@mach_ip", v_ip);
            cmd.Parameters.AddWithValue("@currentdt", clock);

            // The name of the column that differs, with its stored and new text, for the
            // change-log row.
            string txt = null;
            string currentvalue = null;
            string newlyupdatevalue = null;

            // Reads the stored row into drow. Its ulb value then keys both the log insert and the
            // update, so @ulb1 is added only after this call.
            selectdrowdata(ddlULB.SelectedItem.Text, ddlname_canal.SelectedItem.Text);
            cmd.Parameters.AddWithValue("@ulb1", drow["ulb"]);

            // The chain stops at the first column whose stored text differs from the form. A save
            // therefore writes at most one change-log row even when several fields were edited,
            // while the update still writes all of them. Convert.ToString turns a NULL column into
            // an empty string, so an empty box counts as unchanged when the column is NULL.
            if (Convert.ToString(drow["from_location"]) != txtfrom_location.Text)
            {
                txt = "from_location";
                currentvalue = Convert.ToString(drow["from_location"]);
                newlyupdatevalue = txtfrom_location.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                // The insert reuses the update command's parameters by cloning it. @ulb1,
                // @name_canal, @userid, @mach_ip and @currentdt must therefore already be on cmd
                // at this point.
                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                // The connection is opened here and left open for the update. The update checks
                // the connection's state because calling Open on an open connection throws.
                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                // drow is cleared once its values have been read. The next selectdrowdata call
                // fills it again.
                drow = null;
            }
            else if (Convert.ToString(drow["to_location"]) != txtto_location.Text)
            {
                txt = "to_location";
                currentvalue = Convert.ToString(drow["to_location"]);
                newlyupdatevalue = txtto_location.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["length"]) != txtlength.Text)
            {
                txt = "length";
                currentvalue = Convert.ToString(drow["length"]);
                newlyupdatevalue = txtlength.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["width"]) != txtwidth.Text)
            {
                txt = "width";
                currentvalue = Convert.ToString(drow["width"]);
                newlyupdatevalue = txtwidth.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["depth"]) != txtdepth.Text)
            {
                txt = "depth";
                currentvalue = Convert.ToString(drow["depth"]);
                newlyupdatevalue = txtdepth.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["type"]) != ddltype.SelectedItem.Text)
            {
                txt = "type";
                currentvalue = Convert.ToString(drow["type"]);
                newlyupdatevalue = ddltype.SelectedItem.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["irrig_nonirrig"]) != ddlirrig_nonirrig.SelectedItem.Text && ddltype.SelectedItem.Text == "Non Irrigation")
            {
                txt = "irrig_nonirrig";
                currentvalue = Convert.ToString(drow["irrig_nonirrig"]);
                newlyupdatevalue = ddlirrig_nonirrig.SelectedItem.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["kma_nonkma"]) != ddlkma_nonkma.SelectedItem.Text && ddltype.SelectedItem.Text == "Irrigation")
            {
                txt = "kma_nonkma";
                currentvalue = Convert.ToString(drow["kma_nonkma"]);
                newlyupdatevalue = ddlkma_nonkma.SelectedItem.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["maintd_by"]) != ddlmaintd_by.SelectedItem.Text)
            {
                txt = "maintd_by";
                currentvalue = Convert.ToString(drow["maintd_by"]);
                newlyupdatevalue = ddlmaintd_by.SelectedItem.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["wardsCovered"]) != Selectedlist)
            {
                txt = "wardsCovered";
                currentvalue = Convert.ToString(drow["wardsCovered"]);
                // This local is not what gets logged. The insert's new value is Selectedlist,
                // added as a parameter below.
                newlyupdatevalue = chkwards.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", Selectedlist);

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["points_frqntly_blocked"]) != txtpoints_frqntly_blocked.Text)
            {
                txt = "points_frqntly_blocked";
                currentvalue = Convert.ToString(drow["points_frqntly_blocked"]);
                newlyupdatevalue = txtpoints_frqntly_blocked.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["cleaning_freq"]) != ddlcleaning_freq.SelectedItem.Text)
            {
                txt = "cleaning_freq";
                currentvalue = Convert.ToString(drow["cleaning_freq"]);
                newlyupdatevalue = ddlcleaning_freq.SelectedItem.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["last_cleaning_date"]) != txtlast_cleaning_date.Text)
            {
                txt = "last_cleaning_date";
                currentvalue = Convert.ToString(drow["last_cleaning_date"]);
                newlyupdatevalue = txtlast_cleaning_date.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["repr_ulb"]) != txtrepr_ulb.Text)
            {
                txt = "repr_ulb";
                currentvalue = Convert.ToString(drow["repr_ulb"]);
                newlyupdatevalue = txtrepr_ulb.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["repr_ulbcontcno"]) != txtrepr_ulbcontcno.Text)
            {
                txt = "repr_ulbcontcno";
                currentvalue = Convert.ToString(drow["repr_ulbcontcno"]);
                newlyupdatevalue = txtrepr_ulbcontcno.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["repr_auth"]) != txtrepr_auth.Text)
            {
                txt = "repr_auth";
                currentvalue = Convert.ToString(drow["repr_auth"]);
                newlyupdatevalue = txtrepr_auth.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["repr_authcontcno"]) != txtrepr_authcontcno.Text)
            {
                txt = "repr_authcontcno";
                currentvalue = Convert.ToString(drow["repr_authcontcno"]);
                newlyupdatevalue = txtrepr_authcontcno.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["repr_pwd"]) != txtrepr_pwd.Text)
            {
                txt = "repr_pwd";
                currentvalue = Convert.ToString(drow["repr_pwd"]);
                newlyupdatevalue = txtrepr_pwd.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["repr_pwdcontcno"]) != txtrepr_pwdcontcno.Text)
            {
                txt = "repr_pwdcontcno";
                currentvalue = Convert.ToString(drow["repr_pwdcontcno"]);
                newlyupdatevalue = txtrepr_pwdcontcno.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else if (Convert.ToString(drow["remarks"]) != txtremarks.Text)
            {
                txt = "remarks";
                currentvalue = Convert.ToString(drow["remarks"]);
                newlyupdatevalue = txtremarks.Text;

                cmd.Parameters.AddWithValue("@txt", txt.ToString());
                cmd.Parameters.AddWithValue("@currentvalue", currentvalue.ToString());
                cmd.Parameters.AddWithValue("@newlyupdatevalue", newlyupdatevalue.ToString());

                string sql_insert = "insert into dataupdate_canals([ulb],[canal_name],txtfield, currentvalue, newlyupdatevalue, userid, mach_ip, createddate) values (@ulb1,@name_canal,@txt,@currentvalue,@newlyupdatevalue,@userid,@mach_ip,@currentdt)";
                SqlCommand cmd_insert = cmd.Clone();
                cmd_insert.CommandText = sql_insert;
                cmd_insert.CommandType = CommandType.Text;

                mycon.Open();
                cmd_insert.ExecuteNonQuery();
                cmd_insert.Dispose();
                drow = null;
            }
            else
            {
                drow = null;
                Response.Write("<script language='javascript'>alert('No data changed...')</script>");
                return;
            }


            // cmd already uses this connection from its constructor. The state check is needed
            // because a logging branch above left the connection open.
            cmd.Connection = mycon;
            if (mycon.State != ConnectionState.Open)
                mycon.Open();
            // The update runs after the log insert on the same connection and without a
            // transaction. If the update fails, the log row stays in place.
            cmd.ExecuteNonQuery();
            mycon.Close();

            Response.Write("<script>alert('Data saved successfully.')</script>");


            // Reloads the canal list and the form from the database, so the user sees what was
            // actually stored.
            showData();
            divtrData.Visible = true;
        }

        /// <summary>
        /// Clears and abandons the session and clears the response's cookie collection, then sends
        /// the user to the login page. Without a session it only redirects.
        /// </summary>
        protected void linkLogout_Click(object sender, EventArgs e)
        {
            if (Session["username"] != null)
            {
                Session.RemoveAll();
                Session.Abandon();

                HttpContext.Current.Response.Cookies.Clear();

                Response.Redirect("login.aspx");
            }
            else
                Response.Redirect("login.aspx");
        }


        /// <summary>
        /// The stored canal row for the current save. selectdrowdata sets it only when its query
        /// returns a row, and btnSave_Click reads it and then sets it to null. Each request is
        /// served by a new page instance, so it starts out null.
        /// </summary>
        DataRow drow;

        /// <summary>
        /// Reads the selected canal's stored row into drow, taking the ULB and canal name from the
        /// dropdowns and the session. UD with 'All' searches every ULB and takes the session ULB's
        /// row first. UD with a chosen ULB takes that ULB's row. Any other level uses the chosen
        /// ULB, or the session ULB when 'All' is chosen.
        /// </summary>
        private void selectdrowdata(string ulb, string name_canal)
        {
            SqlConnection mycon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["managedrainscanals_SqlDb"].ToString());
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = mycon;
            if (Convert.ToString(Session["userlevel"]) == "UD")
            {
                if (ddlULB.SelectedValue == "All")
                {
                    // The session ULB's row is ranked 0 and every other row 1, then rows are
                    // sorted by ULB name. Row 0 is therefore the user's own canal whenever their
                    // ULB has one with this name.
                    cmd.CommandText = "select * from cdc_canals_mas where canal_name=@name_canal order by case when ulb=@ulb then 0 else 1 end, ulb";
                    cmd.CommandType = CommandType.Text;

                    cmd.Parameters.AddWithValue("@ulb", Session["ulb"]);
                    cmd.Parameters.AddWithValue("@ulb1", ddlULB.SelectedItem.Text);
                    cmd.Parameters.AddWithValue("@name_canal", ddlname_canal.SelectedItem.Text);
                }
                else
                {
                    cmd.CommandText = "select * from cdc_canals_mas where ulb=@ulb1 and canal_name=@name_canal order by ulb";
                    cmd.CommandType = CommandType.Text;

                    cmd.Parameters.AddWithValue("@ulb1", ddlULB.SelectedValue);
                    cmd.Parameters.AddWithValue("@name_canal", ddlname_canal.SelectedItem.Text);
                }
            }
            else
            {
                cmd.CommandText = "select * from cdc_canals_mas where ulb=@ulb1 and canal_name=@name_canal order by ulb";
                cmd.CommandType = CommandType.Text;

                // A non-UD user choosing 'All' is narrowed to the session ULB, the same rule
                // showData uses when it lists canals.
                cmd.Parameters.AddWithValue("@ulb1", ddlULB.SelectedValue == "All" ? Session["ulb"] : ddlULB.SelectedValue);
                cmd.Parameters.AddWithValue("@name_canal", ddlname_canal.SelectedItem.Text);
            }



            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            da.Fill(ds);

            mycon.Close();

            // With no matching row, drow keeps whatever value it already had.
            if(ds.Tables[0].Rows.Count>0)
                drow = ds.Tables[0].Rows[0];
        }
    }
}
