/*
 * Builds the scene's user interface from the current user's JSON, held in m_jsonCurrentUser, and
 * from the component templates in m_jsonComponents. parse_user_ui_style sets m_scene.isGuiMapStyle
 * to choose between a map layout and a classic layout. parse_user_root and parse_user_ui both
 * branch on that flag, so it must be set first for their output to match the data. In map layout
 * each UI entry becomes a MainBar holding TabBars, which hold positioned components; in classic
 * layout the entries are linked by parent uid into a tree of bars and list components. The
 * component helpers read a template by reference, build it through parse_component, attach tags,
 * the cache flag and icons, and register it with scene_update_component_reference; the two global
 * variants also keep per-reference lists in m_linkedComponents. Every method catches its own
 * exceptions and writes them to the console, so a bad entry stops the rest of that method's work
 * but not its caller's.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace syvelin.Eden
{
    public partial class SceneGraph
    {
        /// <summary>
        /// Walks the current user's "UI" array and adds the resulting bars to m_scene. Any
        /// exception, including the syvelinException thrown for a null component, ends the whole
        /// walk at that point. Nodes already added to the scene stay there, and later entries are
        /// not built.
        /// </summary>
        private void parse_user_ui()
        {
            try
            {
                // The "UI" array is read before the style check because both layouts iterate over
                // the same entries.
                List<object> _uiMap = syvelinJson.GetArray(m_jsonCurrentUser["UI"]);
                if (m_scene.isGuiMapStyle)
                {

                    // Map layout: each top-level entry yields one MainBar, and each element of its
                    // "maps" array yields one TabBar under it, with that map's components placed
                    // below the tab bar.
                    for (int ui_map_idx = 0; ui_map_idx < _uiMap.Count; ++ui_map_idx)
                    {
                        // UI MAP                    
                        Dictionary<string, Object> jsonUIMap = syvelinJson.GetNodeAt((List<Object>)_uiMap, ui_map_idx);

                        List<Object> jsonMaps = syvelinJson.GetArray(jsonUIMap["maps"]);
                        // MainBar

                        MainBar mainBar = new MainBar(m_scene); // created root                    
                        // The "icon" key is indexed directly, so an entry without it throws and
                        // aborts the parse of this and all remaining entries.
                        mainBar.icons.Add(parse_icon(syvelinJson.GetNode(jsonUIMap["icon"]), mainBar));
                        mainBar.name          = syvelinJson.GetValueAsString(jsonUIMap["name"]);
                        // A missing key leaves accessPassword as the constructor set it. A present
                        // but empty value is stored as an empty string instead of being passed to
                        // Utility.GetMD5String.
                        if (jsonUIMap.ContainsKey("accesspassword"))
                        {
                            string apwd = syvelinJson.GetValueAsString(jsonUIMap["accesspassword"]);
                            if (!string.IsNullOrEmpty(apwd))
                                mainBar.accessPassword = Utility.GetMD5String(syvelinJson.GetValueAsString(jsonUIMap["accesspassword"]));
                            else
                                mainBar.accessPassword = "";
                        }
                        // The main bar is attached to the scene before its tab bars are parsed, so
                        // a failure inside a later map still leaves this bar in the scene,
                        // possibly with only some of its tabs.
                        m_scene.AddChild(mainBar);

                        for (int map_idx = 0; map_idx < jsonMaps.Count; ++map_idx)
                        {
                            // TabBar

                            Dictionary<string, Object> jsonMap              = syvelinJson.GetNode(jsonMaps[map_idx]);
                            // The "color" node and the "components" array are required: a missing
                            // key throws before the TabBar is created.
                            Dictionary<string, Object> jsonColor            = syvelinJson.GetNode(jsonMap["color"]);                            
                            List<Object>               jsonComponents       = syvelinJson.GetArray(jsonMap["components"]);
                            TabBar                     tabBar               = new TabBar(m_scene); // created root                    
                            tabBar.icons.Add(parse_icon(syvelinJson.GetNode(jsonMap["icon"]), tabBar)); // icon
                            tabBar.name          = syvelinJson.GetValueAsString(jsonMap["name"]);


                            if (jsonMap.ContainsKey("accesspassword"))
                            {
                                string apwd = syvelinJson.GetValueAsString(jsonMap["accesspassword"]);
                                if(!string.IsNullOrEmpty(apwd))
                                    tabBar.accessPassword = Utility.GetMD5String(syvelinJson.GetValueAsString(jsonMap["accesspassword"]));
                                else
                                    tabBar.accessPassword = "";
                            }
                            // Each channel goes through Byte.Parse, so it must be a decimal
                            // integer from 0 to 255; for example "300" throws an OverflowException
                            // and aborts the parse. Alpha is fixed to fully opaque.
                            tabBar.color.r = Byte.Parse(syvelinJson.GetValueAsString(jsonColor["R"]));
                            tabBar.color.g = Byte.Parse(syvelinJson.GetValueAsString(jsonColor["G"]));
                            tabBar.color.b = Byte.Parse(syvelinJson.GetValueAsString(jsonColor["B"]));
                            tabBar.color.a = (Byte)255;
                            // An empty background keeps whatever background the TabBar constructor
                            // set.
                            string jsonBackground = syvelinJson.GetValueAsString(jsonMap["background"]);

                            if (!string.IsNullOrEmpty(jsonBackground))
                            {
                                tabBar.background.id = jsonBackground;
                                tabBar.background.path = parse_resource_id(tabBar.background.id);
                                if (!string.IsNullOrEmpty(tabBar.background.id))
                                {
                                    // Images are shared by id. The first user of an id registers
                                    // it through scene_add_reference_image. Later users replace
                                    // their own SourceImage with the instance already stored in
                                    // m_scene.images, so the path resolved just above is kept only
                                    // for the first one.
                                    if (!m_scene.images.ContainsKey(tabBar.background.id))
                                        scene_add_reference_image(tabBar, tabBar.background.id, tabBar.background);
                                    else
                                        tabBar.background = m_scene.images[tabBar.background.id];
                                }
                            }
                            // The three flags share one try block. If "trasparent" is missing or
                            // is not a valid Boolean, the two later flags are never read and keep
                            // their defaults, but the tab is still built.
                            try
                            {
                                tabBar.isTransparent      = Boolean.Parse(syvelinJson.GetValueAsString(jsonMap["trasparent"]));
                                tabBar.isBackgroundVisible = Boolean.Parse(syvelinJson.GetValueAsString(jsonMap["imageVisible"]));
                                tabBar.isGesturable = Boolean.Parse(syvelinJson.GetValueAsString(jsonMap["gesturable"]));
                            }
                            catch (Exception eFlags)
                            {
                                Console.WriteLine(eFlags);
                            }
                            // The default location is one-based: for example, the third map of the
                            // first UI entry gives x = 1, y = 3. Later matches overwrite earlier
                            // ones, so the last tab marked as default wins.
                            if (jsonMap.ContainsKey("defaulttab"))
                            {
                                bool defaultTab = false;
                                if(Boolean.TryParse(syvelinJson.GetValueAsString(jsonMap["defaulttab"]), out defaultTab))
                                {
                                    if(defaultTab)
                                    {
                                        m_scene.defaultLocaltion.x = ui_map_idx + 1;
                                        m_scene.defaultLocaltion.y = map_idx + 1;
                                    }
                                }
                            }
                            // The tab is attached before its components are parsed, so a failing
                            // component leaves the tab in place, holding only the components that
                            // came before it.
                            mainBar.AddChild(tabBar); // added root
                            // Components
                            if (jsonComponents.Count > 0)
                            {
                                for (int cidx = 0; cidx < jsonComponents.Count; ++cidx)
                                {
                                    Dictionary<string, Object> jsonUIComponent = syvelinJson.GetNodeAt((List<Object>)jsonComponents, cidx);
                                    // parse_user_map_component returns null when its own parsing
                                    // fails early. That null is turned into a syvelinException
                                    // here, so the failure stops the outer loop instead of
                                    // inserting an empty child.
                                    SceneGraph.Base component = parse_user_map_component(jsonUIComponent);
                                    if (component == null)
                                        throw new syvelinException(EError.InvalidPointer, "component == null");
                                    tabBar.AddChild(component);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Classic layout: entries form a tree through "UId" and "parentUid". Nodes are
                    // created in one pass and stored by uid. Parent links are recorded in
                    // deferMatching and resolved only after that pass, so a child may appear in
                    // the array before its parent.
                    Dictionary<string, Tree> uiComponents = new Dictionary<string, Tree>();
                    Dictionary<string, string> deferMatching = new Dictionary<string, string>(); // childUid, parentUid
                    for (int ui_map_idx = 0; ui_map_idx < _uiMap.Count; ++ui_map_idx)
                    {
                        // UI MAP                    
                        Dictionary<string, Object> jsonUIMap = syvelinJson.GetNodeAt((List<Object>)_uiMap, ui_map_idx);
                        // uid is the key into uiComponents; a repeated uid makes Dictionary.Add
                        // throw and aborts the parse.
                        string uid = syvelinJson.GetValueAsString(jsonUIMap["UId"]);
                        // An entry without "parentUid" is a root. With "referenceUId" it is a list
                        // component built from a template; otherwise it is a plain MainBar with
                        // its own icon.
                        if (!jsonUIMap.ContainsKey("parentUid"))
                        {
                            SceneGraph.Base root = null;

                            if (jsonUIMap.ContainsKey("referenceUId"))
                            {
                                root = parse_user_list_component(jsonUIMap);
                                if (root == null)
                                    throw new syvelinException(EError.InvalidPointer, "component == null");
                            }
                            else
                            {
                                root = new MainBar(m_scene); // created root                    
                                root.icons.Add(parse_icon(syvelinJson.GetNode(jsonUIMap["icon"]), root));
                            }
                            // Roots always get uiLevel 0 and the Icon style, whatever the template
                            // produced.
                            root.uiLevel = 0;
                            root.eGfxStyle = EGfxStyle.Icon;
                            root.name = syvelinJson.GetValueAsString(jsonUIMap["name"]);
                            if (jsonUIMap.ContainsKey("accesspassword"))
                            {
                                string apwd = syvelinJson.GetValueAsString(jsonUIMap["accesspassword"]);
                                if (!string.IsNullOrEmpty(apwd))
                                    root.accessPassword = Utility.GetMD5String(syvelinJson.GetValueAsString(jsonUIMap["accesspassword"]));
                                else
                                    root.accessPassword = "";
                            }
                            m_scene.AddChild(root); // added root
                            // The cast to Tree requires the root to accept children. A component
                            // type that is not a Tree throws InvalidCastException here, after the
                            // root has already been added to the scene.
                            uiComponents.Add(uid, (Tree)root);
                        }
                        else
                        {

                            // The child level comes from "UILevel": only the exact string
                            // "level-12" gives level 1 with the Icon style. Any other value,
                            // including one that differs only in case, gives level 2 with the Row
                            // style. The key is indexed directly, so it must be present.
                            Int32 levelUI = 2;
                            EGfxStyle gfxStyle = EGfxStyle.Row;
                            if (string.Equals(syvelinJson.GetValueAsString(jsonUIMap["UILevel"]), "level-12"))
                            {
                                gfxStyle = EGfxStyle.Icon;
                                levelUI = 1;
                            }
                            else
                            {
                                levelUI = 2;
                            }
                            SceneGraph.Base parent = null;
                            string parentUid = syvelinJson.GetValueAsString(jsonUIMap["parentUid"]);
                            // Without "referenceUId" the child is a TabBar container; with it, the
                            // child is a list component from a template. Both are stored by uid so
                            // that other entries can name them as parent.
                            if (!jsonUIMap.ContainsKey("referenceUId"))
                            {
                                parent = new TabBar(m_scene); // created root                    
                                parent.icons.Add(parse_icon(syvelinJson.GetNode(jsonUIMap["icon"]), parent));
                                parent.name = syvelinJson.GetValueAsString(jsonUIMap["name"]);
                                if (jsonUIMap.ContainsKey("accesspassword"))
                                {
                                    string apwd = syvelinJson.GetValueAsString(jsonUIMap["accesspassword"]);
                                    if (!string.IsNullOrEmpty(apwd))
                                        parent.accessPassword = Utility.GetMD5String(syvelinJson.GetValueAsString(jsonUIMap["accesspassword"]));
                                    else
                                        parent.accessPassword = "";
                                }
                                uiComponents.Add(uid, (Tree)parent);
                            }
                            else
                            {
                                parent = parse_user_list_component(jsonUIMap);
                                parent.name = syvelinJson.GetValueAsString(jsonUIMap["name"]);
                                if (parent == null)
                                    throw new syvelinException(EError.InvalidPointer, "component == null");
                               
                                if (jsonUIMap.ContainsKey("accesspassword"))
                                {
                                    string apwd = syvelinJson.GetValueAsString(jsonUIMap["accesspassword"]);
                                    if(!string.IsNullOrEmpty(apwd))
                                        parent.accessPassword = Utility.GetMD5String(syvelinJson.GetValueAsString(jsonUIMap["accesspassword"]));
                                    else
                                        parent.accessPassword = "";
                                }
                                uiComponents.Add(uid, (Tree)parent);
                            }

                            // Level and style are applied after creation in both branches,
                            // overriding any values set by the constructor or the template.
                            parent.uiLevel = levelUI;
                            parent.eGfxStyle = gfxStyle;

                            // Only the uid pair is recorded now; the actual AddChild waits until
                            // every entry has been created.
                            deferMatching.Add(uid, parentUid);
                        }
                    }
                    // deferred pending matching
                    foreach (var elem in deferMatching)
                    {
                        // A parentUid that names no created entry throws KeyNotFoundException,
                        // which stops the linking of all later pairs. Pairs already linked stay
                        // linked. Children that are never linked are not in the scene, since only
                        // roots were added to m_scene.
                        Tree parent = uiComponents[elem.Value];
                        parent.AddChild(uiComponents[elem.Key]);
                    }
                    // The lookup tables are needed only during this pass; the nodes stay reachable
                    // through the scene tree.
                    uiComponents.Clear();
                    uiComponents = null;
                    deferMatching.Clear();
                    deferMatching = null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return;
        }

        /// <summary>
        /// Builds a classic-layout list component from the template named by the entry's
        /// "referenceUId". Returns null if reading the entry or constructing the component throws.
        /// If only icon parsing fails, the component is still returned but is not registered by
        /// scene_update_component_reference.
        /// </summary>
        private SceneGraph.Base parse_user_list_component(Dictionary<string, Object> jsonUIComponent)
        {
            SceneGraph.Base component = null;
            try
            {
                Dictionary<string, Object> jsonComponent = null; // component
                List<Object>               jsonIcons     = null; // multi icons
                // The entry's own "icon" is read up front even when the template supplies an
                // "icons" array, so the key must exist for the method to succeed.
                Dictionary<string, Object> jsonIcon      = syvelinJson.GetNode(jsonUIComponent["icon"]); // icon

                string reference = syvelinJson.GetValueAsString(jsonUIComponent["referenceUId"]);
                string tagType   = "";
                string[] tags    = null;
                bool isWithoutCache = false;

                // A reference missing from m_jsonComponents is not rejected here: parse_component
                // then receives an empty type and a null template, and what it builds from that is
                // up to parse_component.
                if (m_jsonComponents.ContainsKey(reference))
                {
                    jsonComponent = m_jsonComponents[reference];
                    tagType       = syvelinJson.GetValueAsString(jsonComponent["type"]);                    
                    if (jsonComponent.ContainsKey("cache"))
                    {
                        // The "cache" value is copied as it is into withoutCache. bool.Parse
                        // throws on anything other than a Boolean string, which aborts this
                        // component.
                        isWithoutCache = bool.Parse(syvelinJson.GetValueAsString(jsonComponent["cache"]));
                    }
                    if (jsonComponent.ContainsKey("tags"))
                    {
                        string alltags = syvelinJson.GetValueAsString(jsonComponent["tags"]);
                        if (!string.IsNullOrEmpty(alltags))
                        {
                            // Tags are lower-cased and split on '|': for example "Light|Kitchen"
                            // becomes "light" and "kitchen". Empty segments are kept, so "a||b"
                            // gives three tags with an empty middle one.
                            tags = alltags.ToLower().Split(new Char[] { '|' });
                        }
                    }
                    // A found template must contain an "icons" key, since it is indexed directly;
                    // jsonIcons stays null only when no template matched.
                    jsonIcons = syvelinJson.GetArray(jsonComponent["icons"]);
                }

                component = parse_component(tagType, jsonComponent);
                component.reference = reference;
                component.tags = tags; // <-- tags
                component.withoutCache = isWithoutCache;
                try
                {                    
                    // Template icons take precedence; the entry's own single icon is used only
                    // when no template matched.
                    if (jsonIcons != null)
                    {
                        for (int i=0; i < jsonIcons.Count; ++i)
                        {
                            component.icons.Add(parse_icon(syvelinJson.GetNodeAt(jsonIcons, i), component));
                        }
                    }
                    else
                        component.icons.Add(parse_icon(jsonIcon, component));
                }
                catch (Exception e)
                {
                    // The wrapped exception names the reference, so the console log shows which
                    // item failed; the outer handler below catches it.
                    throw new syvelinException(EError.Failed,"Icon parse error for item "+ reference + "\n" + e.ToString());
                }
                // Registration happens last, so only components whose icons all parsed are
                // registered.
                scene_update_component_reference(component.reference, component);
            }
            catch (Exception eReadScene)
            {
                Console.WriteLine(eReadScene);
            }
            return component;
        }


        /// <summary>
        /// Builds one map-layout component from its placement entry. Template data comes from
        /// m_jsonComponents via "reference"; icons, name, position, scale and display options come
        /// from the entry itself. Required keys are indexed directly. If "icons", "position" or
        /// "reference" is missing, the method returns null. If a later step fails, it returns the
        /// partly filled component, unregistered.
        /// </summary>
        private SceneGraph.Base parse_user_map_component(Dictionary<string, Object> jsonUIComponent)
        {
            SceneGraph.Base component = null;
            try
            {
                Dictionary<string, Object> jsonComponent = null; // component
                List<Object> jsonIcons                   = syvelinJson.GetArray(jsonUIComponent["icons"]); // multi icons
                Dictionary<string, Object> jsonPosition  = syvelinJson.GetNode(jsonUIComponent["position"]); // position

                string reference = syvelinJson.GetValueAsString(jsonUIComponent["reference"]);
                string tagType = "";
                string[] tags = null;
                bool isWithoutCache = false;
                // A missing template leaves the type empty and the template null for
                // parse_component, as in the list variant.
                if (m_jsonComponents.ContainsKey(reference))
                {
                    jsonComponent = m_jsonComponents[reference];
                    tagType = syvelinJson.GetValueAsString(jsonComponent["type"]); 
                    if(jsonComponent.ContainsKey("cache") )
                    {
                        isWithoutCache = bool.Parse(syvelinJson.GetValueAsString(jsonComponent["cache"]));
                    }
                    if (jsonComponent.ContainsKey("tags"))
                    {
                        string alltags = syvelinJson.GetValueAsString(jsonComponent["tags"]);
                        if(!string.IsNullOrEmpty(alltags))
                        {
                            tags = alltags.ToLower().Split(new Char[] {'|'});
                        }
                    }
                }

                component = parse_component(tagType, jsonComponent);
                component.reference = reference;
                component.tags = tags;
                component.withoutCache = isWithoutCache;
                // Unlike the list variant, icons come only from the placement entry, never from
                // the template.
                for (int i=0; i < jsonIcons.Count; ++i)
                {
                    component.icons.Add(parse_icon(syvelinJson.GetNodeAt(jsonIcons, i), component));
                }
                component.name = syvelinJson.GetValueAsString(jsonUIComponent["name"]);
                // Coordinates must be integers; for example "12.5" throws FormatException and
                // leaves the component partly filled.
                component.position.x = Int32.Parse(syvelinJson.GetValueAsString(jsonPosition["x"]));
                component.position.y = Int32.Parse(syvelinJson.GetValueAsString(jsonPosition["y"]));

                 // The invariant culture fixes the decimal point, so "1.5" parses as 1.5 even
                 // where the system culture uses a comma.
                 component.scaleFactor = Single.Parse(syvelinJson.GetValueAsString(jsonUIComponent["scaleFactor"]), CultureInfo.InvariantCulture);
                component.scaleSize.w = Single.Parse(syvelinJson.GetValueAsString(jsonUIComponent["scaleFactorWidth"]), CultureInfo.InvariantCulture);
                component.scaleSize.h = Single.Parse(syvelinJson.GetValueAsString(jsonUIComponent["scaleFactorHeight"]), CultureInfo.InvariantCulture);
                if (jsonUIComponent.ContainsKey("bold"))
                {
                    bool result = false;
                    // The raw value's ToString is used here rather than GetValueAsString. An
                    // unparsable value just leaves boldText false instead of aborting the
                    // component.
                    Boolean.TryParse(jsonUIComponent["bold"].ToString(), out result);
                    component.boldText = result;
                }
                if (jsonUIComponent.ContainsKey("viewmode"))
                {
                    // Any integer outside -1 to 5, as well as a missing key, gives Unknown. A
                    // non-integer string throws and leaves the component partly filled and
                    // unregistered.
                    Int32 viewMode = Int32.Parse(syvelinJson.GetValueAsString(jsonUIComponent["viewmode"]));

                    switch (viewMode)
                    {
                        case -1:
                            component.viewMode = EComponentGuiViewMode.Widget;
                            break;
                        case 0:
                            component.viewMode = EComponentGuiViewMode.Classic;
                            break;
                        case 1:
                            component.viewMode = EComponentGuiViewMode.Modal;
                            break;
                        case 2:
                            component.viewMode = EComponentGuiViewMode.TextOnly;
                            break;
                        case 3:
                            component.viewMode = EComponentGuiViewMode.Hidden;
                            break;
                        case 4:
                            component.viewMode = EComponentGuiViewMode.KeepOpened;
                            break;
                        case 5:
                            component.viewMode = EComponentGuiViewMode.ClassicWithText;
                            break;
                        default:
                            component.viewMode = EComponentGuiViewMode.Unknown;
                            break;
                    }
                }
                else
                    component.viewMode = EComponentGuiViewMode.Unknown;

                // The four disable/hide keys are read only when "disableIconComponent" exists, and
                // then all four must be present. A value that is not empty, "never" or "always"
                // (compared case-insensitively) is taken as another component's reference. For
                // example, disableIcon "Always" with hideIcon "lamp1" records only "lamp1".
                if (jsonUIComponent.ContainsKey("disableIconComponent"))
                {
                    List<string> dependentReferences = new List<string>();
                    component.disableIcon = syvelinJson.GetValueAsString(jsonUIComponent["disableIconComponent"]);
                    component.disableIconValue = syvelinJson.GetValueAsString(jsonUIComponent["disableIconComponentValue"]);
                    component.hideIcon = syvelinJson.GetValueAsString(jsonUIComponent["hideIconComponent"]);
                    component.hideIconValue = syvelinJson.GetValueAsString(jsonUIComponent["hideIconComponentValue"]);
                    if (!string.IsNullOrEmpty(component.disableIcon) && component.disableIcon.ToLower() != "never" && component.disableIcon.ToLower() != "always")
                        dependentReferences.Add(component.disableIcon);
                    
                    if (!string.IsNullOrEmpty(component.hideIcon) && component.hideIcon.ToLower() != "never" && component.hideIcon.ToLower() != "always")
                        dependentReferences.Add(component.hideIcon);
                    
                    // Components with no such reference are not added, so m_gui_linked_components
                    // holds only components that name others.
                    if (dependentReferences.Count > 0)
                    {
                        m_gui_linked_components.Add(component, dependentReferences);
                    }
                }

                if (jsonUIComponent.ContainsKey("uiReadOnly"))
                {
                    // Both flags are optional, but when present they must be valid Booleans;
                    // otherwise the component is returned unregistered.
                    component.readOnly = Boolean.Parse(syvelinJson.GetValueAsString(jsonUIComponent["uiReadOnly"]));
                }
                if (jsonUIComponent.ContainsKey("uiDisableCircle"))
                {
                    component.disableCircle = Boolean.Parse(syvelinJson.GetValueAsString(jsonUIComponent["uiDisableCircle"]));
                }
                // ComputeGuiBehaviour is called only after the view mode, read-only,
                // disable-circle and icon-condition fields are set, so it works from their final
                // values. Registration follows it.
                component.ComputeGuiBehaviour();
                scene_update_component_reference(component.reference, component);
            }
            catch (Exception eReadScene)
            {
                Console.WriteLine(eReadScene);
            }
            return component;
        }

        /// <summary>
        /// Builds a component described inside a scene node. Its reference and name come from the
        /// node's own "UId" and "name" rather than from the template store, its style is Row, and
        /// its icons are optional. It neither touches m_linkedComponents nor calls
        /// scene_update_component_reference. On failure it returns null, or the partly filled
        /// component if parse_component succeeded.
        /// </summary>
        private SceneGraph.Base parse_scene_component(string reference, string type, Dictionary<string, Object> jsonSceneComponent)
        {
            SceneGraph.Base component = null;
            try
            {
                component             = parse_component(type, jsonSceneComponent);
                component.reference   = syvelinJson.GetValueAsString(jsonSceneComponent["UId"]);
                component.name        = syvelinJson.GetValueAsString(jsonSceneComponent["name"]);                
                component.eGfxStyle   = EGfxStyle.Row;
                // "icons" is optional here, unlike in the map and global variants.
                if (jsonSceneComponent.ContainsKey("icons"))
                {
                    List<Object> _icons = syvelinJson.GetArray(jsonSceneComponent["icons"]); // multi icons

                    for (int i=0; i< _icons.Count; ++i)
                    {
                        component.icons.Add(parse_icon(syvelinJson.GetNodeAt(_icons, i), component));
                    }
                }
            }
            catch (Exception eReadScene)
            {
                Console.WriteLine(eReadScene);
            }
            
            return component;
        }


        /// <summary>
        /// Returns one shared instance per reference. If m_linkedComponents already holds a list
        /// for the reference, its first entry is returned; otherwise a newly built component
        /// becomes the only entry of a new list. Repeated calls with the same reference therefore
        /// return the same object.
        /// </summary>
        private SceneGraph.Base parse_global_component_wihtout_duplicates(string reference)
        {
            Base component = null;

            try
            {
                Dictionary<string, Object> jsonComponent = null; // component
                string tagType = "";
                string[] tags = null;
                bool isWithoutCache = false;
                if (m_jsonComponents.ContainsKey(reference))
                {
                    jsonComponent = m_jsonComponents[reference];
                    tagType = syvelinJson.GetValueAsString(jsonComponent["type"]);
                    if (jsonComponent.ContainsKey("cache"))
                    {
                        isWithoutCache = bool.Parse(syvelinJson.GetValueAsString(jsonComponent["cache"]));
                    }
                    if (jsonComponent.ContainsKey("tags"))
                    {
                        string alltags = syvelinJson.GetValueAsString(jsonComponent["tags"]);
                        if (!string.IsNullOrEmpty(alltags))
                        {
                            tags = alltags.ToLower().Split(new Char[] { '|' });
                        }
                    }
                }
                // parse
                if (m_linkedComponents.ContainsKey(reference))
                {
                    // The list may have been started by parse_global_component, in which case its
                    // first element, not the newest, is returned.
                    component = m_linkedComponents[reference][0];
                }
                else
                {
                    // If the reference has no template, jsonComponent is null and reading "icons"
                    // throws. The component from parse_component is then returned without icons,
                    // unregistered and not stored in m_linkedComponents, so the next call builds
                    // another one.
                    component = parse_component(tagType, jsonComponent);
                    component.reference = reference;
                    component.tags = tags;
                    component.withoutCache = isWithoutCache;
                    List<object> jsonIcons = syvelinJson.GetArray(jsonComponent["icons"]); // multi icons
                    for (int i = 0; i < jsonIcons.Count; ++i)
                    {
                        component.icons.Add(parse_icon(syvelinJson.GetNodeAt(jsonIcons, i), component));
                    }
                    component.name = syvelinJson.GetValueAsString(jsonComponent["name"]);
                    scene_update_component_reference(component.reference, component);

                    List<Base> linked = new List<Base>();
                    linked.Add(component);
                    // Storing the list here is what makes later calls take the reuse branch above.
                    m_linkedComponents.Add(reference, linked);
                }

            }
            catch (Exception eReadScene)
            {
                Console.WriteLine(eReadScene);
            }
            return component;
        }


        /// <summary>
        /// Always builds a new component for the reference and appends it to that reference's list
        /// in m_linkedComponents, creating the list on first use, so every instance of a global
        /// component stays reachable from its reference. A missing template is tolerated: icons and
        /// name are then skipped.
        /// </summary>
        private SceneGraph.Base parse_global_component(string reference)
        {
            SceneGraph.Base component = null;
            
            try
            {
                Dictionary<string, Object> jsonComponent = null; // component
                string tagType = "";
                string[] tags = null;
                bool isWithoutCache = false;
                if (m_jsonComponents.ContainsKey(reference))
                {
                    jsonComponent = m_jsonComponents[reference];
                    tagType = syvelinJson.GetValueAsString( jsonComponent["type"]);
                    if (jsonComponent.ContainsKey("cache"))
                    {
                        isWithoutCache = bool.Parse(syvelinJson.GetValueAsString(jsonComponent["cache"]));
                    }
                    if (jsonComponent.ContainsKey("tags"))
                    {
                        string alltags = syvelinJson.GetValueAsString(jsonComponent["tags"]);                        
                        if (!string.IsNullOrEmpty(alltags))
                        {
                            tags = alltags.ToLower().Split(new Char[] { '|' });                            
                        }
                    }
                }
                
                // parse
                component = parse_component(tagType, jsonComponent);
                component.reference = reference;
                component.tags = tags;
                component.withoutCache = isWithoutCache;

                // Without a template the component gets no icons and keeps whatever name
                // parse_component gave it.
                if (jsonComponent != null)
                {
                    List<Object> jsonIcons = syvelinJson.GetArray(jsonComponent["icons"]); // multi icons
                    for (int i = 0; i < jsonIcons.Count; ++i)
                    {
                        component.icons.Add(parse_icon(syvelinJson.GetNodeAt(jsonIcons, i), component));
                    }
                    component.name = syvelinJson.GetValueAsString(jsonComponent["name"]);
                }

                // Registration and list insertion happen even for components built without a
                // template.
                scene_update_component_reference(component.reference, component);
                List<Base> linked = null;
                // For example, three calls with reference "x" leave the list for "x" holding three
                // distinct components in call order; parse_global_component_wihtout_duplicates
                // would then return the first of them.
                if (m_linkedComponents.ContainsKey(reference))
                {
                    linked = m_linkedComponents[reference];
                }
                else
                {
                    linked = new List<Base>();
                    m_linkedComponents.Add(reference, linked);
                }
                linked.Add(component);
            }
            catch (Exception eReadScene)
            {
                Console.WriteLine(eReadScene);
            }            
            return component;
        }

        /// <summary>
        /// Copies scene-wide settings from the current user's JSON into m_scene. Name, description,
        /// the isArabic flag, locale and logout icon apply to both layouts. After them come either
        /// map-layout bar geometry, colours and background, or the classic-layout text visibility
        /// flags. A failure in any step without its own try skips every later setting, while
        /// settings already applied stay.
        /// </summary>
        private void parse_user_root()
        {
            try
            {
                // "name" and "description" are required; if either is missing, nothing else in
                // this method runs.
                m_scene.name = syvelinJson.GetValueAsString(m_jsonCurrentUser["name"]);
                m_scene.description = syvelinJson.GetValueAsString(m_jsonCurrentUser["description"]);
                m_scene.isArabic = false;
                if (m_jsonCurrentUser.ContainsKey("isArabic"))
                {
                    // TryParse writes straight into the scene field; a value that is not a Boolean
                    // leaves isArabic false.
                    if(!Boolean.TryParse(syvelinJson.GetValueAsString(m_jsonCurrentUser["isArabic"]), out m_scene.isArabic))
                    {
                        m_scene.isArabic = false;
                    }
                }

                // The locale defaults to "en-US" and is replaced by the stored value exactly as
                // given.
                m_scene.locale = "en-US";
                if (m_jsonCurrentUser.ContainsKey("locale"))
                {
                    m_scene.locale = syvelinJson.GetValueAsString(m_jsonCurrentUser["locale"]);
                }
                if (m_jsonCurrentUser.ContainsKey("logoutIcon"))
                {
                    m_scene.logoutIcon.icons.Add(parse_icon(syvelinJson.GetNode(m_jsonCurrentUser["logoutIcon"]), m_scene.logoutIcon));
                }
                if (m_scene.isGuiMapStyle)
                {
                    // 18 is the main bar font size used both when the key is missing and when the
                    // value is not an integer.
                    m_scene.mainBarFontSize = 18;
                    if (m_jsonCurrentUser.ContainsKey("primaryBarFontsHeight"))
                    {
                        try
                        {
                            if (!Int32.TryParse(syvelinJson.GetValueAsString(m_jsonCurrentUser["primaryBarFontsHeight"]), out m_scene.mainBarFontSize))
                            {
                                m_scene.mainBarFontSize = 18;
                            }
                        }
                        catch
                        {
                            Console.WriteLine("1");
                        }
                    }
                    if (m_jsonCurrentUser.ContainsKey("canvas"))
                    {
                        // Width and height are parsed independently, so one bad value does not
                        // affect the other; a failed dimension keeps the canvas value already
                        // present.
                        Dictionary<string, Object> canvas = syvelinJson.GetNode(m_jsonCurrentUser["canvas"]);
                        try { m_scene.canvas.w = Int32.Parse(syvelinJson.GetValueAsString(canvas["w"])); }
                        catch
                        {
                            Console.WriteLine("2");
                        }
                        try { m_scene.canvas.h = Int32.Parse(syvelinJson.GetValueAsString(canvas["h"])); }
                        catch 
                        {
                            Console.WriteLine("3");
                        }
                        // Float division keeps the fraction: for example 1920 / 1080 gives about
                        // 1.778 instead of the integer 1.
                        try { m_scene.aspectRatio = (float)m_scene.canvas.w / (float)m_scene.canvas.h; }
                        catch
                        {
                            Console.WriteLine("4");
                        }
                    }
                    // "leftBar" gates all four bar settings, so "topBar" is read only when
                    // "leftBar" exists. The sizes have their own try blocks, but "flipLeftBar" and
                    // "flipTopBar" do not. A missing or invalid flip flag ends the method and
                    // skips colours, background and text flags.
                    if (m_jsonCurrentUser.ContainsKey("leftBar"))
                    {
                        try
                        {
                            m_scene.mainBarWidth = Int32.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["leftBar"]));
                        }
                        catch
                        {
                            Console.WriteLine("5");
                        }
                        try
                        {
                            m_scene.tabBarHeight = Int32.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["topBar"]));
                        }
                        catch
                        {
                            Console.WriteLine("6");
                        }
                        m_scene.isMainBarFlipped = Boolean.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["flipLeftBar"]));
                        m_scene.isTabBarFlipped = Boolean.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["flipTopBar"]));
                    }
                    if (m_jsonCurrentUser.ContainsKey("barColor"))
                    {
                        string barColor = syvelinJson.GetValueAsString(m_jsonCurrentUser["barColor"]);
                        if (!string.IsNullOrEmpty(barColor))
                        {
                            Int32 hex_color = 0;
                            // The value is read as hex RRGGBB: for example "FF8000" gives r = 255,
                            // g = 128, b = 0. An invalid or empty string sets the bars to black.
                            // Alpha is handled separately.
                            if (Int32.TryParse(barColor, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex_color))
                            {
                                m_scene.barsColors.r = (byte)((hex_color >> 16) & 255);
                                m_scene.barsColors.g = (byte)((hex_color >> 8) & 255);
                                m_scene.barsColors.b = (byte)((hex_color >> 0) & 255);
                            }
                            else
                                m_scene.barsColors.r = m_scene.barsColors.g = m_scene.barsColors.b = (byte)0;
                        }
                        else
                            m_scene.barsColors.r = m_scene.barsColors.g = m_scene.barsColors.b = (byte)0;
                    }
                    
                    if (m_jsonCurrentUser.ContainsKey("barAlpha"))
                    {
                        string barAlpha = syvelinJson.GetValueAsString(m_jsonCurrentUser["barAlpha"]);
                        if (!string.IsNullOrEmpty(barAlpha))
                        {
                            // "barAlpha" is a percentage: "50" gives 0.5 × 255 = 127.5, truncated
                            // to 127 by the byte cast. A missing or empty value means fully
                            // opaque.
                            m_scene.barsColors.a = (byte)((Single.Parse(barAlpha, CultureInfo.InvariantCulture) / 100.0f) * 255.0f);
                        }
                        else
                            m_scene.barsColors.a = 255;
                    }
                    else
                        m_scene.barsColors.a = 255;
                    if (m_jsonCurrentUser.ContainsKey("barBlur"))
                    {
                        m_scene.isBlurred = Boolean.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["barBlur"]));
                    }
                    if (m_jsonCurrentUser.ContainsKey("backgroundImage"))
                    {
                        // A new SourceImage is created each time. If its id is already in
                        // m_scene.images, it is swapped for the stored instance; otherwise it is
                        // registered through scene_add_reference_image.
                        m_scene.sceneBackgroundImage = new SceneGraph.SourceImage();
                        m_scene.sceneBackgroundImage.id = syvelinJson.GetValueAsString(m_jsonCurrentUser["backgroundImage"]);
                        m_scene.sceneBackgroundImage.path = parse_resource_id(m_scene.sceneBackgroundImage.id);
                        if (!string.IsNullOrEmpty(m_scene.sceneBackgroundImage.id))
                        {
                            if (!m_scene.images.ContainsKey(m_scene.sceneBackgroundImage.id))
                                scene_add_reference_image(m_scene, m_scene.sceneBackgroundImage.id, m_scene.sceneBackgroundImage);
                            else
                                m_scene.sceneBackgroundImage = m_scene.images[m_scene.sceneBackgroundImage.id];
                        }
                    }
                    if (m_jsonCurrentUser.ContainsKey("backgroundColor"))
                    {
                        string backgroundColor = syvelinJson.GetValueAsString(m_jsonCurrentUser["backgroundColor"]);
                        if (!string.IsNullOrEmpty(backgroundColor))
                        {
                            Int32 hex_color = 0;
                            // The same hex layout as barColor, but here an unparsable non-empty
                            // value leaves the previous background colour; only an empty value
                            // forces black.
                            if (Int32.TryParse(backgroundColor, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex_color))
                            {
                                m_scene.sceneBackgroundColor.r = (byte)((hex_color >> 16) & 255);
                                m_scene.sceneBackgroundColor.g = (byte)((hex_color >> 8) & 255);
                                m_scene.sceneBackgroundColor.b = (byte)((hex_color >> 0) & 255);
                            }

                        }
                        else
                            m_scene.sceneBackgroundColor.r = m_scene.sceneBackgroundColor.g = m_scene.sceneBackgroundColor.b = (byte)0;

                    }
                    // The remaining map-layout flags are optional. When present they must be
                    // "true" or "false" in any case, or the method stops here.
                    if (m_jsonCurrentUser.ContainsKey("backgroundLetterBox"))
                    {
                        m_scene.sceneBackgroundImageLetterBox =
                                                        Boolean.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["backgroundLetterBox"]));
                    }
                    if (m_jsonCurrentUser.ContainsKey("mapmainmenutextvisible"))
                    {
                        m_scene.isMapMainMenuTextVisible = Boolean.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["mapmainmenutextvisible"]));
                    }
                    if (m_jsonCurrentUser.ContainsKey("mapsubmenutextvisible"))
                    {
                        m_scene.isMapSubMenuTextVisible = Boolean.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["mapsubmenutextvisible"]));
                    }
                    if (m_jsonCurrentUser.ContainsKey("mapbarmenutextvisible"))
                    {
                        m_scene.isMapBarMenuTextVisible = Boolean.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["mapbarmenutextvisible"]));
                    }
                }
                else
                {
                    // Classic layout reads only the three text-visibility flags; bar geometry,
                    // colours and background are left as they were.
                    if (m_jsonCurrentUser.ContainsKey("classicmainmenutextvisible"))
                    {
                        m_scene.isClassicMainMenuTextVisible = Boolean.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["classicmainmenutextvisible"]));
                    }
                    if (m_jsonCurrentUser.ContainsKey("classicsubmenutextvisible"))
                    {
                        m_scene.isClassicSubMenuTextVisible = Boolean.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["classicsubmenutextvisible"]));
                    }
                    if (m_jsonCurrentUser.ContainsKey("classicbarmenutextvisible"))
                    {
                        m_scene.isClassicBarMenuTextVisible = Boolean.Parse(syvelinJson.GetValueAsString(m_jsonCurrentUser["classicbarmenutextvisible"]));
                    }
                }


            }
            catch (Exception eReadScene)
            {
                Console.WriteLine(eReadScene);
            }

        }


        /// <summary>
        /// Sets m_scene.isGuiMapStyle, which parse_user_ui and parse_user_root branch on. Map style
        /// is the default. An explicit "userInterfaceStyle" of exactly "classic" (ordinal, so
        /// case-sensitive) selects classic, and any other explicit value selects map. Without that
        /// key the layout is inferred: a single entry with "parentUid" anywhere in "UI" is enough
        /// for classic.
        /// </summary>
        private void parse_user_ui_style()
        {
            try
            {
                m_scene.isGuiMapStyle = true;
                // "UI" is read before the explicit style is checked, so a user without it ends
                // here with the map-style default already set.
                List<Object>   _uiMap   = syvelinJson.GetArray(m_jsonCurrentUser["UI"]);
                if(m_jsonCurrentUser.ContainsKey("userInterfaceStyle"))
                {
                    string userInterfaceStyle = syvelinJson.GetValueAsString(m_jsonCurrentUser["userInterfaceStyle"]);
                    if(string.Equals(userInterfaceStyle, "classic", StringComparison.Ordinal))
                    {
                        m_scene.isGuiMapStyle = false;
                    }
                    else
                        m_scene.isGuiMapStyle = true;
                }
                else
                {
                    for (int ui_map_idx = 0; ui_map_idx < _uiMap.Count; ++ui_map_idx)
                    {
                        Dictionary<string, Object> jsonUIMap = syvelinJson.GetNodeAt((List<Object>)_uiMap, ui_map_idx);
                        if (jsonUIMap.ContainsKey("parentUid"))
                        {
                            m_scene.isGuiMapStyle = false;
                            break;
                        }
                    }
                }
                
            }
            catch (Exception eReadScene)
            {
                Console.WriteLine(eReadScene);
            }
        }




    }
}
