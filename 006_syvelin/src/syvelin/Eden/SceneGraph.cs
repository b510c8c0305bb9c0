/*
 * Builds the scene tree for a project, either from the project stored at a database path or from a
 * JSON project string. ParseFromDb first reads the server version. It then resets the tree, checks
 * the required top-level JSON nodes, picks the entry of the requested user and loads the icon
 * panels. Next it adds fixed global components and builds the project components by type. Parent
 * links, GUI links and week-timer calendars are resolved in later passes, after the objects they
 * point to exist. ParseFromJson instead walks a nested scene/children tree through
 * parse_component_recursive and parse_quantum_component. Both start with Destroy, which puts a
 * fresh Scene under root, and both log and rethrow any failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using ICSharpCode.SharpZipLib.Zip;

namespace syvelin.Eden
{
    public partial class SceneGraph
    {
        /// <summary>
        /// Removes every child of m_root and attaches a newly created and initialized Scene as its
        /// only child. The previous Scene is dropped from the tree, so anything still holding it
        /// sees content that is no longer reachable from root.
        /// </summary>
        void init_members ()
        {
            m_root.RemoveAllChildren ();
            m_scene = new Scene ();
            m_scene.Init ();
            m_root.AddChild (m_scene);
        }

        public Tree root { get { return m_root; } }
        /// <summary>
        /// Returns the current Scene. Destroy and both parse methods replace it, so read it again
        /// after each load instead of caching it.
        /// </summary>
        public Eden.SceneGraph.Scene scene { get { return m_scene; } }

        /// <summary>
        /// Resets the tree without any project data and gives the shell the fixed name and
        /// reference shown here. The shell is registered under that reference so lookups by
        /// reference can find it.
        /// </summary>
        void InitWithoutParse()
        {
            init_members ();
            m_scene.shell.name = "shell";
            m_scene.shell.reference = "999999";
            scene_update_component_reference (m_scene.shell.reference, m_scene.shell);
        }

        /// <summary>
        /// Loads the project at dbPath and builds the scene for userName. The order matters: the
        /// version decides the preset references, and the required JSON nodes are checked before
        /// any component is read. Components are created before parents, GUI links and calendars
        /// are resolved, and images are loaded last. A failure after the reset may leave the scene
        /// partly built.
        /// </summary>
        public void ParseFromDb (string dbPath, string userName, string serverVersion)
        {
            try
            {
                // Version fields start at zero with an empty patch. These values remain when
                // serverVersion is null or empty, so isNewVersion is then false.
                m_serverV0 = 0;
                m_serverV1 = 0;
                m_serverV2 = 0;
                m_serverPatch = "";
                if (!string.IsNullOrEmpty (serverVersion))
                {
                    var split = serverVersion.Split ('.');
                    switch (split.Length)
                    {
                        case 2:
                            if (!int.TryParse (split [0], out m_serverV0))
                            {
                                m_serverV0 = 0;
                            }
                            m_serverPatch = split [1];
                            break;
                        case 3:
                            if (!int.TryParse (split [0], out m_serverV0))
                            {
                                m_serverV0 = 0;
                            }
                            if (!int.TryParse (split [1], out m_serverV1))
                            {
                                m_serverV1 = 0;
                            }
                            m_serverPatch = split [2];
                            break;
                        case 4:
                            if (!int.TryParse (split [0], out m_serverV0))
                            {
                                m_serverV0 = 0;
                            }
                            if (!int.TryParse (split [1], out m_serverV1))
                            {
                                m_serverV1 = 0;
                            }
                            if (!int.TryParse (split [2], out m_serverV2))
                            {
                                m_serverV2 = 0;
                            }
                            m_serverPatch = split [3];
                            break;
                        // With five parts, the first three are read as numbers and the fourth is
                        // taken as the patch. The fifth part is not stored.
                        case 5:
                            if (!int.TryParse (split [0], out m_serverV0))
                            {
                                m_serverV0 = 0;
                            }
                            if (!int.TryParse (split [1], out m_serverV1))
                            {
                                m_serverV1 = 0;
                            }
                            if (!int.TryParse (split [2], out m_serverV2))
                            {
                                m_serverV2 = 0;
                            }
                            m_serverPatch = split [3];
                            break;
                        default:
                            m_serverPatch = serverVersion;
                            break;
                    }
                }
                // True from version 3.2 on: "3.2.7" gives true, "3.1.9" gives false and "4.0"
                // gives true. Here it only chooses the base number for the global color preset
                // references further down.
                bool isNewVersion = (m_serverV0 > 3 || (m_serverV0 == 3 && m_serverV1 >= 2));
                // The reset happens only now, so everything built below goes into the fresh Scene
                // that Destroy installs under root.
                Destroy ();
                m_dbPath = dbPath;
                // The text that LoadProject returns for the path is parsed as JSON. A null result
                // from the parser stops the load with EError.Failed.
                m_jsonRoot = syvelinJson.Parse (syvelin.Storage.Data.Eden.LoadProject (m_dbPath));
                if (m_jsonRoot == null)
                {
                    throw new syvelinException (EError.Failed, "No root node found");
                }
                Dictionary<string, object> jsonApplication = null;
                // Application, its iconsPans array, Components and Users are all required. A
                // missing one ends the load with a syvelinException naming the absent node, before
                // any component or preset is created.
                if (m_jsonRoot.ContainsKey ("Application"))
                {
                    jsonApplication = syvelinJson.GetNode (m_jsonRoot ["Application"]);
                }
                else
                {
                    throw new syvelinException (EError.Failed, "No Application node found");
                }
                if (jsonApplication.ContainsKey ("iconsPans"))
                {
                    m_jsonIconsPans = syvelinJson.GetArray (jsonApplication ["iconsPans"]);
                }
                else
                {
                    throw new syvelinException (EError.Failed, "No Application -> iconsPans node found");
                }
                List<object> jsonComponents = null;
                if (m_jsonRoot.ContainsKey ("Components"))
                {
                    jsonComponents = syvelinJson.GetArray (m_jsonRoot ["Components"]);
                }
                else
                {
                    throw new syvelinException (EError.Failed, "No Components node found");
                }
                List<object> jsonUsers = null;
                if (m_jsonRoot.ContainsKey ("Users"))
                {
                    jsonUsers = syvelinJson.GetArray (m_jsonRoot ["Users"]);
                }
                else
                {
                    throw new syvelinException (EError.Failed, "No Users node found");
                }
                // Searches linearly for the first user entry whose name matches userName exactly,
                // using the ordinal, case-sensitive comparison of string.Equals. The variable is
                // reset to null on each miss, so after the loop it holds the match or null.
                // userName must be non-null as soon as any entry has a name key, because Equals is
                // called on it.
                for (int i = 0; i < jsonUsers.Count; i++)
                {
                    m_jsonCurrentUser = syvelinJson.GetNodeAt (jsonUsers, i);
                    if (m_jsonCurrentUser.ContainsKey ("name") && userName.Equals (syvelinJson.GetValueAsString (m_jsonCurrentUser ["name"])))
                    {
                        break;
                    }
                    else
                    {
                        m_jsonCurrentUser = null;
                    }
                }
                // Only the selected user entry is needed from here on, so the local user list is
                // emptied and dropped.
                jsonUsers.Clear ();
                jsonUsers = null;
                if (m_jsonCurrentUser == null)
                {
                    throw new syvelinException (EError.Failed, "User " + userName + " node found");
                }
                // Each iconsPans entry becomes a SourceImage stored in m_mapIconsPans under its
                // id. The id, path and pathSelected keys are required, and a missing one makes the
                // dictionary indexer throw. When two entries share an id, the later one replaces
                // the earlier.
                for (int i = 0; i < m_jsonIconsPans.Count; i++)
                {
                    Dictionary<string, object> jsonIconPan = syvelinJson.GetNodeAt (m_jsonIconsPans, i);
                    Eden.SceneGraph.SourceImage sourceImage = new SourceImage ();
                    sourceImage.id = syvelinJson.GetValueAsString (jsonIconPan ["id"]);
                    sourceImage.path = syvelinJson.GetValueAsString (jsonIconPan ["path"]);
                    sourceImage.pathSelected = syvelinJson.GetValueAsString (jsonIconPan ["pathSelected"]);
                    if (m_mapIconsPans.ContainsKey (sourceImage.id))
                    {
                        m_mapIconsPans [sourceImage.id] = sourceImage;
                    }
                    else
                    {
                        m_mapIconsPans.Add (sourceImage.id, sourceImage);
                    }
                    // A Pan node marks the image as an icon sheet. Its optional params give the
                    // size of the whole image and the size of one icon. Values go through
                    // int.Parse, so a non-numeric value throws and aborts the load, while an
                    // absent key leaves that size untouched.
                    if (jsonIconPan.ContainsKey ("Pan"))
                    {
                        sourceImage.isIcons = true;
                        Dictionary<string, object> jsonPan = syvelinJson.GetNode (jsonIconPan ["Pan"]);
                        if (jsonPan.ContainsKey ("params"))
                        {
                            Dictionary<string, object> jsonPanParams = syvelinJson.GetNode (jsonPan ["params"]);
                            if (jsonPanParams.ContainsKey ("imgHeight"))
                            {
                                sourceImage.imageSize.h = int.Parse (syvelinJson.GetValueAsString (jsonPanParams ["imgHeight"]));
                            }
                            if (jsonPanParams.ContainsKey ("imgWidth"))
                            {
                                sourceImage.imageSize.w = int.Parse (syvelinJson.GetValueAsString (jsonPanParams ["imgWidth"]));
                            }
                            if (jsonPanParams.ContainsKey ("iconsHeight"))
                            {
                                sourceImage.iconsSize.h = int.Parse (syvelinJson.GetValueAsString (jsonPanParams ["iconsHeight"]));
                            }
                            if (jsonPanParams.ContainsKey ("iconsWidth"))
                            {
                                sourceImage.iconsSize.w = int.Parse (syvelinJson.GetValueAsString (jsonPanParams ["iconsWidth"]));
                            }
                        }
                    }
                }

                // Adds twelve global color presets with fixed names and references. For example, i
                // = 0 gives the name "Global Color Preset 1" and the reference "900001" when
                // isNewVersion is true, otherwise "10001". i = 11 gives "900012" or "10012". Each
                // preset is registered so it can be found by reference.
                for (int i = 0; i < 12; i++)
                {
                    var globalColorPreset = new ColorPreset(m_scene);
                    globalColorPreset.name = "Global Color Preset " + (i + 1);
                    globalColorPreset.reference = ((isNewVersion ? 900000 : 10000) + i + 1).ToString();
                    m_scene.colorPresets.Add (globalColorPreset);
                    scene_update_component_reference(globalColorPreset.reference, globalColorPreset);
                }

                // The system broadcast message gets this fixed name and reference and is
                // registered before any project component is read.
                m_scene.systemBroadcastMessage.name = "systemBroadcastMessage";
                m_scene.systemBroadcastMessage.reference = (1010022u).ToString ();
                scene_update_component_reference (m_scene.systemBroadcastMessage.reference, m_scene.systemBroadcastMessage);

                // dic_compos maps each generic component's reference to the object, and
                // dic_compos_parentsUId maps it to its parent UId. Together they let parents be
                // attached after every generic component exists.
                Dictionary<string, SceneGraph.Base>  dic_compos = new Dictionary<string, SceneGraph.Base>();
                Dictionary<string, string>  dic_compos_parentsUId = new Dictionary<string, string>();

                // Holds calendars, the week timer UIds and controlled component UIds listed by
                // each calendar, and the week timers themselves. Calendars and timers stay here
                // until they are resolved after the user UI has been parsed.
                Dictionary<string, SceneGraph.Base>  tmp_weekTimerCalendar_dic = new Dictionary<string, SceneGraph.Base>();
                Dictionary<string, List<string>>  tmp_dic_weekTimerCalendar_weekTimerReferences = new Dictionary<string, List<string>>();
                Dictionary<string, List<string>>  tmp_dic_weekTimerCalendar_componentsReferences = new Dictionary<string, List<string>>();
                Dictionary<string, SceneGraph.Base>  tmp_weekTimer_dic = new Dictionary<string, SceneGraph.Base>();

                // The first pass indexes components by UId in m_jsonComponents. Entries whose UId
                // is empty or "none" (in any case) are skipped. A repeated UId makes Add throw;
                // the exception is caught and logged, so the first entry wins. An entry without a
                // UId key throws outside the inner handler and ends the load.
                for (int i = 0; i < jsonComponents.Count; i++)
                {
                    Dictionary<string, object> jsonComponent = syvelinJson.GetNodeAt (jsonComponents, i);
                    string uid = syvelinJson.GetValueAsString(jsonComponent ["UId"]);
                    if (string.IsNullOrEmpty(uid) || string.Equals("none", uid, StringComparison.CurrentCultureIgnoreCase))
                    {
                        Console.WriteLine("NONE!!!!!!!!!!!!!!!!");
                        continue;
                    }
                    try
                    {
                        m_jsonComponents.Add (uid, jsonComponent);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("duplicate " + uid);
                    }
                }

                // The second pass builds objects by type. Calendars and week timers are only
                // collected here. The shell and the logic data tunnel are filled and registered at
                // once. Generic types are attached to their parents afterwards.
                foreach (string uid in m_jsonComponents.Keys)
                {
                    Dictionary<string, object> jsonComponent = m_jsonComponents[uid];
                    string type = syvelinJson.GetValueAsString(jsonComponent ["type"]);
                    #region #SWITCH_STATEMENT
                    switch (type)
                    {
                        case "weektimercalendar":
                            // A calendar keeps its UId as its reference. gui/weeks and
                            // gui/componentstocontrol hold JSON arrays stored as strings, hence
                            // ParseAsArray on the string value. Every element with a UId is
                            // appended to the list kept under this calendar's reference. The
                            // calendar itself is registered only when calendars are resolved
                            // below.
                            SceneGraph.WeekTimerCalendar comp_weekTimerCalendar = new WeekTimerCalendar (m_scene);
                            comp_weekTimerCalendar.Init ();
                            comp_weekTimerCalendar.name = syvelinJson.GetValueAsString(jsonComponent ["name"]);
                            comp_weekTimerCalendar.reference = syvelinJson.GetValueAsString(jsonComponent ["UId"]);
                            var comp_weekTimerCalendar_fire_icons = syvelinJson.GetArray(jsonComponent ["icons"]);
                            for(int j=0; j < comp_weekTimerCalendar_fire_icons.Count; j++)
                            {
                                comp_weekTimerCalendar.icons.Add(parse_icon(syvelinJson.GetNodeAt(comp_weekTimerCalendar_fire_icons, j), comp_weekTimerCalendar));
                            }
                            if (jsonComponent.ContainsKey ("gui/weeks"))
                            {
                                var jsonWeekTimers = syvelinJson.ParseAsArray (syvelinJson.GetValueAsString (jsonComponent ["gui/weeks"]));
                                for (int j = 0; j < jsonWeekTimers.Count; j++)
                                {
                                    Dictionary<string, object> jsonWeekTimer = syvelinJson.GetNodeAt (jsonWeekTimers, j);
                                    if (jsonWeekTimer.ContainsKey ("UId"))
                                    {
                                        List<string> references = null;
                                        if (tmp_dic_weekTimerCalendar_weekTimerReferences.ContainsKey(comp_weekTimerCalendar.reference))
                                        {
                                            references = tmp_dic_weekTimerCalendar_weekTimerReferences [comp_weekTimerCalendar.reference];
                                        }
                                        else
                                        {
                                            references = new List<string> ();
                                            tmp_dic_weekTimerCalendar_weekTimerReferences.Add (comp_weekTimerCalendar.reference, references);
                                        }
                                        references.Add (syvelinJson.GetValueAsString (jsonWeekTimer ["UId"]));
                                    }
                                }
                            }
                            if (jsonComponent.ContainsKey ("gui/componentstocontrol"))
                            {
                                var jsonComponentstocontrol = syvelinJson.ParseAsArray (syvelinJson.GetValueAsString (jsonComponent ["gui/componentstocontrol"]));
                                for (int j = 0; j < jsonComponentstocontrol.Count; j++)
                                {
                                    Dictionary<string, object> jsoncomponentstocontrol = syvelinJson.GetNodeAt (jsonComponentstocontrol, j);
                                    if (jsoncomponentstocontrol.ContainsKey ("UId"))
                                    {
                                        List<string> references = null;
                                        if (tmp_dic_weekTimerCalendar_componentsReferences.ContainsKey(comp_weekTimerCalendar.reference))
                                        {
                                            references = tmp_dic_weekTimerCalendar_componentsReferences [comp_weekTimerCalendar.reference];
                                        }
                                        else
                                        {
                                            references = new List<string> ();
                                            tmp_dic_weekTimerCalendar_componentsReferences.Add (comp_weekTimerCalendar.reference, references);
                                        }
                                        references.Add (syvelinJson.GetValueAsString (jsoncomponentstocontrol ["UId"]));
                                    }
                                }
                            }
                            // UIds are unique after the first pass, so this Add cannot clash with
                            // another calendar.
                            tmp_weekTimerCalendar_dic.Add (comp_weekTimerCalendar.reference, comp_weekTimerCalendar);
                            break;
                        case "weektimer":
                            // Week timers are only collected here. gui/default goes through
                            // Boolean.Parse, which accepts "true" or "false" in any case and
                            // throws on anything else. Registration and placement in a collection
                            // happen in the calendar passes below.
                            SceneGraph.WeekTimer comp_weekTimer = new WeekTimer (m_scene);
                            comp_weekTimer.Init ();
                            comp_weekTimer.name = syvelinJson.GetValueAsString(jsonComponent ["name"]);
                            comp_weekTimer.reference = syvelinJson.GetValueAsString(jsonComponent ["UId"]);
                            if (jsonComponent.ContainsKey ("gui/default"))
                            {
                                comp_weekTimer.isDefault = Boolean.Parse (syvelinJson.GetValueAsString (jsonComponent ["gui/default"]));
                            }
                            var comp_weekTimer_fire_icons = syvelinJson.GetArray(jsonComponent ["icons"]);
                            for(int j=0; j < comp_weekTimer_fire_icons.Count; j++)
                            {
                                comp_weekTimer.icons.Add(parse_icon(syvelinJson.GetNodeAt(comp_weekTimer_fire_icons, j), comp_weekTimer));
                            }
                            tmp_weekTimer_dic.Add (comp_weekTimer.reference, comp_weekTimer);
                            break;
                        case "shell":
                            // The shell and the logic data tunnel already exist in the new Scene.
                            // Their name, reference and icons are filled from the JSON, and each
                            // is registered under its new reference.
                            m_scene.shell.name = syvelinJson.GetValueAsString(jsonComponent ["name"]);
                            m_scene.shell.reference = syvelinJson.GetValueAsString(jsonComponent ["UId"]);
                            var comp_shell_fire_icons = syvelinJson.GetArray(jsonComponent ["icons"]);
                            for(int j=0; j < comp_shell_fire_icons.Count; j++)
                            {
                                m_scene.shell.icons.Add(parse_icon(syvelinJson.GetNodeAt(comp_shell_fire_icons, j), m_scene.shell));
                            }
                            scene_update_component_reference (m_scene.shell.reference, m_scene.shell);
                            break;
                        case "logicdatatunnel":
                            m_scene.logicDataTunnel.name = syvelinJson.GetValueAsString(jsonComponent ["name"]);
                            m_scene.logicDataTunnel.reference = syvelinJson.GetValueAsString(jsonComponent ["UId"]);
                            var comp_logicDataTunnel_fire_icons = syvelinJson.GetArray(jsonComponent ["icons"]);
                            for(int j=0; j < comp_logicDataTunnel_fire_icons.Count; j++)
                            {
                                m_scene.logicDataTunnel.icons.Add(parse_icon(syvelinJson.GetNodeAt(comp_logicDataTunnel_fire_icons, j), m_scene.logicDataTunnel));
                            }
                            scene_update_component_reference (m_scene.logicDataTunnel.reference, m_scene.logicDataTunnel);
                            break;
                        // These types create no object, and continue moves straight to the next
                        // component. For sunrisesunset, only the scene flag is set.
                        case "wait": 
                            continue;
                        case "label":
                            continue;
                        case "sunrisesunset":
                            m_scene.isSunriseSunsetPresent = true;
                            continue;
                        case "ibeacon":
                            // An iBeacon reads its optional gui fields as strings. gui/users is
                            // parsed from the value's text as a JSON array, and each element is
                            // cast to string, so a non-string element throws. When that parse
                            // returns null, Users is left as Init set it.
                            SceneGraph.IBeacon comp_ibeacon = new SceneGraph.IBeacon (m_scene);
                            comp_ibeacon.Init ();
                            comp_ibeacon.name = syvelinJson.GetValueAsString (jsonComponent ["name"]);
                            comp_ibeacon.reference = syvelinJson.GetValueAsString (jsonComponent ["UId"]);
                            var comp_ibeacon_fire_icons = syvelinJson.GetArray (jsonComponent ["icons"]);
                            for (int j = 0; j < comp_ibeacon_fire_icons.Count; j++)
                            {
                                comp_ibeacon.icons.Add (parse_icon (syvelinJson.GetNodeAt (comp_ibeacon_fire_icons, j), comp_ibeacon));
                            }
                            if (jsonComponent.ContainsKey ("gui/uuid"))
                            {
                                comp_ibeacon.UUID = syvelinJson.GetValueAsString (jsonComponent ["gui/uuid"]);
                            }
                            if (jsonComponent.ContainsKey ("gui/major"))
                            {
                                comp_ibeacon.Major = syvelinJson.GetValueAsString (jsonComponent ["gui/major"]);          
                            }
                            if (jsonComponent.ContainsKey ("gui/minor")) {
                                comp_ibeacon.Minor = syvelinJson.GetValueAsString (jsonComponent ["gui/minor"]);
                            }
                            if (jsonComponent.ContainsKey ("gui/users")) {
                                var strUsers = syvelinJson.ParseAsArray (jsonComponent ["gui/users"].ToString ());
                                if (strUsers != null) {
                                    comp_ibeacon.Users = new List<string> ();
                                    foreach(string user in strUsers)
                                    {
                                        comp_ibeacon.Users.Add (user);
                                    }
                                }
                            }
                            // gui/status names another component by UId. That component is
                            // searched in the raw Components list by comparing ToString values,
                            // then built with parse_scene_component. Only a Switch is kept, and
                            // only then is it registered under that UId. An empty status, or a UId
                            // with no entry, leaves Status untouched.
                            if (jsonComponent.ContainsKey ("gui/status"))
                            {
                                if (!String.IsNullOrEmpty (jsonComponent ["gui/status"].ToString ())) {
                                    Dictionary<string, object> statusComponent = null;
                                    foreach(Dictionary<string, object> subComponent in jsonComponents)
                                    {
                                        if (subComponent.ContainsKey ("UId")) {
                                            if (subComponent ["UId"].ToString () == jsonComponent ["gui/status"].ToString ()) {
                                                statusComponent = subComponent;
                                                break;
                                            }
                                        }
                                    }
                                    if (statusComponent != null) {
                                        comp_ibeacon.Status = parse_scene_component (statusComponent ["UId"].ToString (),
                                            statusComponent ["type"].ToString (), statusComponent) as SceneGraph.Switch;
                                        if (comp_ibeacon.Status != null) {
                                            scene_update_component_reference (statusComponent ["UId"].ToString (), comp_ibeacon.Status);
                                        }
                                    }
                                }
                            }
                            if (jsonComponent.ContainsKey ("gui/statuslevel")) {
                                // TryParse uses the current culture's decimal separator. When
                                // parsing fails, StatusLevel keeps the value it already had.
                                var fNTmp = -1.0f;
                                if (float.TryParse (jsonComponent ["gui/statuslevel"].ToString (), out fNTmp)) {
                                    comp_ibeacon.StatusLevel = fNTmp;
                                }
                            }
                            // The iBeacon goes to the scene's iBeacon list. It is not put in
                            // dic_compos, so it takes no part in the parent linking below.
                            m_scene.iBeacons.Add (comp_ibeacon);
                            break;
                        default:
                            // Any other type, except the eve-extra entry, is built by
                            // parse_scene_component and recorded under its reference. Without a
                            // parentUId, the component goes straight under componentsFolder. With
                            // a parentUId, the parent is looked up only after all components
                            // exist, so the order of entries in the file does not matter.
                            if (uid != "eve-extra")
                            {
                                Eden.SceneGraph.Base comp = parse_scene_component (uid, type, jsonComponent);
                                dic_compos.Add (comp.reference, comp);
                                string parentUId = "";
                                if (jsonComponent.ContainsKey ("parentUId"))
                                {
                                    parentUId = syvelinJson.GetValueAsString(jsonComponent ["parentUId"]);
                                }
                                else
                                {
                                    m_scene.componentsFolder.AddChild (comp);
                                }
                                dic_compos_parentsUId.Add (comp.reference, parentUId);
                            }
                            break;
                    }
                    #endregion
                }
                // Attaches each child to its parent by reference. A parentUId that names no entry
                // of dic_compos, such as a type handled by its own case above or a skipped one,
                // leaves the child unattached by this loop. Entries recorded with the empty parent
                // id were already placed under componentsFolder.
                foreach (KeyValuePair<string, string> keyvalue in dic_compos_parentsUId)
                {
                    if (dic_compos.ContainsKey (keyvalue.Value))
                    {
                        var parent = dic_compos [keyvalue.Value];
                        var child = dic_compos [keyvalue.Key];
                        parent.AddChild (child);
                    }
                }
                dic_compos.Clear ();
                dic_compos = null;
                dic_compos_parentsUId.Clear ();
                dic_compos_parentsUId = null;
                jsonComponents.Clear ();
                jsonComponents = null;
                // Scene images are emptied here, so the loading loop at the end sees only the
                // entries added after this point.
                m_scene.images.Clear ();

                //	USER STYLE
                parse_user_ui_style();

                //	USER UI INCLUDING SCENES AND SUBSCENES
                parse_user_root();

                //	USER UI
                parse_user_ui();

                // Resolves the links recorded in m_gui_linked_components. Each referenced
                // component is first looked up in the scene. A reference not found there is loaded
                // as a global component through parse_global_component_wihtout_duplicates and
                // linked all the same.
                foreach (Eden.SceneGraph.Base baseComp in m_gui_linked_components.Keys)
                {
                    List<string> references = new List<string> ();
                    if (m_gui_linked_components.TryGetValue (baseComp, out references))
                    {
                        foreach (string reference in references)
                        {
                            var linkBaseComp = scene.GetComponentByReference (reference);
                            if (linkBaseComp != null)
                            {
                                baseComp.SetLinkWith (linkBaseComp);
                            }
                            else
                            {
                                Console.WriteLine ("Gui Linked Component, " + reference + " not found load it as global component.");
                                linkBaseComp = parse_global_component_wihtout_duplicates (reference);
                                baseComp.SetLinkWith (linkBaseComp);
                            }
                        }
                    }
                }
                // Calendars are resolved in two steps. A calendar with week timer references gets
                // its own SceneWeekTimerCollection. The calendars and timers used in this step are
                // queued and removed afterwards, because a Dictionary cannot be changed while
                // foreach walks it.
                var weekTimerCalendarsRemoveQueue = new List<string> ();
                var weekTimersRemoveQueue = new List<string> ();
                foreach (KeyValuePair<string, SceneGraph.Base> pair in tmp_weekTimerCalendar_dic)
                {
                    Eden.SceneGraph.WeekTimerCalendar pairValue = pair.Value as Eden.SceneGraph.WeekTimerCalendar;
                    if (tmp_dic_weekTimerCalendar_weekTimerReferences.ContainsKey (pairValue.reference))
                    {
                        var weekTimerCollection = new SceneWeekTimerCollection ();
                        scene_update_component_reference (pairValue.reference, pairValue);
                        List<string> weekTimersReferences = tmp_dic_weekTimerCalendar_weekTimerReferences[pairValue.reference];
                        for (int j = 0; j < weekTimersReferences.Count; j++)
                        {
                            // Only referenced timers that were collected as weektimer components
                            // are used. A reference that parses as a uint, such as "1234", enters
                            // the collection as 1234. A non-numeric reference is left out of the
                            // collection, but that timer is still registered and added to the
                            // scene.
                            if (tmp_weekTimer_dic.ContainsKey (weekTimersReferences[j]))
                            {
                                SceneGraph.WeekTimer weekTimer = tmp_weekTimer_dic[weekTimersReferences[j]] as Eden.SceneGraph.WeekTimer;
                                uint reference = 0;
                                if (UInt32.TryParse(weekTimer.reference, out reference))
                                {
                                    weekTimerCollection.AddTimerWeek(weekTimer.name, reference, weekTimer.isDefault);
                                }
                                scene_update_component_reference (weekTimer.reference, weekTimer);
                                m_scene.weekTimers.Add (weekTimer.reference, weekTimer);
                                weekTimersRemoveQueue.Add (weekTimersReferences[j]);
                            }
                        }
                        // The same collection is passed through SetTimers to every component
                        // registered under each UId the calendar controls.
                        if (tmp_dic_weekTimerCalendar_componentsReferences.ContainsKey(pairValue.reference))
                        {
                            weekTimersReferences = tmp_dic_weekTimerCalendar_componentsReferences[pairValue.reference];
                            for (int j = 0; j < weekTimersReferences.Count; j++)
                            {
                                if (m_scene.components.ContainsKey (weekTimersReferences [j]))
                                {
                                    var baseList = m_scene.components [weekTimersReferences [j]];
                                    for (int i = 0; i < baseList.Count; i++)
                                    {
                                        var baseComp = baseList [i] as Eden.SceneGraph.Base;
                                        baseComp.SetTimers (weekTimerCollection);
                                    }
                                }
                            }
                        }
                        // Every WeekTimerCalendar registered under the calendar's own reference
                        // gets the collection. Other types under that reference are skipped by the
                        // as-cast.
                        if (m_scene.components.ContainsKey (pairValue.reference))
                        {
                            var baseList = m_scene.components [pairValue.reference];
                            for (int i = 0; i < baseList.Count; i++)
                            {
                                var baseComp = baseList [i] as Eden.SceneGraph.WeekTimerCalendar;
                                if (baseComp != null)
                                {
                                    baseComp.SetWeekTimerCollection (weekTimerCollection);
                                }
                            }
                        }
                        weekTimerCalendarsRemoveQueue.Add (pair.Key);
                    }
                }
                for (int k = 0; k < weekTimerCalendarsRemoveQueue.Count; k++)
                {
                    tmp_weekTimerCalendar_dic.Remove (weekTimerCalendarsRemoveQueue[k]);
                }
                for (int k = 0; k < weekTimersRemoveQueue.Count; k++)
                {
                    tmp_weekTimer_dic.Remove (weekTimersRemoveQueue[k]);
                }
                // Handles calendars without week timer references, but break ends the loop after
                // the first one. That calendar is registered and given m_scene.timers, the shared
                // collection. Every week timer not claimed above goes into m_scene.timers. Any
                // further leftover calendar is neither registered nor given a collection.
                foreach (KeyValuePair<string, SceneGraph.Base> pair in tmp_weekTimerCalendar_dic)
                {
                    Eden.SceneGraph.WeekTimerCalendar pairValue = pair.Value as Eden.SceneGraph.WeekTimerCalendar;
                    if (!m_scene.weekTimersCalendars.ContainsKey (pairValue.reference))
                    {
                        m_scene.weekTimersCalendars.Add (pairValue.reference, new List<Base> ());
                    }
                    scene_update_component_reference (pairValue.reference, pairValue);
                    foreach (KeyValuePair<string, SceneGraph.Base> weekTimerPair in tmp_weekTimer_dic)
                    {
                        SceneGraph.WeekTimer weekTimer = weekTimerPair.Value as Eden.SceneGraph.WeekTimer;
                        uint reference = 0;
                        if (UInt32.TryParse(weekTimer.reference, out reference))
                        {
                            m_scene.timers.AddTimerWeek(weekTimer.name, reference, weekTimer.isDefault);
                        }
                        scene_update_component_reference (weekTimer.reference, weekTimer);
                        m_scene.weekTimers.Add (weekTimer.reference, weekTimer);
                    }
                    if (m_scene.components.ContainsKey (pairValue.reference))
                    {
                        var baseList = m_scene.components [pairValue.reference];
                        for (int i = 0; i < baseList.Count; i++)
                        {
                            var baseComp = baseList [i] as Eden.SceneGraph.WeekTimerCalendar;
                            if (baseComp != null)
                            {
                                baseComp.SetWeekTimerCollection (m_scene.timers);
                            }
                        }
                    }
                    break;
                }
                // Images are loaded last, after the parse data is released. Each entry collected
                // since the images list was cleared is loaded once.
                destroy_parse_source_data ();

                foreach (KeyValuePair<string, Eden.SceneGraph.SourceImage> pair in m_scene.images)
                {
                    load_images_from_db (pair.Value);
                }

            }
            catch (Exception e)
            {
                // The exception is logged and rethrown with throw;, which keeps its stack trace.
                // The scene keeps whatever was built before the failure.
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Builds the scene from a JSON project string with a nested scene node. The version fields
        /// are reset to zero and an empty patch before the tree is reset.
        /// </summary>
        public void ParseFromJson (string strJsonProject, string serverVersion)
        {
            try
            {
                m_serverV0 = 0;
                m_serverV1 = 0;
                m_serverV2 = 0;
                m_serverPatch = "";
                Destroy ();
                m_jsonRoot = syvelinJson.Parse (strJsonProject);
                if (m_jsonRoot == null)
                {
                    throw new syvelinException (EError.Failed, "No root node found");
                }
                Dictionary<string, object> jsonScene = null;
                // The scene node is required; its parameters and children are optional.
                if (m_jsonRoot.ContainsKey ("scene"))
                {
                    jsonScene = syvelinJson.GetNode (m_jsonRoot ["scene"]);
                }
                else
                {
                    throw new syvelinException (EError.Failed, "No scene node found");
                }
                List<object> jsonParameters = null;
                if (jsonScene.ContainsKey ("parameters"))
                {
                    jsonParameters = syvelinJson.GetArray (jsonScene ["parameters"]);
                    // Parameter names are matched without regard to case. An eveStyle value of
                    // "map" in any case turns isGuiMapStyle on, and any other value turns it off.
                    // eveUser sets the scene name. Every parameter needs a name key, and a matched
                    // one also needs a value key.
                    for (int i = 0; i < jsonParameters.Count; i++)
                    {
                        Dictionary<string, object> jsonParam = syvelinJson.GetNodeAt (jsonParameters, i);
                        if (string.Equals ("eveStyle", syvelinJson.GetValueAsString (jsonParam ["name"]), StringComparison.CurrentCultureIgnoreCase))
                        {
                            m_scene.isGuiMapStyle = string.Equals ("map", syvelinJson.GetValueAsString (jsonParam ["value"]), StringComparison.CurrentCultureIgnoreCase);
                        }
                        else
                        if (string.Equals ("eveUser", syvelinJson.GetValueAsString (jsonParam ["name"]), StringComparison.CurrentCultureIgnoreCase))
                        {
                            m_scene.name = syvelinJson.GetValueAsString (jsonParam ["value"]);
                        }
                    }
                }
                // Each top-level child is parsed recursively with m_scene as its parent. A child
                // that fails is logged and yields null, so its siblings are still loaded.
                if (jsonScene.ContainsKey ("children"))
                {
                    List<object> jsonChildren = syvelinJson.GetArray (jsonScene ["children"]);
                    for (int j = 0; j < jsonChildren.Count; j++)
                    {
                        Dictionary<string, object> jsonChild = syvelinJson.GetNodeAt (jsonChildren, j);
                        parse_component_recursive (m_scene, jsonChild);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from the required-node checks or from the JSON parser are logged and
                // rethrown to the caller.
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Releases parse source data and replaces the Scene under root. Unlike the parse methods,
        /// it swallows exceptions after logging them, so a failed reset does not reach the caller.
        /// </summary>
        public void Destroy ()
        {
            try
            {
                destroy_parse_source_data ();
                init_members ();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Builds one component from jsonReference, puts it under parent and adds it to its scene's
        /// full-name lookup. It then does the same for each child, so the tree mirrors the JSON
        /// nesting. A null node, a null component or a caught error gives null, and that node's
        /// children are not parsed. Each level catches its own errors, so one failing child does
        /// not stop its siblings.
        /// </summary>
        Eden.SceneGraph.Base parse_component_recursive (Eden.SceneGraph.Base parent, Dictionary<string, object> jsonReference)
        {
            Eden.SceneGraph.Base ret = null;
            try
            {
                if (jsonReference != null)
                {
                    ret = parse_quantum_component (jsonReference);
                    if (ret != null)
                    {
                        ret.SetParent (parent);
                        ret.scene.add_fullname_reference (ret);
                        if (jsonReference.ContainsKey ("children"))
                        {
                            List<object> jsonChildren = syvelinJson.GetArray (jsonReference ["children"]);
                            for (int i = 0; i < jsonChildren.Count; i++)
                            {
                                Dictionary<string, object> jsonChild = syvelinJson.GetNodeAt (jsonChildren, i);
                                parse_component_recursive (ret, jsonChild);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Turns one node into a component. The type and data come from the parameters array. The
        /// data value is Base64 text, decoded with Globals.encoding and parsed as JSON. When a
        /// parameter name appears twice, the last value wins.
        /// </summary>
        Eden.SceneGraph.Base parse_quantum_component (Dictionary<string, object> jsonComponent)
        {
            Eden.SceneGraph.Base component = null;
            try
            {
                string name = syvelinJson.GetValueAsString (jsonComponent ["name"]);
                string type = "";
                Dictionary<string, object> jsonSubComponent = null;
                if (jsonComponent.ContainsKey ("parameters"))
                {
                    List<object> jsonParameters = syvelinJson.GetArray (jsonComponent ["parameters"]);
                    for (int i = 0; i < jsonParameters.Count; i++)
                    {
                        Dictionary<string, object> jsonParam = syvelinJson.GetNodeAt (jsonParameters, i);
                        string strParam = syvelinJson.GetValueAsString (jsonParam ["name"]);
                        if (string.Equals ("type", strParam, StringComparison.CurrentCultureIgnoreCase))
                        {
                            type = syvelinJson.GetValueAsString (jsonParam ["value"]);
                        }
                        else
                        if (string.Equals ("data", strParam, StringComparison.CurrentCultureIgnoreCase))
                        {
                            jsonSubComponent = syvelinJson.Parse (Globals.encoding.GetString (Convert.FromBase64String (syvelinJson.GetValueAsString (jsonParam ["value"]))));
                        }
                    }
                }
                // mainbar and tabbar are built directly, take one icon from the data node itself,
                // and skip the reference and tag registration below. Every other type needs a data
                // node with a type key; parse_component builds it, and its reference comes from
                // the data's UId.
                bool resolveChilds = true;
                switch (type)
                {
                    case "mainbar":
                        component = new MainBar (m_scene);
                        resolveChilds = false;
                        component.name = name;
                        if (jsonSubComponent != null)
                        {
                            component.icons.Add (parse_icon (jsonSubComponent, component));
                        }
                        break;
                    case "tabbar":
                        component = new TabBar (m_scene);
                        resolveChilds = false;
                        component.name = name;
                        if (jsonSubComponent != null)
                        {
                            component.icons.Add (parse_icon (jsonSubComponent, component));
                        }
                        break;
                    default:
                        // A node without data, or whose data has no type key, creates no
                        // component. The handler below then returns null for that node.
                        if (jsonSubComponent != null)
                        {
                            if (jsonSubComponent.ContainsKey ("type"))
                            {
                                component = parse_component (syvelinJson.GetValueAsString (jsonSubComponent ["type"]), jsonSubComponent);
                                // Once a type is present, UId is required: a missing one throws,
                                // and the node yields null.
                                component.reference = syvelinJson.GetValueAsString (jsonSubComponent ["UId"]);
                                component.name = name;
                            }
                            if (jsonSubComponent.ContainsKey ("icons"))
                            {
                                List<object> jsonIcons = syvelinJson.GetArray (jsonSubComponent ["icons"]);
                                for (int i = 0; i < jsonIcons.Count; i++)
                                {
                                    component.icons.Add (parse_icon (syvelinJson.GetNodeAt (jsonIcons, i), component));
                                }
                            }
                        }
                        break;
                }

                // The component is registered under its reference and under each of its tags, so
                // it can be found either way. A null tags array skips the tag step.
                if (resolveChilds)
                {
                    scene_update_component_reference (component.reference, component);
                    if (component.tags != null) {
                        for (int i = 0; i < component.tags.Length; i++) {
                            scene_update_component_tags_reference (component.tags[i], component);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and the node yields null instead of propagating. This lets
                // parse_component_recursive drop just this node and its children.
                Console.WriteLine(e);
                component = null;
            }
            return component;
        }
    }
}
