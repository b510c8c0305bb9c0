/*
 * Copies values between controls according to a JSON list of relations, converting each value to
 * suit the kind of the target control. Bridge_Base loads that list in start(), then each call to
 * updateComponentFromLogic matches the changed control against the relations and writes to the
 * linked control when the text of their values differs. The UniversalGatewayOnOff switch and the
 * config's pluginStatus are kept in step through updateInfo, which also saves the config. A shared
 * lastChange map of timestamps suppresses echoes, so a write from A to B is not bounced back from
 * B to A within 3 seconds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Logic.Components.EVE;
using GarvoTix;
using Newtonsoft.Json;

namespace Bridge_Plugin
{


  public class Bridge_Base : EVESuperBase
  {
    /// <summary>
    /// Parsing uses "." as the decimal separator whatever the machine culture, so "21.5" always
    /// reads as 21.5.
    /// </summary>
    private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo()
    {
      NumberDecimalSeparator = ".",
      NumberGroupSeparator = ","
    };

    /// <summary>
    /// Shape of the JSON config; the field names must match the JSON keys.
    /// </summary>
    private class PluginConfig
    {
      public string configFileVersion = null;
      public string error = null;
      public string description = null;
      public string pluginStatus = null;
      public List<Relation> relations = null;
    }
    /// <summary>
    /// A link between two controls. A way of "both" (any case) also makes the right control drive
    /// the left one; any other value, or none, is left-to-right only.
    /// </summary>
    public class Relation
    {
      public string leftUid = null;
      public string leftName = null;
      public string leftCategory = null;
      public string way = null;
      public string rightUid = null;
      public string rightName = null;
      public string rightCategory = null;
    }

    /// <summary>
    /// Null until start() or updateInfo deserializes a config; updateComponentFromLogic checks this
    /// before it propagates values.
    /// </summary>
    private Bridge_Base.PluginConfig pluginConfig = null;
    /// <summary>
    /// Keyed by control uid, holding the UTC time that control last acted as a source of
    /// propagation.
    /// </summary>
    private Dictionary<string, DateTime> lastChange = new Dictionary<string, DateTime>();
    public int parameterID = -1;
    public bool firstRequest = true;
    /// <summary>
    /// Passed to loadPluginConfig as the fallback config: disabled, with no relations.
    /// </summary>
    private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Bridge_Plugin\",\"pluginStatus\":\"disabled\",\"relations\":[]}";


    public override void setComponentInitVar()
    {
      base.setComponentInitVar();

      name = "Bridge_Base";
      company = "JALROVEX";
      originalUID = "Bridge_Base";

    }

    /// <summary>
    /// The config folder is created only after the load, so the first load relies on defaultConfig
    /// being passed in.
    /// </summary>
    public override int start()
    {
      basePath = PlugIn.exeFolder();
      configFileFolder = System.IO.Path.Combine(basePath, "plugins", "universalgateway", "config");
      pluginConfig = JsonConvert.DeserializeObject<Bridge_Base.PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
      if (!System.IO.Directory.Exists(configFileFolder)) System.IO.Directory.CreateDirectory(configFileFolder);
      return 0;
    }

    public override void EVEcomponentsReady(object s = null, EventArgs e = null)
    {
      EVEdebug("Bridge plugin Started", this);
      if (pluginConfig != null) EVEdebug("Configuration loaded", this);
      else EVEdebug("Configuration not found", this);
    }

    public override void addedComponentFromLogic(Component c) { }

    /// <summary>
    /// Any exception thrown outside the inner try ends the loop, so the remaining relations are not
    /// processed for this change.
    /// </summary>
    public override void updateComponentFromLogic(Component c)
    {
      try
      {
        // The switch state is written into the config, and then updateInfo persists it.
        if (c.uid == "UniversalGatewayOnOff")
        {
          if (c.value.ToString().ToLower() == "true") pluginConfig.pluginStatus = "enabled";
          if (c.value.ToString().ToLower() == "false") pluginConfig.pluginStatus = "disabled";
          updateInfo(JsonConvert.SerializeObject(pluginConfig));
        }

        // Relations run only when the status is "enabled" in any case; a null or other status
        // stops all propagation.
        if (c.value != null && pluginConfig != null && pluginConfig.pluginStatus != null && pluginConfig.pluginStatus.ToLower().Equals("enabled") && pluginConfig.relations != null)
        {
          foreach (Relation r in pluginConfig.relations)
          {
            if (r.leftUid == c.uid)
            {
              if (lastChange.ContainsKey(r.rightUid))
              {
                DateTime changedAt = lastChange[r.rightUid];
                // If the target itself changed under 3 seconds ago, this update is treated as an
                // echo and this relation is skipped.
                if ((DateTime.UtcNow - changedAt).TotalSeconds < 3) continue;
              }
              // Stamping the source lets the reverse branch skip the echo when the target later
              // reports the same change.
              lastChange[r.leftUid] = DateTime.UtcNow;
              Component c2 = PlugIn.globalComponentList.searchUID(r.rightUid);
              try
              {
                if (c2 != null && c2.value != null)
                {
                  // The comparison ignores case, so "True" and "true" count as equal and nothing
                  // is written.
                  if (c2.value.ToString().ToLower() != c.value.ToString().ToLower())
                  {
                    // An eveinfo source holds text that may carry units, so it is reduced to a
                    // number before each target kind is set.
                    if (c.name.ToLower() == "eveinfo")
                    {
                      string s = null;
                      float f = 0.0F;
                      switch (c2.name.ToLower())
                      {
                        case "eveinfo":
                          // Everything except digits, '.' and '-' is stripped, so "21.5 °C"
                          // becomes "21.5"; blank text gives "n.d.".
                          if ((c.value != null && c.value.ToString() != null) && c.value.ToString().Trim() != "")
                            c2.updateValue(Regex.Replace(c.value.ToString(), @"[^-.0-9]", "").Trim(), false);
                          else c2.updateValue("n.d.", false);
                          break;

                        // Any positive number turns the switch on: "0.2" gives "true", while "0"
                        // or "-1" give "false".
                        case "eveswitch":
                          s = Regex.Replace(c.value.ToString(), @"[^-.0-9]", "").Trim();
                          if (!float.TryParse(s, System.Globalization.NumberStyles.Float, DecimalSeparatorFormat, out f))
                          {
                            EVEdebug(c.parameterName + " number format error " + s, this);
                            break;
                          }
                          if (f > 0) c2.updateValue("true", false);
                          else c2.updateValue("false", false);
                          break;

                        case "eveshutter":
                          s = Regex.Replace(c.value.ToString(), @"[^-.0-9]", "").Trim();
                          if (!float.TryParse(s, System.Globalization.NumberStyles.Float, DecimalSeparatorFormat, out f))
                          {
                            EVEdebug(c.parameterName + " number format error " + s, this);
                            break;
                          }
                          // The value is clamped to the range 1 to 3: "5" gives 3, "0.5" gives 1,
                          // and "2.4" is written as 2.4.
                          if (f > 3) c2.updateValue(3, false);
                          else if (f < 1) c2.updateValue(1, false);
                          else c2.updateValue(f, false);
                          break;

                        case "evecolor":
                          // The minus sign is stripped here as well, so "-7" parses as 7.
                          s = Regex.Replace(c.value.ToString(), @"[^.0-9]", "").Trim();
                          if (!float.TryParse(s, System.Globalization.NumberStyles.Float, DecimalSeparatorFormat, out f))
                          {
                            EVEdebug(c.parameterName + " number format error " + s, this);
                          }
                          // On a parse failure the error is logged and f is 0, so 0 is written.
                          c2.updateValue(Convert.ToInt32(f));
                          break;

                        case "eveslider":
                        case "evetuner":
                        case "evethermo":
                          s = Regex.Replace(c.value.ToString(), @"[^-.0-9]", "").Trim();
                          if (!float.TryParse(s, System.Globalization.NumberStyles.Float, DecimalSeparatorFormat, out f))
                          {
                            EVEdebug(c.parameterName + " number format error " + s, this);
                          }
                          // The value is scaled by 1000 before rounding, so "1.5" gives 1500; a
                          // parse failure writes 0.
                          c2.updateValue(Convert.ToInt32(f * 1000), false);
                          break;

                        default:
                          s = Regex.Replace(c.value.ToString(), @"[^.0-9]", "").Trim();
                          if (!float.TryParse(s, System.Globalization.NumberStyles.Float, DecimalSeparatorFormat, out f))
                          {
                            EVEdebug(c.parameterName + " number format error " + s, this);
                          }
                          c2.updateValue(Convert.ToInt32(f), false);
                          break;
                      }
                      // Skips the generic copy and its debug line below, because the target was
                      // already set by the switch.
                      continue;
                    }
                    // A slider target is only moved when it differs by more than 40: with 500
                    // against 530 nothing is written, and with 500 against 560 it is updated.
                    // Values that are not integers throw, and the exception is logged by the catch
                    // below.
                    if (c2.name.ToLower() == "eveslider")
                    {
                      int v1 = Convert.ToInt32(c2.value.ToString());
                      int v2 = Convert.ToInt32(c.value.ToString());
                      if (v1 < v2 - 40 || v1 > v2 + 40)
                        c2.updateValue(c.value, this, 100, 0, null);
                      continue;
                    }
                    if (c2.name.ToLower() == "eveinfo")
                    {
                      if (c.value != null && c.value.ToString() != null && c.value.ToString().Trim() != "")
                        c2.updateValue(Regex.Replace(c.value.ToString(), @"[^-.0-9]", "").Trim(), false);
                      else c2.updateValue("n.d.");
                      continue;
                    }
                    // For any other pair of kinds the raw value is copied unchanged.
                    c2.updateValue(c.value, false);
                    EVEdebug("Left " + r.leftName + " > " + r.rightName + " executed", this);
                  }
                }
                else EVEdebug("Component " + r.rightName + " not found", this);
              }
              catch
              {
                // Also reached when the slider conversion or an updateValue call throws.
                EVEdebug("Component value not yet ready " + r.leftName, this);
              }
            }
            // This is checked independently of the forward branch, so the right control of a
            // two-way relation drives the left one with the same echo guard.
            if (r.way != null && r.way.ToLower() == "both" && r.rightUid == c.uid)
            {
              Component c2 = PlugIn.globalComponentList.searchUID(r.leftUid);
              if (c2 != null && c2.value != null)
              {
                // The guard runs only once the left control is found, unlike the forward branch,
                // which checks before its lookup.
                if (lastChange.ContainsKey(r.leftUid))
                {
                  DateTime changedAt = lastChange[r.leftUid];
                  if ((DateTime.UtcNow - changedAt).TotalSeconds < 3) continue;
                }
                lastChange[r.rightUid] = DateTime.UtcNow;
                if (c2.value.ToString().ToLower() != c.value.ToString().ToLower())
                {
                  // The conversion is symmetric with the forward path for slider and info targets,
                  // but there is no kind-specific conversion from an eveinfo source here.
                  if (c2.name.ToLower() == "eveslider")
                  {
                    int v1 = Convert.ToInt32(c2.value.ToString());
                    int v2 = Convert.ToInt32(c.value.ToString());
                    if (v1 < v2 - 40 || v1 > v2 + 40)
                      c2.updateValue(c.value, this, 100, 0, null);
                  }
                  else if (c2.name.ToLower() == "eveinfo")
                  {
                    if (c.value != null && c.value.ToString() != null && c.value.ToString().Trim() != "")
                      c2.updateValue(Regex.Replace(c.value.ToString(), @"[^-.0-9]", "").Trim(), false);
                    else c2.updateValue("n.d.", false);
                  }
                  else
                  {
                    c2.updateValue(c.value, false);
                    EVEdebug("Left " + r.leftName + " < " + r.rightName + " executed", this);
                  }
                }
              }
              else EVEdebug("Component " + r.leftName + " not found", this);
            }
          }
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        Console.WriteLine(e.StackTrace);
      }

    }

    /// <summary>
    /// Escaped quotes are unescaped first so that a JSON string nested inside another can be
    /// parsed.
    /// </summary>
    public override string updateInfo(string json)
    {
      json = json.Replace("\\\"", "\"");
      pluginConfig = JsonConvert.DeserializeObject<Bridge_Base.PluginConfig>(json);
      // Only the exact value "disabled" turns the switch off; any other status, including null,
      // turns it on here, although propagation needs "enabled".
      if (pluginConfig.pluginStatus == "disabled")
      {
        Component c = PlugIn.globalComponentList.searchUID("UniversalGatewayOnOff");
        if (c.value.ToString().ToLower() == "true")
        {
          // Each write to the switch happens only when its state differs, so a call coming from
          // updateComponentFromLogic does not rewrite the switch.
          c.updateValue("false", false);
        }
      }
      else
      {
        Component c = PlugIn.globalComponentList.searchUID("UniversalGatewayOnOff");
        if (c.value.ToString().ToLower() == "false")
        {
          c.updateValue("true", false);
        }
      }
      // The received text is saved as-is, not a re-serialization of the parsed object.
      PlugIn.savePluginConfig(configFileFolder, json);
      EVEdebug("New configuration saved", this);
      return "";
    }

    public override string getInfo()
    {
      // Returns the config text as stored on disk, with defaultConfig as the fallback, not the
      // in-memory object.
      return (PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
    }

  }
}
