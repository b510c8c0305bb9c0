/*
 * Builds one scene component object from a component type string and the JSON property dictionary
 * that describes it. Each branch of the big switch constructs the matching class against m_scene,
 * usually calls Init first, and then copies type-specific keys into its fields through the
 * syvelinJson helpers. Links to other components are followed by passing their ids to
 * parse_global_component, and several branches also register references through
 * scene_update_component_reference. Any exception thrown while building is caught and written to
 * the console, and the method then returns whatever was already in r, which is often null. A user
 * title is applied last, to whatever object was produced.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace syvelin.Eden {
    public partial class SceneGraph {
    
    /// <summary>
    /// Maps a type string such as "slider" or "huelight" onto a new component and fills it from
    /// jsonRefComponet. The return value is null when the chosen branch throws before it assigns r.
    /// Branches that resolve linked ids call parse_global_component recursively, so building one
    /// composite component can build several others first. The dictionary is indexed directly in
    /// many branches without a ContainsKey check, so a missing required key ends that branch
    /// through the outer catch.
    /// </summary>
    private Base parse_component(string type, Dictionary<string, object> jsonRefComponet){
      // r is assigned only at the end of most branches. A failure part-way through therefore
      // returns null rather than a half-filled object. The light branches are the exception,
      // because they set r right after Init.
      Base r = null;
      try {
        // Matching is on the exact string, so case matters ("remoteScenario" versus
        // "remotecontrol"). Any type string that is not listed falls through to the default
        // branch, which returns an Unknown component instead of null.
        switch(type){
            case "access_control_checkin":{
              // Construction always takes the shared m_scene. Init is called before any properties
              // are read, so every value assigned below is written after Init has run.
              CheckIn e = new CheckIn(m_scene);
              e.Init();
              if(jsonRefComponet.ContainsKey("gui/readers")){
                //List of AccessControlReader widget
                var readers = syvelinJson.GetArray(jsonRefComponet["gui/readers"]);
                // The reader list may arrive either as a real JSON array or as a string holding
                // array text. The string form is parsed here. An empty string leaves readers null,
                // and then the loop is skipped with no readers added.
                if(readers == null){
                  string s = syvelinJson.GetValueAsString(jsonRefComponet["gui/readers"]);
                  if(!string.IsNullOrEmpty(s)){
                    readers = syvelinJson.ParseAsArray(s);
                  }
                }
                if(readers != null){
                  int i=0;
                  // Each entry is expected to be a node carrying a "UId" key. The id is resolved
                  // to a component, and that component is appended to e.readers in array order.
                  while(i<readers.Count){
                    // The try wraps a single entry. An entry that lacks UId, or that fails to
                    // resolve, is logged and skipped, and the remaining entries are still
                    // processed.
                    try {
                      Dictionary<string, object> node = syvelinJson.GetNodeAt(readers, i);
                      string reader_UId = syvelinJson.GetValueAsString(node["UId"]);
                      // The as cast yields null when the resolved component is not an
                      // AccessControlReader. That null is still added, so the list keeps a slot
                      // for every entry that did not throw.
                      var reader = this.parse_global_component(reader_UId) as AccessControlReader;
                      e.readers.Add(reader);
                    } catch (Exception ex){
                      Console.WriteLine(ex.Message);
                    }
                    // ++i sits after the catch, so an entry that throws still moves the loop
                    // forward instead of being retried forever.
                    ++i;  
                  }
                }
              }
              // Zones follow the same array-or-string fallback and per-entry try as the readers
              // above, but they resolve to AccessControlZone.
              if(jsonRefComponet.ContainsKey("gui/zones")){
                //List of AccessControlZone widget
                var zones = syvelinJson.GetArray(jsonRefComponet["gui/zones"]);
                if(zones == null){
                  string s = syvelinJson.GetValueAsString(jsonRefComponet["gui/zones"]);
                  if(!string.IsNullOrEmpty(s)){
                    zones = syvelinJson.ParseAsArray(s);
                  }
                }
                if(zones != null){
                  int i=0;
                  while(i<zones.Count){
                    try {
                      Dictionary<string, object> node = syvelinJson.GetNodeAt(zones, i);
                      string zone_UId = syvelinJson.GetValueAsString(node["UId"]);
                      // As with readers, a component of another type is stored as a null slot in
                      // e.zones.
                      var zone = this.parse_global_component(zone_UId) as AccessControlZone;
                      e.zones.Add(zone);
                    } catch (Exception ex){
                      Console.WriteLine(ex.Message);
                    }
                    ++i;
                  }
                }
              }
              r=e;
            }
            break;
            case "access_control_zone":{
              AccessControlZone e = new AccessControlZone(m_scene);
              e.Init();
              // A zone lists its gates through the same pattern. The ids come from each entry's
              // "UId" and are cast to AccessControlGate.
              if(jsonRefComponet.ContainsKey("gui/gates")){
                //List of AccessControlGate widget
                var gates = syvelinJson.GetArray(jsonRefComponet["gui/gates"]);
                if(gates == null){
                  string s = syvelinJson.GetValueAsString(jsonRefComponet["gui/gates"]);
                  if(!string.IsNullOrEmpty(s)){
                    gates = syvelinJson.ParseAsArray(s);
                  }
                }
                if(gates != null){
                  int i=0;
                  while(i<gates.Count){
                    try {
                      Dictionary<string, object> node = syvelinJson.GetNodeAt(gates, i);
                      string gate_UId = syvelinJson.GetValueAsString(node["UId"]);
                      var gate = this.parse_global_component(gate_UId) as AccessControlGate;
                      e.gates.Add(gate);
                    } catch (Exception ex){
                      Console.WriteLine(ex.Message);
                    }
                    ++i;
                  }
                }
              }
              r=e;
            }
            break;
            case "access_control_gate":{
              AccessControlGate e = new AccessControlGate(m_scene);
              e.Init();
              // A gate lists its own readers exactly as a check-in does. Building a zone can
              // therefore trigger the resolution of its gates and, through them, their readers.
              if(jsonRefComponet.ContainsKey("gui/readers")){
                //List of AccessControlReader widget
                var readers = syvelinJson.GetArray(jsonRefComponet["gui/readers"]);
                if(readers == null){
                  string s = syvelinJson.GetValueAsString(jsonRefComponet["gui/readers"]);
                  if(!string.IsNullOrEmpty(s)){
                    readers = syvelinJson.ParseAsArray(s);
                  }
                }
                if(readers != null){
                  int i=0;
                  while(i<readers.Count){
                    try {
                      Dictionary<string, object> node = syvelinJson.GetNodeAt(readers, i);
                      string reader_UId = syvelinJson.GetValueAsString(node["UId"]);
                      var reader = this.parse_global_component(reader_UId) as AccessControlReader;
                      e.readers.Add(reader);
                    } catch (Exception ex){
                      Console.WriteLine(ex.Message);
                    }
                    ++i;
                  }
                }
              }
              r=e;
            }
            break;
            case "access_control_reader":{
              // A reader takes no extra keys. It is usually reached as a child of a gate or a
              // check-in.
              AccessControlReader e = new AccessControlReader(m_scene);
              e.Init();
              r=e;
            }
            break;
            case "group":{
              Group e = new Group(m_scene);
              e.Init();
              r=e;
            }
            break;
            case "switch": {
              Switch e = new Switch(m_scene);
              e.Init();
              // "reversed" is required. bool.Parse accepts "true" or "false" in any letter case,
              // but a missing key or any other text throws, and the outer catch then returns null
              // for the whole switch.
              e.reversed = bool.Parse(syvelinJson.GetValueAsString(jsonRefComponet["reversed"]));
              //Set switch mode behavior
              if (jsonRefComponet.ContainsKey("gui/mode")) {
                // Mode strings are compared exactly, without lower-casing, so "Toggle" matches no
                // case. An unmatched or absent mode leaves switchMode as it was after Init.
                switch (syvelinJson.GetValueAsString(jsonRefComponet["gui/mode"])) {
                    case "toggle":
                        e.switchMode = SceneGraph.ESwitchMode.Normal;
                        break;
                    case "on":
                        e.switchMode = SceneGraph.ESwitchMode.SendOnlyOn;
                        break;
                    case "off":
                        e.switchMode = SceneGraph.ESwitchMode.SendOnlyOff;
                        break;
                }
              }
              r=e;
            } break;
            case "goto": {
              GoTo e = new GoTo(m_scene);
              e.Init();
              int X = -1;
              // Both ids are read without a ContainsKey check, so a goto definition must carry
              // gui/menu_item_id and gui/tab_item_id, or the outer catch drops it.
              int.TryParse(syvelinJson.GetValueAsString(jsonRefComponet["gui/menu_item_id"]), out X);
              int Y = -1;
              int.TryParse(syvelinJson.GetValueAsString(jsonRefComponet["gui/tab_item_id"]), out Y);
              e.x = X;
              e.y = Y;
              r=e;
            } break;
            case "lock": {
              Lock e = new Lock(m_scene);
              e.Init();
              // Both "reversed" and "password" are required keys. Either one missing makes the
              // lock branch throw, and the method returns null.
              e.reversed = bool.Parse(syvelinJson.GetValueAsString(jsonRefComponet["reversed"]));
              e.password = syvelinJson.GetValueAsString(jsonRefComponet["password"]);
              //Lock has an optional password request
              if (jsonRefComponet.ContainsKey("gui/passwordrequest")){
                // The raw value is lower-cased, so "Always" and "ALWAYS" both map to Always. Any
                // other text selects Unknown. When the key is absent, passwordRequest keeps its
                // value from after Init.
                switch (jsonRefComponet["gui/passwordrequest"].ToString().ToLower()){
                  case "always":
                    e.passwordRequest = ELockPasswordRequest.Always;
                    break;
                  case "activation":
                    e.passwordRequest = ELockPasswordRequest.Activation;
                    break;
                  case "deactivation":
                    e.passwordRequest = ELockPasswordRequest.Deactivation;
                    break;
                  default:
                    e.passwordRequest = ELockPasswordRequest.Unknown;
                    break;
                }
              }
              //Lock with dynamic password
              if (jsonRefComponet.ContainsKey("gui/textentry")){
                // A text entry link is followed only when the value is non-empty and is not "none"
                // in any letter case. The resolved component must be a TextEntry, or
                // dynamicPassword ends up null.
                if(!string.IsNullOrEmpty(jsonRefComponet["gui/textentry"].ToString())
                  && jsonRefComponet["gui/textentry"].ToString().ToLower()!="none"
                ){
                  e.dynamicPassword = parse_global_component_wihtout_duplicates(jsonRefComponet["gui/textentry"].ToString()) as TextEntry;
                }
              }
              r=e;
            } break;
            case "pulse": {
              Pulse e = new Pulse(m_scene);
              e.Init();
              // "reversed" is required here too, with the same bool.Parse rules as the switch
              // branch.
              e.reversed = bool.Parse(syvelinJson.GetValueAsString(jsonRefComponet["reversed"]));
              r=e;
            } break;
            case "shutter": {
              Shutter e = new Shutter(m_scene);
              e.Init();
              r=e;
            } break;
            case "slider": {
              Slider e = new Slider(m_scene);
              e.Init();
              // nolabel is optional, but when it is present it must parse as a boolean, or the
              // whole slider is dropped.
              if (jsonRefComponet.ContainsKey("nolabel")) {
                //Hide label flag (optional)
                e.noLabel = bool.Parse(syvelinJson.GetValueAsString(jsonRefComponet["nolabel"]));
              }

              //Fetch min, max and others if present
              if(jsonRefComponet.ContainsKey("min")){
                // min, max and step are parsed with the invariant culture, so "0.5" reads the same
                // on a machine whose locale uses a comma as the decimal separator. A malformed
                // number throws and drops the slider.
                e.min=float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["min"]),System.Globalization.CultureInfo.InvariantCulture);
              }
              if(jsonRefComponet.ContainsKey("max")){
                e.max=float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["max"]),System.Globalization.CultureInfo.InvariantCulture);
              }
              if(jsonRefComponet.ContainsKey("step")){
                e.step = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["step"]),System.Globalization.CultureInfo.InvariantCulture);
              }
              if(jsonRefComponet.ContainsKey("suffix")){
                e.suffix = syvelinJson.GetValueAsString(jsonRefComponet["suffix"]);
              }
              if(jsonRefComponet.ContainsKey("digits")){
                // digits uses int.Parse, so "2" parses but "2.0" throws.
                e.digits = int.Parse(syvelinJson.GetValueAsString(jsonRefComponet["digits"]));
              }
              if(jsonRefComponet.ContainsKey("values")){
                // Each entry's "to" percentage becomes a pair of bounds starting where the
                // previous pair ended. For example, [{to:50},{to:100}] adds 0, 0.5, then 0.5, 1.0,
                // so ranges always has two floats per entry and begins at 0.
                List<object> values = syvelinJson.GetArray(jsonRefComponet["values"]);
                float value2 = 0;
                for(int i=0;i<values.Count;i+=1){
                  Dictionary<string, object> dic = syvelinJson.GetNodeAt(values, i);
                  e.ranges.Add(value2);
                  // The division by 100 turns the percent value into a fraction. Here "25" gives
                  // 0.25.
                  value2=float.Parse(syvelinJson.GetValueAsString(dic["to"]),System.Globalization.CultureInfo.InvariantCulture) / 100.0f;
                  e.ranges.Add(value2);
                }
              }
              r=e;
            } break;
            case "combo":
            {
              Combo e = new Combo(m_scene);
              e.Init();
              // "read-only" is required. It is compared to "true" without regard to case, so
              // "True" sets onlyView, and any other text, including "yes", clears it.
              string readonlyFlag = syvelinJson.GetValueAsString(jsonRefComponet["read-only"]);
              if (readonlyFlag.ToLower() == bool.TrueString.ToLower()) {
                e.onlyView = true;
              } else {
                e.onlyView = false;
              }
              // "values" must be present. A description is added only for nodes that carry one, so
              // when some nodes lack it, descriptions is shorter than values and its indexes no
              // longer line up with the value positions.
              List<object> values = syvelinJson.GetArray(jsonRefComponet["values"]);
              for (int i = 0; i < values.Count; i+=1)
              {
                Dictionary<string, object> node = syvelinJson.GetNodeAt(values, i);
                if (node.ContainsKey("description")) {
                  e.descriptions.Add(syvelinJson.GetValueAsString(node["description"]));
                }
              }

              r=e;
            }
            break;
            case "label": {
              Label l = new Label(m_scene);
              l.Init();
              r=l;
            } break;
            case "mediacontroller": {
              MediaController e = new MediaController(m_scene);
              e.Init();
              // udnDefaultDevice is set only when the key exists. Otherwise it keeps its value
              // from after Init.
              if (jsonRefComponet.ContainsKey("gui/udndevice")) {
                e.udnDefaultDevice = syvelinJson.GetValueAsString(jsonRefComponet["gui/udndevice"]);
              }
              r=e;
            } break;
            case "form": {
              Form e = new Form(m_scene);
              e.Init();
              // The three button titles and the title are all optional and are copied as plain
              // strings.
              if (jsonRefComponet.ContainsKey("gui/button1title")) {
                e.button1Title = syvelinJson.GetValueAsString(jsonRefComponet["gui/button1title"]);
              }
              if (jsonRefComponet.ContainsKey("gui/button2title")) {
                e.button2Title = syvelinJson.GetValueAsString(jsonRefComponet["gui/button2title"]);
              }
              if (jsonRefComponet.ContainsKey("gui/button3title")) {
                e.button3Title = syvelinJson.GetValueAsString(jsonRefComponet["gui/button3title"]);
              }
              if (jsonRefComponet.ContainsKey("gui/title")) {
                e.title = syvelinJson.GetValueAsString(jsonRefComponet["gui/title"]);
              }
              // Linked components accept the same array-or-string forms as the access-control
              // lists.
              if (jsonRefComponet.ContainsKey("gui/linkedComponents")) {
                var linkedComponents = syvelinJson.GetArray(jsonRefComponet["gui/linkedComponents"]);
                if (linkedComponents == null) {
                  string s = syvelinJson.GetValueAsString(jsonRefComponet["gui/linkedComponents"]);
                  if (!string.IsNullOrEmpty(s)) {
                    linkedComponents = syvelinJson.ParseAsArray(s);
                  }
                }

                if (linkedComponents != null) {
                  for (int i = 0; i < linkedComponents.Count; ++i) {
                    // Each linked id is resolved on its own inside a try. A failing entry is
                    // logged and skipped, and any component type is accepted, including a null
                    // result.
                    try {
                      Dictionary<string, object> node = syvelinJson.GetNodeAt(linkedComponents, i);
                      string component_UId = syvelinJson.GetValueAsString(node["UId"]);
                      Base component = this.parse_global_component(component_UId);
                      e.components.Add(component);

                    } catch (Exception ex) {
                      Console.WriteLine(ex.Message);
                    }
                  }
                }
              }
              r=e;
            } break;
            case "timereditor": {
              TimerEditor e = new TimerEditor(m_scene);
              e.Init();
              if (jsonRefComponet.ContainsKey("gui/component")){
                // The component to edit is resolved from a single id string, with no "none" check.
                e.componentToEdit = parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/component"]));
              }
              r=e;
            } break;
            case "powermeter": {
              PowerMeter e = new PowerMeter(m_scene);
              e.Init();
              if (jsonRefComponet.ContainsKey("gui/activepower")){
                // Active power and energy are kept as base components of any type. The two chart
                // links are cast to Chart and become null on a type mismatch.
                e.activePower = parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/activepower"]));
              }
              if (jsonRefComponet.ContainsKey("gui/activeenergy")){
                e.activeEnergy = parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/activeenergy"]));
              }
              if (jsonRefComponet.ContainsKey("gui/powerchart")){
                e.powerChart = parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/powerchart"])) as Chart;
              }
              if (jsonRefComponet.ContainsKey("gui/energychart")){
                e.energyChart = parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/energychart"])) as Chart;
              }
              if (jsonRefComponet.ContainsKey("gui/maxpower")) {
                float maxPower = 0;
                // An empty or unparsable maxpower leaves 0. float.TryParse is called without a
                // culture here, so the current culture decides the decimal separator.
                if (!string.IsNullOrEmpty(jsonRefComponet["gui/maxpower"].ToString())) {
                  float.TryParse(jsonRefComponet["gui/maxpower"].ToString(), out maxPower);
                }
                e.maxPower = maxPower;
              }
              r=e;
            } break;
            case "info": {
              Info i = null;
              //HTML bug fix
              Label l = null;
              // "gateway" is required. When it equals "eve-gui", ignoring case under the current
              // culture, a Label is built in place of an Info, and the text formats below attach
              // to that Label.
              if (syvelinJson.GetValueAsString(jsonRefComponet["gateway"]).Equals("eve-gui", StringComparison.CurrentCultureIgnoreCase)) {
                l = new Label(m_scene);
                l.Init();
              } else {
                i = new Info(m_scene);
                i.Init();
              }
              // textFormat must be a node with a "format" array. If either the node or the array
              // is missing, no formats are added and the component is still returned.
              if (jsonRefComponet.ContainsKey("textFormat")) {
                List<object> format = null;
                Dictionary<string, object> nodeFormat = syvelinJson.GetNode(jsonRefComponet["textFormat"]);
                if (nodeFormat != null) {
                  if (nodeFormat.ContainsKey("format")) {
                    format = syvelinJson.GetArray(nodeFormat["format"]);
                  }
                  if (format != null) {
                    for (int j = 0; j < format.Count; j += 1) {
                      Dictionary<string, object> nodeTextFormat = syvelinJson.GetNodeAt(format, j);
                      TextFormat textFormat = new TextFormat();
                      // Each format entry needs decimals, digits, div and suffix. decimals and
                      // digits are bytes, so "300" throws an OverflowException, and the outer
                      // catch drops the whole component.
                      textFormat.decimals = byte.Parse(syvelinJson.GetValueAsString(nodeTextFormat["decimals"]));
                      textFormat.digits = byte.Parse(syvelinJson.GetValueAsString(nodeTextFormat["digits"]));
                      // div is parsed with the invariant culture, so a "." decimal separator
                      // reads the same on any locale.
                      textFormat.divisor = double.Parse(syvelinJson.GetValueAsString(nodeTextFormat["div"]), System.Globalization.CultureInfo.InvariantCulture);
                      textFormat.suffix = syvelinJson.GetValueAsString(nodeTextFormat["suffix"]);
                      // Exactly one of l and i was created above. The format is appended to that
                      // one, in array order.
                      if (l != null) {
                        l.TextFormat.Add(textFormat);
                      } else if (i != null) {
                        i.TextFormat.Add(textFormat);
                      }
                    }
                  }
                }
              }
              //HTML bug fix
              if(l != null){
                // Returning the Label or the Info from this single point keeps the rest of the
                // scene unaware of which class was chosen.
                r = l;
              } else if (i != null){
                r = i;
              }
            } break;
            case "info-color": {
                // Both color keys are required. Each one is read as hex pairs, either RRGGBB or
                // RRGGBBAA.
                InfoColor d = new InfoColor(m_scene);
                d.Init();

                // Removing "#" lets "#FF8000" and "FF8000" parse the same way.
                string rawColor0 = syvelinJson.GetValueAsString(jsonRefComponet["color-0"]).Replace("#", "");
                string rawColor1 = syvelinJson.GetValueAsString(jsonRefComponet["color-1"]).Replace("#", "");

                // Channels are taken two hex digits at a time with base 16. For "FF8000" that
                // gives r=255, g=128, b=0.
                d.color0.r = System.Convert.ToByte(rawColor0.Substring(0, 2), 16);
                d.color0.g = System.Convert.ToByte(rawColor0.Substring(2, 2), 16);
                d.color0.b = System.Convert.ToByte(rawColor0.Substring(4, 2), 16);
                // Alpha is read only when at least eight digits remain, so "11223344" gives
                // a=0x44=68, while a six-digit color is fully opaque at 255. Fewer than six digits
                // makes Substring throw, and the outer catch drops the component.
                if (rawColor0.Length >= 8) {
                    d.color0.a = System.Convert.ToByte(rawColor0.Substring(6, 2), 16);
                } else {
                    d.color0.a = 255;
                }

                // color1 follows the same parsing steps as color0.
                d.color1.r = System.Convert.ToByte(rawColor1.Substring(0, 2), 16);
                d.color1.g = System.Convert.ToByte(rawColor1.Substring(2, 2), 16);
                d.color1.b = System.Convert.ToByte(rawColor1.Substring(4, 2), 16);
                if (rawColor1.Length >= 8) {
                    d.color1.a = System.Convert.ToByte(rawColor1.Substring(6, 2), 16);
                } else {
                    d.color1.a = 255;
                }
                r = d;
                
            } break;
            case "info-text": {
                // The info-text branch repeats the two-color parsing of info-color, with the same
                // hex and alpha rules.
                InfoText d = new InfoText(m_scene);
                d.Init();

                string rawColor0 = syvelinJson.GetValueAsString(jsonRefComponet["color-0"]).Replace("#", "");
                string rawColor1 = syvelinJson.GetValueAsString(jsonRefComponet["color-1"]).Replace("#", "");

                d.color0.r = System.Convert.ToByte(rawColor0.Substring(0, 2), 16);
                d.color0.g = System.Convert.ToByte(rawColor0.Substring(2, 2), 16);
                d.color0.b = System.Convert.ToByte(rawColor0.Substring(4, 2), 16);
                if (rawColor0.Length >= 8) {
                    d.color0.a = System.Convert.ToByte(rawColor0.Substring(6, 2), 16);
                } else {
                    d.color0.a = 255;
                }

                d.color1.r = System.Convert.ToByte(rawColor1.Substring(0, 2), 16);
                d.color1.g = System.Convert.ToByte(rawColor1.Substring(2, 2), 16);
                d.color1.b = System.Convert.ToByte(rawColor1.Substring(4, 2), 16);
                if (rawColor1.Length >= 8) {
                    d.color1.a = System.Convert.ToByte(rawColor1.Substring(6, 2), 16);
                } else {
                    d.color1.a = 255;
                }

                // Both text keys are required and are stored alongside the two colors.
                d.text0 = syvelinJson.GetValueAsString(jsonRefComponet["text-0"]);
                d.text1 = syvelinJson.GetValueAsString(jsonRefComponet["text-1"]);
                r = d;
                
            } break;
            case "tuner": {
              Tuner t = new Tuner(m_scene);
              t.Init();
              if (jsonRefComponet.ContainsKey("nolabel")) {
                //Hide label flag (optional)
                bool nolabel = false;
                // TryParse leaves nolabel false when the text is not a boolean, so a bad value
                // here does not drop the tuner.
                bool.TryParse(syvelinJson.GetValueAsString(jsonRefComponet["nolabel"]), out nolabel);
                t.noLabel = nolabel;
              }
              if (jsonRefComponet.ContainsKey("min")) {
                // Unlike the slider branch, each number has its own try. A malformed min, for
                // example "abc", becomes 0 and the tuner is still built.
                try {
                  t.min = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["min"]),System.Globalization.CultureInfo.InvariantCulture);
                } catch {
                  t.min = 0.0f;
                }
              }
              if (jsonRefComponet.ContainsKey("max")) {
                try {
                  t.max = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["max"]),System.Globalization.CultureInfo.InvariantCulture);
                } catch {
                  t.max = 0.0f;
                }
              }
              if (jsonRefComponet.ContainsKey("step")) {
                try {
                  t.step = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["step"]),System.Globalization.CultureInfo.InvariantCulture);
                } catch {
                  // Because of this fallback, a malformed step ends up as 0 rather than throwing.
                  t.step = 0;
                }
              }
              if (jsonRefComponet.ContainsKey("suffix")) {
                t.suffix = syvelinJson.GetValueAsString(jsonRefComponet["suffix"]);
              }
              if (jsonRefComponet.ContainsKey("digits")) {
                try {
                  t.digits = int.Parse(syvelinJson.GetValueAsString(jsonRefComponet["digits"]));
                } catch {
                  t.digits = 0;
                }
              }
              // The text format list is read exactly as for Info. Errors in it are not caught
              // locally, so a bad format entry drops the tuner.
              if (jsonRefComponet.ContainsKey("textFormat")) {
                List<object> format = null;
                Dictionary<string, object> nodeFormat = syvelinJson.GetNode(jsonRefComponet["textFormat"]);
                if (nodeFormat != null) {
                  if (nodeFormat.ContainsKey("format")) {
                    format = syvelinJson.GetArray(nodeFormat["format"]);
                  }
                  if (format != null) {
                    for (int j = 0; j < format.Count; j += 1) {
                      Dictionary<string, object> nodeTextFormat = syvelinJson.GetNodeAt(format, j);
                      TextFormat textFormat = new TextFormat();
                      textFormat.decimals = byte.Parse(syvelinJson.GetValueAsString(nodeTextFormat["decimals"]));
                      textFormat.digits = byte.Parse(syvelinJson.GetValueAsString(nodeTextFormat["digits"]));
                      textFormat.divisor = double.Parse(syvelinJson.GetValueAsString(nodeTextFormat["div"]), System.Globalization.CultureInfo.InvariantCulture);
                      textFormat.suffix = syvelinJson.GetValueAsString(nodeTextFormat["suffix"]);
                      t.TextFormat.Add(textFormat);
                    }
                  }
                }
              }
              r=t;
            } break;
            case "thermostat": {
              Thermostat t = new Thermostat(m_scene);
              t.Init();
              // These defaults apply whenever the matching key is absent. A definition carrying
              // only "max":"30" yields a range of 5 to 30 in steps of 0.5.
              t.min = 5;
              t.max = 40;
              t.step = 0.5f;

              if (jsonRefComponet.ContainsKey("min")) {
                t.min = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["min"]),System.Globalization.CultureInfo.InvariantCulture);
              }
              if (jsonRefComponet.ContainsKey("max")) {
                t.max = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["max"]),System.Globalization.CultureInfo.InvariantCulture);
              }
              if (jsonRefComponet.ContainsKey("step")) {
                t.step = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["step"]),System.Globalization.CultureInfo.InvariantCulture);
              }
              // Thermostats take the same optional text format list as Info and Tuner, appended in
              // array order.
              if (jsonRefComponet.ContainsKey("textFormat")) {
                List<object> format = null;
                Dictionary<string, object> nodeFormat = syvelinJson.GetNode(jsonRefComponet["textFormat"]);
                if (nodeFormat != null) {
                  if (nodeFormat.ContainsKey("format")) {
                    format = syvelinJson.GetArray(nodeFormat["format"]);
                  }
                  if (format != null) {
                    for (int j = 0; j < format.Count; j += 1) {
                      Dictionary<string, object> nodeTextFormat = syvelinJson.GetNodeAt(format, j);
                      TextFormat textFormat = new TextFormat();
                      textFormat.decimals = byte.Parse(syvelinJson.GetValueAsString(nodeTextFormat["decimals"]));
                      textFormat.digits = byte.Parse(syvelinJson.GetValueAsString(nodeTextFormat["digits"]));
                      textFormat.divisor = double.Parse(syvelinJson.GetValueAsString(nodeTextFormat["div"]), System.Globalization.CultureInfo.InvariantCulture);
                      textFormat.suffix = syvelinJson.GetValueAsString(nodeTextFormat["suffix"]);
                      t.TextFormat.Add(textFormat);
                    }
                  }
                }
              }
              r=t;
            } break;
            case "timed-thermostat": {
              TimedThermostat t = new TimedThermostat(m_scene);
              t.Init();
              // The timed thermostat uses the same 5, 40 and 0.5 defaults and the same
              // invariant-culture overrides, but has no text format list.
              t.min = 5;
              t.max = 40;
              t.step = 0.5f;

              if (jsonRefComponet.ContainsKey("min")) {
                t.min = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["min"]),System.Globalization.CultureInfo.InvariantCulture);
              }
              if (jsonRefComponet.ContainsKey("max")) {
                t.max = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["max"]),System.Globalization.CultureInfo.InvariantCulture);
              }
              if (jsonRefComponet.ContainsKey("step")) {
                t.step = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["step"]),System.Globalization.CultureInfo.InvariantCulture);
              }
              r=t;
            } break;
            case "irrigation": {
              Irrigation e = null;
              e = new Irrigation(m_scene);
              e.Init();
              // Linked ids use the same array-or-string fallback. Note the all-lowercase key
              // spelling used by this branch.
              if (jsonRefComponet.ContainsKey("gui/linkedcomponents")) {
                List<object> linkedcomponents = syvelinJson.GetArray(jsonRefComponet["gui/linkedcomponents"]);
                if (linkedcomponents == null) {
                  string s = syvelinJson.GetValueAsString(jsonRefComponet["gui/linkedcomponents"]);
                  if (!string.IsNullOrEmpty(s)) {
                    linkedcomponents = syvelinJson.ParseAsArray(s);
                  }
                }
                if (linkedcomponents != null) {
                  // There is no per-entry try here, so one bad entry ends the whole irrigation
                  // branch through the outer catch.
                  for (int i = 0; i < linkedcomponents.Count; ++i) {
                    Dictionary<string, object> node = syvelinJson.GetNodeAt(linkedcomponents, i);
                    string childId = syvelinJson.GetValueAsString(node["UId"]);
                    Switch zone = this.parse_global_component(childId) as Switch;
                    // Only Switch components are kept as zones. Other types and null results are
                    // silently left out, so zonesList can be shorter than the id list.
                    if (zone != null)
                        e.zonesList.Add(zone);
                  }
                }
              }
              if (jsonRefComponet.ContainsKey("gui/timing")) {
                // "seconds" in any case selects Seconds, and every other value, including an empty
                // one, selects Minutes. When the key is absent, timingType keeps its value from
                // after Init.
                switch (jsonRefComponet["gui/timing"].ToString().ToLower()) {
                    case "seconds":
                        e.timingType = EIrrigationTimingType.Seconds;
                        break;
                    default:
                        e.timingType = EIrrigationTimingType.Minutes;
                        break;
                }
              }
              r = e;
            } break;
            case "datepicker": {
              DatePicker c = new DatePicker(m_scene);
              c.Init();
              r=c;
            } break;
            case "ipcamera": {
              IPCamera i = new IPCamera(m_scene);
              i.Init();
              // Only the text "udp", in any case, changes the transport. Any other connection
              // value leaves useTCP as it was after Init.
              if (jsonRefComponet.ContainsKey("connection")) {
                //UDP or TCP
                if(!string.IsNullOrEmpty(jsonRefComponet["connection"].ToString())
                  &&jsonRefComponet["connection"].ToString().ToLower()=="udp"
                ) {
                  i.useTCP = false;
                }
                // buffer is read only inside the connection block. An empty buffer value keeps the
                // 500 default.
                if (jsonRefComponet.ContainsKey("buffer")){
                  int buffer = 500;
                  if(!string.IsNullOrEmpty(jsonRefComponet["buffer"].ToString())){
                    int.TryParse(jsonRefComponet["buffer"].ToString(), out buffer);
                  }
                  i.buffer = buffer;
                }
              }
              r=i;
            }
            break;
            case "ipcameraimage": {
              IPCameraImage i = new IPCameraImage(m_scene);
              i.Init();
              if (jsonRefComponet.ContainsKey("gui/imagepath")) {
                // The image path is copied as-is with ToString, not through GetValueAsString.
                i.url = jsonRefComponet["gui/imagepath"].ToString();
              }
              r=i;
            }
            break;
            case "web": {
              Web w = new Web(m_scene);
              w.Init();
              r=w;
            } break;
            case "dynamicwebpage": {
              DynamicWebPage w = new DynamicWebPage(m_scene);
              w.Init();
              // URLs are appended in link1, link2, link3 order, and only for keys that exist, so
              // urls can hold anywhere from zero to three entries.
              if (jsonRefComponet.ContainsKey("gui/link1")) {
                w.urls.Add(jsonRefComponet["gui/link1"].ToString());
              }
              if (jsonRefComponet.ContainsKey("gui/link2")) {
                w.urls.Add(jsonRefComponet["gui/link2"].ToString());
              }
              if (jsonRefComponet.ContainsKey("gui/link3")) {
                w.urls.Add(jsonRefComponet["gui/link3"].ToString());
              }
              if (jsonRefComponet.ContainsKey("gui/forcereload")) {
                bool rl = false;
                // A value that is not a boolean turns forced reload off rather than failing.
                if (bool.TryParse(jsonRefComponet["gui/forcereload"].ToString(), out rl)) {
                  w.forceReload = rl;
                } else {
                  w.forceReload = false;
                }
              }
              if (jsonRefComponet.ContainsKey("gui/reloadtime")) {
                int rl = -1;
                // An unparsable reload time falls back to 5. An absent key leaves reloadTime as it
                // was after Init.
                if (int.TryParse(jsonRefComponet["gui/reloadtime"].ToString(), out rl)) {
                  w.reloadTime = rl;
                } else {
                  w.reloadTime = 5;
                }
              }
              r=w;
            } break;
            case "rgb-light": {
              RGBLight c = new RGBLight(m_scene);
              c.Init();
              // r is set before the optional links are read. If a later step throws, the outer
              // catch still returns this light.
              r=c;
              const uint FALSE_COMP_REF = 0;
              string refVirtualPowerID;
              uint refVirtualPowerValue;

              //Virtual power modification
              if (jsonRefComponet.ContainsKey("gui/switch")) {
                refVirtualPowerID = syvelinJson.GetValueAsString(jsonRefComponet["gui/switch"]);
                refVirtualPowerValue = FALSE_COMP_REF;
                // The switch id must parse as an unsigned integer. Values such as "none", "" or
                // "-1" skip the virtual power setup entirely.
                if (uint.TryParse(refVirtualPowerID, out refVirtualPowerValue)) {
                  // No existing component is looked up here. A fresh Switch is created, given the
                  // id as its reference, and registered under that reference, so later lookups by
                  // that id can reach it.
                  Switch virtualSwitch = new Switch(m_scene);
                  virtualSwitch.Init();
                  virtualSwitch.reference = refVirtualPowerID;
                  c.virtualPower = virtualSwitch;
                  scene_update_component_reference(c.virtualPower.reference, c.virtualPower);
                }
              }
            } break;
            case "huelight": {
              HUELight c = new HUELight(m_scene);
              c.Init();
              // As with rgb-light, r is assigned early, so a failure in a later link still returns
              // the HUE light.
              r=c;
              const uint FALSE_COMP_REF = 0;
              string refVirtualPowerID;
              uint refVirtualPowerValue;
              string refIntensityID;
              uint refIntensityValue;

              //Virtual power modification
              if (jsonRefComponet.ContainsKey("gui/switch")) {
                refVirtualPowerID = syvelinJson.GetValueAsString(jsonRefComponet["gui/switch"]);
                refVirtualPowerValue = FALSE_COMP_REF;
                // Unlike rgb-light, the switch id is resolved through parse_global_component and
                // cast to Switch, and that component is then registered under its own reference.
                if (uint.TryParse(refVirtualPowerID, out refVirtualPowerValue)) {
                  c.virtualPower = parse_global_component(refVirtualPowerID) as Switch;
                  scene_update_component_reference(c.virtualPower.reference, c.virtualPower);
                }
              }


              //Slider intensity modification
              if (jsonRefComponet.ContainsKey("gui/intensity")) {
                refIntensityID = syvelinJson.GetValueAsString(jsonRefComponet["gui/intensity"]);
                refIntensityValue = FALSE_COMP_REF;
                // The intensity id must also be numeric. It resolves to a Slider, which is
                // registered under its reference.
                if (uint.TryParse(refIntensityID, out refIntensityValue)) {
                  c.intensity = parse_global_component(refIntensityID) as Slider;
                  scene_update_component_reference(c.intensity.reference, c.intensity);
                }
              }

              //RGB light color modification
              if (jsonRefComponet.ContainsKey("gui/rgb")) {
                string refColorID = syvelinJson.GetValueAsString(jsonRefComponet["gui/rgb"]);
                uint refColorValue = FALSE_COMP_REF;
                // The color id resolves to an RGBLight and is registered under its reference in
                // the same way.
                if (uint.TryParse(refColorID, out refColorValue)) {
                  c.color = parse_global_component(refColorID) as RGBLight;
                  scene_update_component_reference(c.color.reference, c.color);
                }
              }

              // Light Type
              if (jsonRefComponet.ContainsKey("gui/lighttype")) {
                string lightType = syvelinJson.GetValueAsString(jsonRefComponet["gui/lighttype"]);
                // The light type is compared after lower-casing, so "RGB" and "White" match. Any
                // other text gives Unknown.
                switch(lightType.ToLower()){
                  case "rgb": {
                    c.lightType = HUELightType.RGB;
                  } break;
                  case "white": {
                    c.lightType = HUELightType.White;
                  } break;
                  default: {
                    c.lightType = HUELightType.Unknown;
                  } break;
                }
              }
            } break;
            case "huegroup": {
              // A HUE group reads the same three numeric links as a single HUE light, with the
              // same early assignment of r, but takes no light type.
              HUEGroup c = new HUEGroup(m_scene);
              c.Init();
              r=c;
              const uint FALSE_COMP_REF = 0;
              string refVirtualPowerID;
              uint refVirtualPowerValue;
              string refIntensityID;
              uint refIntensityValue;

              //Virtual power modification
              if (jsonRefComponet.ContainsKey("gui/switch")) {
                refVirtualPowerID = syvelinJson.GetValueAsString(jsonRefComponet["gui/switch"]);
                refVirtualPowerValue = FALSE_COMP_REF;
                if (uint.TryParse(refVirtualPowerID, out refVirtualPowerValue)) {
                  c.virtualPower = parse_global_component(refVirtualPowerID) as Switch;
                  scene_update_component_reference(c.virtualPower.reference, c.virtualPower);
                }
              }


              //Slider intensity modification
              if (jsonRefComponet.ContainsKey("gui/intensity")) {
                refIntensityID = syvelinJson.GetValueAsString(jsonRefComponet["gui/intensity"]);
                refIntensityValue = FALSE_COMP_REF;
                if (uint.TryParse(refIntensityID, out refIntensityValue)) {
                  c.intensity = parse_global_component(refIntensityID) as Slider;
                  scene_update_component_reference(c.intensity.reference, c.intensity);
                }
              }

              //RGB light color modification
              if (jsonRefComponet.ContainsKey("gui/rgb")) {
                string refColorID = syvelinJson.GetValueAsString(jsonRefComponet["gui/rgb"]);
                uint refColorValue = FALSE_COMP_REF;
                if (uint.TryParse(refColorID, out refColorValue)) {
                  c.color = parse_global_component(refColorID) as RGBLight;
                  scene_update_component_reference(c.color.reference, c.color);
                }
              }
            } break;
            case "scenario": {
              Scenario s = new Scenario(m_scene);
              s.Init();
              // "gateway" is required. It is compared ordinally, ignoring case, against
              // "eve-ghost" when deciding isHardware below.
              string gateway = syvelinJson.GetValueAsString(jsonRefComponet["gateway"]);
              List<object> ghosts = null;
              if (jsonRefComponet.ContainsKey("ghost")){
                ghosts = syvelinJson.GetArray(jsonRefComponet["ghost"]);
              }
              if(ghosts == null){
                // With no ghost array, a scenario counts as hardware unless its gateway is
                // "eve-ghost", in any letter case.
                s.isHardware=!gateway.Equals("eve-ghost",StringComparison.OrdinalIgnoreCase);
              }else{
                // With a ghost array, the array must also be empty. For example, ghost [x] gives
                // false even when the gateway is something else.
                s.isHardware = (ghosts.Count == 0 && !gateway.Equals("eve-ghost",StringComparison.OrdinalIgnoreCase));
              }
              r=s;
            } break;
            case "remoteScenario": {
              RemoteScenario r1 = new RemoteScenario(m_scene);
              // A remote scenario reads no keys beyond the common user title.
              r1.Init();
              r=r1;
            } break;
            case "seeker":
            {
              //Prev and Next component are set inside Init
              Seeker c = new Seeker(m_scene);
              // Init runs before prev and next are referenced here, because those two objects are
              // used directly below.
              c.Init();
              // The entries are read as plain values, not as nodes with a UId. Fewer than two
              // entries leaves both references as they were after Init.
              var components = syvelinJson.GetArray(jsonRefComponet["widget/components"]);
              if (components != null) {
                if (components.Count >= 2) {
                  //Assign references
                  c.prev.reference = syvelinJson.GetValueAsString(components[0]);
                  c.next.reference = syvelinJson.GetValueAsString(components[1]);
                  // Each reference is registered twice: once pointing at the child object and once
                  // at the seeker itself, so the seeker is also tied to both of those references.
                  scene_update_component_reference(c.prev.reference, c.prev);
                  scene_update_component_reference(c.next.reference, c.next);
                  scene_update_component_reference(c.prev.reference, c); //To update prev
                  scene_update_component_reference(c.next.reference, c); //To update next
                }
              }
              r=c;
            } break;
            case "dimmer":
            {
              Dimmer c = new Dimmer(m_scene);
              c.Init();
              if (jsonRefComponet.ContainsKey("gui/switch")) {
                // An empty value or "none", in any case, leaves power unset. Otherwise the id is
                // resolved and cast to Switch.
                if(!string.IsNullOrEmpty(jsonRefComponet["gui/switch"].ToString())
                  &&jsonRefComponet["gui/switch"].ToString().ToLower()!="none"
                  ){
                  c.power = this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/switch"])) as Switch;
                  if (c.power!=null){
                    scene_update_component_reference(c.power.reference, c.power);
                    // As with the seeker, the power reference is registered both to the switch and
                    // to the dimmer, so the dimmer is tied to that reference too.
                    scene_update_component_reference(c.power.reference, c);
                  }
                }
              }
              if (jsonRefComponet.ContainsKey("gui/slider")) {
                if(!string.IsNullOrEmpty(jsonRefComponet["gui/slider"].ToString())
                  &&jsonRefComponet["gui/slider"].ToString().ToLower()!="none"
                  ){
                  // The slider link follows the same rules as the switch link and is also
                  // registered for both the slider and the dimmer.
                  c.intensity = this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/slider"])) as Slider;
                  if (c.intensity!=null){
                    scene_update_component_reference(c.intensity.reference, c.intensity);
                    scene_update_component_reference(c.intensity.reference, c);
                  }
                }
              }
              r=c;
            } break;
            case "favorites": {
              Favorites f = null;
              f = new Favorites(m_scene);
              f.Init();
              r=f;
            } break;
            case "navigationpad":{
              NavigationPad c=new NavigationPad(m_scene);
              c.Init();
              //Repeat time
              float repeatTime=-1.0f;
              // gui/repeattime is read without a ContainsKey check. A numeric value is divided by
              // 10, so "5" gives 0.5, and unparsable text leaves repeatTime as it was after Init.
              string repeatTimeStr = syvelinJson.GetValueAsString(jsonRefComponet["gui/repeattime"]);
              if(float.TryParse(repeatTimeStr,out repeatTime)){
                c.repeatTime=repeatTime / 10.0f;
              }
              // This list drives the loop below. Each key maps to one pad property of the same
              // name, and absent keys leave that property untouched.
              string[] keys={
                "gui/up"
                ,"gui/down"
                ,"gui/left"
                ,"gui/right"
                ,"gui/ok"
                ,"gui/f1"
                ,"gui/f2"
                ,"gui/f3"
                ,"gui/f4"
                ,"gui/preset1"
                ,"gui/preset2"
                ,"gui/preset3"
                ,"gui/preset4"
                ,"gui/preset5"
                ,"gui/preset6"
                };
              for(int i=0;i<keys.Length;i+=1){
                if (jsonRefComponet != null && jsonRefComponet.ContainsKey(keys[i])) {
                  string keyValue = syvelinJson.GetValueAsString(jsonRefComponet[keys[i]]);
                  switch (keys[i]) {
                    case "gui/up":{
                      // "none", in any case, clears the slot. Any other value is resolved and
                      // parented to the pad. If the resolve yields null, SetParent throws, and the
                      // outer catch returns null for the whole pad.
                      if(keyValue.ToLower()!="none"){
                        c.Up=this.parse_global_component(keyValue);
                        c.Up.SetParent(c);
                      }else{
                        c.Up=null;
                      }
                    }break;
                    case "gui/down":{
                      if(keyValue.ToLower()!="none"){
                        c.Down=this.parse_global_component(keyValue);
                        c.Down.SetParent(c);
                      }else{
                        c.Down=null;
                      }
                    }break;
                    case "gui/left":{
                      if(keyValue.ToLower()!="none"){
                        c.Left=this.parse_global_component(keyValue);
                        c.Left.SetParent(c);
                      }else{
                        c.Left=null;
                      }
                    }break;
                    case "gui/right":{
                      if(keyValue.ToLower()!="none"){
                        c.Right=this.parse_global_component(keyValue);
                        c.Right.SetParent(c);
                      }else{
                        c.Right=null;
                      }
                    }break;
                    case "gui/ok":{
                      if(keyValue.ToLower()!="none"){
                        c.Ok=this.parse_global_component(keyValue);
                        c.Ok.SetParent(c);
                      }else{
                        c.Ok=null;
                      }
                    }break;
                    case "gui/f1":{
                      if(keyValue.ToLower()!="none"){
                        c.F1=this.parse_global_component(keyValue);
                        c.F1.SetParent(c);
                      }else{
                        c.F1=null;
                      }
                    }break;
                    case "gui/f2":{
                      if(keyValue.ToLower()!="none"){
                        c.F2=this.parse_global_component(keyValue);
                        c.F2.SetParent(c);
                      }else{
                        c.F2=null;
                      }
                    }break;
                    case "gui/f3":{
                      if(keyValue.ToLower()!="none"){
                        c.F3=this.parse_global_component(keyValue);
                        c.F3.SetParent(c);
                      }else{
                        c.F3=null;
                      }
                    }break;
                    case "gui/f4":{
                      if(keyValue.ToLower()!="none"){
                        c.F4=this.parse_global_component(keyValue);
                        c.F4.SetParent(c);
                      }else{
                        c.F4=null;
                      }
                    }break;
                    case "gui/preset1":{
                      if(keyValue.ToLower()!="none"){
                        c.Preset1=this.parse_global_component(keyValue);
                        c.Preset1.SetParent(c);
                      }else{
                        c.Preset1=null;
                      }
                    }break;
                    case "gui/preset2":{
                      if(keyValue.ToLower()!="none"){
                        c.Preset2=this.parse_global_component(keyValue);
                        c.Preset2.SetParent(c);
                      }else{
                        c.Preset2=null;
                      }
                    }break;
                    case "gui/preset3":{
                      if(keyValue.ToLower()!="none"){
                        c.Preset3=this.parse_global_component(keyValue);
                        c.Preset3.SetParent(c);
                      }else{
                        c.Preset3=null;
                      }
                    }break;
                    case "gui/preset4":{
                      if(keyValue.ToLower()!="none"){
                        c.Preset4=this.parse_global_component(keyValue);
                        c.Preset4.SetParent(c);
                      }else{
                        c.Preset4=null;
                      }
                    }break;
                    case "gui/preset5":{
                      if(keyValue.ToLower()!="none"){
                        c.Preset5=this.parse_global_component(keyValue);
                        c.Preset5.SetParent(c);
                      }else{
                        c.Preset5=null;
                      }
                    }break;
                    case "gui/preset6":{
                      if(keyValue.ToLower()!="none"){
                        c.Preset6=this.parse_global_component(keyValue);
                        c.Preset6.SetParent(c);
                      }else{
                        c.Preset6=null;
                      }
                    }break;
                  }
                }
              }
              r=c;
            }break;
            case "remotecontrol":{
              // Remote control components accept the same array-or-string forms as the other
              // lists, but have no per-entry try.
              RemoteControl c=new RemoteControl(m_scene);
              c.Init();
              if (jsonRefComponet.ContainsKey("gui/rc_components")) {
                //List of multimedia widget components
                var components = syvelinJson.GetArray(jsonRefComponet["gui/rc_components"]);
                if (components == null) {
                  string s = syvelinJson.GetValueAsString(jsonRefComponet["gui/rc_components"]);
                  if (!string.IsNullOrEmpty(s)) {
                    components = syvelinJson.ParseAsArray(s);
                  }
                }

                if (components != null) {
                  for (int i = 0; i < components.Count; ++i) {
                    Dictionary<string, object> node = syvelinJson.GetNodeAt(components, i);
                    string component_UId = syvelinJson.GetValueAsString(node["UId"]);
                    // A component that is not a MultimediaDevice is added as null, so
                    // multimediaDevice keeps one slot per entry.
                    MultimediaDevice component = this.parse_global_component(component_UId) as MultimediaDevice;
                    c.multimediaDevice.Add(component);
                  }
                }
              }
              r=c;
            }break;
            case "listview":{
              ListView c=new ListView(m_scene);
              c.Init();
              if (jsonRefComponet.ContainsKey("gui/filtervalue")) {
                // filterValue is optional and is stored as text.
                c.filterValue = syvelinJson.GetValueAsString(jsonRefComponet["gui/filtervalue"]);
              }
              //Load contained components
              if (jsonRefComponet.ContainsKey("gui/linkedComponents")) {
                var linkedComponents = syvelinJson.GetArray(jsonRefComponet["gui/linkedComponents"]);
                if (linkedComponents == null) {
                  string s = syvelinJson.GetValueAsString(jsonRefComponet["gui/linkedComponents"]);
                  if (!string.IsNullOrEmpty(s)) {
                    linkedComponents = syvelinJson.ParseAsArray(s);
                  }
                }

                if (linkedComponents != null) {
                  for (int i = 0; i < linkedComponents.Count; ++i) {
                    Dictionary<string, object> node = syvelinJson.GetNodeAt(linkedComponents, i);
                    string component_UId = syvelinJson.GetValueAsString(node["UId"]);
                    // Every linked id is resolved and handed to AddComponent in array order. A
                    // single failure drops the list view through the outer catch.
                    Base component = this.parse_global_component(component_UId);                      
                    c.AddComponent(component);
                  }
                }
              }
              r=c;
            }break;
            case "clima":{
              Clima c=new Clima(m_scene);
              c.Init();
              // Each climate link is optional and is skipped when absent or "none", in any case. A
              // resolved component of an unexpected type leaves that field null because of the as
              // cast.
              if(jsonRefComponet.ContainsKey("gui/temperature")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/temperature"]).ToLower()!="none"
              ){
                c.temperature=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/temperature"])) as Info;
              }
              if(jsonRefComponet.ContainsKey("gui/thermostat")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/thermostat"]).ToLower()!="none"
              ){
                c.setPoint=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/thermostat"])) as Thermostat;
              }
              if(jsonRefComponet.ContainsKey("gui/mode")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/mode"]).ToLower()!="none"
              ){
                c.mode=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/mode"])) as Combo;
              }
              if(jsonRefComponet.ContainsKey("gui/fanspeed")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/fanspeed"]).ToLower()!="none"
              ){
                c.fanSpeed=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/fanspeed"])) as Combo;
              }
              if(jsonRefComponet.ContainsKey("gui/vvanepos")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/vvanepos"]).ToLower()!="none"
              ){
                c.verticalVanePosition=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/vvanepos"])) as Combo;
              }
              if(jsonRefComponet.ContainsKey("gui/hvanepos")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/hvanepos"]).ToLower()!="none"
              ){
                c.horizontalVanePosition=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/hvanepos"])) as Combo;
              }
              if(jsonRefComponet.ContainsKey("gui/season")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/season"]).ToLower()!="none"
              ){
                c.season=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/season"])) as Combo;
              }
              if(jsonRefComponet.ContainsKey("gui/timedthermostat")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/timedthermostat"]).ToLower()!="none"
              ){
                c.timedThermostat=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/timedthermostat"])) as TimedThermostat;
              }
              if(jsonRefComponet.ContainsKey("gui/workingstatus")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/workingstatus"]).ToLower()!="none"
              ){
                c.workingStatus=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/workingstatus"])) as Switch;
              }
              if(jsonRefComponet.ContainsKey("gui/workingspeed")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/workingspeed"]).ToLower()!="none"
              ){
                c.workingSpeed=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/workingspeed"])) as Info;
              }
              if(jsonRefComponet.ContainsKey("gui/onoff")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/onoff"]).ToLower()!="none"
              ){
                c.onOffSwitch=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/onoff"])) as Switch;
              }
              if(jsonRefComponet.ContainsKey("gui/on")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/on"]).ToLower()!="none"
              ){
                c.powerOnScenario=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/on"])) as Scenario;
              }
              if(jsonRefComponet.ContainsKey("gui/off")
                  && syvelinJson.GetValueAsString(jsonRefComponet["gui/off"]).ToLower()!="none"
              ){
                c.powerOffScenario=this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/off"])) as Scenario;
              }
              r=c;
            }break;
            case "multimediadevice":{
              MultimediaDevice c=new MultimediaDevice(m_scene);
              c.Init();
              try{
                // A missing or non-string hideicon lands in the catch and defaults to false. Only
                // "true", in any case, hides the icon.
                if(syvelinJson.GetValueAsString(jsonRefComponet["gui/hideicon"]).ToLower() == bool.TrueString.ToLower()){
                    c.hideIcon = true;
                }else{
                    c.hideIcon = false;
                }
              } catch (Exception){
                c.hideIcon = false;
              }
              // The title and the gui/main, gui/key and gui/more ids are all read without
              // ContainsKey, so each of them is required.
              c.title=syvelinJson.GetValueAsString(jsonRefComponet["gui/title"]);
              //Main
              string refValue=syvelinJson.GetValueAsString(jsonRefComponet["gui/main"]);
              // Unlike the navigation pad children, a null result is checked before SetParent, so
              // an unresolved or mistyped link simply leaves the field null.
              if(refValue.ToLower()!="none"){
                c.navigator=this.parse_global_component(refValue) as NavigationPad;
                if (c.navigator != null) {
                  c.navigator.SetParent(c);
                }
              }else{
                c.navigator=null;
              }
              //Key
              refValue=syvelinJson.GetValueAsString(jsonRefComponet["gui/key"]);
              if(refValue.ToLower()!="none"){
                c.keyPad=this.parse_global_component(refValue) as KeyPad;
                if (c.keyPad != null) {
                  c.keyPad.SetParent(c);
                }
              }else{
                c.keyPad=null;
              }
              //More
              refValue=syvelinJson.GetValueAsString(jsonRefComponet["gui/more"]);
              if(refValue.ToLower()!="none"){
                c.more=this.parse_global_component(refValue);
                if (c.more != null) {
                    c.more.SetParent(c);
                }
              }else{
                c.more=null;
              }
              r=c;
            } break;
            case "keypad":{
              KeyPad c=new KeyPad(m_scene);
              c.Init();
              // There are twelve keys in this fixed order, and Keys gains exactly one entry per
              // key. Index 0 to 8 hold K1 to K9, 9 holds KA, 10 holds K0 and 11 holds KB.
              string[] keys={"gui/K1", "gui/K2", "gui/K3", "gui/K4", "gui/K5", "gui/K6", "gui/K7", "gui/K8", "gui/K9", "gui/KA", "gui/K0", "gui/KB"};
              foreach(string key in keys){
                try{
                  string refValue=syvelinJson.GetValueAsString(jsonRefComponet[key]);
                  if(refValue.ToLower()!="none"){
                    Base v=this.parse_global_component(refValue);
                    // SetParent runs before the type test, so a component that is rejected below
                    // is still parented to the keypad.
                    v.SetParent(c);
                    // Only Scenario, Pulse and Switch components are stored. Any other type keeps
                    // its slot as null so later indexes still line up.
                    if(v is Scenario || v is Pulse || v as Switch != null){
                      c.Keys.Add(v);
                    }else { c.Keys.Add(null); }
                  }else{
                    c.Keys.Add(null);
                  }
                }catch(Exception){
                  // A missing key or a null resolve lands here, and it still adds one null, which
                  // keeps the positions of the keys that follow.
                  c.Keys.Add(null);
                }
              }
              r=c;
            } break;
            case "bargraph":
            {
              BarGraph c = new BarGraph(m_scene);
              c.Init();
              
              // In array form, only the first entry's "value" id is used as the data source, and
              // its change callback is attached.
              var components = syvelinJson.GetArray(jsonRefComponet["gui/components"]);
              if (components != null) {
                if (components.Count >= 1) {
                  var node = syvelinJson.GetNodeAt(components, 0);
                  c.data = (this.parse_global_component(syvelinJson.GetValueAsString(node["value"]))) as Info;
                  scene_update_component_reference(c.data.reference, c.data);
                  // The data component must resolve to an Info. Otherwise c.data is null, the
                  // reference line throws, and the outer catch drops the bar graph.
                  c.data.onValueChangeCallback += item_onValueChangeCallback;
                }

              } else {
                //Old legacy SMS or SAL behavior
                string s = jsonRefComponet["gui/components"].ToString();
                if (!string.IsNullOrEmpty(s)) {
                  c.data = (this.parse_global_component(s)) as Info;
                  scene_update_component_reference(c.data.reference, c.data);
                  c.data.onValueChangeCallback += legacy_item_onValueChangeCallback;
                }
              }

              //Range min
              if (jsonRefComponet.ContainsKey("gui/range-min")) {
                // The range bounds use the invariant culture, like the slider values.
                c.min = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["gui/range-min"]), System.Globalization.CultureInfo.InvariantCulture);
              }

              //Range max
              if (jsonRefComponet.ContainsKey("gui/range-max")) {
                c.max = float.Parse(syvelinJson.GetValueAsString(jsonRefComponet["gui/range-max"]), System.Globalization.CultureInfo.InvariantCulture);
              }

              //Number of bars
              if (jsonRefComponet.ContainsKey("gui/number-bars")) {
                // bars, mode and direction are parsed as integers with int.Parse, so decimal text
                // in any of them drops the bar graph.
                c.bars = int.Parse(syvelinJson.GetValueAsString(jsonRefComponet["gui/number-bars"]));
              }

              //Mode
              if (jsonRefComponet.ContainsKey("gui/mode")) {
                c.mode = int.Parse(syvelinJson.GetValueAsString(jsonRefComponet["gui/mode"]));
              }

              //Direction
              if (jsonRefComponet.ContainsKey("gui/direction")) {
                c.direction = int.Parse(syvelinJson.GetValueAsString(jsonRefComponet["gui/direction"]));
              }

              r = c;
            } break;
            case "chart":
            {
              Chart c = new Chart(m_scene);
              c.Init();


              //Date selector
              if (jsonRefComponet.ContainsKey("gui/dateSelector")) {
                string refDateSelector = syvelinJson.GetValueAsString(jsonRefComponet["gui/dateSelector"]);
                // An empty value or "none" clears the date selector. Otherwise the id is resolved
                // and cast to DatePicker.
                if(string.IsNullOrEmpty(refDateSelector)
                  || refDateSelector.ToLower()=="none"
                ){
                  c.dateSelector = null;
                }else{
                  c.dateSelector = parse_global_component(refDateSelector) as DatePicker;
                }
              }

              //View selector
              if (jsonRefComponet.ContainsKey("gui/view")) {
                string refViewSelector = syvelinJson.GetValueAsString(jsonRefComponet["gui/view"]);
                // The view selector follows the same rule but resolves to a Combo.
                if (string.IsNullOrEmpty(refViewSelector)
                  || refViewSelector.ToLower() == "none"
                ) {
                  c.viewSelector = null;
                }
                else {
                  c.viewSelector = parse_global_component(refViewSelector) as Combo;
                }
              }

              //Remote refresh
              if (jsonRefComponet.ContainsKey("gui/remoterefreshpulse")){
                //Callback
                //Assume that remoterefreshpulse is not empty if it exists.
                if (jsonRefComponet.ContainsKey("gui/remoterefreshpulse")){
                  // The refresh pulse id is resolved and cast to Pulse. A component of another
                  // type leaves enableDataReceive null.
                  c.enableDataReceive = parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/remoterefreshpulse"])) as Pulse;
                }

                //Timevalue
                if (jsonRefComponet.ContainsKey("gui/remoterefreshtime")) {
                  // The refresh time is read only when a refresh pulse key exists, and it must be
                  // an integer.
                  c.refreshTime = int.Parse(syvelinJson.GetValueAsString(jsonRefComponet["gui/remoterefreshtime"]));
                }
              }

              //Default View
              if (jsonRefComponet.ContainsKey("gui/defaultView")) {
                // The view name is lower-cased, so "Week" maps to Week. An unmatched name gives
                // Unknown, and an absent key leaves defaultView as it was after Init.
                switch (jsonRefComponet["gui/defaultView"].ToString().ToLower()) {
                    case "day":
                        c.defaultView = EChartViewType.Day;
                        break;
                    case "week":
                        c.defaultView = EChartViewType.Week;
                        break;
                    case "month":
                        c.defaultView = EChartViewType.Month;
                        break;
                    case "year":
                        c.defaultView = EChartViewType.Year;
                        break;
                    default:
                        c.defaultView = EChartViewType.Unknown;
                        break;
                }
              }

              r = c;
            }
            break;
            case "browser": {
              Browser c = new Browser(m_scene);
              c.Init();
              // "url/browser-url" is required and is stored as text.
              c.url = syvelinJson.GetValueAsString(jsonRefComponet["url/browser-url"]);
              r=c;
            } break;
            case "textentry":{
                // Init is deferred in this branch and runs only after infoValue and isMd5Entry are
                // set, the reverse of most branches.
                TextEntry c = new TextEntry(m_scene);
                //infoValue optional
                if (jsonRefComponet != null && jsonRefComponet.ContainsKey("gui/info")) {
                    //Locate info component and add infovaluechange callback
                    c.infoValue = (this.parse_global_component(syvelinJson.GetValueAsString(jsonRefComponet["gui/info"])) as Info);
                }
                //isMd5Entry is optional
                if (jsonRefComponet.ContainsKey("gui/md5")) {
                    bool md5 = false;
                    // A value that is not a boolean turns MD5 entry off rather than failing.
                    if (bool.TryParse(jsonRefComponet["gui/md5"].ToString(), out md5)) {
                        c.isMd5Entry = md5;
                    } else {
                        c.isMd5Entry = false;
                    }
                }
                c.Init();
                r = c;
            } break;
            case "dynamic":{
              Dynamic c = new Dynamic(m_scene);
              c.Init();
              r=c;
            }break;
            case "seat":{
              // Init again runs last, after the seat's links are resolved.
              Seat c = new Seat(m_scene);
              if (jsonRefComponet != null && jsonRefComponet.ContainsKey("gui/components")){
                var components = syvelinJson.GetArray(jsonRefComponet["gui/components"]);
                if (components != null){
                  int k = 0;
                  string val = "";
                  // Entries are positional. The first supplies "name", the second "uid" and the
                  // third "dynamic", and any further entries are ignored. Each element is cast to
                  // a dictionary, so a non-object entry throws into the outer catch.
                  foreach (Dictionary<string, object> node in components){
                    if (node != null){
                      // k counts every element, null ones included, so a null first entry still
                      // shifts "uid" to the second position.
                      switch (k) {
                          case 0:
                              val = syvelinJson.GetValueAsString(node["name"]);
                              if(!string.IsNullOrEmpty(val)){
                                try {
                                  // Each link has its own try, so one failing lookup is logged
                                  // while the other two are still attempted.
                                  c.seatName = this.parse_global_component(val) as Info;
                                }
                                catch (Exception ex) {
                                  Console.WriteLine(ex.Message);
                                }
                              }
                              break;
                          case 1:
                              val = syvelinJson.GetValueAsString(node["uid"]);
                              if(!string.IsNullOrEmpty(val)){
                                try {
                                  c.seatID = this.parse_global_component(val) as Info;
                                } catch (Exception ex){
                                  Console.WriteLine(ex.Message);
                                }
                              }
                              break;
                          case 2:
                              val = syvelinJson.GetValueAsString(node["dynamic"]);
                              if(!string.IsNullOrEmpty(val)){
                                try {
                                  c.dynamic = this.parse_global_component(val) as Dynamic;
                                }catch (Exception ex){
                                  Console.WriteLine(ex.Message);
                                }
                              }
                              break;
                      }
                    }
                    ++k;
                  }
                }
              }
              c.Init();
              r=c;
            }break;
            case "image":{
              Image c = new Image(m_scene);
              c.Init();
              //Src image
              if (jsonRefComponet.ContainsKey("gui/src")) {
                // An empty src leaves the image untouched. Otherwise the id is stored and its path
                // is derived from it with parse_resource_id.
                string img = syvelinJson.GetValueAsString(jsonRefComponet["gui/src"]);
                if (!string.IsNullOrEmpty(img)) {
                  //Assign values to image reference
                  c.image.id = img;
                  c.image.path = parse_resource_id(c.image.id);
                  if (!string.IsNullOrEmpty(c.image.id)) {
                    // Images are shared by id. The first component that uses an id registers it on
                    // the scene, and later ones reuse the registered object in place of their own.
                    if (!m_scene.images.ContainsKey(c.image.id)) {
                      this.scene_add_reference_image(c, c.image.id, c.image);
                    } else {
                      c.image = m_scene.images[c.image.id];
                    }
                  }
                }
              }
              r=c;
            }break;
            case "time":{
              Time c = new Time(m_scene);
              c.Init();
              r=c;
            }break;
            case "weektimer":{
              WeekTimer c = new WeekTimer(m_scene);
              c.Init();
              //Default
              if (jsonRefComponet.ContainsKey("gui/default")){
                // gui/default is optional, but when present it must parse as a boolean, or the
                // week timer is dropped.
                c.isDefault = bool.Parse(syvelinJson.GetValueAsString(jsonRefComponet["gui/default"]));
              }
              r=c;
            }break;
            case "weektimercalendar":{
              WeekTimerCalendar c = new WeekTimerCalendar(m_scene);
              c.Init();
              r=c;
            }break;
            case "w-thermostat":{
              WidgetThermostat c = new WidgetThermostat(m_scene);
              c.Init();
              var components = syvelinJson.GetArray(jsonRefComponet["gui/components"]);
              if (components != null) {
                for (int i = 0; i < components.Count; i += 1) {
                  Dictionary<string, object> node = syvelinJson.GetNodeAt(components, i);
                  // Only the first node that carries gui/temperature sets the temperature
                  // reference. Later matches are ignored.
                  if (node.ContainsKey("gui/temperature")){
                    c.temperature.reference = syvelinJson.GetValueAsString(node["gui/temperature"]);
                    break;
                  }
                }
              }
              r=c;
            }break;
            case "widget":{
              // Widgets dispatch again on "widget/type". Only "dimmer" is built, and every other
              // subtype yields Unknown.
              switch(syvelinJson.GetValueAsString(jsonRefComponet["widget/type"])){
              case "dimmer":{
                WidgetDimmer c = new WidgetDimmer(m_scene);
                c.Init();
                var components = syvelinJson.GetArray(jsonRefComponet["widget/components"]);
                if(components!=null){
                  for (int k = 0; k < components.Count; k += 1) {
                    Dictionary<string, object> node = syvelinJson.GetNodeAt(components, k);
                    if(node.ContainsKey("switch")){
                      // Nodes holding "switch" or "intensity" set those references directly, with
                      // no call to parse_global_component.
                      c.power.reference=syvelinJson.GetValueAsString(node["switch"]);
                      // When the referenced id exists in m_jsonComponents, its name and its icons
                      // are copied onto the child. An unknown id leaves only the reference set.
                      if(m_jsonComponents.ContainsKey(c.power.reference)){
                        Dictionary<string, object> nodeComponent = m_jsonComponents[c.power.reference];
                        c.power.name = syvelinJson.GetValueAsString(nodeComponent["name"]);
                        // A referenced component found here must carry "icons". Each icon is
                        // parsed against the child it belongs to.
                        var icons = syvelinJson.GetArray(nodeComponent["icons"]);
                        for (int n=0;n < icons.Count; n += 1) {
                          c.power.icons.Add(
                            this.parse_icon(syvelinJson.GetNodeAt(icons, n),c.power)
                          );
                        }
                      }
                    }else if(node.ContainsKey("intensity")){
                      c.intensity.reference=syvelinJson.GetValueAsString(node["intensity"]);
                      if(m_jsonComponents.ContainsKey(c.intensity.reference)){
                        Dictionary<string, object> nodeComponent = m_jsonComponents[c.intensity.reference];
                        c.intensity.name = syvelinJson.GetValueAsString(nodeComponent["name"]);
                        var icons = syvelinJson.GetArray(nodeComponent["icons"]);
                        for (int n=0;n < icons.Count; n += 1) {
                          c.intensity.icons.Add(
                            this.parse_icon(syvelinJson.GetNodeAt(icons, n),c.intensity)
                          );
                          //Only 1 icon is used
                          if(k == 0) break;
                        }
                      }
                    }
                  }
                }
                r=c;
              }break;
              default:{
                Unknown c = new Unknown(m_scene);
                c.Init();
                r=c;
                break;
              }
              }
            }break;
          // An unrecognised type still returns a live object, so callers never receive null just
          // for an unknown type string.
          default: {
            Unknown u = new Unknown(m_scene);
            u.Init();
            r=u;
          } break;
        }
      } catch(Exception ex){
        // Writing the whole exception prints its type, message and stack. Control then continues
        // to the user title step with r as it stood when the exception was thrown.
        Console.WriteLine(ex);
      }
      //User title might contain some special characters like newline, tab...
      if(r != null && jsonRefComponet != null){
        if (jsonRefComponet.ContainsKey("usertitle")) {
          // The title is copied verbatim, so any special characters it contains are kept.
          r.usertitle = syvelinJson.GetValueAsString(jsonRefComponet["usertitle"]);
        }
      }
      // The result is null only when a branch threw before assigning r.
      return r;
    }
  }
}
