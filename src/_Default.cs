using System;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

/// <summary>
/// _Default 的摘要描述
/// </summary>
public class _Default : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected global::System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    protected global::ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
    
    /// <summary>
    /// Runs a LIKE search on the users table's email column and returns the matching rows as a JSON
    /// array with one object per row, keyed by the column aliases in the query.
    /// </summary>
    public string ConvertDataTabletoString(string fd_homonimo)
    {
        System.Data.DataTable dt = new System.Data.DataTable();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(VDO3_DSN))
        {
            using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select username as txtName, email as Tipo_Identificador,user_id as identificador,last_login as fuente from users where email like @pattern", conn))
            {
                // The value is wrapped as "% value%", so a match needs a space right before it:
                // "ana" becomes "% ana%". An empty value gives "% %", which matches any email that
                // holds a space.
                cmd.Parameters.AddWithValue("@pattern", "% " + fd_homonimo + "%");
                conn.Open();
                System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter(cmd);
                // Fill reads every matching row into dt at once. When nothing matches, dt has
                // columns but no rows, and the method returns "[]".
                da.Fill(dt);
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                var rows = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    var row = new System.Collections.Generic.Dictionary<string, object>();
                    foreach (System.Data.DataColumn col in dt.Columns)
                    {
                        // Keys come from the SQL aliases, so every object has the keys txtName,
                        // Tipo_Identificador, identificador and fuente.
                        row.Add(col.ColumnName, dr[col]);
                    }
                    rows.Add(row);
                }
                return serializer.Serialize(rows);
            }
        }
    }
    
    /// <summary>
    /// Set once, when the class is first used, from the "conn" app setting. A missing key leaves it
    /// null.
    /// </summary>
    public static string VDO3_DSN = System.Configuration.ConfigurationManager.AppSettings.Get("conn");
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Starts empty, so a post without fd_homonimo still runs the search, with an empty value.
        string fd_homonimo = "";
        System.Collections.Specialized.NameValueCollection coll = Request.Form;
        if ((!string.IsNullOrEmpty(coll["fd_homonimo"])))
        {
            fd_homonimo = coll["fd_homonimo"].ToString();
        }
        if ((!string.IsNullOrEmpty(coll["fd_tipo_persona"])))
        {
            string fd_tipo_persona = coll["fd_tipo_persona"].ToString();
        }
        if ((!string.IsNullOrEmpty(coll["fd_identificador"])))
        {
            string fd_identificador = coll["fd_identificador"].ToString();
        }
        if ((!string.IsNullOrEmpty(coll["fd_tipo_identificador"])))
        {
            string fd_tipo_identificador = coll["fd_tipo_identificador"].ToString();
        }
        if ((!string.IsNullOrEmpty(coll["fd_sexo"])))
        {
            string fd_sexo = coll["fd_sexo"].ToString();
        }
        string json_text = this.ConvertDataTabletoString(fd_homonimo);
        // Removes the page's controls so the response body holds only the text written below.
        this.Page.Controls.Clear();
        string callback = Request["callback"];
        // A callback that is not a dotted chain of JavaScript identifiers, such as "app.cb1", gets
        // status 400 and no body. An absent or empty callback passes this check.
        if (!string.IsNullOrEmpty(callback) && !System.Text.RegularExpressions.Regex.IsMatch(callback, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$"))
        {
            Response.StatusCode = 400;
            return;
        }
        // Writes callback('json'), with the JSON text inside single quotes. With no callback, the
        // output starts at the opening parenthesis.
        Response.Write(callback + "(\'" + json_text.ToString() + "\')");
    }
}
