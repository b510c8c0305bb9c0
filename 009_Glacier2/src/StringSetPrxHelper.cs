/*
 * Client proxy for a remote set of strings, with add, remove and get each callable as a blocking
 * method, as a Task-returning method or as a begin_/end_ pair. All three styles create a
 * completion callback and pass it to the private _iceI_add, _iceI_remove or _iceI_get, where the
 * request is started, the string sequence is written and any reply is read. The static casts wrap
 * a general Ice.ObjectPrx in this type, checking with the server or not, and read and write let
 * the proxy travel on Ice streams. No instance fields are declared here; proxy state sits in the
 * base class and is filled through iceCopyFrom.
 */
namespace Glacier2
{
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.ComVisible(false)]
    [global::System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
    public sealed class StringSetPrxHelper : Ice.ObjectPrxHelperBase, StringSetPrx
    {
        /// <summary>
        /// Empty helper that the casts and read fill through iceCopyFrom before handing it out.
        /// </summary>
        public StringSetPrxHelper()
        {
        }

        /// <summary>
        /// Serialization constructor; the base class restores everything because this class adds no
        /// instance fields.
        /// </summary>
        public StringSetPrxHelper(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Operation name sent for add and checked by end_add when an AsyncResult comes back.
        /// </summary>
        private const string _add_name = "add";

        /// <summary>
        /// Blocking add: starts the Task path with synchronous true, no progress and no
        /// cancellation, then waits for it.
        /// </summary>
        public void add(string[] additions, Ice.OptionalContext context = default(Ice.OptionalContext))
        {
            try
            {
                _iceI_addAsync(additions, context, null, global::System.Threading.CancellationToken.None, true).Wait();
            }
            catch(global::System.AggregateException ex)
            {
                // Wait reports failures as AggregateException; rethrowing the inner exception lets
                // callers catch the Ice exception type directly.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Non-blocking add; the Task ends with the invocation's outcome, and progress and cancel
        /// are handed to the completion callback.
        /// </summary>
        public global::System.Threading.Tasks.Task addAsync(string[] additions,
                                                            Ice.OptionalContext context = default(Ice.OptionalContext),
                                                            global::System.IProgress<bool> progress = null,
                                                            global::System.Threading.CancellationToken cancel = new global::System.Threading.CancellationToken())
        {
            return _iceI_addAsync(additions, context, progress, cancel, false);
        }

        /// <summary>
        /// Shared by add and addAsync; the callback is typed on object because add has no return
        /// value, and its Task is returned once _iceI_add has started the request.
        /// </summary>
        private global::System.Threading.Tasks.Task _iceI_addAsync(string[] iceP_additions,
                                                                   Ice.OptionalContext context,
                                                                   global::System.IProgress<bool> progress,
                                                                   global::System.Threading.CancellationToken cancel,
                                                                   bool synchronous)
        {
            IceInternal.OperationTaskCompletionCallback<object> completed =
                new IceInternal.OperationTaskCompletionCallback<object>(progress, cancel);
            _iceI_add(iceP_additions, context, synchronous, completed);
            return completed.Task;
        }

        /// <summary>
        /// Common core of add. The writer encodes the additions as a string sequence; the final
        /// argument, which in _iceI_get reads the reply, is null because add returns nothing. The
        /// mode argument marks the call as idempotent in the request.
        /// </summary>
        private void _iceI_add(string[] iceP_additions,
                               global::System.Collections.Generic.Dictionary<string, string> context,
                               bool synchronous,
                               IceInternal.OutgoingAsyncCompletionCallback completed)
        {
            this.getOutgoingAsync<object>(completed).invoke(_add_name, Ice.OperationMode.Idempotent, Ice.FormatType.DefaultFormat, context, synchronous,
                                                            ostr =>
                                                            {
                                                                Ice.StringSeqHelper.write(ostr, iceP_additions);
                                                            },
                                                            null,
                                                            null);
        }

        /// <summary>
        /// Operation name for remove, also passed to the check in end_remove.
        /// </summary>
        private const string _remove_name = "remove";

        /// <summary>
        /// Blocking remove, following add: waits on the Task built with synchronous true and
        /// unwraps AggregateException into the original error.
        /// </summary>
        public void remove(string[] deletions, Ice.OptionalContext context = default(Ice.OptionalContext))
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
        /// Task form of remove, carrying only success or failure.
        /// </summary>
        public global::System.Threading.Tasks.Task removeAsync(string[] deletions,
                                                               Ice.OptionalContext context = default(Ice.OptionalContext),
                                                               global::System.IProgress<bool> progress = null,
                                                               global::System.Threading.CancellationToken cancel = new global::System.Threading.CancellationToken())
        {
            return _iceI_removeAsync(deletions, context, progress, cancel, false);
        }

        /// <summary>
        /// Shared by remove and removeAsync; object is the result type since remove returns
        /// nothing.
        /// </summary>
        private global::System.Threading.Tasks.Task _iceI_removeAsync(string[] iceP_deletions,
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
        /// Writes the deletions as a string sequence and gives no reply reader, so a successful
        /// remove yields no data.
        /// </summary>
        private void _iceI_remove(string[] iceP_deletions,
                                  global::System.Collections.Generic.Dictionary<string, string> context,
                                  bool synchronous,
                                  IceInternal.OutgoingAsyncCompletionCallback completed)
        {
            this.getOutgoingAsync<object>(completed).invoke(_remove_name, Ice.OperationMode.Idempotent, Ice.FormatType.DefaultFormat, context, synchronous,
                                                            ostr =>
                                                            {
                                                                Ice.StringSeqHelper.write(ostr, iceP_deletions);
                                                            },
                                                            null,
                                                            null);
        }

        /// <summary>
        /// Operation name for get, used by the two-way checks and by end_get.
        /// </summary>
        private const string _get_name = "get";

        /// <summary>
        /// Blocking get reads Result to obtain the string array; Result also wraps failures in
        /// AggregateException, which the catch unwraps as in add.
        /// </summary>
        public string[] get(Ice.OptionalContext context = default(Ice.OptionalContext))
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
        /// Task form of get; its value is the string array read from the reply.
        /// </summary>
        public global::System.Threading.Tasks.Task<string[]> getAsync(Ice.OptionalContext context = default(Ice.OptionalContext),
                                                                      global::System.IProgress<bool> progress = null,
                                                                      global::System.Threading.CancellationToken cancel = new global::System.Threading.CancellationToken())
        {
            return _iceI_getAsync(context, progress, cancel, false);
        }

        private global::System.Threading.Tasks.Task<string[]> _iceI_getAsync(Ice.OptionalContext context,
                                                                             global::System.IProgress<bool> progress,
                                                                             global::System.Threading.CancellationToken cancel,
                                                                             bool synchronous)
        {
            // A result can only come back on a two-way call, so the check runs before any callback
            // or request exists; on a proxy without replies the call stops here.
            iceCheckTwowayOnly(_get_name);
            // Typed on string[] so the Task carries what the reply lambda in _iceI_get returns.
            IceInternal.OperationTaskCompletionCallback<string[]> completed =
                new IceInternal.OperationTaskCompletionCallback<string[]>(progress, cancel);
            _iceI_get(context, synchronous, completed);
            return completed.Task;
        }

        private void _iceI_get(global::System.Collections.Generic.Dictionary<string, string> context,
                               bool synchronous,
                               IceInternal.OutgoingAsyncCompletionCallback completed)
        {
            // No arguments are sent, so the writer is null; the reply lambda decodes the string
            // sequence, and that array becomes the result handed to the completion callback.
            this.getOutgoingAsync<string[]>(completed).invoke(_get_name, Ice.OperationMode.Idempotent, Ice.FormatType.DefaultFormat, context, synchronous,
                                                              null,
                                                              null,
                                                              istr =>
                                                              {
                                                                  return Ice.StringSeqHelper.read(istr);
                                                              });
        }

        /// <summary>
        /// Typed begin_add without an AsyncCallback or cookie; pass the result to end_add to
        /// finish.
        /// </summary>
        public Ice.AsyncResult<Glacier2.Callback_StringSet_add> begin_add(string[] additions, Ice.OptionalContext context = default(Ice.OptionalContext))
        {
            return begin_add(additions, context, null, null, false);
        }

        /// <summary>
        /// Callback form without a context; a new OptionalContext stands for no context, and the
        /// untyped AsyncResult is returned.
        /// </summary>
        public Ice.AsyncResult begin_add(string[] additions, Ice.AsyncCallback callback, object cookie)
        {
            return begin_add(additions, new Ice.OptionalContext(), callback, cookie, false);
        }

        public Ice.AsyncResult begin_add(string[] additions, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_add(additions, context, callback, cookie, false);
        }

        /// <summary>
        /// Finishes begin_add: check matches asyncResult to this proxy and the add name, wait
        /// blocks until completion, and getResult rethrows any failure.
        /// </summary>
        public void end_add(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _add_name);
            ((IceInternal.OutgoingAsyncT<object>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Private begin_add used by every public overload. The completion object serves both as
        /// the request's callback and as the AsyncResult given back, and the request is sent
        /// through the same _iceI_add as the other styles.
        /// </summary>
        private Ice.AsyncResult<Callback_StringSet_add> begin_add(string[] iceP_additions,
                                                                  global::System.Collections.Generic.Dictionary<string, string> context,
                                                                  Ice.AsyncCallback completedCallback,
                                                                  object cookie,
                                                                  bool synchronous)
        {
            IceInternal.OperationAsyncResultCompletionCallback<Callback_StringSet_add, object> completed =
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_StringSet_add, object>(
                    (cb, ret) =>
                    {
                        // The typed callback is optional, so it is only called when present, and
                        // with no arguments since add has no value.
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
        /// Typed begin_remove without an AsyncCallback or cookie; end_remove completes it.
        /// </summary>
        public Ice.AsyncResult<Callback_StringSet_remove> begin_remove(string[] deletions, Ice.OptionalContext context = default(Ice.OptionalContext))
        {
            return begin_remove(deletions, context, null, null, false);
        }

        /// <summary>
        /// Untyped begin_remove with a callback and cookie, sending a fresh OptionalContext.
        /// </summary>
        public Ice.AsyncResult begin_remove(string[] deletions, Ice.AsyncCallback callback, object cookie)
        {
            return begin_remove(deletions, new Ice.OptionalContext(), callback, cookie, false);
        }

        public Ice.AsyncResult begin_remove(string[] deletions, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie)
        {
            return begin_remove(deletions, context, callback, cookie, false);
        }

        /// <summary>
        /// Finishes begin_remove by validating the result against this proxy and the remove name,
        /// waiting, and rethrowing any failure.
        /// </summary>
        public void end_remove(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _remove_name);
            ((IceInternal.OutgoingAsyncT<object>)result.OutgoingAsync).getResult(result.wait());
        }

        /// <summary>
        /// Private begin_remove; returns its completion object as the AsyncResult after
        /// _iceI_remove starts the request.
        /// </summary>
        private Ice.AsyncResult<Callback_StringSet_remove> begin_remove(string[] iceP_deletions,
                                                                        global::System.Collections.Generic.Dictionary<string, string> context,
                                                                        Ice.AsyncCallback completedCallback,
                                                                        object cookie,
                                                                        bool synchronous)
        {
            IceInternal.OperationAsyncResultCompletionCallback<Callback_StringSet_remove, object> completed =
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_StringSet_remove, object>(
                    (cb, ret) =>
                    {
                        // The remove callback runs only if set and takes no arguments.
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
        /// Typed begin_get without an AsyncCallback or cookie; end_get returns the strings.
        /// </summary>
        public Ice.AsyncResult<Callback_StringSet_get> begin_get(Ice.OptionalContext context = default(Ice.OptionalContext))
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
        /// Validates the result against this proxy and the get name, waits, and returns the decoded
        /// string array or rethrows the failure.
        /// </summary>
        public string[] end_get(Ice.AsyncResult asyncResult)
        {
            IceInternal.AsyncResultI result = IceInternal.AsyncResultI.check(asyncResult, this, _get_name);
            return ((IceInternal.OutgoingAsyncT<string[]>)result.OutgoingAsync).getResult(result.wait());
        }

        private Ice.AsyncResult<Callback_StringSet_get> begin_get(global::System.Collections.Generic.Dictionary<string, string> context,
                                                                  Ice.AsyncCallback completedCallback,
                                                                  object cookie,
                                                                  bool synchronous)
        {
            // The asynchronous form of the two-way check protects the begin_ path before the
            // callback is built.
            iceCheckAsyncTwowayOnly(_get_name);
            IceInternal.OperationAsyncResultCompletionCallback<Callback_StringSet_get, string[]> completed =
                new IceInternal.OperationAsyncResultCompletionCallback<Callback_StringSet_get, string[]>(
                    (cb, ret) =>
                    {
                        if(cb != null)
                        {
                            // The get callback receives ret, the string array read from the reply.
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
        /// <returns>The proxy as a StringSetPrx, or null if <c>target</c> is null
        /// or does not support this Slice interface.</returns>
        /// <param name="target">The proxy to check.</param>
        public static StringSetPrx checkedCast(Ice.ObjectPrx target)
        {
            // Null in gives null out, with no remote call.
            if(target == null)
            {
                return null;
            }
            // A proxy that already implements StringSetPrx is returned directly without asking the
            // server.
            StringSetPrx result = target as StringSetPrx;
            // Otherwise the server is asked through ice_isA whether the object supports this type
            // id; on true a new helper is filled from target, and on false null is returned. For
            // example, an object of type ::Glacier2::StringSet yields a new helper.
            if(result == null && target.ice_isA(ice_staticId(), new Ice.OptionalContext()))
            {
                StringSetPrxHelper helper = new StringSetPrxHelper();
                helper.iceCopyFrom(target);
                result = helper;
            }
            return result;
        }

        /// <summary>
        /// Checks whether the proxy supports this Slice interface.
        /// </summary>
        /// <returns>The proxy as a StringSetPrx, or null if <c>target</c> is null
        /// or does not support this Slice interface.</returns>
        /// <param name="target">The proxy to check.</param>
        /// <param name="context">The Context map to send with the invocation.</param>
        public static StringSetPrx checkedCast(Ice.ObjectPrx target, global::System.Collections.Generic.Dictionary<string, string> context)
        {
            if(target == null)
            {
                return null;
            }
            StringSetPrx result = target as StringSetPrx;
            // Same steps as the overload above, with the caller's context sent on ice_isA.
            if(result == null && target.ice_isA(ice_staticId(), context))
            {
                StringSetPrxHelper helper = new StringSetPrxHelper();
                helper.iceCopyFrom(target);
                result = helper;
            }
            return result;
        }

        /// <summary>
        /// Checks whether the given facet of the proxy supports this Slice interface.
        /// </summary>
        /// <returns>A new StringSetPrxHelper for the facet, or null if <c>target</c>
        /// is null, the facet does not exist or does not support this Slice interface.</returns>
        /// <param name="target">The proxy to check.</param>
        /// <param name="facet">A facet of the target proxy.</param>
        public static StringSetPrx checkedCast(Ice.ObjectPrx target, string facet)
        {
            if(target == null)
            {
                return null;
            }
            // The check runs against the named facet's proxy and always contacts the server, even
            // if target already implements StringSetPrx, because the facet may be another object.
            Ice.ObjectPrx facetProxy = target.ice_facet(facet);
            try
            {
                if(facetProxy.ice_isA(ice_staticId(), new Ice.OptionalContext()))
                {
                    StringSetPrxHelper helper = new StringSetPrxHelper();
                    helper.iceCopyFrom(facetProxy);
                    return helper;
                }
            }
            catch(Ice.FacetNotExistException)
            {
            }
            // FacetNotExistException is caught so a missing facet also gives null; other
            // exceptions from ice_isA reach the caller.
            return null;
        }

        /// <summary>
        /// Checks whether the given facet of the proxy supports this Slice interface.
        /// </summary>
        /// <returns>A new StringSetPrxHelper for the facet, or null if <c>target</c>
        /// is null, the facet does not exist or does not support this Slice interface.</returns>
        /// <param name="target">The proxy to check.</param>
        /// <param name="facet">A facet of the target proxy.</param>
        /// <param name="context">The Context map to send with the invocation.</param>
        public static StringSetPrx checkedCast(Ice.ObjectPrx target, string facet, global::System.Collections.Generic.Dictionary<string, string> context)
        {
            if(target == null)
            {
                return null;
            }
            Ice.ObjectPrx facetProxy = target.ice_facet(facet);
            try
            {
                // As in the facet overload above, but the caller's context goes with ice_isA.
                if(facetProxy.ice_isA(ice_staticId(), context))
                {
                    StringSetPrxHelper helper = new StringSetPrxHelper();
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
        /// <returns>The proxy as a StringSetPrx, or null if <c>target</c> is null.</returns>
        /// <param name="target">The proxy to downcast.</param>
        public static StringSetPrx uncheckedCast(Ice.ObjectPrx target)
        {
            if(target == null)
            {
                return null;
            }
            // No remote call: an existing StringSetPrx is returned as it is, and any other proxy
            // is wrapped in a new helper without checking its type.
            StringSetPrx result = target as StringSetPrx;
            if(result == null)
            {
                StringSetPrxHelper helper = new StringSetPrxHelper();
                helper.iceCopyFrom(target);
                result = helper;
            }
            return result;
        }

        /// <summary>
        /// Downcasts the given facet of the proxy to this Slice type without contacting
        /// the remote server.
        /// </summary>
        /// <returns>A new StringSetPrxHelper for the facet, or null if <c>target</c> is null.</returns>
        /// <param name="target">The proxy to downcast.</param>
        /// <param name="facet">A facet of the target proxy.</param>
        public static StringSetPrx uncheckedCast(Ice.ObjectPrx target, string facet)
        {
            if(target == null)
            {
                return null;
            }
            // A new helper is always built here, because the facet proxy differs from target even
            // when target already implements the interface.
            Ice.ObjectPrx facetProxy = target.ice_facet(facet);
            StringSetPrxHelper helper = new StringSetPrxHelper();
            helper.iceCopyFrom(facetProxy);
            return helper;
        }

        /// <summary>
        /// Returns the Slice type id associated with this Slice interface.
        /// </summary>
        /// <returns>The Slice type id of the interface.</returns>
        public static string ice_staticId()
        {
            // Depends on _ids holding this interface's own type id at index 0.
            return _ids[0];
        }

        /// <summary>
        /// Write a StringSetPrx to the passed stream.
        /// </summary>
        /// <param name="ostr">The stream to write to.</param>
        /// <param name="v">The proxy to write.</param>
        public static void write(Ice.OutputStream ostr, StringSetPrx v)
        {
            // Written through the stream's general proxy writer.
            ostr.writeProxy(v);
        }

        /// <summary>
        /// Read a StringSetPrx from the passed stream.
        /// </summary>
        /// <param name="istr">The stream to read from.</param>
        /// <returns>The proxy that was read from the stream.</returns>
        public static StringSetPrx read(Ice.InputStream istr)
        {
            Ice.ObjectPrx proxy = istr.readProxy();
            // A null proxy read from the stream stays null; otherwise a new helper is filled from
            // it.
            if(proxy != null)
            {
                StringSetPrxHelper result = new StringSetPrxHelper();
                result.iceCopyFrom(proxy);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Type ids with this interface's own id first and the base ::Ice::Object id second;
        /// ice_staticId reads the first entry, so the order must not change.
        /// </summary>
        private static readonly string[] _ids =
        {
            "::Glacier2::StringSet",
            "::Ice::Object"
        };
    }
}
