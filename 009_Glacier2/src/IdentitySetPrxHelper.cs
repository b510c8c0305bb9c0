/*
 * Client proxy for a remote set of Ice.Identity values, offering its add, remove and get
 * operations in three calling styles: blocking methods, Task-returning methods and begin_/end_
 * pairs. Every style builds its own completion callback and then hands it to the shared private
 * _iceI_add, _iceI_remove or _iceI_get, which start the request, write the arguments and read any
 * reply. The static members turn a general Ice.ObjectPrx into this proxy type, either with or
 * without asking the server, and write or read the proxy on an Ice stream. The class adds no
 * instance fields, so all per-proxy state lives in the base class and is filled in through
 * iceCopyFrom.
 */
namespace Glacier2
{
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.ComVisible(false)]
    [global::System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
    public sealed class IdentitySetPrxHelper : Ice.ObjectPrxHelperBase, IdentitySetPrx
    {
        /// <summary>
        /// Creates an empty helper; the static casts and read create one this way and fill it
        /// through iceCopyFrom before returning it.
        /// </summary>
        public IdentitySetPrxHelper()
        {
        }

        /// <summary>
        /// Serialization constructor that leaves all restoring to the base class, which is enough
        /// because this class declares no instance fields of its own.
        /// </summary>
        public IdentitySetPrxHelper(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Operation name put in the request for add; end_add also passes it to AsyncResultI.check
        /// so a result from another operation is rejected.
        /// </summary>
        private const string _add_name = "add";

        /// <summary>
        /// Blocking add: runs the same Task path as addAsync, but with synchronous set to true, no
        /// progress reporter and no cancellation, and then blocks on the Task.
        /// </summary>
        public void add(Ice.Identity[] additions, Ice.OptionalContext context = default(Ice.OptionalContext))
        {
            try
            {
                _iceI_addAsync(additions, context, null, global::System.Threading.CancellationToken.None, true).Wait();
            }
            catch(global::System.AggregateException ex)
            {
                // Waiting on a Task wraps its failure in AggregateException, so the inner
                // exception is rethrown to let callers catch the Ice exception type itself; a
                // failed send, for example, surfaces as the Ice error and not as
                // AggregateException.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Non-blocking add. The returned Task finishes with the outcome of the invocation;
        /// progress and cancel go to the completion callback, and synchronous is false.
        /// </summary>
        public global::System.Threading.Tasks.Task addAsync(Ice.Identity[] additions,
                                                            Ice.OptionalContext context = default(Ice.OptionalContext),
                                                            global::System.IProgress<bool> progress = null,
                                                            global::System.Threading.CancellationToken cancel = new global::System.Threading.CancellationToken())
        {
            return _iceI_addAsync(additions, context, progress, cancel, false);
        }

        /// <summary>
        /// Shared by add and addAsync. The callback is typed on object because add returns nothing,
        /// so the Task carries only success or failure.
        /// </summary>
        private global::System.Threading.Tasks.Task _iceI_addAsync(Ice.Identity[] iceP_additions,
                                                                   Ice.OptionalContext context,
                                                                   global::System.IProgress<bool> progress,
                                                                   global::System.Threading.CancellationToken cancel,
                                                                   bool synchronous)
        {
            IceInternal.OperationTaskCompletionCallback<object> completed =
                new IceInternal.OperationTaskCompletionCallback<object>(progress, cancel);
            _iceI_add(iceP_additions, context, synchronous, completed);
            // The request has already been started by _iceI_add here, so the Task handed back is
            // tied to a live invocation that completes it later.
            return completed.Task;
        }

        /// <summary>
        /// Common to every add style. The writer lambda encodes the additions as an identity
        /// sequence, and the last argument, which in _iceI_get decodes the reply, is null because
        /// add returns no value. The mode argument marks the operation as idempotent in the
        /// request.
        /// </summary>
        private void _iceI_add(Ice.Identity[] iceP_additions,
                               global::System.Collections.Generic.Dictionary<string, string> context,
                               bool synchronous,
                               IceInternal.OutgoingAsyncCompletionCallback completed)
        {
            this.getOutgoingAsync<object>(completed).invoke(_add_name, Ice.OperationMode.Idempotent, Ice.FormatType.DefaultFormat, context, synchronous,
                                                            ostr =>
                                                            {
                                                                Ice.IdentitySeqHelper.write(ostr, iceP_additions);
                                                            },
                                                            null,
                                                            null);
        }

        /// <summary>
        /// Operation name for remove, also checked by end_remove.
        /// </summary>
        private const string _remove_name = "remove";

        /// <summary>
        /// Blocking remove, built like add: it waits on the Task made with synchronous true and
        /// unwraps AggregateException so the caller sees the original error type.
        /// </summary>
        public void remove(Ice.Identity[] deletions, Ice.OptionalContext context = default(Ice.OptionalContext))
        {
            try
            {
                _iceI_removeAsync(deletions, context, null, global::System.Threading.CancellationToken.None, true).Wait();
            }
            catch(global::System.AggregateException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Task form of remove; the Task finishes with the invocation's outcome and uses the
        /// caller's progress and cancel.
        /// </summary>
        public global::System.Threading.Tasks.Task removeAsync(Ice.Identity[] deletions,
                                                               Ice.OptionalContext context = default(Ice.OptionalContext),
                                                               global::System.IProgress<bool> progress = null,
                                                               global::System.Threading.CancellationToken cancel = new global::System.Threading.CancellationToken())
        {
            return _iceI_removeAsync(deletions, context, progress, cancel, false);
        }

        /// <summary>
        /// Shared by remove and removeAsync; the callback is typed on object since remove has no
        /// result, and its Task is returned after _iceI_remove has started the request.
        /// </summary>
        private global::System.Threading.Tasks.Task _iceI_removeAsync(Ice.Identity[] iceP_deletions,
                                                                      Ice.OptionalContext context,
                                                                      global::System.IProgress<bool> progress,
                                                                      global::System.Threading.CancellationToken cancel,
                                                                      bool synchronous)
        {
            IceInternal.OperationTaskCompletionCallback<object> completed =
                new IceInternal.OperationTaskCompletionCallback<object>(progress, cancel);
            _iceI_remove(iceP_deletions, context, synchronous, completed);
            return completed.Task;
        }

        /// <summary>
        /// Writes the deletions as an identity sequence; as with add, no reply reader is given, so
        /// success carries no data.
        /// </summary>
        private void _iceI_remove(Ice.Identity[] iceP_deletions,
                                  global::System.Collections.Generic.Dictionary<string, string> context,
                                  bool synchronous,
                                  IceInternal.OutgoingAsyncCompletionCallback completed)
        {
            this.getOutgoingAsync<object>(completed).invoke(_remove_name, Ice.OperationMode.Idempotent, Ice.FormatType.DefaultFormat, context, synchronous,
                                                            ostr =>
                                                            {
                                                                Ice.IdentitySeqHelper.write(ostr, iceP_deletions);
                                                            },
                                                            null,
                                                            null);
        }

        /// <summary>
        /// Operation name for get; it is also named in the two-way checks and in end_get.
        /// </summary>
        private const string _get_name = "get";

        /// <summary>
        /// Blocking get reads Result instead of calling Wait so it can return the decoded array;
        /// Result throws AggregateException on failure too, and the catch unwraps it the same way.
        /// </summary>
        public Ice.Identity[] get(Ice.OptionalContext context = default(Ice.OptionalContext))
        {
            try
            {
                return _iceI_getAsync(context, null, global::System.Threading.CancellationToken.None, true).Result;
            }
            catch(global::System.AggregateException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Task form of get; the Task's value is the identity array decoded from the reply.
        /// </summary>
        public global::System.Threading.Tasks.Task<Ice.Identity[]> getAsync(Ice.OptionalContext context = default(Ice.OptionalContext),
                                                                            global::System.IProgress<bool> progress = null,
                                                                            global::System.Threading.CancellationToken cancel = new global::System.Threading.CancellationToken())
        {
            return _iceI_getAsync(context, progress, cancel, false);
        }

        private global::System.Threading.Tasks.Task<Ice.Identity[]> _iceI_getAsync(Ice.OptionalContext context,
                                                                                   global::System.IProgress<bool> progress,
                                                                                   global::System.Threading.CancellationToken cancel,
                                                                                   bool synchronous)
        {
            // get only makes sense when a reply comes back, so the two-way check runs before any
            // callback or request is created; on a proxy that sends no replies it stops here
            // instead of sending a request whose result could not arrive.
            iceCheckTwowayOnly(_get_name);
            // The callback is typed on Ice.Identity[] so its Task carries the value that the reply
            // lambda in _iceI_get produces.
            IceInternal.OperationTaskCompletionCallback<Ice.Identity[]> completed =
                new IceInternal.OperationTaskCompletionCallback<Ice.Identity[]>(progress, cancel);
            _iceI_get(context, synchronous, completed);
            return completed.Task;
        }

        private void _iceI_get(global::System.Collections.Generic.Dictionary<string, string> context,
                               bool synchronous,
                               IceInternal.OutgoingAsyncCompletionCallback completed)
        {
            // get takes no arguments, so the writer is null; the last lambda reads the identity
            // sequence from the reply, and its return value becomes the result given to whichever
            // completion callback started the call.
            this.getOutgoingAsync<Ice.Identity[]>(completed).invoke(_get_name, Ice.OperationMode.Idempotent, Ice.FormatType.DefaultFormat, context, synchronous,
                                                                    null,
                                                                    null,
                                                                    istr =>
                                                                    {
                                                                        return Ice.IdentitySeqHelper.read(istr);
                                                                    });
        }

        /// <summary>
        /// Typed begin_add with no AsyncCallback or cookie; the returned AsyncResult is later
        /// passed to end_add to collect the outcome.
        /// </summary>
        public Ice.AsyncResult<Glacier2.Callback_IdentitySet_add> begin_add(Ice.Identity[] additions, Ice.OptionalContext context = default(Ice.OptionalContext))
        {
            return begin_add(additions, context, null, null, false);
        }

        /// <summary>
        /// Callback form without a context: a new OptionalContext is passed, which is the same as
        /// supplying none, and the result is returned through its untyped AsyncResult view.
        /// </summary>
        public Ice.AsyncResult begin_add(Ice.Identity[] additions, Ice.AsyncCallback callback, object cookie)
        {
            return begin_add(additions, new Ice.OptionalContext(), callback, cookie, false);
        }

        public Ice.AsyncResult begin_add(Ice.Identity[] additions, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_add(additions, context, callback, cookie, false);
        }

        /// <summary>
        /// Finishes a begin_add call. check validates asyncResult against this proxy and the add
        /// name, wait blocks until the invocation ends, and getResult rethrows any failure; nothing
        /// is returned because add has no value.
        /// </summary>
        public void end_add(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _add_name);
            ((IceInternal.OutgoingAsyncT<object>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Private begin_add behind all three public overloads. The completion object it builds is
        /// both the callback for the request and the AsyncResult returned to the caller, and the
        /// request goes through the same _iceI_add as the blocking and Task paths.
        /// </summary>
        private Ice.AsyncResult<Callback_IdentitySet_add> begin_add(Ice.Identity[] iceP_additions,
                                                                    global::System.Collections.Generic.Dictionary<string, string> context,
                                                                    Ice.AsyncCallback completedCallback,
                                                                    object cookie,
                                                                    bool synchronous)
        {
            IceInternal.OperationAsyncResultCompletionCallback<Callback_IdentitySet_add, object> completed =
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_IdentitySet_add, object>(
                    (cb, ret) =>
                    {
                        // A typed callback is only present when the caller registered one, so it
                        // is invoked only when set; it gets no arguments because ret carries
                        // nothing for add.
                        if(cb != null)
                        {
                            cb.Invoke();
                        }
                    },
                    this, _add_name, cookie, completedCallback);
            _iceI_add(iceP_additions, context, synchronous, completed);
            return completed;
        }

        /// <summary>
        /// Typed begin_remove with no AsyncCallback or cookie; collect the outcome with end_remove.
        /// </summary>
        public Ice.AsyncResult<Callback_IdentitySet_remove> begin_remove(Ice.Identity[] deletions, Ice.OptionalContext context = default(Ice.OptionalContext))
        {
            return begin_remove(deletions, context, null, null, false);
        }

        /// <summary>
        /// Untyped begin_remove with a callback and cookie and a fresh, empty OptionalContext.
        /// </summary>
        public Ice.AsyncResult begin_remove(Ice.Identity[] deletions, Ice.AsyncCallback callback, object cookie)
        {
            return begin_remove(deletions, new Ice.OptionalContext(), callback, cookie, false);
        }

        public Ice.AsyncResult begin_remove(Ice.Identity[] deletions, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_remove(deletions, context, callback, cookie, false);
        }

        /// <summary>
        /// Finishes a begin_remove call: the result is validated against this proxy and the remove
        /// name, then waited on, and any failure is rethrown by getResult.
        /// </summary>
        public void end_remove(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _remove_name);
            ((IceInternal.OutgoingAsyncT<object>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Private begin_remove behind the public overloads; like begin_add it returns the
        /// completion object itself as the AsyncResult after starting the request through
        /// _iceI_remove.
        /// </summary>
        private Ice.AsyncResult<Callback_IdentitySet_remove> begin_remove(Ice.Identity[] iceP_deletions,
                                                                          global::System.Collections.Generic.Dictionary<string, string> context,
                                                                          Ice.AsyncCallback completedCallback,
                                                                          object cookie,
                                                                          bool synchronous)
        {
            IceInternal.OperationAsyncResultCompletionCallback<Callback_IdentitySet_remove, object> completed =
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_IdentitySet_remove, object>(
                    (cb, ret) =>
                    {
                        // The typed remove callback is called with no arguments and only if one
                        // was set.
                        if(cb != null)
                        {
                            cb.Invoke();
                        }
                    },
                    this, _remove_name, cookie, completedCallback);
            _iceI_remove(iceP_deletions, context, synchronous, completed);
            return completed;
        }

        /// <summary>
        /// Typed begin_get with no AsyncCallback or cookie; end_get then returns the identities.
        /// </summary>
        public Ice.AsyncResult<Callback_IdentitySet_get> begin_get(Ice.OptionalContext context = default(Ice.OptionalContext))
        {
            return begin_get(context, null, null, false);
        }

        public Ice.AsyncResult begin_get(Ice.AsyncCallback callback, object cookie)
        {
            return begin_get(new Ice.OptionalContext(), callback, cookie, false);
        }

        public Ice.AsyncResult begin_get(Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_get(context, callback, cookie, false);
        }

        /// <summary>
        /// Validates the result against this proxy and the get name, waits for completion and
        /// returns the decoded identity array, or rethrows the failure.
        /// </summary>
        public Ice.Identity[] end_get(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _get_name);
            return ((IceInternal.OutgoingAsyncT<Ice.Identity[]>)result.OutgoingAsync).getResult(result.wait());
        }

        private Ice.AsyncResult<Callback_IdentitySet_get> begin_get(global::System.Collections.Generic.Dictionary<string, string> context,
                                                                    Ice.AsyncCallback completedCallback,
                                                                    object cookie,
                                                                    bool synchronous)
        {
            // The asynchronous two-way check guards this path, just as iceCheckTwowayOnly guards
            // the Task path, before the callback is built.
            iceCheckAsyncTwowayOnly(_get_name);
            IceInternal.OperationAsyncResultCompletionCallback<Callback_IdentitySet_get, Ice.Identity[]> completed =
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_IdentitySet_get, Ice.Identity[]>(
                    (cb, ret) =>
                    {
                        // Unlike add and remove, the typed get callback receives ret, the identity
                        // array read from the reply.
                        if(cb != null)
                        {
                            cb.Invoke(ret);
                        }
                    },
                    this, _get_name, cookie, completedCallback);
            _iceI_get(context, synchronous, completed);
            return completed;
        }

        /// <summary>
        /// Checks whether the proxy supports this Slice interface.
        /// </summary>
        /// <returns>The proxy as an IdentitySetPrx, or null if <c>target</c> is null
        /// or does not support this Slice interface.</returns>
        /// <param name="target">The proxy to check.</param>
        public static IdentitySetPrx checkedCast(Ice.ObjectPrx target)
        {
            // A null target gives null without contacting any server.
            if(target == null)
            {
                return null;
            }
            // If target already implements IdentitySetPrx it is returned as is, with no remote
            // call.
            IdentitySetPrx result = target as IdentitySetPrx;
            // Otherwise ice_isA asks the server whether the object supports this interface's type
            // id, and only on true is a new helper filled from target. For example, a plain
            // ObjectPrx to an object of type ::Glacier2::IdentitySet gives true and a new helper;
            // for another type the result stays null.
            if(result == null && target.ice_isA(ice_staticId(), new Ice.OptionalContext()))
            {
                IdentitySetPrxHelper helper = new IdentitySetPrxHelper();
                helper.iceCopyFrom(target);
                result = helper;
            }
            return result;
        }

        /// <summary>
        /// Checks whether the proxy supports this Slice interface.
        /// </summary>
        /// <returns>The proxy as an IdentitySetPrx, or null if <c>target</c> is null
        /// or does not support this Slice interface.</returns>
        /// <param name="target">The proxy to check.</param>
        /// <param name="context">The Context map to send with the invocation.</param>
        public static IdentitySetPrx checkedCast(Ice.ObjectPrx target, global::System.Collections.Generic.Dictionary<string, string> context)
        {
            if(target == null)
            {
                return null;
            }
            IdentitySetPrx result = target as IdentitySetPrx;
            // Same steps as the overload above, except the caller's context is sent with the
            // ice_isA request.
            if(result == null && target.ice_isA(ice_staticId(), context))
            {
                IdentitySetPrxHelper helper = new IdentitySetPrxHelper();
                helper.iceCopyFrom(target);
                result = helper;
            }
            return result;
        }

        /// <summary>
        /// Checks whether the given facet of the proxy supports this Slice interface.
        /// </summary>
        /// <returns>A new IdentitySetPrxHelper for the facet, or null if <c>target</c>
        /// is null, the facet does not exist or does not support this Slice interface.</returns>
        /// <param name="target">The proxy to check.</param>
        /// <param name="facet">A facet of the target proxy.</param>
        public static IdentitySetPrx checkedCast(Ice.ObjectPrx target, string facet)
        {
            if(target == null)
            {
                return null;
            }
            // The type check goes to a proxy for the named facet, and the server is always asked
            // even when target already implements IdentitySetPrx, since the facet can be a
            // different object.
            Ice.ObjectPrx facetProxy = target.ice_facet(facet);
            try
            {
                if(facetProxy.ice_isA(ice_staticId(), new Ice.OptionalContext()))
                {
                    IdentitySetPrxHelper helper = new IdentitySetPrxHelper();
                    helper.iceCopyFrom(facetProxy);
                    return helper;
                }
            }
            catch(Ice.FacetNotExistException)
            {
            }
            // A missing facet raises FacetNotExistException, which the empty catch turns into this
            // null result; any other exception from ice_isA still propagates.
            return null;
        }

        /// <summary>
        /// Checks whether the given facet of the proxy supports this Slice interface.
        /// </summary>
        /// <returns>A new IdentitySetPrxHelper for the facet, or null if <c>target</c>
        /// is null, the facet does not exist or does not support this Slice interface.</returns>
        /// <param name="target">The proxy to check.</param>
        /// <param name="facet">A facet of the target proxy.</param>
        /// <param name="context">The Context map to send with the invocation.</param>
        public static IdentitySetPrx checkedCast(Ice.ObjectPrx target, string facet, global::System.Collections.Generic.Dictionary<string, string> context)
        {
            if(target == null)
            {
                return null;
            }
            Ice.ObjectPrx facetProxy = target.ice_facet(facet);
            try
            {
                // As in the facet overload above, but ice_isA carries the caller's context.
                if(facetProxy.ice_isA(ice_staticId(), context))
                {
                    IdentitySetPrxHelper helper = new IdentitySetPrxHelper();
                    helper.iceCopyFrom(facetProxy);
                    return helper;
                }
            }
            catch(Ice.FacetNotExistException)
            {
            }
            return null;
        }

        /// <summary>
        /// Downcasts the given proxy to this Slice type without contacting
        /// the remote server.
        /// </summary>
        /// <returns>The proxy as an IdentitySetPrx, or null if <c>target</c> is null.</returns>
        /// <param name="target">The proxy to downcast.</param>
        public static IdentitySetPrx uncheckedCast(Ice.ObjectPrx target)
        {
            if(target == null)
            {
                return null;
            }
            // No server is contacted: a proxy that already implements IdentitySetPrx is returned
            // unchanged, and any other proxy is wrapped in a new helper whatever the object's real
            // type.
            IdentitySetPrx result = target as IdentitySetPrx;
            if(result == null)
            {
                IdentitySetPrxHelper helper = new IdentitySetPrxHelper();
                helper.iceCopyFrom(target);
                result = helper;
            }
            return result;
        }

        /// <summary>
        /// Downcasts the given facet of the proxy to this Slice type without contacting
        /// the remote server.
        /// </summary>
        /// <returns>A new IdentitySetPrxHelper for the facet, or null if <c>target</c> is null.</returns>
        /// <param name="target">The proxy to downcast.</param>
        /// <param name="facet">A facet of the target proxy.</param>
        public static IdentitySetPrx uncheckedCast(Ice.ObjectPrx target, string facet)
        {
            if(target == null)
            {
                return null;
            }
            // A new helper is always made here, even when target already implements the interface,
            // because the facet proxy is a different proxy from target.
            Ice.ObjectPrx facetProxy = target.ice_facet(facet);
            IdentitySetPrxHelper helper = new IdentitySetPrxHelper();
            helper.iceCopyFrom(facetProxy);
            return helper;
        }

        /// <summary>
        /// Returns the Slice type id associated with this Slice interface.
        /// </summary>
        /// <returns>The Slice type id of the interface.</returns>
        public static string ice_staticId()
        {
            // Relies on _ids keeping this interface's own type id in its first entry.
            return _ids[0];
        }

        /// <summary>
        /// Write a IdentitySetPrx to the passed stream.
        /// </summary>
        /// <param name="ostr">The stream to write to.</param>
        /// <param name="v">The proxy to write.</param>
        public static void write(Ice.OutputStream ostr, IdentitySetPrx v)
        {
            // The proxy is written through the stream's general proxy writer.
            ostr.writeProxy(v);
        }

        /// <summary>
        /// Read a IdentitySetPrx from the passed stream.
        /// </summary>
        /// <param name="istr">The stream to read from.</param>
        /// <returns>The proxy that was read from the stream.</returns>
        public static IdentitySetPrx read(Ice.InputStream istr)
        {
            Ice.ObjectPrx proxy = istr.readProxy();
            // A null proxy in the stream gives null rather than an empty helper; otherwise a new
            // helper is filled from the proxy that was read.
            if(proxy != null)
            {
                IdentitySetPrxHelper result = new IdentitySetPrxHelper();
                result.iceCopyFrom(proxy);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Type ids for this interface, its own id first and the base ::Ice::Object id after it;
        /// ice_staticId reads index 0, so that order must be kept.
        /// </summary>
        private static readonly string[] _ids =
        {
            "::Glacier2::IdentitySet",
            "::Ice::Object"
        };
    }
}
