namespace IceGrid
{

    using System.Collections.Generic;

    /// <summary>
    /// A smart proxy for a IceGrid Admin object. Clients use a
    /// proxy to invoke remote operations on the object. 
    /// </summary>
    public sealed partial class AdminPrxHelper : Ice.ObjectPrxHelperBase, AdminPrx
    {
        public Ice.AsyncResult<Callback_Admin_getNodeHostname>
        begin_getNodeHostname(string name, Ice.OptionalContext context = null)
        {
            // Every public begin_ overload passes false for synchronous. When the caller gives no
            // context, a null context is passed on unchanged.
            return begin_getNodeHostname(name, context, null, null, false);
        }

        /// <summary>
        /// This overload sends no explicit context and reports completion through callback,
        /// together with cookie.
        /// </summary>
        public Ice.AsyncResult
        begin_getNodeHostname(string name, Ice.AsyncCallback callback, object cookie)
        {
            return begin_getNodeHostname(name, null, callback, cookie, false);
        }

        /// <summary>
        /// This overload combines a caller-supplied context with the callback and cookie. Otherwise
        /// it follows the same path as the other overloads.
        /// </summary>
        public Ice.AsyncResult
        begin_getNodeHostname(string name, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_getNodeHostname(name, context, callback, cookie, false);
        }

        /// <summary>
        /// Called by the invoker to end an asynchronous
        /// <code>getNodeHostname</code> operation. This method should be called on the
        /// AsyncResult returned by <code>begin_getNodeHostname</code>.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result object returned by
        /// <code>begin_getNodeHostname</code>.</param>
        /// <returns>The result of the asynchronous invocation.</returns>
        public string end_getNodeHostname(Ice.AsyncResult asyncResult)
        {
            // check ties asyncResult to this proxy and to the getNodeHostname operation name
            // before any waiting happens. Because of this, a result started on another proxy or
            // for another operation is not read as this one's.
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _getNodeHostname_name);
            // wait blocks until the call has completed. getResult then returns the hostname or
            // reports the failure that the call ended with.
            return ((IceInternal.OutgoingAsyncT<string>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Creates a new asynchronous result object for a new asynchronous or synchronous operation.
        /// </summary>
        private Ice.AsyncResult<Callback_Admin_getNodeHostname>
        begin_getNodeHostname(string iceP_name, Dictionary<string, string> context, Ice.AsyncCallback completedCallback, object cookie, bool synchronous)
        {
            // This check runs before the completion object is created and before anything is sent.
            // An operation that needs a reply is therefore refused up front and never dispatched.
            iceCheckAsyncTwowayOnly(_getNodeHostname_name);
            // The lambda passes the decoded hostname to the typed response callback.
            // completedCallback and cookie are kept for callers that use the Ice.AsyncCallback
            // overloads.
            IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getNodeHostname, string> completed = 
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getNodeHostname, string>((Callback_Admin_getNodeHostname cb, string ret) => 
                    {
                        // cb is null when no typed response callback is registered. The hostname
                        // is then available only through end_getNodeHostname.
                        if(cb != null)
                        {
                            cb(ret);
                        }
                    }, this, _getNodeHostname_name, cookie, completedCallback);
            // completed has to exist before this call, because it is the object the request
            // reports back to. It is also the value the caller later passes to
            // end_getNodeHostname.
            _iceI_getNodeHostname(iceP_name, context, synchronous, completed);
            return completed;
        }

        public Ice.AsyncResult<Callback_Admin_getAllNodeNames>
        begin_getAllNodeNames(Ice.OptionalContext context = null)
        {
            return begin_getAllNodeNames(context, null, null, false);
        }

        public Ice.AsyncResult
        begin_getAllNodeNames(Ice.AsyncCallback callback, object cookie)
        {
            return begin_getAllNodeNames(null, callback, cookie, false);
        }

        public Ice.AsyncResult
        begin_getAllNodeNames(Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_getAllNodeNames(context, callback, cookie, false);
        }

        /// <summary>
        /// Called by the invoker to end an asynchronous
        /// <code>getAllNodeNames</code> operation. This method should be called on the
        /// AsyncResult returned by <code>begin_getAllNodeNames</code>.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result object returned by
        /// <code>begin_getAllNodeNames</code>.</param>
        /// <returns>The result of the asynchronous invocation.</returns>
        public string[] end_getAllNodeNames(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _getAllNodeNames_name);
            // The result is the array of node names. It is read only after wait has returned.
            return ((IceInternal.OutgoingAsyncT<string[]>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Creates a new asynchronous result object for a new asynchronous or synchronous operation.
        /// </summary>
        private Ice.AsyncResult<Callback_Admin_getAllNodeNames>
        begin_getAllNodeNames(Dictionary<string, string> context, Ice.AsyncCallback completedCallback, object cookie, bool synchronous)
        {
            // The same twoway-only rule applies as in begin_getNodeHostname: the check comes
            // first, before the request exists.
            iceCheckAsyncTwowayOnly(_getAllNodeNames_name);
            IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getAllNodeNames, string[]> completed = 
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getAllNodeNames, string[]>((Callback_Admin_getAllNodeNames cb, string[] ret) => 
                    {
                        if(cb != null)
                        {
                            cb(ret);
                        }
                    }, this, _getAllNodeNames_name, cookie, completedCallback);
            // completed is created before the request and is returned so that end_getAllNodeNames
            // can read the name array from it.
            _iceI_getAllNodeNames(context, synchronous, completed);
            return completed;
        }

        public Ice.AsyncResult<Callback_Admin_pingRegistry>
        begin_pingRegistry(string name, Ice.OptionalContext context = null)
        {
            return begin_pingRegistry(name, context, null, null, false);
        }

        public Ice.AsyncResult
        begin_pingRegistry(string name, Ice.AsyncCallback callback, object cookie)
        {
            return begin_pingRegistry(name, null, callback, cookie, false);
        }

        public Ice.AsyncResult
        begin_pingRegistry(string name, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_pingRegistry(name, context, callback, cookie, false);
        }

        /// <summary>
        /// Called by the invoker to end an asynchronous
        /// <code>pingRegistry</code> operation. This method should be called on the
        /// AsyncResult returned by <code>begin_pingRegistry</code>.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result object returned by
        /// <code>begin_pingRegistry</code>.</param>
        /// <returns>The result of the asynchronous invocation.</returns>
        public bool end_pingRegistry(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _pingRegistry_name);
            // The bool result comes back only when the call succeeded. A failure is reported by
            // getResult instead of being turned into false.
            return ((IceInternal.OutgoingAsyncT<bool>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Creates a new asynchronous result object for a new asynchronous or synchronous operation.
        /// </summary>
        private Ice.AsyncResult<Callback_Admin_pingRegistry>
        begin_pingRegistry(string iceP_name, Dictionary<string, string> context, Ice.AsyncCallback completedCallback, object cookie, bool synchronous)
        {
            // The same twoway-only rule applies here, because pingRegistry returns a bool that the
            // caller must receive.
            iceCheckAsyncTwowayOnly(_pingRegistry_name);
            IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_pingRegistry, bool> completed = 
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_pingRegistry, bool>((Callback_Admin_pingRegistry cb, bool ret) => 
                    {
                        if(cb != null)
                        {
                            cb(ret);
                        }
                    }, this, _pingRegistry_name, cookie, completedCallback);
            _iceI_pingRegistry(iceP_name, context, synchronous, completed);
            return completed;
        }

        public Ice.AsyncResult<Callback_Admin_getRegistryInfo>
        begin_getRegistryInfo(string name, Ice.OptionalContext context = null)
        {
            return begin_getRegistryInfo(name, context, null, null, false);
        }

        public Ice.AsyncResult
        begin_getRegistryInfo(string name, Ice.AsyncCallback callback, object cookie)
        {
            return begin_getRegistryInfo(name, null, callback, cookie, false);
        }

        public Ice.AsyncResult
        begin_getRegistryInfo(string name, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_getRegistryInfo(name, context, callback, cookie, false);
        }

        /// <summary>
        /// Called by the invoker to end an asynchronous
        /// <code>getRegistryInfo</code> operation. This method should be called on the
        /// AsyncResult returned by <code>begin_getRegistryInfo</code>.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result object returned by
        /// <code>begin_getRegistryInfo</code>.</param>
        /// <returns>The result of the asynchronous invocation.</returns>
        public RegistryInfo end_getRegistryInfo(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _getRegistryInfo_name);
            return ((IceInternal.OutgoingAsyncT<RegistryInfo>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Creates a new asynchronous result object for a new asynchronous or synchronous operation.
        /// </summary>
        private Ice.AsyncResult<Callback_Admin_getRegistryInfo>
        begin_getRegistryInfo(string iceP_name, Dictionary<string, string> context, Ice.AsyncCallback completedCallback, object cookie, bool synchronous)
        {
            // The same twoway-only rule applies here, because a RegistryInfo value has to be
            // returned.
            iceCheckAsyncTwowayOnly(_getRegistryInfo_name);
            IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getRegistryInfo, RegistryInfo> completed = 
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getRegistryInfo, RegistryInfo>((Callback_Admin_getRegistryInfo cb, RegistryInfo ret) => 
                    {
                        if(cb != null)
                        {
                            cb(ret);
                        }
                    }, this, _getRegistryInfo_name, cookie, completedCallback);
            _iceI_getRegistryInfo(iceP_name, context, synchronous, completed);
            return completed;
        }

        public Ice.AsyncResult<Callback_Admin_getRegistryAdmin>
        begin_getRegistryAdmin(string name, Ice.OptionalContext context = null)
        {
            return begin_getRegistryAdmin(name, context, null, null, false);
        }

        public Ice.AsyncResult
        begin_getRegistryAdmin(string name, Ice.AsyncCallback callback, object cookie)
        {
            return begin_getRegistryAdmin(name, null, callback, cookie, false);
        }

        public Ice.AsyncResult
        begin_getRegistryAdmin(string name, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_getRegistryAdmin(name, context, callback, cookie, false);
        }

        /// <summary>
        /// Called by the invoker to end an asynchronous
        /// <code>getRegistryAdmin</code> operation. This method should be called on the
        /// AsyncResult returned by <code>begin_getRegistryAdmin</code>.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result object returned by
        /// <code>begin_getRegistryAdmin</code>.</param>
        /// <returns>The result of the asynchronous invocation.</returns>
        public Ice.ObjectPrx end_getRegistryAdmin(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _getRegistryAdmin_name);
            // The registry admin proxy is returned untyped, as Ice.ObjectPrx. A caller wanting a
            // specific interface has to cast it.
            return ((IceInternal.OutgoingAsyncT<Ice.ObjectPrx>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Creates a new asynchronous result object for a new asynchronous or synchronous operation.
        /// </summary>
        private Ice.AsyncResult<Callback_Admin_getRegistryAdmin>
        begin_getRegistryAdmin(string iceP_name, Dictionary<string, string> context, Ice.AsyncCallback completedCallback, object cookie, bool synchronous)
        {
            // The same twoway-only rule applies here, because a proxy is returned.
            iceCheckAsyncTwowayOnly(_getRegistryAdmin_name);
            IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getRegistryAdmin, Ice.ObjectPrx> completed = 
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getRegistryAdmin, Ice.ObjectPrx>((Callback_Admin_getRegistryAdmin cb, Ice.ObjectPrx ret) => 
                    {
                        if(cb != null)
                        {
                            cb(ret);
                        }
                    }, this, _getRegistryAdmin_name, cookie, completedCallback);
            _iceI_getRegistryAdmin(iceP_name, context, synchronous, completed);
            return completed;
        }

        public Ice.AsyncResult<Callback_Admin_shutdownRegistry>
        begin_shutdownRegistry(string name, Ice.OptionalContext context = null)
        {
            return begin_shutdownRegistry(name, context, null, null, false);
        }

        public Ice.AsyncResult
        begin_shutdownRegistry(string name, Ice.AsyncCallback callback, object cookie)
        {
            return begin_shutdownRegistry(name, null, callback, cookie, false);
        }

        public Ice.AsyncResult
        begin_shutdownRegistry(string name, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_shutdownRegistry(name, context, callback, cookie, false);
        }

        /// <summary>
        /// Called by the invoker to end an asynchronous
        /// <code>shutdownRegistry</code> operation. This method should be called on the
        /// AsyncResult returned by <code>begin_shutdownRegistry</code>.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result object returned by
        /// <code>begin_shutdownRegistry</code>.</param>
        public void end_shutdownRegistry(Ice.AsyncResult asyncResult)
        {
            // The operation returns nothing, but wait and getResult below still run. This keeps
            // the call blocking until completion and lets any failure reach the caller. The value
            // getResult returns is discarded.
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _shutdownRegistry_name);
            ((IceInternal.OutgoingAsyncT<object>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Creates a new asynchronous result object for a new asynchronous or synchronous operation.
        /// </summary>
        private Ice.AsyncResult<Callback_Admin_shutdownRegistry>
        begin_shutdownRegistry(string iceP_name, Dictionary<string, string> context, Ice.AsyncCallback completedCallback, object cookie, bool synchronous)
        {
            // This operation returns nothing, yet it still goes through the twoway-only check,
            // unlike shutdown further down.
            iceCheckAsyncTwowayOnly(_shutdownRegistry_name);
            IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_shutdownRegistry, object> completed = 
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_shutdownRegistry, object>((Callback_Admin_shutdownRegistry cb, object ret) => 
                    {
                        // The shutdownRegistry callback takes no arguments. ret carries no value
                        // and is ignored.
                        if(cb != null)
                        {
                            cb();
                        }
                    }, this, _shutdownRegistry_name, cookie, completedCallback);
            _iceI_shutdownRegistry(iceP_name, context, synchronous, completed);
            return completed;
        }

        public Ice.AsyncResult<Callback_Admin_getAllRegistryNames>
        begin_getAllRegistryNames(Ice.OptionalContext context = null)
        {
            return begin_getAllRegistryNames(context, null, null, false);
        }

        public Ice.AsyncResult
        begin_getAllRegistryNames(Ice.AsyncCallback callback, object cookie)
        {
            return begin_getAllRegistryNames(null, callback, cookie, false);
        }

        public Ice.AsyncResult
        begin_getAllRegistryNames(Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_getAllRegistryNames(context, callback, cookie, false);
        }

        /// <summary>
        /// Called by the invoker to end an asynchronous
        /// <code>getAllRegistryNames</code> operation. This method should be called on the
        /// AsyncResult returned by <code>begin_getAllRegistryNames</code>.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result object returned by
        /// <code>begin_getAllRegistryNames</code>.</param>
        /// <returns>The result of the asynchronous invocation.</returns>
        public string[] end_getAllRegistryNames(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _getAllRegistryNames_name);
            return ((IceInternal.OutgoingAsyncT<string[]>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Creates a new asynchronous result object for a new asynchronous or synchronous operation.
        /// </summary>
        private Ice.AsyncResult<Callback_Admin_getAllRegistryNames>
        begin_getAllRegistryNames(Dictionary<string, string> context, Ice.AsyncCallback completedCallback, object cookie, bool synchronous)
        {
            // The same twoway-only rule applies here, because the registry names are returned.
            iceCheckAsyncTwowayOnly(_getAllRegistryNames_name);
            IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getAllRegistryNames, string[]> completed = 
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getAllRegistryNames, string[]>((Callback_Admin_getAllRegistryNames cb, string[] ret) => 
                    {
                        if(cb != null)
                        {
                            cb(ret);
                        }
                    }, this, _getAllRegistryNames_name, cookie, completedCallback);
            _iceI_getAllRegistryNames(context, synchronous, completed);
            return completed;
        }

        public Ice.AsyncResult<Callback_Admin_shutdown>
        begin_shutdown(Ice.OptionalContext context = null)
        {
            return begin_shutdown(context, null, null, false);
        }

        public Ice.AsyncResult
        begin_shutdown(Ice.AsyncCallback callback, object cookie)
        {
            return begin_shutdown(null, callback, cookie, false);
        }

        public Ice.AsyncResult
        begin_shutdown(Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_shutdown(context, callback, cookie, false);
        }

        /// <summary>
        /// Called by the invoker to end an asynchronous
        /// <code>shutdown</code> operation. This method should be called on the
        /// AsyncResult returned by <code>begin_shutdown</code>.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result object returned by
        /// <code>begin_shutdown</code>.</param>
        public void end_shutdown(Ice.AsyncResult asyncResult)
        {
            // As with end_shutdownRegistry, the value is discarded, and the wait and getResult
            // calls remain for blocking and failure reporting.
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _shutdown_name);
            ((IceInternal.OutgoingAsyncT<object>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Creates a new asynchronous result object for a new asynchronous or synchronous operation.
        /// </summary>
        private Ice.AsyncResult<Callback_Admin_shutdown>
        begin_shutdown(Dictionary<string, string> context, Ice.AsyncCallback completedCallback, object cookie, bool synchronous)
        {
            // Every other private begin_ method in this class runs a twoway-only check before the
            // request is sent. This one does not, so a proxy that those methods refuse is not
            // refused here.
            IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_shutdown, object> completed = 
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_shutdown, object>((Callback_Admin_shutdown cb, object ret) => 
                    {
                        // As with shutdownRegistry, the callback takes no arguments and ret is
                        // ignored.
                        if(cb != null)
                        {
                            cb();
                        }
                    }, this, _shutdown_name, cookie, completedCallback);
            _iceI_shutdown(context, synchronous, completed);
            return completed;
        }

        public Ice.AsyncResult<Callback_Admin_getSliceChecksums>
        begin_getSliceChecksums(Ice.OptionalContext context = null)
        {
            return begin_getSliceChecksums(context, null, null, false);
        }

        public Ice.AsyncResult
        begin_getSliceChecksums(Ice.AsyncCallback callback, object cookie)
        {
            return begin_getSliceChecksums(null, callback, cookie, false);
        }

        public Ice.AsyncResult
        begin_getSliceChecksums(Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_getSliceChecksums(context, callback, cookie, false);
        }

        /// <summary>
        /// Called by the invoker to end an asynchronous
        /// <code>getSliceChecksums</code> operation. This method should be called on the
        /// AsyncResult returned by <code>begin_getSliceChecksums</code>.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result object returned by
        /// <code>begin_getSliceChecksums</code>.</param>
        /// <returns>The result of the asynchronous invocation.</returns>
        public Dictionary<string, string> end_getSliceChecksums(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _getSliceChecksums_name);
            // The checksums come back as a dictionary of string pairs and are read only after wait
            // has returned.
            return ((IceInternal.OutgoingAsyncT<Dictionary<string, string> >)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Creates a new asynchronous result object for a new asynchronous or synchronous operation.
        /// </summary>
        private Ice.AsyncResult<Callback_Admin_getSliceChecksums>
        begin_getSliceChecksums(Dictionary<string, string> context, Ice.AsyncCallback completedCallback, object cookie, bool synchronous)
        {
            // The same twoway-only rule applies here, because the checksum map is returned.
            iceCheckAsyncTwowayOnly(_getSliceChecksums_name);
            IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getSliceChecksums, Dictionary<string, string> > completed = 
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_Admin_getSliceChecksums, Dictionary<string, string> >((Callback_Admin_getSliceChecksums cb, Dictionary<string, string> ret) => 
                    {
                        if(cb != null)
                        {
                            // The checksum dictionary is passed to cb exactly as decoded.
                            cb(ret);
                        }
                    }, this, _getSliceChecksums_name, cookie, completedCallback);
            _iceI_getSliceChecksums(context, synchronous, completed);
            return completed;
        }

        /// <summary>
        /// Downcasts the given proxy to <code>AdminPrx</code>.
        /// </summary>
        /// <param name="b">The untyped proxy.</param>
        /// <returns>A <code>AdminPrx</code> proxy if the object
        /// supports it, null otherwise.</returns>
        public static AdminPrx checkedCast(Ice.ObjectPrx b)
        {
            // A null input gives null, and the server is not contacted.
            if(b == null)
            {
                return null;
            }
            // A proxy that is already typed is returned as it is, with no remote call. Only an
            // untyped proxy costs a round trip through ice_isA.
            AdminPrx result = b as AdminPrx;
            // If the server answers that the object is not an Admin, result stays null and null is
            // returned. Failures raised by ice_isA are not caught in this overload.
            if(result == null && b.ice_isA(ice_staticId()))
            {
                AdminPrxHelper helper = new AdminPrxHelper();
                // The new helper takes over b's settings, so it addresses the same object as b.
                helper.iceCopyFrom(b);
                result = helper;
            }
            return result;
        }

        /// <summary>
        /// Downcasts the given proxy to <code>AdminPrx</code>.
        /// </summary>
        /// <param name="b">The untyped proxy.</param>
        /// <param name="ctx">The Context map to send with the invocation.</param>
        /// <returns>A <code>AdminPrx</code> proxy if the object
        /// supports it, null otherwise.</returns>
        public static AdminPrx checkedCast(Ice.ObjectPrx b, Dictionary<string, string> ctx)
        {
            if(b == null)
            {
                return null;
            }
            AdminPrx result = b as AdminPrx;
            // The context map goes along with the ice_isA request only. It is not applied to the
            // returned helper.
            if(result == null && b.ice_isA(ice_staticId(), ctx))
            {
                AdminPrxHelper helper = new AdminPrxHelper();
                helper.iceCopyFrom(b);
                result = helper;
            }
            return result;
        }

        /// <summary>
        /// Downcasts the given proxy to <code>AdminPrx</code>, using faceted
        /// access.
        /// </summary>
        /// <param name="b">The untyped proxy.</param>
        /// <param name="f">The name of the desired facet.</param>
        /// <returns>A <code>AdminPrx</code> proxy if the object 
        /// supports it and has the specified facet, null 
        /// otherwise.</returns>
        public static AdminPrx checkedCast(Ice.ObjectPrx b, string f)
        {
            if(b == null)
            {
                return null;
            }
            // The facet proxy is built locally from b. The server is first contacted by the
            // ice_isA call below.
            Ice.ObjectPrx facet = b.ice_facet(f);
            // The server reports a missing facet as FacetNotExistException. It is caught so that
            // the cast returns null instead of throwing. Any other failure from ice_isA, such as a
            // connection error, still reaches the caller.
            try
            {
                // Unlike the overload without a facet, this never hands back b itself, even when b
                // is already an AdminPrx. The facet proxy is a different proxy from b.
                if(facet.ice_isA(ice_staticId()))
                {
                    AdminPrxHelper helper = new AdminPrxHelper();
                    helper.iceCopyFrom(facet);
                    return helper;
                }
            }
            catch(Ice.FacetNotExistException)
            {
            }
            return null;
        }

        /// <summary>
        /// Downcasts the given proxy to <code>AdminPrx</code>, using faceted
        /// access.
        /// </summary>
        /// <param name="b">The untyped proxy.</param>
        /// <param name="f">The name of the desired facet.</param>
        /// <param name="ctx">The Context map to send with the invocation.</param>
        /// <returns>A <code>AdminPrx</code> proxy if the object 
        /// supports it and has the specified facet, null 
        /// otherwise.</returns>
        public static AdminPrx checkedCast(Ice.ObjectPrx b, string f, Dictionary<string, string> ctx)
        {
            if(b == null)
            {
                return null;
            }
            // The same steps as the facet overload without a context: the facet proxy is built
            // locally, a missing facet gives null, and other failures propagate.
            Ice.ObjectPrx facet = b.ice_facet(f);
            try
            {
                // The context map is used only for the ice_isA request. It is not applied to the
                // returned proxy here.
                if(facet.ice_isA(ice_staticId(), ctx))
                {
                    AdminPrxHelper helper = new AdminPrxHelper();
                    helper.iceCopyFrom(facet);
                    return helper;
                }
            }
            catch(Ice.FacetNotExistException)
            {
            }
            return null;
        }
        
        /// <summary>
        /// Casts a proxy to <code>AdminPrx</code>. This call does
        /// not contact the server.
        /// </summary>
        /// <param name="b">The untyped proxy.</param>
        /// <returns>A <code>AdminPrx</code> proxy, or null if the
        /// given proxy is null.</returns>
        public static AdminPrx uncheckedCast(Ice.ObjectPrx b)
        {
            if(b == null)
            {
                return null;
            }
            // The server is never asked, so a proxy to an object of some other type is accepted
            // here without complaint.
            AdminPrx result = b as AdminPrx;
            if(result == null)
            {
                AdminPrxHelper helper = new AdminPrxHelper();
                helper.iceCopyFrom(b);
                result = helper;
            }
            return result;
        }

        /// <summary>
        /// Casts a proxy to <code>AdminPrx</code>. This call does
        /// not contact the server.
        /// </summary>
        /// <param name="b">The untyped proxy.</param>
        /// <param name="f">The name of the desired facet.</param>
        /// <returns>A <code>AdminPrx</code> proxy for the specified
        /// facet, or null if the given proxy is null.</returns>
        public static AdminPrx uncheckedCast(Ice.ObjectPrx b, string f)
        {
            // A null input gives null before any facet proxy is built.
            if(b == null)
            {
                return null;
            }
            // A new helper is always made, even when b is already typed, because the facet proxy
            // is a different proxy from b.
            Ice.ObjectPrx facet = b.ice_facet(f);
            AdminPrxHelper helper = new AdminPrxHelper();
            helper.iceCopyFrom(facet);
            return helper;
        }

        /// <summary>
        /// Returns the Slice type ID of the corresponding interface.
        /// </summary>
        /// <returns>The Slice type ID.</returns>
        public static string ice_staticId()
        {
            // This reads the second entry of _ids, so reordering that array would change the type
            // ID that every checkedCast asks the server about.
            return _ids[1];
        }

        /// <summary>
        /// Writes the given proxy to the output stream.
        /// </summary>
        /// <param name="ostr">The output stream.</param>
        /// <param name="v">The proxy to write.</param>
        public static void write(Ice.OutputStream ostr, AdminPrx v)
        {
            ostr.writeProxy(v);
        }

        /// <summary>
        /// Reads a proxy from the input stream and casts it to a proxy 
        /// for the type <code>AdminPrx</code>.
        /// </summary>
        /// <param name="istr">The input stream.</param>
        /// <returns>The typed proxy or null if the proxy
        /// is null.</returns>
        public static AdminPrx read(Ice.InputStream istr)
        {
            // A null proxy in the stream is returned as null, not as an empty helper.
            Ice.ObjectPrx proxy = istr.readProxy();
            if(proxy != null)
            {
                // A fresh helper is created for every proxy that is read. Two reads of the same
                // proxy therefore give two distinct objects.
                AdminPrxHelper result = new AdminPrxHelper();
                result.iceCopyFrom(proxy);
                return result;
            }
            return null;
        }

        /// <summary>
        /// The order of this array is relied on. Index 1 must hold this interface's own type ID,
        /// because ice_staticId returns it and every checkedCast sends it to the server. Index 0 is
        /// the base type that every object has.
        /// </summary>
        private static readonly string[] _ids =
        {
            "::Ice::Object",
            "::IceGrid::Admin"
        };
    }
}
