namespace IceGrid
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCode("slice2cs", "3.7.7")]
    public abstract class SessionDisp_ : Ice.ObjectImpl, Session
    {
        #region Slice operations

        /// <summary>
        /// Keep the session alive.
        /// </summary>
        public abstract void keepAlive(Ice.Current current__=null);

        /// <summary>
        /// In order to keep the session alive, the client must call on a regular basis
        /// the keepAlive method.
        /// </summary>
        public static global::System.Threading.Tasks.Task<Ice.OutputStream> iceD_keepAlive(Session obj__, IceInternal.Incoming inS__, Ice.Current current__)
        {
            Ice.ObjectImpl.iceCheckMode(Ice.OperationMode.Idempotent, current__.mode);
            inS__.readEmptyParams();
            obj__.keepAlive(current__);
            return inS__.setResult(inS__.writeEmptyParams());
        }

        /// <summary>
        /// Allocates the object with the given identity.
        /// </summary>
        /// <param name="id">The identity of the object.</param>
        /// <returns>The proxy of the object .</returns>
        public abstract global::System.Threading.Tasks.Task<Ice.ObjectPrx> allocateObjectByIdAsync(Ice.Identity id, Ice.Current current__=null);

        public static global::System.Threading.Tasks.Task<Ice.OutputStream> iceD_allocateObjectById(Session obj__, IceInternal.Incoming inS__, Ice.Current current__)
        {
            Ice.ObjectImpl.iceCheckMode(Ice.OperationMode.Normal, current__.mode);
            Ice.InputStream istr__ = inS__.startReadParams();
            Ice.Identity iceP_id = default(Ice.Identity);
            iceP_id = Ice.Identity.ice_read(istr__);
            inS__.endReadParams();
            return inS__.setResultTask(obj__.allocateObjectByIdAsync(iceP_id, current__), (ostr__, ret__) =>
            {
                ostr__.writeProxy(ret__);
            });
        }

        /// <summary>
        /// Allocates an object with the given object type.
        /// </summary>
        /// <param name="type">The object type.</param>
        /// <returns>The proxy of the allocated object.</returns>
        public abstract global::System.Threading.Tasks.Task<Ice.ObjectPrx> allocateObjectByTypeAsync(string type, Ice.Current current__=null);

        public static global::System.Threading.Tasks.Task<Ice.OutputStream> iceD_allocateObjectByType(Session obj__, IceInternal.Incoming inS__, Ice.Current current__)
        {
            Ice.ObjectImpl.iceCheckMode(Ice.OperationMode.Normal, current__.mode);
            Ice.InputStream istr__ = inS__.startReadParams();
            string iceP_type = istr__.readString();
            inS__.endReadParams();
            return inS__.setResultTask(obj__.allocateObjectByTypeAsync(iceP_type, current__), (ostr__, ret__) =>
            {
                ostr__.writeProxy(ret__);
            });
        }

        /// <summary>
        /// Releases the object with the given identity.
        /// </summary>
        /// <param name="id">The identity of the object.</param>
        /// (The object should have been allocated by this session).
        public abstract void releaseObject(Ice.Identity id, Ice.Current current__=null);

        public static global::System.Threading.Tasks.Task<Ice.OutputStream> iceD_releaseObject(Session obj__, IceInternal.Incoming inS__, Ice.Current current__)
        {
            Ice.ObjectImpl.iceCheckMode(Ice.OperationMode.Normal, current__.mode);
            Ice.InputStream istr__ = inS__.startReadParams();
            Ice.Identity iceP_id = default(Ice.Identity);
            iceP_id = Ice.Identity.ice_read(istr__);
            inS__.endReadParams();
            obj__.releaseObject(iceP_id, current__);
            return inS__.setResult(inS__.writeEmptyParams());
        }

        /// <summary>
        /// Sets the allocation timeout. This time defines how long this session can block
        /// waiting for an allocatable object's allocator to come online.
        /// </summary>
        /// <param name="timeout">The allocation timeout in seconds.</param>
        public abstract void setAllocationTimeout(int timeout, Ice.Current current__=null);

        public static global::System.Threading.Tasks.Task<Ice.OutputStream> iceD_setAllocationTimeout(Session obj__, IceInternal.Incoming inS__, Ice.Current current__)
        {
            Ice.ObjectImpl.iceCheckMode(Ice.OperationMode.Idempotent, current__.mode);
            Ice.InputStream istr__ = inS__.startReadParams();
            int iceP_timeout = istr__.readInt();
            inS__.endReadParams();
            obj__.setAllocationTimeout(iceP_timeout, current__);
            return inS__.setResult(inS__.writeEmptyParams());
        }

        /// <summary>
        /// Terminates the session. Calling this operation destroys all the resources allocated with the session.
        /// The client should discard the session after calling this operation.
        /// </summary>
        public abstract void destroy(Ice.Current current__=null);

        #endregion

        #region Slice type-related members

        /// <summary>
        /// Determines whether this instance is a type of the specified Slice type ID.
        /// </summary>
        /// <param name="s">The Slice type ID.</param>
        /// <returns><c>true</c> if this instance is a type of the specified Slice type ID; otherwise, <c>false</c>.</returns>
        public override bool ice_isA(string s, Ice.Current current__=null)
        {
            return System.Array.BinarySearch(_ids, s, global::IceUtilInternal.StringUtil.OrdinalStringComparer) >= 0;
        }

        /// <summary>
        /// Returns all Slice type IDs supported by this instance.
        /// </summary>
        /// <returns>An array with all Slice type IDs.</returns>
        public override string[] ice_ids(Ice.Current current__=null)
        {
            return _ids;
        }

        /// <summary>
        /// Returns the most-derived Slice type ID.
        /// </summary>
        /// <returns>The most-derived Slice type ID.</returns>
        public override string ice_id(Ice.Current current__=null)
        {
            return _ids[2];
        }

        /// <summary>
        /// Returns the most-derived Slice type ID associated with this type.
        /// </summary>
        /// <returns>The most-derived Slice type ID.</returns>
        public static new string ice_staticId()
        {
            return _ids[2];
        }

        #endregion

        #region Operation dispatch

        public override global::System.Threading.Tasks.Task<Ice.OutputStream> iceDispatch(IceInternal.Incoming inS__, Ice.Current current)
        {
            int pos = System.Array.BinarySearch(_all, current.operation, global::IceUtilInternal.StringUtil.OrdinalStringComparer);
            if(pos < 0)
            {
                throw new Ice.OperationNotExistException(current.id, current.facet, current.operation);
            }

            switch(pos)
            {
                case 0:
                {
                    return iceD_allocateObjectById(this, inS__, current);
                }
                case 1:
                {
                    return iceD_allocateObjectByType(this, inS__, current);
                }
                case 2:
                {
                    return global::Glacier2.SessionDisp_.iceD_destroy(this, inS__, current);
                }
                case 3:
                {
                    return iceD_ice_id(this, inS__, current);
                }
                case 4:
                {
                    return iceD_ice_ids(this, inS__, current);
                }
                case 5:
                {
                    return iceD_ice_isA(this, inS__, current);
                }
                case 6:
                {
                    return iceD_ice_ping(this, inS__, current);
                }
                case 7:
                {
                    return iceD_keepAlive(this, inS__, current);
                }
                case 8:
                {
                    return iceD_releaseObject(this, inS__, current);
                }
                case 9:
                {
                    return iceD_setAllocationTimeout(this, inS__, current);
                }
            }

            throw new Ice.OperationNotExistException(current.id, current.facet, current.operation);
        }

        #endregion

        #region Marshaling support

        protected SessionDisp_()
        {
        }

        private static readonly string[] _ids =
        {
            "::Glacier2::Session",
            "::Ice::Object",
            "::IceGrid::Session"
        };
        private static readonly string[] _all =
        {   "allocateObjectById", "allocateObjectByType", "destroy", "ice_id", "ice_ids", "ice_isA",
            "ice_ping", "keepAlive", "releaseObject", "setAllocationTimeout"
        };
        #endregion
    }
}
