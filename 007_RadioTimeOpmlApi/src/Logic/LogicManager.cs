/*
 * Keeps a network of logic components and drives it from text requests sent by a client.
 * ClientRequest splits each request into a name and a payload and dispatches on the name. UPDATE
 * LOGIC and LOAD feed XML to updateLogic, which creates or updates components in
 * componentListForLogic and records their wiring as strings in connections. START LOGIC then has
 * startLogic resolve that wiring and start each component, while stopLogic clears the wiring and
 * stops them. Save and Load keep the network in .rl files in the working folder, and the shared
 * list handlers propagate changes, link parameter components and send remove and update notices
 * through GarvoTix.TcpServer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GarvoTix;
using System.Xml;


namespace Logic
{
    class LogicManager
    {
       

        /// <summary>
        /// New logic components are created through the plugin of the entry here whose originalUID
        /// matches. Every change in either list is passed to each entry here, and GET COMPONENTS
        /// sends this list to the client.
        /// </summary>
        public static ComponentList componentList = new ComponentList();
        /// <summary>
        /// The running network: updateLogic adds to it, startLogic and stopLogic start and stop
        /// each member, Save writes it, and the UIDs in connections refer to its members.
        /// </summary>
        public static ComponentList componentListForLogic = new ComponentList();
        /// <summary>
        /// Wiring kept as component UID and connector-name strings until startLogic looks them up.
        /// Only updateLogic fills it, stopLogic empties it, and Save writes it out.
        /// </summary>
        static List<ConnectionOutIn> connections = new List<ConnectionOutIn>();

        /// <summary>
        /// Both lists get the same three handlers, so adding, changing or removing a component in
        /// either list triggers the same propagation.
        /// </summary>
        static LogicManager()
        {
            
            componentList.ComponentChanged += new ComponentList.ChangingHandler(component_changed);
            componentList.ComponentAdded += new ComponentList.ChangingHandler(component_added);
            componentList.ComponentRemoved += new ComponentList.ChangingHandler(component_removed);
            componentListForLogic.ComponentChanged += new ComponentList.ChangingHandler(component_changed);
            componentListForLogic.ComponentAdded += new ComponentList.ChangingHandler(component_added);
            componentListForLogic.ComponentRemoved += new ComponentList.ChangingHandler(component_removed);

        }

        /// <summary>
        /// Wires the stored connections by UIDs from the logic list, then starts every component in
        /// it; the START LOGIC request and the boot both come here. A connection with a missing end
        /// is logged and skipped, and the logic starts anyway. Always returns 0.
        /// </summary>
        public static int startLogic()
        {
            foreach (ConnectionOutIn conn in connections)
            {

                // Both ends are looked up only in the logic list, so a connection naming a
                // component that exists only in componentList is logged as missing.
                Component componentOut = componentListForLogic.searchUID(conn.outComponent);
                Component componentIn = componentListForLogic.searchUID(conn.inComponent);
                if ((componentIn != null) && (componentOut != null) )
                {
                    Connector cc = componentOut.findConnector(conn.outConnector);
                    // The link is stored on the receiving component, which gets the output
                    // Connector object and the name of its own input.
                    if (cc != null)   componentIn.setOutToInUID(cc, conn.inConnector);
                    else System.Console.WriteLine("Problem: outCOnnector missing");
                }
                else
                {
                    if (componentIn == null) System.Console.WriteLine("Component missing: UID=" + conn.inComponent);
                    if (componentOut == null) System.Console.WriteLine("Component missing: UID=" + conn.outComponent);
                }

            }
            // Components start only after every connection has been tried, so each starts with
            // whatever wiring could be made already in place.
            foreach (Component cc in componentListForLogic.toList())
            {
                cc.start();
            }
            return 0;
        }

        /// <summary>
        /// Passes the changed component to every member of componentList except the changed one
        /// itself; only componentList is walked. A failure in one member is swallowed so the rest
        /// still get the update, and any other error is printed.
        /// </summary>
        public static void component_changed(object sender, ComponentChangeEventArgs ca)
        {
            try
            {
               
                Component changed = ca.comp;
                
                foreach (Component c2 in componentList.toList())
                {
                   

                    if (c2 != changed) // non lo modifico di nuovo
                    {
                        try
                        {
                        c2.updateComponentFromLogic(ca.comp);
                      }
                        catch (Exception)
                        {
                          
                        }
                    }

                }

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);

            }
        }


        /// <summary>
        /// When the added component names a parameter, every logic component with the same
        /// parameterName takes it as parameterComponent and is recorded in its isParameterOf. Then
        /// each member of componentList is told about the addition.
        /// </summary>
        public static void component_added(object sender, ComponentChangeEventArgs ca)
        {


            Component comp = ca.comp;
                    
            XmlDocument doc = new XmlDocument();
            XmlNode rootNode = doc.CreateElement("Logic");
            doc.AppendChild(rootNode);
            // A null or empty parameterName skips the matching, so components without one are
            // never linked to each other.
            if (comp.parameterName != "" && comp.parameterName != null)
            {
                foreach (Component c in componentListForLogic.toList())
                {
                    if (c.parameterName == comp.parameterName)
                    {
                        //aggiungi il plugin
                        c.parameterComponent = comp;
                        comp.isParameterOf.Add(c);

                    }
                }
            }

            foreach (Component cc in componentList.toList())
            {
                cc.addedComponentFromLogic(ca.comp);
            }

            

        }

        /// <summary>
        /// Serialises the removed component under a Logic root and sends it to the client prefixed
        /// with &lt;&lt;REMOVE COMPONENT&gt;&gt;.
        /// </summary>
        public static void component_removed(object sender, ComponentChangeEventArgs ca)
        {
            Component comp = ca.comp;

            System.Console.WriteLine("Componente rimosso : " + comp.uid);

            XmlDocument doc = new XmlDocument();
            XmlNode rootNode = doc.CreateElement("Logic");
            doc.AppendChild(rootNode);
            comp.AddToXML(doc, rootNode);
            String e1 = doc.OuterXml;
            GarvoTix.TcpServer.sendMessage("<<REMOVE COMPONENT>>" + e1);

        }


        /// <summary>
        /// The sender is cast directly to Connector. The whole owning component, not only the
        /// connector, is serialised and sent as &lt;&lt;UPDATE COMPONENT&gt;&gt;.
        /// </summary>
        public static void car_Change(object sender, PropertyChangeEventArgs ca)
        {
            Connector car = (Connector)sender;
            // aggiornato un connectore in Edit MODE -> aggiorno il form
            
            System.Console.WriteLine("proprietà cambiata in " + car.component.name + " " + ca.Message());
            XmlDocument doc = new XmlDocument();
            XmlNode rootNode = doc.CreateElement("Logic");
            doc.AppendChild(rootNode);

            car.component.AddToXML(doc, rootNode);


            String e1 = doc.OuterXml;
            System.Console.WriteLine("Messagggggio spedito");
            GarvoTix.TcpServer.sendMessage("<<UPDATE COMPONENT>>" + e1);

        }

        /// <summary>
        /// Builds one Plugin element per entry of Plugins.pluginList. externalEditing is
        /// lower-cased, so True becomes true.
        /// </summary>
        public static XmlDocument pluginToXML()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode rootNode = doc.CreateElement("Logic");
            doc.AppendChild(rootNode);
            foreach (PlugIn p in Plugins.pluginList)
            {
                XmlElement el = doc.CreateElement("Plugin");
                el.SetAttribute("UID", p.UID);
                el.SetAttribute("name", p.name);
                el.SetAttribute("version", p.version);
                el.SetAttribute("icon", p.iconPath);
                el.SetAttribute("externalEditing", p.externalEditing.ToString().ToLower());
                rootNode.AppendChild(el);
            }

            return doc;

        }



        /// <summary>
        /// All state is static, so every instance returns the same text: componentList's XML.
        /// </summary>
        public override string ToString()
        {

            return (componentList.toXML("").ToString());


        }

        /// <summary>
        /// Regroups each top-level element of toXMLSave's document. Input children move into INPUTS
        /// and output children into OUTPUTS. CONNECTIONS gets every stored connection whose
        /// receiving end is this component, so each connection is written once, under its receiving
        /// component, in the form updateLogic reads back.
        /// </summary>
        public static void Save(string fileName)
        {
            
            XmlDocument doc = componentListForLogic.toXMLSave();
            // Load reads the connectors inside INPUTS/OUTPUTS and the wiring from CONNECTIONS.
            foreach (XmlElement el in doc.DocumentElement.ChildNodes.Cast<XmlElement>().ToList())
            {
                XmlElement ins = doc.CreateElement("INPUTS"), outs = doc.CreateElement("OUTPUTS"), conns = doc.CreateElement("CONNECTIONS");
                // The node lists are copied with ToList first, because AppendChild moves each node
                // out of el and would otherwise change the list being walked.
                foreach (XmlElement x in el.SelectNodes("input").Cast<XmlElement>().ToList()) ins.AppendChild(x);
                foreach (XmlElement x in el.SelectNodes("output").Cast<XmlElement>().ToList()) outs.AppendChild(x);
                // Matching uses the attribute named exactly UID; an element without it matches no
                // connection, so no wiring is written for it.
                foreach (ConnectionOutIn conn in connections.Where(k => k.inComponent == el.GetAttribute("UID")))
                {
                    XmlElement x = doc.CreateElement("CONNECTION");
                    x.SetAttribute("COMPONENTSTART", conn.outComponent);
                    x.SetAttribute("CONNECTORSTART", conn.outConnector);
                    x.SetAttribute("COMPONENTSTOP", conn.inComponent);
                    x.SetAttribute("CONNECTORSTOP", conn.inConnector);
                    conns.AppendChild(x);
                }
                el.AppendChild(ins); el.AppendChild(outs); el.AppendChild(conns);
            }
            doc.Save(fileName);

        }


        /// <summary>
        /// Returns the full path of fileName only when it resolves inside the current working
        /// folder. A name that climbs out with .., or one that makes GetFullPath throw, is logged
        /// and gives null.
        /// </summary>
        private static string resolveInWorkingFolder(string fileName)
        {
            try
            {
                string basePath = Path.GetFullPath(".");
                // Ending the base with a separator keeps a sibling such as /srv/app2 from passing
                // the prefix check as if it were inside /srv/app.
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    basePath += Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
                if (fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    return fullPath;
            }
            catch (Exception) { }
            System.Console.WriteLine("Invalid file name: " + fileName);
            return null;
        }

        /// <summary>
        /// Connections are emptied too, so after a stop, START LOGIC only restarts components; the
        /// wiring returns only when updateLogic reads CONNECTIONS again.
        /// </summary>
        public static void stopLogic()
        {
            connections.Clear();
            foreach (Component cc in componentListForLogic.toList())
            {
                cc.stop();
            }
        }

        /// <summary>
        /// Stops the logic, then parses the file and hands it to updateLogic. It does not start the
        /// logic, so a START LOGIC request is needed afterwards.
        /// </summary>
        public static void Load(String fileName)
        {
            stopLogic();

            // The file text is upper-cased before parsing, which is why updateLogic reads UID,
            // ORIGINALUID and the other names in capitals. A read or parse error is printed and
            // swallowed, leaving the logic stopped and unwired.
            try
            {
                // read file
                string result = System.IO.File.ReadAllText(fileName).ToUpper();

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(result);

                updateLogic(doc);

            }
            catch (Exception e) { System.Console.WriteLine(e.Message); };
        }

        /// <summary>
        /// A logic component with the given uid gets updateInfo from its info attribute. Otherwise,
        /// a componentList member with that uid gets updateValue with the upper-cased value.
        /// Otherwise, a new component is made through the plugin of the componentList entry whose
        /// originalUID matches, set up from setupView and update, and added to the logic list,
        /// which raises component_added.
        /// </summary>
        public static void updateComponentFromClient(String info)
        {
            if (info == "") return;
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched during parsing.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(info);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message + "  -" + info + "-");
                return;
            }

            // doc.ChildNodes holds the document's top-level nodes, so this visits the root element
            // itself, not its children; the uid must sit on the root.
            foreach (System.Xml.XmlElement el in doc.ChildNodes)
            {
                String uid = el.GetAttribute("uid");
                Component c = componentListForLogic.searchUID(uid);
                if (c == null)
                {
                    c = componentList.searchUID(uid);
                    if (c != null)
                    {
                        String value = el.GetAttribute("value").ToUpper();
                        c.updateValue(value);
                    }
                    else // devo aggiungerlo
                    {
                        System.Console.WriteLine("Component not found: UID=" + uid);
                        Component App = componentList.searchOriginalUID(el.GetAttribute("originalUID"));
                        Component newC = App.plugin.newComponent(App.originalUID, uid, "", "");
                        newC.setupView = Convert.ToBoolean(el.GetAttribute("setupView"));
                       
                        newC.updateInfo(el.GetAttribute("update"));
                        componentListForLogic.Add(newC);
                         
                    }
                }
                else
                {
                    c.updateInfo(el.GetAttribute("info"));
                }
            }


        }

        /// <summary>
        /// For each child of the root, an existing logic component with the same UID is updated in
        /// place. Otherwise, the plugin named by PLUGINUID creates it, and when no such plugin
        /// exists the element is logged and skipped. Attributes, the parameter link, connectors and
        /// connections are then copied from the element.
        /// </summary>
        public static void updateLogic(XmlDocument doc)
        {
            //il cui doc NON ha il rootXMLLogoc ma è come è salvato

            XmlElement root = doc.DocumentElement;
            foreach (XmlElement n in root.ChildNodes)
            {
                
                String c_UID = n.GetAttribute("UID");
                
                Component c = null;
                PlugIn pi = null;
                c = componentListForLogic.searchUID(c_UID);
                if (c == null)
                {
                    String com_originalUID = n.GetAttribute("ORIGINALUID");
                    String com_pluginUID = n.GetAttribute("PLUGINUID");
                    String com_UID = n.GetAttribute("UID");

                    pi = Plugins.FindByUID(com_pluginUID);
                    if (pi != null)
                    {
                        c = pi.newComponent(com_originalUID, com_UID, "", "");
                    }
                    
                }
                
                if (c == null)
                {
                    System.Console.WriteLine("------------------------------------------------------");
                    System.Console.WriteLine("Missing:" + n.GetAttribute("ORIGINALUID"));
                    System.Console.WriteLine("------------------------------------------------------");
                }
                else
                {
                    // These fields are overwritten even for an existing component, so the
                    // element's values replace the old ones.
                    c.originalUID = n.GetAttribute("ORIGINALUID");
                    c.type = n.GetAttribute("TYPE");
                    c.version = n.GetAttribute("VERSION");
                    c.x = n.GetAttribute("X");
                    c.y = n.GetAttribute("Y");
                    c.setupView = Convert.ToBoolean(n.GetAttribute("SETUPVIEW"));

                    String parameter = n.GetAttribute("PARAMETER");

                    if (parameter != "")
                    {
                        // The parameter is looked for in the logic list first, then in
                        // componentList; when found, the link is set in both directions.
                        Component pc = componentListForLogic.searchUID(parameter);
                        if (pc == null)
                        {
                            pc = componentList.searchUID(parameter);
                        }
                        if (pc != null)
                        {
                            c.parameterComponent = pc;
                            pc.isParameterOf.Add(c);
                        }
                    }
                    foreach (XmlElement n2 in n.ChildNodes)
                    {
                        if (n2.Name == "INPUTS")
                        {
                            // Existing inputs are cleared first, so applying the same element
                            // twice leaves one set of connectors, not two.
                            c.inputs.Clear();
                            foreach (XmlElement x in n2)
                            {
                                c.addInput(x.Attributes["X"].Value, x.Attributes["Y"].Value, "", x.Attributes["NAME"].Value, "", x.Attributes["UID"].Value);
                            }
                        }
                        if (n2.Name == "OUTPUTS")
                        {
                            c.outputs.Clear();
                            foreach (XmlElement x in n2)
                            {
                                c.addOutput(x.Attributes["X"].Value, x.Attributes["Y"].Value, "", x.Attributes["NAME"].Value, "", x.Attributes["UID"].Value);
                            }
                        }

                        // Connections are appended to the shared list without being resolved yet;
                        // startLogic turns these strings into links.
                        if (n2.Name == "CONNECTIONS")
                        {
                            foreach (XmlElement x in n2)
                            {
                                ConnectionOutIn conn = new ConnectionOutIn();
                                conn.outComponent = x.Attributes["COMPONENTSTART"].Value;
                                conn.outConnector = x.Attributes["CONNECTORSTART"].Value;
                                conn.inComponent = x.Attributes["COMPONENTSTOP"].Value;
                                conn.inConnector = x.Attributes["CONNECTORSTOP"].Value;
                                connections.Add(conn);

                            }

                        }
                       


                    }
                   

                                               
                    // The component joins the running network, which raises component_added for it.
                    componentListForLogic.Add(c);

                    // se c'è il testo lo aggiorno
                    String containedInfo = n.GetAttribute("containedInfo");
                    if (containedInfo != null)
                        if (containedInfo != "")
                            c.updateInfo(containedInfo);
                }
                
            }

        }




        /// <summary>
        /// Requests have the form &lt;&lt;NAME&gt;&gt;payload. For &lt;&lt;LOAD&gt;&gt;&lt;x/&gt;,
        /// &gt;&gt; is at index 6, so the name is LOAD and the payload is everything from index 8,
        /// &lt;x/&gt;. For &lt;&lt;GET PLUGINS&gt;&gt;, the length 15 equals 11 + 4, so the payload
        /// stays empty. The first two characters are skipped without being checked.
        /// </summary>
        public static void ClientRequest(String txt)
        {
            System.Console.WriteLine(txt.IndexOf(">>"));
           
            if (txt.IndexOf(">>") < 0) return;
            String event_type = txt.Substring(2, txt.IndexOf(">>") - 2);

            String infos = "";
            if (txt.Length != (event_type.Length + 4) ) 
            infos = txt.Substring(txt.IndexOf(">>") + 2, txt.Length - (txt.IndexOf(">>") + 2));
            

            // The payload is wrapped in a Logic root and upper-cased, as Load does with a file, so
            // updateLogic sees the same names either way. A parse error is printed.
            if (event_type == "UPDATE LOGIC")
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (infos!="")
                {
                    try
                    {
                            infos = "<Logic>"+infos+"</Logic>";
                      doc.LoadXml(infos.ToUpper());
                    }
                    catch (Exception e)
                    {
                            System.Console.WriteLine("-----------XML WRONG---------------------" + e.ToString());
                            System.Console.WriteLine(infos);
                    
                    }
                }
                   
                    // When the payload is empty or fails to parse, doc has no root element and
                    // nothing is updated.
                    if (doc.DocumentElement != null)
                        updateLogic(doc);


            }
            // The reply reuses the request header, <<GET PLUGINS>>, followed by pluginToXML's
            // text.
            if (event_type == "GET PLUGINS")
            {
                String pluginString = pluginToXML().OuterXml;
                System.Console.WriteLine(pluginString);
                GarvoTix.TcpServer.sendMessage("<<" + event_type + ">>" + pluginString);
            }
            // Each child of the payload root names a file. The name plus .rl is resolved in the
            // working folder and the current logic is saved there; for example, living gives
            // living.rl. Names that resolve outside the folder are skipped.
            if (event_type == "SAVE AS")
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (infos != "")
                {
                                       
                        doc.LoadXml(infos);

                        XmlNode rootNode = doc.ChildNodes[0];
                        foreach (System.Xml.XmlElement el in rootNode)
                        {
                        String name = el.GetAttribute("name");
                        String path = resolveInWorkingFolder(name + ".rl");
                        if (path != null) Save(path);

                    }
                }
            }
            // Uses the same naming as SAVE AS. Each resolved file is loaded in turn, and every
            // Load stops the logic and clears its connections first.
            if (event_type == "LOAD")
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (infos != "")
                {
                   
                    doc.LoadXml(infos);

                    XmlNode rootNode = doc.ChildNodes[0];
                    foreach (System.Xml.XmlElement el in rootNode)
                    {
                        String name = el.GetAttribute("name");
                        String path = resolveInWorkingFolder(name + ".rl");
                        if (path != null) Load(path);

                    }
                }
            }
            if (event_type == "LOAD FILES")
            {
                string[] filePaths = Directory.GetFiles(".", "*.rl");

                // prepare the string

                XmlDocument doc = new XmlDocument();
                XmlNode rootNode = doc.CreateElement("Logic");
                doc.AppendChild(rootNode);

                foreach (String file in filePaths)
                {
                    XmlNode fileNode = doc.CreateElement("Files");
                    XmlAttribute n = doc.CreateAttribute("name");
                    // Each returned path keeps a two-character folder prefix, so Substring(2,
                    // Length - 5) drops that prefix and the three characters of .rl; ./living.rl,
                    // 11 characters, gives living.
                    n.Value = file.Substring(2, file.Length-5);
                    fileNode.Attributes.Append(n); 
                    rootNode.AppendChild(fileNode);
                }

                GarvoTix.TcpServer.sendMessage("<<LOAD FILES>>" + doc.OuterXml);
            }

            // Sends two replies in order: componentList under <<GET COMPONENTS>>, then the logic
            // list under <<GET LOGIC COMPONENTS>>.
            if (event_type == "GET COMPONENTS")
            {
                String ll = componentList.toXML("").OuterXml;
                

                GarvoTix.TcpServer.sendMessage("<<GET COMPONENTS>>" + ll);


                String ll2 = componentListForLogic.toXML("").OuterXml;
                
                GarvoTix.TcpServer.sendMessage("<<GET LOGIC COMPONENTS>>" + ll2);
                
            }


            /*********UPDATE COMPONENT************/ 
            if (event_type == "UPDATE COMPONENT")
            {
                System.Console.WriteLine(event_type);
                updateComponentFromClient(infos);
            }
            // Removes the logic component whose uid the root element carries, and an unknown uid
            // is ignored. The removal raises component_removed, which notifies the client.
            if (event_type == "REMOVE COMPONENT")
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                System.Console.WriteLine(event_type);
                doc.LoadXml(infos);
                foreach (XmlElement el in doc.ChildNodes)
                {
                    String uid = el.GetAttribute("uid");
                    Component c = componentListForLogic.searchUID(uid);
                    if (c != null)
                    {
                        componentListForLogic.Remove(c);
                    }
                }
            }


            //parte che integra da Form nuovi pezzetti di dati a seconda del plugin
            if (event_type == "UPDATE PLUGIN CONFIG")
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;


                if (infos != "")
                {
                    doc.LoadXml(infos);

                    // Works like updateComponentFromClient, except that an existing logic
                    // component takes its update attribute rather than info. componentList is not
                    // searched by uid before a new component is created from the entry matching
                    // originalUID.
                    foreach (System.Xml.XmlElement el in doc.ChildNodes)
                    {
                        String uid = el.GetAttribute("uid");
                        Component c = componentListForLogic.searchUID(uid);
                        if (c != null)
                        {
                            c.updateInfo( el.GetAttribute("update"));
                        }
                        else // devo aggiungerlo
                        {
                            System.Console.WriteLine("Component not found: UID=" + uid);
                        
                            Component App = componentList.searchOriginalUID(el.GetAttribute("originalUID"));
                            Component newC = App.plugin.newComponent(App.originalUID, uid, "", "");
                            newC.setupView = Convert.ToBoolean(el.GetAttribute("setupView"));
                           
                            newC.updateInfo( el.GetAttribute("update"));
                            componentListForLogic.Add(newC);
                        
                        }
                    }


                }



            }


            if (event_type == "CLEAR LOGIC")
            {
                // Components are stopped while still in the list, and only then is the list
                // emptied.
                stopLogic();
                componentListForLogic.Clear();
            }


            // startLogic wires each stored connection, then starts the logic.
            if (event_type == "START LOGIC")
            {
                startLogic();
            }


        }
    }
}
