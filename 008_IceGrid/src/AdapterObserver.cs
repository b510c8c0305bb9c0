namespace IceGrid
{
    /// <summary>
    /// An observer for adapter related changes.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
    public interface AdapterObserverOperations_
    {
        #region Slice operations

        /// <summary>
        /// Called when observers are registered to initialize the observer
        /// with the list of existing adapters.
        /// </summary>
        /// <param name="adpts">The existing adapter.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void adapterInit(AdapterInfo[] adpts, Ice.Current current__=null);

        /// <summary>
        /// Called when an adapter is added.
        /// </summary>
        /// <param name="info">The adapter information.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void adapterAdded(AdapterInfo info, Ice.Current current__=null);

        /// <summary>
        /// Called when an adapter is updated.
        /// </summary>
        /// <param name="info">The adapter information.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void adapterUpdated(AdapterInfo info, Ice.Current current__=null);

        /// <summary>
        /// Called when an adapter is removed.
        /// </summary>
        /// <param name="id">The adapter identifier.</param>
        [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
        void adapterRemoved(string id, Ice.Current current__=null);

        #endregion

    }

    /// <summary>
    /// Proxy for an observer of adapter related changes.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
    public interface AdapterObserverPrx : Ice.ObjectPrx
    {
        void adapterInit(AdapterInfo[] adpts, Ice.OptionalContext context = new Ice.OptionalContext());

        global::System.Threading.Tasks.Task adapterInitAsync(AdapterInfo[] adpts, Ice.OptionalContext context = new Ice.OptionalContext(), global::System.IProgress<bool> progress = null, global::System.Threading.CancellationToken cancel = new global::System.Threading.CancellationToken());

        Ice.AsyncResult<Callback_AdapterObserver_adapterInit> begin_adapterInit(AdapterInfo[] adpts, Ice.OptionalContext context = new Ice.OptionalContext());

        Ice.AsyncResult begin_adapterInit(AdapterInfo[] adpts, Ice.AsyncCallback callback, object cookie);

        Ice.AsyncResult begin_adapterInit(AdapterInfo[] adpts, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie);

        void end_adapterInit(Ice.AsyncResult asyncResult);

        void adapterAdded(AdapterInfo info, Ice.OptionalContext context = new Ice.OptionalContext());

        global::System.Threading.Tasks.Task adapterAddedAsync(AdapterInfo info, Ice.OptionalContext context = new Ice.OptionalContext(), global::System.IProgress<bool> progress = null, global::System.Threading.CancellationToken cancel = new global::System.Threading.CancellationToken());

        Ice.AsyncResult<Callback_AdapterObserver_adapterAdded> begin_adapterAdded(AdapterInfo info, Ice.OptionalContext context = new Ice.OptionalContext());

        Ice.AsyncResult begin_adapterAdded(AdapterInfo info, Ice.AsyncCallback callback, object cookie);

        Ice.AsyncResult begin_adapterAdded(AdapterInfo info, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie);

        void end_adapterAdded(Ice.AsyncResult asyncResult);

        void adapterUpdated(AdapterInfo info, Ice.OptionalContext context = new Ice.OptionalContext());

        global::System.Threading.Tasks.Task adapterUpdatedAsync(AdapterInfo info, Ice.OptionalContext context = new Ice.OptionalContext(), global::System.IProgress<bool> progress = null, global::System.Threading.CancellationToken cancel = new global::System.Threading.CancellationToken());

        Ice.AsyncResult<Callback_AdapterObserver_adapterUpdated> begin_adapterUpdated(AdapterInfo info, Ice.OptionalContext context = new Ice.OptionalContext());

        Ice.AsyncResult begin_adapterUpdated(AdapterInfo info, Ice.AsyncCallback callback, object cookie);

        Ice.AsyncResult begin_adapterUpdated(AdapterInfo info, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie);

        void end_adapterUpdated(Ice.AsyncResult asyncResult);

        void adapterRemoved(string id, Ice.OptionalContext context = new Ice.OptionalContext());

        global::System.Threading.Tasks.Task adapterRemovedAsync(string id, Ice.OptionalContext context = new Ice.OptionalContext(), global::System.IProgress<bool> progress = null, global::System.Threading.CancellationToken cancel = new global::System.Threading.CancellationToken());

        Ice.AsyncResult<Callback_AdapterObserver_adapterRemoved> begin_adapterRemoved(string id, Ice.OptionalContext context = new Ice.OptionalContext());

        Ice.AsyncResult begin_adapterRemoved(string id, Ice.AsyncCallback callback, object cookie);

        Ice.AsyncResult begin_adapterRemoved(string id, Ice.OptionalContext context, Ice.AsyncCallback callback, object cookie);

        void end_adapterRemoved(Ice.AsyncResult asyncResult);
    }
}
