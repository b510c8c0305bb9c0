/*
 * Keeps an ordered, observable set of components and notifies subscribers when components are
 * added, removed or changed. Each component holds its own nested ComponentList of sub-components.
 * Two lookup dictionaries, one by uid ignoring case and one by nonzero EVE_ID, are kept in step
 * with the collection only through Add, Remove and the Clear overloads. Add also subscribes this
 * list to the component's Change event and to its sub-list's added and changed events, so changes
 * in nested lists surface here as ComponentAdded and ComponentChanged. The search, toList, toXML
 * and toJSON methods read each top-level component and then the flattened list its sub-list
 * returns.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace GarvoTix
{
    #region ComponentList

    /// <summary>
    /// A component's sub-components live in another ComponentList, so the events and lookups below
    /// chain from each nested list to its parent.
    /// </summary>
    public class ComponentList
    {
        /// <summary>
        /// Items should enter and leave through Add, Remove and Clear. Changing this collection
        /// directly leaves the two dictionaries and the event subscriptions out of step. The
        /// constructor hooks CollectionChanged only on the collection it creates.
        /// </summary>
        public ObservableCollection<Component> components { get; set; }

        /// <summary>
        /// Shared signature for all three events. Forwarded events carry this list as sender.
        /// </summary>
        public delegate void ChangingHandler(object sender, ComponentChangeEventArgs ca);

        /// <summary>
        /// Raised by OnComponentChanged for a component's own Change event and by component_changed
        /// for changes forwarded from a sub-list. The event args are passed on unchanged.
        /// </summary>
        public event ChangingHandler ComponentChanged;
        /// <summary>
        /// Raised by listChanged once per item added here, and by component_added when a sub-list
        /// reports an addition.
        /// </summary>
        public event ChangingHandler ComponentAdded;
        /// <summary>
        /// Raised by listChanged only when the collection reports old items, as RemoveAt does.
        /// Clearing the collection raises no removal events.
        /// </summary>
        public event ChangingHandler ComponentRemoved;
        /// <summary>
        /// Only components whose EVE_ID is nonzero are stored here. Dictionary.Add throws
        /// ArgumentException if a second component with the same nonzero EVE_ID is added.
        /// </summary>
        private Dictionary<int, Component> dictGetByEVE_ID = new Dictionary<int, Component>();
        /// <summary>
        /// Filled by Add, emptied by Remove and Clear; the uid is found whatever its case.
        /// </summary>
        private Dictionary<string, Component> dictGetByUID = new Dictionary<string, Component>(StringComparer.OrdinalIgnoreCase);

        public string listName = "";

        
        /// <summary>
        /// The component list constructor
        /// </summary>
        public ComponentList()
        {
            // Created once here. Its CollectionChanged drives ComponentAdded and ComponentRemoved
            // through listChanged.
            components = new ObservableCollection<Component>();

            components.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(listChanged);
        }

        /// <summary>
        /// Return the component searching for the 'Bind ID' -> EVE_ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Component getByEVE_ID(int id)
        {
            // Each pass first tries this list's own dictionary. If that misses, it tries the
            // dictionary of the current component's sub-list and returns as soon as that hits. A
            // hit in the own dictionary is kept and returned after the loop. For example, with id
            // 7 stored only in the sub-list of the second component, the first pass finds nothing,
            // and the second pass returns that sub-list's entry.
            Component c=null;
            for (int i = 0; i < components.Count; i++)
            {
                // TryGetValue writes null into c when the key is absent, which is what the null
                // check below relies on.
                this.dictGetByEVE_ID.TryGetValue(id, out c);
                if (c == null)
                {
                    // This reads only the sub-list's own dictionary. Deeper levels are not
                    // searched here, unlike getByUID.
                    components[i].subComponents.dictGetByEVE_ID.TryGetValue(id, out c);
                    if (c != null)
                    {
                        return c;
                    }
                }
                

            }
            return c;
        }

        /// <summary>
        /// Return the component searching for the 'Bind ID' -> EVE_ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Component getByEVE_ID(string id)
        {
            // Convert.ToInt32 turns a null string into 0 and throws FormatException on non-numeric
            // text. Because 0 is never stored, a null id finds nothing.
            return getByEVE_ID(Convert.ToInt32(id));
        }
        /// <summary>
        /// Search the component with the UID
        /// </summary>
        /// <param name="UID"></param>
        /// <returns></returns>
        public Component getByUID(string UID)
        {
            // Same pattern as getByEVE_ID, but the fallback calls getByUID on the sub-list, so the
            // search continues through every nested level. The uid dictionary ignores case, so
            // "ab1" finds a component stored as "AB1".
            Component c = null;
            for (int i = 0; i < components.Count; i++)
            {
                dictGetByUID.TryGetValue(UID, out c);
                if (c==null)
                {
                    c= components[i].subComponents.getByUID(UID);
                    if (c!=null)
                    {
                        return c;
                    }
                }
                

            }
            return c;

        }

        /// <summary>
        /// If there is an event from a Add o Remove from the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // One Added event is raised per new item, and for a removal one Removed event per old
            // item. A Reset notification carries neither list, so nothing is raised for it.
            if (e.NewItems != null)
            {
                foreach (Component c in e.NewItems)
                {
                    if (ComponentAdded != null)
                        ComponentAdded(this, new ComponentChangeEventArgs(true,"Added", c, null));
                }
            }
            if (e.OldItems != null)
            {
                foreach (Component c in e.OldItems)
                {
                    if (ComponentRemoved != null)
                        ComponentRemoved(this, new ComponentChangeEventArgs(true,"Removed", c, null));
                }
            }

        }


        /// <summary>
        /// Subscribed by Add to a child's sub-list. It re-raises the addition with this list as
        /// sender, so the notice climbs one level per list. Exceptions thrown by subscribers are
        /// caught and only printed.
        /// </summary>
        public void component_added( object sender, ComponentChangeEventArgs ca)
        {
            try
            {
                Component c = ca.comp;
                if (ComponentAdded != null)
                {
                    ComponentAdded(this, new ComponentChangeEventArgs(true, "Added", c, null));
                }
                else
                {

                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }
        /// <summary>
        /// Forwards a sub-list's change event unchanged, with this list as sender. Subscriber
        /// exceptions are printed, not rethrown.
        /// </summary>
        public void component_changed(object sender, ComponentChangeEventArgs ca)
        {
            try
            {
                if (ComponentChanged != null)
                {
                    ComponentChanged(this, ca);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }

        /// <summary>
        /// Search the component in all components searching for the uid
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public Component searchUID(string uid)
        {

            // Add relies on this to reject a uid that already exists anywhere below this list,
            // compared ignoring case.
            return getByUID(uid);
        }

        /// <summary>
        /// Search the component in all components searching for the parameter name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Component searchByParameterName(string name)
        {
            // Top-level names and the names of all descendants are compared after ToUpper, so
            // "Temp" matches "TEMP". The first match is returned, a top-level component before its
            // own descendants.
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i].parameterName != null) { 
                    if (name.ToUpper() == components[i].parameterName.ToUpper())
                    {
                        return components[i];
                    }
                }

                // toList on the sub-list also appends that list's own descendants, so this loop
                // reaches every nested level.
                foreach (Component c in components[i].subComponents.toList())
                {
                    // Like the top-level check, a sub-component with a null parameterName is skipped.
                    if (c.parameterName != null && name.ToUpper() == c.parameterName.ToUpper())
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        

        /// <summary>
        /// Search the component in all components searching for the uid
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public Component searchOriginalUID(string uid)
        {
            // The argument is upper-cased once, and each originalUID is upper-cased for the
            // comparison. A component whose originalUID is null throws NullReferenceException
            // here.
            uid = uid.ToUpper();
            for(int i=0; i < components.Count; i++)
            {
                if (uid == components[i].originalUID.ToUpper())
                {
                    return components[i];
                }

                foreach (Component c in components[i].subComponents.toList())
                {
                    if (uid.ToUpper() == c.originalUID.ToUpper())
                    {
                        return c;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Check whether the list is empty
        /// </summary>
        /// <returns></returns>
        public bool Empty()
        {
            // Counts only top-level components. A list whose components all sit in nested
            // sub-lists does not exist, since sub-components are reached through a top-level one.
            if (components.Count == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Remove the specific component from the list
        /// </summary>
        /// <param name="c"></param>
        public void Remove(Component c)
        {
            // The dictionaries are updated only if the component was actually in the collection.
            // EVE_ID 0 was never stored, so it is not removed.
            if (components.Remove(c))
            {
                dictGetByUID.Remove(c.uid);
                if (c.EVE_ID != 0) dictGetByEVE_ID.Remove(c.EVE_ID);
            }
        }

        /// <summary>
        /// Add a new Component (c) in the list
        /// </summary>
        /// <param name="x"></param>
        public void Add(Component x)
        {

            // A null argument is ignored. A component whose uid already exists, compared ignoring
            // case and at any depth, is silently not added.
            if (x != null)
            {   if (searchUID(x.uid) == null)
                {
                    // EVE_ID 0 means no bind id, so such a component is reachable only by uid.
                    if (x.EVE_ID != 0)
                    {
                        // If this throws on a duplicate EVE_ID, it does so before the uid entry
                        // and the subscriptions, so the list is left unchanged.
                        dictGetByEVE_ID.Add(x.EVE_ID, x);
                    }
                    this.dictGetByUID.Add(x.uid, x);
                    x.subComponents.ComponentAdded += new ChangingHandler(component_added);
                    x.subComponents.ComponentChanged += new ChangingHandler(component_changed);

                    // Unsubscribing before subscribing keeps a single OnComponentChanged handler
                    // if the same component is added again after Remove.
                    x.Change -= OnComponentChanged;
                    x.Change += OnComponentChanged;                    

                    // Changes on the component's parameterComponent are also reported as this
                    // list's ComponentChanged.
                    if (x.parameterComponent != null)
                    {
                        x.parameterComponent.Change -= OnComponentChanged;
                        x.parameterComponent.Change += OnComponentChanged;
                    }

                    // The collection is updated last, so handlers of the resulting ComponentAdded
                    // event can already find the component through the lookup methods.
                    components.Add(x);
                }
            }
        }


        /// <summary>
        /// Clear the list and the EventsHandler to each component in it
        /// </summary>
        public void Clear()
        {
            // Event handlers on each component and on its output connectors are removed before the
            // collection is emptied. The collection raises a Reset, so ComponentRemoved is not
            // raised here.
            foreach (Component c in components)
            {
                c.removeEventsHandlers();

                foreach (Connector cToClear in c.outputs)
                {
                    cToClear.removeEventsHandlers();
                }
            }

            components.Clear();
            dictGetByUID.Clear();
            dictGetByEVE_ID.Clear();
        }

        /// <summary>
        /// Clear the list and the EventsHandler to each component in it, except the components with the given uids
        /// </summary>
        /// <param name="uids"></param>
        public void Clear(string[] uids)
        {
            // The first pass detaches handlers from the components that are not kept. The second
            // pass removes those components and their dictionary entries. Uids are matched
            // ignoring case with ToLower.
            bool find;

            foreach (Component c in components)
            {
                find = false;
                foreach (string s in uids)
                {
                    if (s.ToLower() == c.uid.ToLower())
                    {
                        find = true;
                        break;
                    }
                }
                if (!find)
                {
                    c.removeEventsHandlers();

                    foreach (Connector cToClear in c.outputs)
                    {
                        cToClear.removeEventsHandlers();
                    }

                }
            }


            // Walking from the end keeps the remaining indices valid after each RemoveAt. For
            // example, with kept uid "A1" and components [a1, b2, c3], index 2 (c3) is removed,
            // then index 1 (b2), and index 0 (a1) is kept. Each RemoveAt raises one
            // ComponentRemoved.
            for (int i = components.Count - 1; i > -1; i--)
            {
                Component c = components.ElementAt(i);
                find = false;
                foreach (string s in uids)
                {
                    if (s.ToLower() == c.uid.ToLower())
                    {
                        find = true;
                        break;
                    }
                }
                if (!find)
                {
                    components.RemoveAt(i);
                    dictGetByUID.Remove(c.uid);
                    if (c.EVE_ID != 0) dictGetByEVE_ID.Remove(c.EVE_ID);
                }
            }
        }


        /// <summary>
        /// Subscribed in Add to each component's Change event and to its parameterComponent's
        /// Change event. It forwards the args unchanged. Exceptions are printed with their stack
        /// trace.
        /// </summary>
        public void OnComponentChanged(object sender, ComponentChangeEventArgs e)
        {
            try
            {
                if (ComponentChanged != null)
                {
                    ComponentChanged(this, e);

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        public void OnConnectorChanged(object sender, PropertyChangeEventArgs e)
        {
        }

        /// <summary>
        /// Get the Xml from the List
        /// </summary>
        /// <returns></returns>
        public XmlDocument toXML( string typeOfComponent="")
        {

            // All components are written as sibling children of one Logic root. Each top-level
            // component comes first, followed by every one of its descendants taken from the
            // flattened sub-list. typeOfComponent is not read.
            XmlDocument doc = new XmlDocument();
            XmlNode logicNode = doc.CreateElement("Logic");
            doc.AppendChild(logicNode);

            foreach (Component c in components)
            {
                c.AddToXML(doc, logicNode);

                foreach (Component subC in c.subComponents.toList())
                {
                    subC.AddToXML(doc, logicNode);
                }
            }

            return doc;
        }

        /// <summary>
        /// Unlike toXML, this writes only top-level components, skips those whose type is exactly
        /// "Parameter", and writes no sub-components.
        /// </summary>
        public XmlDocument toXMLSave()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode logicNode = doc.CreateElement("Logic");
            doc.AppendChild(logicNode);

            foreach (Component c in components)
            {
                if (c.type != "Parameter")
                    c.AddToXML(doc, logicNode);
            }

            return doc;
        }

        /// <summary>
        /// Get the List from the components list
        /// </summary>
        /// <returns></returns>
        public List<Component> toList()
        {
            // All top-level components come first, then the descendants of each are appended in
            // turn. For A with sub-components a1 and a2, followed by B, the result is A, B, a1,
            // a2. The loop reads a copy made by ToArray.
            List<Component> newList = components.ToList();
            foreach (Component c in components.ToArray())
            {
                foreach (Component subC in c.subComponents.toList())
                {
                    newList.Add(subC);
                }
            }
            return newList;
        }

        /// <summary>
        /// Get the Json List from the components List
        /// </summary>
        /// <returns></returns>
        public List<object> toJSON()
        {
            // Unlike toList, this interleaves the entries: A, a1, a2, B for the same example. A
            // null from a top-level component is left out, while results from sub-components are
            // added as returned.
            List<object> newList = new List<object>() ;
            foreach (Component c in components)
            {
                var x = c.toJSON();
                if (x != null)
                    newList.Add(x);

                foreach (Component subC in c.subComponents.toList())
                {
                    newList.Add(subC.toJSON());
                }
            }
            return newList;
        }

        /// <summary>
        /// Search for UID for the Components with the userDataUid setted only
        /// </summary>
        /// <param name="userDataUid"></param>
        /// <returns></returns>
        public Component searchByUserDataUid(string userDataUid)
        {
            // A null or empty id returns null at once. Otherwise the match is exact and
            // case-sensitive, and the first hit is returned, a parent before its descendants.
            if (userDataUid==null || userDataUid == "")
                return null;
            for (int i=0;i<components.Count; i++)
            {
                if (userDataUid == components[i].userDataUid) {
                    return components[i];
                }
                foreach(Component c in components[i].subComponents.toList())
                {
                    if (userDataUid == c.userDataUid)
                    {
                        return c;
                    }
                }


            }

            return null;            
        }

        /// <summary>
        /// Search for Tag for the Components with the tag requested
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public List<Component> searchByTag(string tag)
        {
            // Returns null for a null or empty tag, but an empty list when nothing carries the
            // tag. Each component is tested with isTagPresent and can appear at most once.
            if (tag == null || tag == "")
                return null;

            List<Component> ret = new List<Component>();

            for (int i = 0; i < components.Count; i++)
            {
                if (components[i].isTagPresent(tag))
                {
                        ret.Add(components[i]);                    
                }
                foreach (Component c in components[i].subComponents.toList())
                {
                    if (c.isTagPresent(tag))
                    {
                        ret.Add(c);
                    }
                }


            }

            return ret;
        }

        /// <summary>
        /// Search for the Components with the userDataPlugin setted as passed only
        /// </summary>
        /// <param name="plugin"></param>
        /// <returns></returns>
        public List<Component> searchByUserDataPlugin(string plugin)
        {
            // Returns null for a null or empty plugin. Otherwise the match is exact and
            // case-sensitive, across top-level components and all their descendants.
            if (plugin == null || plugin == "")
                return null;

            List<Component> ret = new List<Component>();

            for (int i = 0; i < components.Count; i++)
            {
                if (plugin == components[i].userDataPlugin)
                {
                    ret.Add(components[i]);
                }
                foreach (Component c in components[i].subComponents.toList())
                {
                    if (plugin == c.userDataPlugin)
                    {
                        ret.Add(c);
                    }
                }


            }

            return ret;
        }

        /// <summary>
        /// Each customData is parsed as dynamic JSON and the value under parameter is cast to
        /// string and compared exactly. For example, customData {"room":"12"} matches parameter
        /// "room" with value "12". Parse failures and failed casts are swallowed, so that component
        /// is simply skipped.
        /// </summary>
        public List<Component> searchByParameterValue(string parameter, string value)
        {
            List<Component> ret = new List<Component>();

            for (int i = 0; i < components.Count; i++)
            {
                Component c = components[i];
               
                var jsonData = c.customData;
                try
                {
                    var obj = JsonConvert.DeserializeObject<dynamic>(jsonData);
                    if (obj != null)
                    {
                        try
                        {
                            var p = obj[parameter];
                            string s = (string)p;
                            if (s == value)
                            {
                                ret.Add(c);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {

                }



                foreach (Component subC in c.subComponents.toList())
                {

                    var jsonData2 = subC.customData;
                    try
                    {
                        var obj2 = JsonConvert.DeserializeObject<dynamic>(jsonData2);
                        if (obj2 != null)
                        {
                            try
                            {
                                var p = obj2[parameter];
                                string s = (string)p;
                                if (s == value)
                                {
                                    ret.Add(subC);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    catch
                    {

                    }
                }


            }
            return ret;
        }

        /// <summary>
        /// Searches and return components for a specific protocolName in the customData
        /// 
        /// </summary>
        /// <param name="protocolName"> protocol contained in UserData field </param>
        /// <returns></returns>
        public List<Component> findComponentsForSpecificProtocol(string protocolName)
        {
            // Only descendants are examined, never the top-level components themselves. customData
            // must have the shape {"gateway":{"protocol":...}}, and the protocol is compared
            // ignoring case. Any component without that shape throws inside the try and is
            // skipped.
            List<Component> ret = new List<Component>();

     
            foreach (Component c in components.ToList<Component>() )
            {
                foreach (Component subC in c.subComponents.toList())
                {
                    if (subC.customData != "")
                    {
                        try
                        {
                            var obj = JsonConvert.DeserializeObject<dynamic>(subC.customData);
                            if (obj != null)
                            {
                                var gateway = obj["gateway"];
                                string s = (string)gateway["protocol"];
                                if (s.ToUpper() == protocolName.ToUpper())
                                    ret.Add(subC);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
               
            }
            
            
            return ret;
        }

        


        /// <summary>
        /// customDataPluginName is compared after ToUpper on both sides, across top-level
        /// components and all descendants. There is no try block, so an exception here reaches the
        /// caller.
        /// </summary>
        public List<Component> findComponentsForSpecificPlugin(string pluginName)
        {
            List<Component> ret = new List<Component>();
            pluginName = pluginName.ToUpper();

            foreach (Component c in components.ToList<Component>())
            {

                if (c.customDataPluginName.ToUpper() == pluginName.ToUpper())
                {
                    ret.Add(c);
                }
                foreach (Component subC in c.subComponents.toList())
                {


                    if (subC.customDataPluginName.ToUpper() == pluginName.ToUpper())
                    {
                        ret.Add(subC);
                    }
                
                    
                }

            }


            return ret;
        }

        /// <summary>
        /// Reads the gateway_protocol_name property instead of parsing customData, and checks
        /// top-level components as well as descendants. The match ignores case because both sides
        /// are upper-cased.
        /// </summary>
        public List<Component> findComponentsForSpecificProtocol_new(string protocol)
        {
            List<Component> ret = new List<Component>();
            protocol = protocol.ToUpper();

            foreach (Component c in components.ToList<Component>())
            {

                if (c.gateway_protocol_name.ToUpper() == protocol)
                    ret.Add(c);


                foreach  (Component subC in c.subComponents.toList())
                {

                    if (subC.gateway_protocol_name.ToUpper() == protocol)
                        ret.Add(subC);                    
                }

            }


            return ret;
        }


 

        

        /// <summary>
        /// Case-insensitive match on userDataPlugin; components where it is null are skipped. An
        /// exception is printed and ends the scan, so the list gathered so far is returned.
        /// </summary>
        public List<Component> findComponentsByUserDataPlugin(string pluginName)
        {
            List<Component> ret = new List<Component>();
            try
            {
                pluginName = pluginName.ToUpper();

                foreach (Component c in components.ToList<Component>())
                {
                    if (c.userDataPlugin != null)
                    {
                        if (c.userDataPlugin.ToUpper() == pluginName.ToUpper())
                        {
                            if (c!=null)
                                    ret.Add(c);
                        }
                    }

                    foreach (Component subC in c.subComponents.toList())
                    {
                        if (subC != null)
                        {
                            try
                            {
                                if (subC.userDataPlugin != null)
                                {
                                    if (subC.userDataPlugin.ToUpper() == pluginName.ToUpper())
                                    {
                                        ret.Add(subC);
                                    }
                                  
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message);
                                Console.WriteLine(e.StackTrace);
                            }
                        }
                        else
                        {
                            Console.WriteLine("There is a null component, it's not a problem, but it s not regular  findComponentsByUserDataPlugin 627");
                        }
                    }

                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }


            return ret;
        }


        /// <summary>
        /// Plugin name matches ignoring case but uid must match exactly; a null userDataPlugin
        /// never matches.
        /// </summary>
        public Component findComponentsByUserDataPluginAndUID(string pluginName, string uid)
        {
            try
            {
                // A null pluginName throws here, and the catch below turns that into a null
                // result.
                pluginName = pluginName.ToUpper();

                foreach (Component c in components.ToList<Component>())
                {
                    if (c.userDataPlugin != null && c.userDataPlugin.ToUpper() == pluginName.ToUpper())
                    {
                        if (c.userDataUid == uid)
                        {
                            return c;
                        }
                    }

                    foreach (Component subC in c.subComponents.toList())
                    {
                        if (subC.userDataPlugin != null && subC.userDataPlugin.ToUpper() == pluginName.ToUpper())
                        {
                            if (subC.userDataUid == uid)
                            {
                                return subC;
                            }
                        }
                    }

                }
                return null;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A null or empty id returns null. Otherwise the first component whose customDataUid
        /// matches exactly, case-sensitive, is returned, a parent before its descendants.
        /// </summary>
        public Component searchBycustomDataUid(string customDataUid)
        {
            if (customDataUid == null || customDataUid == "")
                return null;
            for (int i = 0; i < components.Count; i++)
            {
                if (customDataUid == components[i].customDataUid)
                {
                    return components[i];
                }
                foreach (Component c in components[i].subComponents.toList())
                {
                    if (customDataUid == c.customDataUid)
                    {
                        return c;
                    }
                }


            }

            return null;
        }
    }

    #endregion ComponentList
}
