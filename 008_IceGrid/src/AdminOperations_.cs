namespace IceGrid
{
    [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
    public interface AdminOperations_
    {
        /// <summary>
        /// Add a new application with the given application decriptor.
        /// </summary>
        /// <param name="descriptor">The application descriptor.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void addApplication(ApplicationDescriptor descriptor, Ice.Current current__=null);

        /// <summary>
        /// Synchronizes an application's running configuration with the given descriptor.
        /// </summary>
        /// <param name="descriptor">The new application descriptor.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void syncApplication(ApplicationDescriptor descriptor, Ice.Current current__=null);

        /// <summary>
        /// Computes and applies the update to update the application with the given descriptor.
        /// </summary>
        /// <param name="descriptor">The application descriptor update.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void updateApplication(ApplicationUpdateDescriptor descriptor, Ice.Current current__=null);

        /// <summary>
        /// Synchronizes an application's running configuration with the given descriptor, without
        /// restarting updated servers.
        /// </summary>
        /// <param name="descriptor">The new application descriptor.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void syncApplicationWithoutRestart(ApplicationDescriptor descriptor, Ice.Current current__=null);

        /// <summary>
        /// Computes and applies the update to update the given application's descriptor., without restarting
        /// the updated servers.
        /// </summary>
        /// <param name="descriptor">The application descriptor update.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void updateApplicationWithoutRestart(ApplicationUpdateDescriptor descriptor, Ice.Current current__=null);

        /// <summary>
        /// Removes the application with the given name.
        /// </summary>
        /// <param name="name">The application name.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void removeApplication(string name, Ice.Current current__=null);

        /// <summary>
        /// Instantiates the given server template on a node.
        /// </summary>
        /// <param name="application">The name of the application declaring the server template.</param>
        /// <param name="node">The name of the node where the server will be instantiated.</param>
        /// <param name="desc">The server template instance descriptor.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void instantiateServer(string application, string node, ServerInstanceDescriptor desc, Ice.Current current__=null);

        /// <summary>
        /// Patch an application's running configuration to refresh application's distribution nodes.
        /// </summary>
        /// The task result is invoked when the patch is terminated.
        /// <param name="name">The application name.</param>
        /// <param name="shutdown">Shutdown the servers during the patch if true;
        /// otherwise, do not shutdown the servers and only
        /// update the running distribution. The servers are not restarted and the new
        /// distribution data is effective at the next server activation or for the next
        /// applications update(s).</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        global::System.Threading.Tasks.Task patchApplicationAsync(string name, bool shutdown, Ice.Current current__=null);

        /// <summary>
        /// Retrieve the application descriptor and the application load status for the given
        /// application.
        /// </summary>
        /// <param name="name">The application name.</param>
        /// <returns>The application info.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        ApplicationInfo getApplicationInfo(string name, Ice.Current current__=null);

        /// <summary>
        /// Gets the default application descriptor for this IceGrid instance.
        /// </summary>
        /// <returns>The application descriptor.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        ApplicationDescriptor getDefaultApplicationDescriptor(Ice.Current current__=null);

        /// <summary>
        /// Get all the application names.
        /// </summary>
        /// <returns>The list of application names.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        string[] getAllApplicationNames(Ice.Current current__=null);

        //
        // Server functions
        //

        /// <summary>
        /// Gets information about a server.
        /// </summary>
        /// <param name="id">The server identifier.</param>
        /// <returns>The server info.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        ServerInfo getServerInfo(string id, Ice.Current current__=null);

        /// <summary>
        /// Get the state of a server
        /// This is a fast alternative to getServerInfo when only the server state is needed
        /// (no server descriptor marshaling)
        /// </summary>
        /// <param name="id">The server identifier.</param>
        /// <returns>The server state.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        ServerState getServerState(string id, Ice.Current current__=null);

        /// <summary>
        /// Get the pid of a server.
        /// This is a fast alternative to getServerInfo when only the server pid is needed
        /// (no server descriptor marshaling)
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        int getServerPid(string id, Ice.Current current__=null);

        /// <summary>
        /// Get the admin category.
        /// </summary>
        /// <returns>The admin category.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        string getServerAdminCategory(Ice.Current current__=null);

        /// <summary>
        /// Get the server administrative proxy.
        /// </summary>
        /// <param name="id">The server identifier.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        Ice.ObjectPrx getServerAdmin(string id, Ice.Current current__=null);

        /// <summary>
        /// Enables or disables the given server.
        /// </summary>
        /// <param name="id">The server identifier.</param>
        /// <param name="enabled">Whether the server should be enabled or not</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void enableServer(string id, bool enabled, Ice.Current current__=null);

        /// <summary>
        /// Tests if the given server is enabled or disabled.
        /// </summary>
        /// <param name="id">The server identifier.</param>
        /// <returns>True if the server is enabled, False otherwise.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        bool isServerEnabled(string id, Ice.Current current__=null);

        /// <summary>
        /// Start a server.
        /// The task result is invoked when the server is started or an error ocurred while attempting to start
        /// the server.
        /// </summary>
        /// <param name="id">The server identifier.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        global::System.Threading.Tasks.Task startServerAsync(string id, Ice.Current current__=null);

        /// <summary>
        /// Stop a server.
        /// The task result is invoked when the server is stopped or an error ocurred while attempting to
        /// stop the server.
        /// </summary>
        /// <param name="id">The server identifier.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        global::System.Threading.Tasks.Task stopServerAsync(string id, Ice.Current current__=null);

        /// <summary>
        /// Loads or updates the server distribution on the server's node, the server is stopped
        /// before updating its distribution.
        /// The task result is invoked when the patch is terminated.
        /// </summary>
        /// <param name="id">The server identifier.</param>
        /// <param name="shutdown">Shutdown the server during the patch if true;
        /// otherwise, do not shutdown the server and only update
        /// the running distribution. The server is not restarted and the new
        /// distribution data is effective at the next server activation or for
        /// the next applications update(s).</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        global::System.Threading.Tasks.Task patchServerAsync(string id, bool shutdown, Ice.Current current__=null);

        /// <summary>
        /// Send a POSIX signal to a server.
        /// </summary>
        /// <param name="id">The server identifier.</param>
        /// <param name="signal">The POSIX signal string representation.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void sendSignal(string id, string signal, Ice.Current current__=null);

        /// <summary>
        /// Get the identifiers of all the servers registered with IceGrid.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        string[] getAllServerIds(Ice.Current current__=null);

        /// <summary>
        /// Get information about the object adapter with the given id.
        /// </summary>
        /// <param name="id">The adapter identifier</param>
        /// <returns>The list of adapter infos, if a replica group has the
        /// given name, a list with a single element if the adapter is
        /// not a replica, an empty list if the adapter is not found.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        AdapterInfo[] getAdapterInfo(string id, Ice.Current current__=null);

        /// <summary>
        /// Removes the object adapter with the given id. The object adapter
        /// shouldn't be registered anymore.
        /// </summary>
        /// <param name="id">The object adapter identifier</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void removeAdapter(string id, Ice.Current current__=null);

        /// <summary>
        /// Get the identifiers of all the object adapters registered with IceGrid.
        /// </summary>
        /// <returns>The list of object adapter identifiers.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        string[] getAllAdapterIds(Ice.Current current__=null);

        //
        // Object functions
        //

        /// <summary>
        /// Adds a new well-known object. Well known objects are registered in
        /// the registry database and are available on the master and all the slave
        /// replicas.
        /// </summary>
        /// <param name="obj">The proxy of the well-known object.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void addObject(Ice.ObjectPrx obj, Ice.Current current__=null);

        /// <summary>
        /// Updates an existing well-known object.
        /// </summary>
        /// <param name="obj">The proxy of the well-known object.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void updateObject(Ice.ObjectPrx obj, Ice.Current current__=null);

        /// <summary>
        /// Adds a well-known object with a given type.
        /// </summary>
        /// <param name="obj">The proxy of the well-known object.</param>
        /// <param name="type">The type of the well-known object.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void addObjectWithType(Ice.ObjectPrx obj, string type, Ice.Current current__=null);

        /// <summary>
        /// Removes a well-known object.
        /// </summary>
        /// <param name="id">The identity of the well-known object.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void removeObject(Ice.Identity id, Ice.Current current__=null);

        /// <summary>
        /// Gets information about a well-known object.
        /// </summary>
        /// <param name="id">The identity of the well-known object.</param>
        /// <returns>The object info.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        ObjectInfo getObjectInfo(Ice.Identity id, Ice.Current current__=null);

        /// <summary>
        /// Gets information about all the well-known objects registered with
        /// the given type.
        /// </summary>
        /// <param name="type">The object type.</param>
        /// <returns>The list of object infos.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        ObjectInfo[] getObjectInfosByType(string type, Ice.Current current__=null);

        /// <summary>
        /// Get information about the well-known objects with an identity
        /// matching the given expression. The expression matching is case
        /// sensitive and shell wildcards are supported. An empty expression
        /// matches any well-known objects.
        /// </summary>
        /// <param name="expr">The expression to match.</param>
        /// <returns>The list of object infos.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        ObjectInfo[] getAllObjectInfos(string expr, Ice.Current current__=null);

        //
        // Node functions
        //

        /// <summary>
        /// Test if a node is reachable.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        bool pingNode(string name, Ice.Current current__=null);

        /// <summary>
        /// Get the load average of a node
        /// </summary>
        /// <param name="name">The node name.</param>
        /// <returns>The load average.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        LoadInfo getNodeLoad(string name, Ice.Current current__=null);

        /// <summary>
        /// Get information about a node
        /// </summary>
        /// <param name="name">The node name.</param>
        /// <returns>The node info</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        NodeInfo getNodeInfo(string name, Ice.Current current__=null);

        /// <summary>
        /// Get the node administrative proxy.
        /// </summary>
        /// <param name="name">The node identifier.</param>
        /// <returns>The node administrative proxy.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        Ice.ObjectPrx getNodeAdmin(string name, Ice.Current current__=null);

        /// <summary>
        /// Get the number of processor socket on a node
        /// </summary>
        /// <param name="name">The node name.</param>
        /// <returns>The number of processor sockets.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        int getNodeProcessorSocketCount(string name, Ice.Current current__=null);

        /// <summary>
        /// Shuts down the IceGrid node.
        /// </summary>
        /// <param name="name">The node name.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void shutdownNode(string name, Ice.Current current__=null);

        /// <summary>
        /// Gets the host name of the node.
        /// </summary>
        /// <param name="name">The node name.</param>
        /// <returns>The host name.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        string getNodeHostname(string name, Ice.Current current__=null);

        /// <summary>
        /// Gets the name of every node which is registered with the IceGrid
        /// registry.
        /// </summary>
        /// <returns>The list node names.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        string[] getAllNodeNames(Ice.Current current__=null);

        //
        // Registry functions
        //

        /// <summary>
        /// Test whether or not a registry replica is reachable.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        bool pingRegistry(string name, Ice.Current current__=null);

        /// <summary>
        /// Get information about a registry replica.
        /// </summary>
        /// <param name="name">The registry name.</param>
        /// <returns>The registry info.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        RegistryInfo getRegistryInfo(string name, Ice.Current current__=null);

        /// <summary>
        /// Get the registry administrative proxy.
        /// </summary>
        /// <param name="name">The registry identifier.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        Ice.ObjectPrx getRegistryAdmin(string name, Ice.Current current__=null);

        /// <summary>
        /// Shuts down the IceGrid registry.
        /// </summary>
        /// <param name="name">The registry name.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void shutdownRegistry(string name, Ice.Current current__=null);

        /// <summary>
        /// Get the name of every registry replica.
        /// </summary>
        /// <returns>The list of registry names.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        string[] getAllRegistryNames(Ice.Current current__=null);

        //
        // All functions
        //

        /// <summary>
        /// Shuts down the whole IceGrid: including all registry replicas and
        /// nodes registered with the registry.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void shutdown(Ice.Current current__=null);

        /// <summary>
        /// Get the checksum of all Slice definitions used by the registry.
        /// </summary>
        /// <returns>A sequence of Slice checksums. The key is the Slice type id.</returns>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        System.Collections.Generic.Dictionary<string, string> getSliceChecksums(Ice.Current current__=null);
    }
}
