// Ice version 3.7.7

#pragma warning disable 1591

namespace IceGrid
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Holds one replica group's settings as public, mutable fields and gives them value semantics:
    /// content-based Equals and GetHashCode, plus a paired write and read of the fields onto Ice
    /// streams in one fixed order. Fields are assigned by reference, so arrays and nested objects
    /// can be shared between instances.
    /// </summary>
    [global::System.Serializable]
    public class ReplicaGroupDescriptor : System.ICloneable
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public string id;

        /// <summary>
        /// Unlike the string and array fields, this class-typed field is marshaled by reference
        /// through writeValue and readValue rather than inline. It may be null, and the default
        /// constructor leaves it null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public LoadBalancingPolicy loadBalancing;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public string proxyOptions;

        /// <summary>
        /// The default constructor leaves this array null, so readers must handle null as well as
        /// empty. Equals compares it element by element through the Arrays helper, not by array
        /// reference.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public ObjectDescriptor[] objects;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public string description;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public string filter;

        /// <summary>
        /// Sets every string to "" rather than null and leaves loadBalancing and objects null. This
        /// is also the shared instance written for a null descriptor, so these defaults are exactly
        /// what a receiver gets in place of null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public ReplicaGroupDescriptor()
        {
            id = "";
            proxyOptions = "";
            description = "";
            filter = "";
        }

        /// <summary>
        /// Stores each argument as given, with no copying or null checks; the caller's array stays
        /// shared, so later changes to its elements show through this descriptor.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public ReplicaGroupDescriptor(
            string id,
            LoadBalancingPolicy loadBalancing,
            string proxyOptions,
            ObjectDescriptor[] objects,
            string description,
            string filter)
        {
            this.id = id;
            this.loadBalancing = loadBalancing;
            this.proxyOptions = proxyOptions;
            this.objects = objects;
            this.description = description;
            this.filter = filter;
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy: the clone shares the objects array and the
        /// loadBalancing instance with the original, so changing an array element through either
        /// one affects both. Only reassigning a field on one side separates them.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Starts from the seed 5381 and folds in the type id string first, then all six fields in
        /// declaration order. These are the same fields Equals compares, so a field added to one
        /// method must be added to the other to keep equal objects hashing alike.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public override int GetHashCode()
        {
            int h_ = 5381;
            IceInternal.HashUtil.hashAdd(ref h_, "::IceGrid::ReplicaGroupDescriptor");
            IceInternal.HashUtil.hashAdd(ref h_, id);
            IceInternal.HashUtil.hashAdd(ref h_, loadBalancing);
            IceInternal.HashUtil.hashAdd(ref h_, proxyOptions);
            IceInternal.HashUtil.hashAdd(ref h_, objects);
            IceInternal.HashUtil.hashAdd(ref h_, description);
            IceInternal.HashUtil.hashAdd(ref h_, filter);
            return h_;
        }

        /// <summary>
        /// Returns true at once for the same reference and false for null or a different runtime
        /// type, so an instance of a subclass never equals a plain one. It then compares fields in
        /// declaration order and stops at the first mismatch. A null field matches only null, so an
        /// id of null and an id of "" are unequal.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public override bool Equals(object other)
        {
            if(object.ReferenceEquals(this, other))
            {
                return true;
            }
            if(other == null)
            {
                return false;
            }
            if(GetType() != other.GetType())
            {
                return false;
            }
            ReplicaGroupDescriptor o = (ReplicaGroupDescriptor)other;
            if(this.id == null)
            {
                if(o.id != null)
                {
                    return false;
                }
            }
            else
            {
                // String.Equals compares ordinally and is case-sensitive: "Group" and "group" are
                // different ids.
                if(!this.id.Equals(o.id))
                {
                    return false;
                }
            }
            if(this.loadBalancing == null)
            {
                if(o.loadBalancing != null)
                {
                    return false;
                }
            }
            else
            {
                // Delegates to the policy object's own Equals, so this step means whatever that
                // type defines as equality.
                if(!this.loadBalancing.Equals(o.loadBalancing))
                {
                    return false;
                }
            }
            if(this.proxyOptions == null)
            {
                if(o.proxyOptions != null)
                {
                    return false;
                }
            }
            else
            {
                if(!this.proxyOptions.Equals(o.proxyOptions))
                {
                    return false;
                }
            }
            if(this.objects == null)
            {
                if(o.objects != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Arrays.Equals(this.objects, o.objects))
                {
                    return false;
                }
            }
            if(this.description == null)
            {
                if(o.description != null)
                {
                    return false;
                }
            }
            else
            {
                if(!this.description.Equals(o.description))
                {
                    return false;
                }
            }
            if(this.filter == null)
            {
                if(o.filter != null)
                {
                    return false;
                }
            }
            else
            {
                if(!this.filter.Equals(o.filter))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The static object.Equals returns true when both operands are null or the same reference
        /// and false when only one is null; otherwise it calls the Equals override above. As a
        /// result, == never throws on null operands.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static bool operator==(ReplicaGroupDescriptor lhs, ReplicaGroupDescriptor rhs)
        {
            return Equals(lhs, rhs);
        }

        /// <summary>
        /// Defined as the exact negation of ==, so the two operators can never disagree.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static bool operator!=(ReplicaGroupDescriptor lhs, ReplicaGroupDescriptor rhs)
        {
            return !Equals(lhs, rhs);
        }

        /// <summary>
        /// Default-constructed instance that ice_write marshals in place of a null descriptor. This
        /// class only reads it, but its fields are public and mutable, so any change to it would
        /// alter what every null descriptor is sent as.
        /// </summary>
        private static readonly ReplicaGroupDescriptor _nullMarshalValue = new ReplicaGroupDescriptor();

        /// <summary>
        /// Writes the fields in declaration order, and that order is the wire layout.
        /// ice_readMembers must read them in the same order, so a new field has to go at the same
        /// position in both methods.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public void ice_writeMembers(Ice.OutputStream ostr)
        {
            ostr.writeString(this.id);
            // writeValue sends the policy as a class instance, or as null, by reference inside the
            // stream rather than as inline data.
            ostr.writeValue(this.loadBalancing);
            ostr.writeString(this.proxyOptions);
            // The sequence helper owns how the array's count and elements are encoded, including
            // what it writes for a null array.
            IceGrid.ObjectDescriptorSeqHelper.write(ostr, this.objects);
            ostr.writeString(this.description);
            ostr.writeString(this.filter);
        }

        /// <summary>
        /// Reads the fields in the order ice_writeMembers wrote them. A mismatch would not fail
        /// here but would misread every field that follows.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public void ice_readMembers(Ice.InputStream istr)
        {
            this.id = istr.readString();
            // The policy is delivered through a callback rather than returned, so loadBalancing
            // may not yet be assigned when this method returns.
            istr.readValue<LoadBalancingPolicy>(v => this.loadBalancing = v);
            this.proxyOptions = istr.readString();
            this.objects = IceGrid.ObjectDescriptorSeqHelper.read(istr);
            this.description = istr.readString();
            this.filter = istr.readString();
        }

        /// <summary>
        /// For null, this writes the defaults instead: id "", no policy, proxyOptions "", a null
        /// objects array, description "" and filter "". The receiver therefore reads a non-null
        /// descriptor and can never tell it from a default one.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static void ice_write(Ice.OutputStream ostr, IceGrid.ReplicaGroupDescriptor v)
        {
            if(v == null)
            {
                _nullMarshalValue.ice_writeMembers(ostr);
            }
            else
            {
                v.ice_writeMembers(ostr);
            }
        }
        
        /// <summary>
        /// Always builds a fresh instance and fills it from the stream, so the result is never
        /// null, even when the sender passed null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static ReplicaGroupDescriptor ice_read(Ice.InputStream istr)
        {
            var v = new IceGrid.ReplicaGroupDescriptor();
            v.ice_readMembers(istr);
            return v;
        }
    }

    /// <summary>
    /// Gathers one application's name, variables, replica groups, server and service templates,
    /// nodes, distribution, description and property sets. It follows the same pattern as the
    /// replica group record: public mutable fields, content equality, and a fixed-order stream
    /// layout.
    /// </summary>
    [global::System.Serializable]
    public class ApplicationDescriptor : System.ICloneable
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public string name;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public Dictionary<string, string> variables;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public ReplicaGroupDescriptor[] replicaGroups;

        /// <summary>
        /// serverTemplates and serviceTemplates have the same type and use the same dictionary
        /// helper on the wire, so only their position tells them apart. If they were swapped in
        /// either the write or the read method, the templates would be exchanged silently, with no
        /// error.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public Dictionary<string, TemplateDescriptor> serverTemplates;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public Dictionary<string, TemplateDescriptor> serviceTemplates;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public Dictionary<string, NodeDescriptor> nodes;

        /// <summary>
        /// Marshaled inline through its own ice_write and ice_read rather than by reference, unlike
        /// the class-typed fields that go through writeValue.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public DistributionDescriptor distrib;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public string description;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public Dictionary<string, PropertySetDescriptor> propertySets;

        /// <summary>
        /// Sets name and description to "" and distrib to a fresh DistributionDescriptor. It leaves
        /// replicaGroups and all five dictionaries null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public ApplicationDescriptor()
        {
            name = "";
            distrib = new IceGrid.DistributionDescriptor();
            description = "";
        }

        /// <summary>
        /// Stores every reference as passed, so the dictionaries and array stay shared with the
        /// caller.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public ApplicationDescriptor(
            string name,
            Dictionary<string, string> variables,
            ReplicaGroupDescriptor[] replicaGroups,
            Dictionary<string, TemplateDescriptor> serverTemplates,
            Dictionary<string, TemplateDescriptor> serviceTemplates,
            Dictionary<string, NodeDescriptor> nodes,
            DistributionDescriptor distrib,
            string description,
            Dictionary<string, PropertySetDescriptor> propertySets)
        {
            this.name = name;
            this.variables = variables;
            this.replicaGroups = replicaGroups;
            this.serverTemplates = serverTemplates;
            this.serviceTemplates = serviceTemplates;
            this.nodes = nodes;
            this.distrib = distrib;
            this.description = description;
            this.propertySets = propertySets;
        }

        /// <summary>
        /// This is a shallow copy: adding an entry to clone.nodes or clone.variables also changes
        /// the original, because both hold the same dictionary objects.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Seeds with 5381, adds the type id, then adds all nine fields in declaration order; these
        /// match the fields Equals compares.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public override int GetHashCode()
        {
            int h_ = 5381;
            IceInternal.HashUtil.hashAdd(ref h_, "::IceGrid::ApplicationDescriptor");
            IceInternal.HashUtil.hashAdd(ref h_, name);
            IceInternal.HashUtil.hashAdd(ref h_, variables);
            IceInternal.HashUtil.hashAdd(ref h_, replicaGroups);
            IceInternal.HashUtil.hashAdd(ref h_, serverTemplates);
            IceInternal.HashUtil.hashAdd(ref h_, serviceTemplates);
            IceInternal.HashUtil.hashAdd(ref h_, nodes);
            IceInternal.HashUtil.hashAdd(ref h_, distrib);
            IceInternal.HashUtil.hashAdd(ref h_, description);
            IceInternal.HashUtil.hashAdd(ref h_, propertySets);
            return h_;
        }

        /// <summary>
        /// Follows the same scheme as the replica group Equals: same reference, null and exact
        /// runtime type first, then field by field. Dictionaries are compared by content through
        /// DictionaryEquals, and the array is compared element by element.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public override bool Equals(object other)
        {
            if(object.ReferenceEquals(this, other))
            {
                return true;
            }
            if(other == null)
            {
                return false;
            }
            if(GetType() != other.GetType())
            {
                return false;
            }
            ApplicationDescriptor o = (ApplicationDescriptor)other;
            if(this.name == null)
            {
                if(o.name != null)
                {
                    return false;
                }
            }
            else
            {
                if(!this.name.Equals(o.name))
                {
                    return false;
                }
            }
            if(this.variables == null)
            {
                if(o.variables != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Collections.DictionaryEquals(this.variables, o.variables))
                {
                    return false;
                }
            }
            if(this.replicaGroups == null)
            {
                if(o.replicaGroups != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Arrays.Equals(this.replicaGroups, o.replicaGroups))
                {
                    return false;
                }
            }
            if(this.serverTemplates == null)
            {
                if(o.serverTemplates != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Collections.DictionaryEquals(this.serverTemplates, o.serverTemplates))
                {
                    return false;
                }
            }
            if(this.serviceTemplates == null)
            {
                if(o.serviceTemplates != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Collections.DictionaryEquals(this.serviceTemplates, o.serviceTemplates))
                {
                    return false;
                }
            }
            if(this.nodes == null)
            {
                if(o.nodes != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Collections.DictionaryEquals(this.nodes, o.nodes))
                {
                    return false;
                }
            }
            if(this.distrib == null)
            {
                if(o.distrib != null)
                {
                    return false;
                }
            }
            else
            {
                // distrib is compared through its own Equals, not by reference.
                if(!this.distrib.Equals(o.distrib))
                {
                    return false;
                }
            }
            if(this.description == null)
            {
                if(o.description != null)
                {
                    return false;
                }
            }
            else
            {
                if(!this.description.Equals(o.description))
                {
                    return false;
                }
            }
            if(this.propertySets == null)
            {
                if(o.propertySets != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Collections.DictionaryEquals(this.propertySets, o.propertySets))
                {
                    return false;
                }
            }
            return true;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static bool operator==(ApplicationDescriptor lhs, ApplicationDescriptor rhs)
        {
            return Equals(lhs, rhs);
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static bool operator!=(ApplicationDescriptor lhs, ApplicationDescriptor rhs)
        {
            return !Equals(lhs, rhs);
        }

        /// <summary>
        /// Written in place of a null application. Receivers get back name "", description "", a
        /// default distrib and whatever the helpers produce for null collections.
        /// </summary>
        private static readonly ApplicationDescriptor _nullMarshalValue = new ApplicationDescriptor();

        /// <summary>
        /// The nine fields are written in declaration order, which defines the layout that
        /// ice_readMembers mirrors.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public void ice_writeMembers(Ice.OutputStream ostr)
        {
            ostr.writeString(this.name);
            IceGrid.StringStringDictHelper.write(ostr, this.variables);
            IceGrid.ReplicaGroupDescriptorSeqHelper.write(ostr, this.replicaGroups);
            IceGrid.TemplateDescriptorDictHelper.write(ostr, this.serverTemplates);
            IceGrid.TemplateDescriptorDictHelper.write(ostr, this.serviceTemplates);
            IceGrid.NodeDescriptorDictHelper.write(ostr, this.nodes);
            // Passing a null distrib here leaves the handling to DistributionDescriptor.ice_write.
            IceGrid.DistributionDescriptor.ice_write(ostr, this.distrib);
            ostr.writeString(this.description);
            IceGrid.PropertySetDescriptorDictHelper.write(ostr, this.propertySets);
        }

        /// <summary>
        /// Reads the fields in exactly the order written. distrib is read inline and assigned
        /// directly, so, unlike callback-filled fields, it is set when this method returns.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public void ice_readMembers(Ice.InputStream istr)
        {
            this.name = istr.readString();
            this.variables = IceGrid.StringStringDictHelper.read(istr);
            this.replicaGroups = IceGrid.ReplicaGroupDescriptorSeqHelper.read(istr);
            this.serverTemplates = IceGrid.TemplateDescriptorDictHelper.read(istr);
            this.serviceTemplates = IceGrid.TemplateDescriptorDictHelper.read(istr);
            this.nodes = IceGrid.NodeDescriptorDictHelper.read(istr);
            this.distrib = IceGrid.DistributionDescriptor.ice_read(istr);
            this.description = istr.readString();
            this.propertySets = IceGrid.PropertySetDescriptorDictHelper.read(istr);
        }

        /// <summary>
        /// For null, this writes the default instance's fields, so the receiver sees an application
        /// named "" rather than null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static void ice_write(Ice.OutputStream ostr, IceGrid.ApplicationDescriptor v)
        {
            if(v == null)
            {
                _nullMarshalValue.ice_writeMembers(ostr);
            }
            else
            {
                v.ice_writeMembers(ostr);
            }
        }
        
        /// <summary>
        /// Always returns a new, non-null instance filled from the stream.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static ApplicationDescriptor ice_read(Ice.InputStream istr)
        {
            var v = new IceGrid.ApplicationDescriptor();
            v.ice_readMembers(istr);
            return v;
        }
    }

    /// <summary>
    /// An Ice class wrapping a single string, so that a field of this type can hold either null or
    /// a string, including "". It travels by reference through writeValue and readValue.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisible(false)]
    [global::System.Serializable]
    public class BoxedString : Ice.Value
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public string value;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public BoxedString()
        {
            value = "";
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public BoxedString(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// This type id is returned by both ice_staticId and ice_id and is written at the start of
        /// each marshaled slice.
        /// </summary>
        private const string _id = "::IceGrid::BoxedString";

        /// <summary>
        /// Declared with new because it hides the static ice_staticId of Ice.Value instead of
        /// overriding it.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static new string ice_staticId()
        {
            return _id;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public override string ice_id()
        {
            return _id;
        }

        /// <summary>
        /// Writes a single slice. The type id comes first; -1 means no compact id is used, and true
        /// marks this as the last slice, because the class derives directly from Ice.Value. The
        /// string is written inside that slice.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        protected override void iceWriteImpl(Ice.OutputStream ostr_)
        {
            ostr_.startSlice(ice_staticId(), -1, true);
            ostr_.writeString(value);
            ostr_.endSlice();
        }

        /// <summary>
        /// Mirrors iceWriteImpl step for step: start the slice, read the one string, end the slice.
        /// Any field added on the write side must be read here in the same position.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        protected override void iceReadImpl(Ice.InputStream istr_)
        {
            istr_.startSlice();
            value = istr_.readString();
            istr_.endSlice();
        }
    }

    /// <summary>
    /// Carries values for one node named by name. Variables, property sets, server instances and
    /// servers are paired with string arrays of names to remove. description and loadFactor are
    /// boxed, so null can be told apart from "". This type only holds and marshals the data; it
    /// applies nothing.
    /// </summary>
    [global::System.Serializable]
    public class NodeUpdateDescriptor : System.ICloneable
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public string name;

        /// <summary>
        /// BoxedString rather than string, so that a null reference and a box holding "" remain
        /// different values, both in Equals and on the wire.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public BoxedString description;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public Dictionary<string, string> variables;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public string[] removeVariables;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public Dictionary<string, PropertySetDescriptor> propertySets;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public string[] removePropertySets;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public ServerInstanceDescriptor[] serverInstances;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public ServerDescriptor[] servers;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public string[] removeServers;

        /// <summary>
        /// Boxed for the same reason as description: a null reference and a boxed value, including
        /// "", are distinct.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public BoxedString loadFactor;

        /// <summary>
        /// Only name is set (to ""); every collection and both boxed fields start null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public NodeUpdateDescriptor()
        {
            name = "";
        }

        /// <summary>
        /// Stores all ten arguments by reference, without copying or null checks.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public NodeUpdateDescriptor(
            string name,
            BoxedString description,
            Dictionary<string, string> variables,
            string[] removeVariables,
            Dictionary<string, PropertySetDescriptor> propertySets,
            string[] removePropertySets,
            ServerInstanceDescriptor[] serverInstances,
            ServerDescriptor[] servers,
            string[] removeServers,
            BoxedString loadFactor)
        {
            this.name = name;
            this.description = description;
            this.variables = variables;
            this.removeVariables = removeVariables;
            this.propertySets = propertySets;
            this.removePropertySets = removePropertySets;
            this.serverInstances = serverInstances;
            this.servers = servers;
            this.removeServers = removeServers;
            this.loadFactor = loadFactor;
        }

        /// <summary>
        /// This is a shallow copy: the clone shares every array, dictionary and BoxedString with
        /// the original.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Seeds with 5381 and the type id, then folds in all ten fields in declaration order, the
        /// same fields Equals checks.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public override int GetHashCode()
        {
            int h_ = 5381;
            IceInternal.HashUtil.hashAdd(ref h_, "::IceGrid::NodeUpdateDescriptor");
            IceInternal.HashUtil.hashAdd(ref h_, name);
            IceInternal.HashUtil.hashAdd(ref h_, description);
            IceInternal.HashUtil.hashAdd(ref h_, variables);
            IceInternal.HashUtil.hashAdd(ref h_, removeVariables);
            IceInternal.HashUtil.hashAdd(ref h_, propertySets);
            IceInternal.HashUtil.hashAdd(ref h_, removePropertySets);
            IceInternal.HashUtil.hashAdd(ref h_, serverInstances);
            IceInternal.HashUtil.hashAdd(ref h_, servers);
            IceInternal.HashUtil.hashAdd(ref h_, removeServers);
            IceInternal.HashUtil.hashAdd(ref h_, loadFactor);
            return h_;
        }

        /// <summary>
        /// Uses the same null-aware, field-ordered comparison as the other records in this
        /// namespace. Arrays go through Arrays.Equals and dictionaries through DictionaryEquals.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public override bool Equals(object other)
        {
            if(object.ReferenceEquals(this, other))
            {
                return true;
            }
            if(other == null)
            {
                return false;
            }
            if(GetType() != other.GetType())
            {
                return false;
            }
            NodeUpdateDescriptor o = (NodeUpdateDescriptor)other;
            if(this.name == null)
            {
                if(o.name != null)
                {
                    return false;
                }
            }
            else
            {
                if(!this.name.Equals(o.name))
                {
                    return false;
                }
            }
            if(this.description == null)
            {
                if(o.description != null)
                {
                    return false;
                }
            }
            else
            {
                // BoxedString declares no Equals of its own in this file, so this comparison uses
                // whatever it inherits from Ice.Value.
                if(!this.description.Equals(o.description))
                {
                    return false;
                }
            }
            if(this.variables == null)
            {
                if(o.variables != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Collections.DictionaryEquals(this.variables, o.variables))
                {
                    return false;
                }
            }
            if(this.removeVariables == null)
            {
                if(o.removeVariables != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Arrays.Equals(this.removeVariables, o.removeVariables))
                {
                    return false;
                }
            }
            if(this.propertySets == null)
            {
                if(o.propertySets != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Collections.DictionaryEquals(this.propertySets, o.propertySets))
                {
                    return false;
                }
            }
            if(this.removePropertySets == null)
            {
                if(o.removePropertySets != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Arrays.Equals(this.removePropertySets, o.removePropertySets))
                {
                    return false;
                }
            }
            if(this.serverInstances == null)
            {
                if(o.serverInstances != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Arrays.Equals(this.serverInstances, o.serverInstances))
                {
                    return false;
                }
            }
            if(this.servers == null)
            {
                if(o.servers != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Arrays.Equals(this.servers, o.servers))
                {
                    return false;
                }
            }
            if(this.removeServers == null)
            {
                if(o.removeServers != null)
                {
                    return false;
                }
            }
            else
            {
                if(!IceUtilInternal.Arrays.Equals(this.removeServers, o.removeServers))
                {
                    return false;
                }
            }
            if(this.loadFactor == null)
            {
                if(o.loadFactor != null)
                {
                    return false;
                }
            }
            else
            {
                // Like description, this uses the Equals that BoxedString inherits.
                if(!this.loadFactor.Equals(o.loadFactor))
                {
                    return false;
                }
            }
            return true;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static bool operator==(NodeUpdateDescriptor lhs, NodeUpdateDescriptor rhs)
        {
            return Equals(lhs, rhs);
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static bool operator!=(NodeUpdateDescriptor lhs, NodeUpdateDescriptor rhs)
        {
            return !Equals(lhs, rhs);
        }

        /// <summary>
        /// Written for a null update: name "", with every collection and boxed field sent as null.
        /// </summary>
        private static readonly NodeUpdateDescriptor _nullMarshalValue = new NodeUpdateDescriptor();

        /// <summary>
        /// Ten fields are written in declaration order. The two boxed fields go by reference
        /// through writeValue; everything else is written inline through the string and sequence
        /// helpers.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public void ice_writeMembers(Ice.OutputStream ostr)
        {
            ostr.writeString(this.name);
            ostr.writeValue(this.description);
            IceGrid.StringStringDictHelper.write(ostr, this.variables);
            Ice.StringSeqHelper.write(ostr, this.removeVariables);
            IceGrid.PropertySetDescriptorDictHelper.write(ostr, this.propertySets);
            Ice.StringSeqHelper.write(ostr, this.removePropertySets);
            IceGrid.ServerInstanceDescriptorSeqHelper.write(ostr, this.serverInstances);
            IceGrid.ServerDescriptorSeqHelper.write(ostr, this.servers);
            Ice.StringSeqHelper.write(ostr, this.removeServers);
            ostr.writeValue(this.loadFactor);
        }

        /// <summary>
        /// The read order matches the write order exactly. The two boxed fields arrive through
        /// callbacks and may not be assigned yet when this method returns.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public void ice_readMembers(Ice.InputStream istr)
        {
            this.name = istr.readString();
            istr.readValue<BoxedString>(v => this.description = v);
            this.variables = IceGrid.StringStringDictHelper.read(istr);
            this.removeVariables = Ice.StringSeqHelper.read(istr);
            this.propertySets = IceGrid.PropertySetDescriptorDictHelper.read(istr);
            this.removePropertySets = Ice.StringSeqHelper.read(istr);
            this.serverInstances = IceGrid.ServerInstanceDescriptorSeqHelper.read(istr);
            this.servers = IceGrid.ServerDescriptorSeqHelper.read(istr);
            this.removeServers = Ice.StringSeqHelper.read(istr);
            istr.readValue<BoxedString>(v => this.loadFactor = v);
        }

        /// <summary>
        /// For null, this writes the default instance, so the receiver reads an update with name ""
        /// and every other field null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static void ice_write(Ice.OutputStream ostr, IceGrid.NodeUpdateDescriptor v)
        {
            if(v == null)
            {
                _nullMarshalValue.ice_writeMembers(ostr);
            }
            else
            {
                v.ice_writeMembers(ostr);
            }
        }
        
        /// <summary>
        /// Always returns a fresh instance, so the result is never null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static NodeUpdateDescriptor ice_read(Ice.InputStream istr)
        {
            var v = new IceGrid.NodeUpdateDescriptor();
            v.ice_readMembers(istr);
            return v;
        }
    }

    /// <summary>
    /// An Ice class holding one DistributionDescriptor, so a field of this type can be null or
    /// carry a distribution by reference.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisible(false)]
    [global::System.Serializable]
    public class BoxedDistributionDescriptor : Ice.Value
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public DistributionDescriptor value;

        /// <summary>
        /// Creates a fresh DistributionDescriptor, so a default box never holds null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public BoxedDistributionDescriptor()
        {
            value = new IceGrid.DistributionDescriptor();
        }

        /// <summary>
        /// Stores the reference as given, which may be null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public BoxedDistributionDescriptor(DistributionDescriptor value)
        {
            this.value = value;
        }

        /// <summary>
        /// This type id identifies the class on the wire and is returned by both id methods.
        /// </summary>
        private const string _id = "::IceGrid::BoxedDistributionDescriptor";

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public static new string ice_staticId()
        {
            return _id;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        public override string ice_id()
        {
            return _id;
        }

        /// <summary>
        /// Writes a single last slice with no compact id, just as BoxedString does. Inside the
        /// slice, the held descriptor is written inline through DistributionDescriptor.ice_write.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        protected override void iceWriteImpl(Ice.OutputStream ostr_)
        {
            ostr_.startSlice(ice_staticId(), -1, true);
            IceGrid.DistributionDescriptor.ice_write(ostr_, value);
            ostr_.endSlice();
        }

        /// <summary>
        /// Mirrors iceWriteImpl step for step. The value is read inline through
        /// DistributionDescriptor.ice_read and replaces whatever the constructor set.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.7.7")]
        protected override void iceReadImpl(Ice.InputStream istr_)
        {
            istr_.startSlice();
            value = IceGrid.DistributionDescriptor.ice_read(istr_);
            istr_.endSlice();
        }
    }
}
