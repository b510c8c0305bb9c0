/*
 * Exposes a plugin that turns stored per-device commands into short links. Opening a link sets a
 * host component to a saved value and returns a small HTML page. The plugin class builds one
 * CommandShortcut_Base component plus an on/off switch and starts it. The base component loads a
 * JSON config in start, then opens a SQLite database in EVEcomponentsReady. Config updates upsert
 * shortcut rows into the database, and getData serves link activation, deletion, icon listing and
 * row queries over that same connection, so start and EVEcomponentsReady must run before any data
 * call.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Reflection;
using System.Collections.Generic;

using GarvoTix;
using GarvoTix.Components;
using Logic.Components.EVE;

using Mono.Data.Sqlite;

using Newtonsoft.Json;

namespace CommandShortcut_Plugin {

  /// <summary>
  /// Entry point the host uses to create this plugin's components and to set up its metadata.
  /// </summary>
  public class CommandShortcut_Plugin : PlugIn {
    /// <summary>
    /// The class name is matched case-insensitively, because it is upper-cased first. Only
    /// "COMMANDSHORTCUT_BASE" yields a component; any other name returns null with nothing
    /// initialised.
    /// </summary>
    public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "") {
      Component c = null;

      // A null or empty UID is replaced by a fresh GUID string, so Setup's null argument still
      // gives the component a unique id.
      if (componentUID == null || componentUID == "")
        componentUID = System.Guid.NewGuid().ToString();

      componentClass = componentClass.ToUpper();

      switch (componentClass){
        case "COMMANDSHORTCUT_BASE":
          c = new CommandShortcut_Base();
          break;
      }

      // init runs before parameters, name, uid and class are assigned, so init cannot rely on
      // those fields.
      if (c != null) {
        c.init(this);
        c.parameters = par;
        c.plugin = this;
        c.name = componentName;
        c.uid = componentUID;
        c.cclass = componentClass;
      }
      return c;
    }

    /// <summary>
    /// Registers the single base component and its switch, starts the component, then reads
    /// version, icon and script paths from the plugin's JSON properties under the "commandshortcut"
    /// key.
    /// </summary>
    public override string Setup(out ComponentList comp) {

      UID = "CommandShortcut Plugin";
      name = "Command Shortcut";

      Component c = newComponent("CommandShortcut_Base", null, "CommandShortcut_Base", "");
      componentList.Add(c);

      // Both strings equal the UID that updateComponentFromLogic compares against, so toggling
      // this switch changes pluginStatus.
      Component s = new Switch(this, "CommandShortcutPluginOnOff", "CommandShortcutPluginOnOff");
      c.subComponents.Add(s);

      comp = componentList;
      // start runs here, before the properties below are read, so the config folder and
      // pluginConfig exist once Setup returns.
      c.start();

      this.externalEditing = true;
      version = PlugIn.readPropertyFromJson("commandshortcut", "version");
      iconPath = PlugIn.readPropertyFromJson("commandshortcut", "icon");
      initScript = PlugIn.readPropertyFromJson("commandshortcut", "initscript");
      configScript = PlugIn.readPropertyFromJson("commandshortcut", "configscript");

      // The returned XML fragment lists two fields marked as required.
      return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
    }

    /// <summary>
    /// Sets the same UID as Setup but a different name, so the name shown depends on which of the
    /// two runs last.
    /// </summary>
    public override int Init() {
      UID = "CommandShortcut Plugin";
      name = "CommandShortcut Plugin";

      return 0;
    }

    public override int Execute() {
      return 0;
    }

    public override int Term() {
      return 0;
    }

    /// <summary>
    /// Builds a plugin element carrying only a title and a fixed version attribute, with no child
    /// elements.
    /// </summary>
    public override string GetXmlDescription() {
      string desc = "<plugin title='CommandShortcut Plugin' v='0.0.1'>";

      desc += "</plugin>";

      return desc;
    }

  }

  /// <summary>
  /// Holds the plugin's JSON config in memory and owns the SQLite connection that stores each
  /// shortcut as a row of uid, target value, icon and generated link.
  /// </summary>
  public class CommandShortcut_Base : EVESuperBase {

    private string sqliteDbFile;
    private SqliteConnection sqliteConnection;

    private PluginConfig pluginConfig;

    public int parameterID = -1;

    public bool firstRequest = true;

    /// <summary>
    /// Written to disk by loadPluginConfig when no saved config exists, so a first run starts
    /// disabled with an empty response list.
    /// </summary>
    private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"CommandShortcut_Plugin\",\"pluginStatus\":\"disabled\",\"response\":[]}";

    /// <summary>
    /// One shortcut row. The fields mirror the command_shortcuts columns, with valueToSet stored as
    /// value_to_set.
    /// </summary>
    private class ComponentLogic {
      public long id = 0;
      public string uid = null;
      public string name = null;
      public string parameterName = null;
      public string link = null;
      public string valueToSet = null;
      public string icon = null;
    }

    /// <summary>
    /// Shape of the JSON config. Its response list carries the shortcuts sent by the editor for
    /// upserting.
    /// </summary>
    private class PluginConfig {
      public string configFileVersion = null;
      public string error = null;
      public string description = null;
      public string pluginStatus = null;
      public List<ComponentLogic> response = null;
    }

    public override void setComponentInitVar() {
      base.setComponentInitVar();
      type = "Base";
      name = "CommandShortcut_Base";
      company = "JALROVEX";
      originalUID = "CommandShortcut_Base";
    }

    /// <summary>
    /// Resolves the config folder under the executable's folder, creating it if absent, then
    /// deserialises the saved or default config.
    /// </summary>
    public override Int32 start() {

      this.name = "CommandShortcut_Base";

      this.basePath = PlugIn.exeFolder();
      configFileFolder = Path.Combine(this.basePath, "plugins", "commandshortcut", "config");

      if (!Directory.Exists(configFileFolder))
        Directory.CreateDirectory(configFileFolder);

      pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

      return 0;
    }

    /// <summary>
    /// Runs after start, because it reuses configFileFolder. Only here is the database path set and
    /// the connection opened, so the query methods must not be called earlier.
    /// </summary>
    public override void EVEcomponentsReady(object s = null, EventArgs e = null) {

      base.EVEdebug("CommandShortcut plugin Started", this);

      if (pluginConfig != null)
        base.EVEdebug("Configuration loaded", this);
      else
        base.EVEdebug("Configuration not found", this);


      sqliteDbFile = Path.Combine(configFileFolder, "smartLink.sqlite");

      // May be null if opening or creating the database failed. Later queries then throw inside
      // their try blocks and are logged rather than propagated.
      sqliteConnection = getSqliteConnection();

    }

    public override void addedComponentFromLogic(Component component) {

    }


    /// <summary>
    /// Only the on/off switch is handled. A value of "true" or "false", in any case, sets the
    /// status, and other values leave it unchanged.
    /// </summary>
    public override void updateComponentFromLogic(Component c) {

      if (c.uid == "CommandShortcutPluginOnOff") {
        if (c.value.ToString().ToLower() == "true") {
          pluginConfig.pluginStatus = "enabled";
        }
        if (c.value.ToString().ToLower() == "false") {
          pluginConfig.pluginStatus = "disabled";
        }
        // Re-serialising passes any entries still in response back through the upsert. They match
        // existing rows by uid and value, so they update rather than duplicate.
        updateInfo(JsonConvert.SerializeObject(pluginConfig));
      }

    }

    /// <summary>
    /// Applies a new config: it upserts every shortcut in response into the database, then clears
    /// the in-memory list and persists the received text.
    /// </summary>
    public override string updateInfo(string json) {

      // Turns escaped quotes back into plain quotes, so that {\"a\":1} becomes {"a":1} before
      // parsing.
      json = json.Replace("\\\"", "\"");

      pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

      foreach (ComponentLogic c in pluginConfig.response) {
        // A shortcut counts as stored when a row has the same uid and the same value_to_set. One
        // component can therefore have separate rows for "true" and "false".
        ComponentLogic stored = getComponentLogic(c);
        if (stored == null)
          insertComponentLogic(c);
        else {
          // Reusing the stored id targets the existing row. The update changes only value and
          // icon, so the row's link stays the same.
          c.id = stored.id;
          updateComponentLogic(c);
        }
      }
      // The in-memory list is emptied, but the file written next still contains the received text,
      // response entries included.
      pluginConfig.response = new List<ComponentLogic>();

      PlugIn.savePluginConfig(configFileFolder, json);

      base.EVEdebug("New configuration saved", this);

      return "";
    }

    /// <summary>
    /// Multiplies (byte + 1) over the 16 GUID bytes, so each factor is 1 to 256. It subtracts the
    /// current tick count and formats the result as lowercase hex, so if i were 255 and the ticks
    /// were 15 the result would be "f0".
    /// </summary>
    private string generateLink() {
      long i = 1;
      foreach (byte b in Guid.NewGuid().ToByteArray()) {
        i *= (b + 1);
      }
      return string.Format("{0:x}", i - DateTime.Now.Ticks);
    }

    /// <summary>
    /// Null values are stored as empty strings. This keeps columns non-NULL, so the string casts in
    /// the row readers succeed for rows written here.
    /// </summary>
    private static void addParameter(IDbCommand cmd, string parameterName, object value) {
      IDbDataParameter p = cmd.CreateParameter();
      p.ParameterName = parameterName;
      p.Value = value ?? "";
      cmd.Parameters.Add(p);
    }

    /// <summary>
    /// Creates the file and table when the database does not exist. Otherwise it opens the file and
    /// creates the table only if missing. On any failure it closes the connection and returns null.
    /// </summary>
    public SqliteConnection getSqliteConnection() {

      SqliteConnection conn = null;
      if (!File.Exists(sqliteDbFile)) {
        try {
          SqliteConnection.CreateFile(sqliteDbFile);
          // busy_timeout makes SQLite wait up to 3000 ms on a locked database before failing.
          conn = new SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
          conn.Open();
          string sql = "CREATE TABLE command_shortcuts (id INTEGER PRIMARY KEY AUTOINCREMENT, uid VARCHAR(30), name VARCHAR(60), parameterName VARCHAR(60), link VARCHAR (256), value_to_set VARCHAR (64), icon VARCHAR (128))";
          IDbCommand cmd = conn.CreateCommand();
          cmd.CommandText = sql;
          int numero = cmd.ExecuteNonQuery();
        } catch (Exception ex) {
          if (conn != null)
            conn.Close();
          conn = null;
          base.EVEdebug("Error creating database: " + ex.Message, this);
        }
      }
      else {
        try {
          conn = new SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
          conn.Open();
          string sql = "CREATE TABLE IF NOT EXISTS command_shortcuts (id INTEGER PRIMARY KEY AUTOINCREMENT, uid VARCHAR(30), name VARCHAR(60), parameterName VARCHAR(60), link VARCHAR (256), value_to_set VARCHAR (64), icon VARCHAR (128))";
          IDbCommand cmd = conn.CreateCommand();
          cmd.CommandText = sql;
          int numero = cmd.ExecuteNonQuery();
        } catch (Exception ex) {
          if (conn != null)
            conn.Close();
          conn = null;
          base.EVEdebug("Error creating database connection: " + ex.Message, this);
        }
      }
      return conn;
    }


    /// <summary>
    /// Inserts a new row with a freshly generated link and returns true only if a row was written.
    /// Errors are logged and yield false.
    /// </summary>
    private bool insertComponentLogic(ComponentLogic componentLogic) {
      string sql = "INSERT INTO command_shortcuts (uid, name, parameterName, link, value_to_set, icon) "
                 + "VALUES (@uid, @name, @parameterName, @link, @valueToSet, @icon)";

      try {
        IDbCommand cmd = sqliteConnection.CreateCommand();
        cmd.CommandText = sql;
        addParameter(cmd, "@uid", componentLogic.uid);
        addParameter(cmd, "@parameterName", componentLogic.parameterName);
        addParameter(cmd, "@name", componentLogic.name);
        addParameter(cmd, "@link", generateLink());
        addParameter(cmd, "@valueToSet", componentLogic.valueToSet);
        addParameter(cmd, "@icon", componentLogic.icon);
        int numero = cmd.ExecuteNonQuery();
        if (numero > 0)
          return true;
        else
          return false;
      }
      catch (Exception ex) {
        base.EVEdebug("error executing query: " + sql + " " + ex.Message, this);
        return false;
      }
    }

    /// <summary>
    /// Changes only value_to_set and icon of the row with the given id. It returns false when no
    /// row has that id or the query fails.
    /// </summary>
    private bool updateComponentLogic(ComponentLogic componentLogic) {

      StringBuilder sql = new StringBuilder("UPDATE command_shortcuts SET ");
      sql.Append("value_to_set = @valueToSet");
      sql.Append(", icon = @icon");
      sql.Append(" WHERE id=@id");
      try {
        IDbCommand cmd = sqliteConnection.CreateCommand();
        cmd.CommandText = sql.ToString();
        addParameter(cmd, "@valueToSet", componentLogic.valueToSet);
        addParameter(cmd, "@icon", componentLogic.icon);
        addParameter(cmd, "@id", componentLogic.id);
        int numero = cmd.ExecuteNonQuery();
        if (numero > 0)
          return true;
        else
          return false;
      }
      catch (Exception ex) {
        base.EVEdebug("error executing query: " + sql.ToString() + " " + ex.Message, this);
        return false;
      }
    }


    /// <summary>
    /// Finds a row by uid together with valueToSet. It returns null when nothing matches or on
    /// error, and updateInfo treats both cases as "not stored".
    /// </summary>
    private ComponentLogic getComponentLogic(ComponentLogic componentLogic) {
      string sql = "SELECT id, uid, name, parameterName, link, value_to_set, icon FROM command_shortcuts WHERE uid=@uid";
      sql += " AND value_to_set=@valueToSet";
      ComponentLogic c = null;
      try {
        IDbCommand cmd = sqliteConnection.CreateCommand();
        cmd.CommandText = sql;
        addParameter(cmd, "@uid", componentLogic.uid);
        addParameter(cmd, "@valueToSet", componentLogic.valueToSet);
        IDataReader reader = cmd.ExecuteReader();
        while (reader.Read()) {
          c = new ComponentLogic();
          c.id = (long)reader["id"];
          c.uid = (string)reader["uid"];
          c.name = (string)reader["name"];
          c.parameterName = (string)reader["parameterName"];
          c.link = (string)reader["link"];
          c.valueToSet = (string)reader["value_to_set"];
          c.icon = (string)reader["icon"];
          // Only the first matching row is read, even if several share the same uid and value.
          break;
        }
        reader.Close();
      }
      catch (Exception ex) {
        base.EVEdebug("error executing query: " + sql + " " + ex.Message, this);
        return null;
      }
      return c;
    }

    /// <summary>
    /// Finds the shortcut whose generated link matches, which is how a visited short link maps back
    /// to its row.
    /// </summary>
    private ComponentLogic getComponentLogicFromLink(string link) {
      string sql = "SELECT id, uid, name, parameterName, link, value_to_set, icon FROM command_shortcuts WHERE link=@link";
      ComponentLogic c = null;
      try {
        IDbCommand cmd = sqliteConnection.CreateCommand();
        cmd.CommandText = sql;
        addParameter(cmd, "@link", link);
        IDataReader reader = cmd.ExecuteReader();
        while (reader.Read()) {
          c = new ComponentLogic();
          c.id = (long)reader["id"];
          c.uid = (string)reader["uid"];
          c.name = (string)reader["name"];
          c.parameterName = (string)reader["parameterName"];
          c.link = (string)reader["link"];
          c.valueToSet = (string)reader["value_to_set"];
          c.icon = (string)reader["icon"];
          break;
        }
        reader.Close();
      }
      catch (Exception ex) {
        base.EVEdebug("error executing query: " + sql + " " + ex.Message, this);
        return null;
      }
      return c;
    }

    /// <summary>
    /// Returns the raw saved config text, or the default when none exists, without going through
    /// pluginConfig.
    /// </summary>
    public override string getInfo() {

      return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
    }

    /// <summary>
    /// Title and command text are HTML-encoded, but icon is inserted verbatim, so callers pass
    /// ready-made link markup.
    /// </summary>
    private string getCommandHtmlPage(string title, string icon, string command) {
      StringBuilder html = new StringBuilder("<HTML><HEAD>");
      html.Append("<TITLE>" + WebUtility.HtmlEncode(title) + "</TITLE>");
      html.Append(icon);
      html.Append("</HEAD><BODY>");
      html.Append("<div id='container' style='background-color:#EEEEEE;width:600px;margin:0 auto;'>");
      html.Append("<H3>EVE COMMAND SHORTCUT PLUGIN</H3>");
      html.Append("<P>" + WebUtility.HtmlEncode(command) + "</P>");
      html.Append("<BR /><P>If it's the first time you see this page, bookmark it, then add it to the home screen of your smartphone or tablet. ");
      html.Append("The shortcut icon will now be on your home screen ready for easy access next time.</P>");
      html.Append("<div style='background-color:#EEEEEE;clear:both;text-align:center;'><a href='http://www.jalrovex.com/' target='_blank'>jalrovex.com</a></div></div>");
      html.Append("</BODY></HTML>");
      return html.ToString();
    }

    /// <summary>
    /// Parameters arrive URI-escaped as "command|component|id", for example "lnk|3fa2|" or
    /// "del||7". Three parts are read by position.
    /// </summary>
    public override string getData(string parameters) {

      string[] getParam = Uri.UnescapeDataString(parameters).Split('|');

      string command = getParam[0];
      string component = getParam[1];
      string id = getParam[2];

      // "lnk" activates a shortcut. The middle part is the generated link, and the page reports
      // success only if the stored uid still matches a live component.
      if (command.Trim().ToLower() == "lnk") {
        ComponentLogic compLogic = getComponentLogicFromLink(component);
        if (compLogic != null) {
          Component c = PlugIn.globalComponentList.searchUID(compLogic.uid);
          string iconHref = WebUtility.HtmlEncode(compLogic.icon);
          if (c != null) {
            // Sets the component to the stored value. A value of exactly "true" is shown as On,
            // and any other value as Off.
            c.updateValue(compLogic.valueToSet);
            base.EVEdebug(c.parameterName + " value updated to: " + compLogic.valueToSet.ToString(), this);
            // The icon filename is HTML-encoded and placed under a relative plugin path as both
            // favicon and touch icon, so a saved home-screen shortcut shows it.
            return getCommandHtmlPage(compLogic.name + " to " + (compLogic.valueToSet == "true" ? "On" : "Off")
                                        , "<LINK REL='SHORTCUT ICON' HREF='../plugins/commandshortcut/" + iconHref + "' /><link rel='apple-touch-icon' HREF='../plugins/commandshortcut/" + iconHref + "' />", compLogic.name + " has been set to " + (compLogic.valueToSet == "true" ? "On" : "Off"));
          } else
            return getCommandHtmlPage(compLogic.name + " to " + (compLogic.valueToSet == "true" ? "On" : "Off")
                                        , "<LINK REL='SHORTCUT ICON' HREF='../plugins/commandshortcut/" + iconHref + "' /><link rel='apple-touch-icon' HREF='../plugins/commandshortcut/" + iconHref + "' />", compLogic.name + " has NOT been set to " + (compLogic.valueToSet == "true" ? "On" : "Off") + ", cannot find the corrisponding component");
        }
        else
          return getCommandHtmlPage("EVE COMMAND SHORTCUT PLUGIN", "", "Cannot find link");
      }
      else {
        // "del" removes the row by id and answers with a small JSON status: ok, record not found,
        // or error.
        if (command.Trim().ToLower() == "del") {
          string sql = "DELETE FROM command_shortcuts WHERE id=@id";
          try {
            IDbCommand cmd = sqliteConnection.CreateCommand();
            cmd.CommandText = sql;
            addParameter(cmd, "@id", id);
            int numero = cmd.ExecuteNonQuery();
            if (numero > 0)
              return "{\"cmd\":\"ok\"}";
            else
              return "{\"cmd\":\"record not found\"}";
          }
          catch (Exception ex) {
            base.EVEdebug("error executing query: " + sql + " " + ex.Message, this);
            return "{\"cmd\":\"error\"}";
          }
        }
        else if (command.Trim().ToLower() == "ico") {
          // "ico" lists every file in the icons folder as JSON paths.
          StringBuilder icons = new StringBuilder("");
          string iconPath = Path.Combine(this.basePath, "plugins", "commandshortcut", "img", "icons");
          string[] files = Directory.GetFiles(iconPath);
          icons.Append("{\"icons\":[");
          bool first = true;
          foreach (string filePath in files) {
            if (first)
              first = false;
            else
              icons.Append(",");
            // Each path is cut to start at the img/icons segment, so
            // "/x/plugins/commandshortcut/img/icons/a.png" becomes "img/icons/a.png".
            icons.Append("{\"path\":\"" + filePath.Substring(filePath.IndexOf("img" + Path.DirectorySeparatorChar + "icons" + Path.DirectorySeparatorChar)) + "\"}");
          }
          icons.Append("]}");

          // Every directory separator in the whole JSON is then replaced with '*', which turns the
          // example into "img*icons*a.png".
          return icons.ToString().Replace(Path.DirectorySeparatorChar + "", "*");

        }
        else {
          // "all" selects every row and "single" selects one by id. For any other command the SQL
          // text stays empty.
          string sql = "";
          bool byId = false;
          if (command.Trim().ToLower() == "all") {
            sql = "SELECT id, uid, name, parameterName, link, value_to_set, icon FROM command_shortcuts";
          }
          if (command.Trim().ToLower() == "single") {
            sql = "SELECT id, uid, name, parameterName, link, value_to_set, icon FROM command_shortcuts WHERE id=@id";
            byId = true;
          }
          StringBuilder jsonParam = new StringBuilder("");
          try {
            IDbCommand cmd = sqliteConnection.CreateCommand();
            cmd.CommandText = sql;
            if (byId)
              addParameter(cmd, "@id", id);
            IDataReader reader = cmd.ExecuteReader();
            jsonParam.Append("{\"componentLogics\":[");
            bool first = true;
            while (reader.Read()) {
              if (first)
                first = false;
              else
                jsonParam.Append(",");

              // Values are appended as the reader returns them, with id unquoted and every other
              // field quoted.
              jsonParam.Append("{\"id\":" + reader["id"]
                          + ",\"uid\":\"" + reader["uid"]
                          + "\",\"name\":\"" + reader["name"]
                          + "\",\"parameterName\":\"" + reader["parameterName"]
                          + "\",\"link\":\"" + reader["link"]
                          + "\",\"valueToSet\":\"" + reader["value_to_set"]
                          + "\",\"icon\":\"" + reader["icon"]
                          + "\"}");
            }
            reader.Close();
            jsonParam.Append("]}");
          }
          catch (Exception ex) {
            base.EVEdebug("error executing query: " + sql + " " + ex.Message, this);
            // Any failure, including a null connection, yields an empty componentLogics list
            // instead of partial output.
            jsonParam = new StringBuilder("{\"componentLogics\":[]}");
          }
          return jsonParam.ToString();
        }
      }
    }

  }
}
