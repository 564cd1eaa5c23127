/*
 * Provides remoting-based wrappers for cached document data. BaseProxy is a RealProxy bound to a
 * MarshalByRefObject that reports a single wrapped type. CacheBase and CacheBase<T> tie a cached
 * object to its CacheDoc, and CacheCaption exposes a stored name through the ICaption interface.
 * CacheBase<T> takes its document from the element it wraps, so each derived cache object shares
 * that element's CacheDoc.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;

namespace Engine.Navigator.IxroRa.QV11.Cache
{
    internal class BaseProxy: System.Runtime.Remoting.Proxies.RealProxy, System.Runtime.Remoting.IRemotingTypeInfo
    {
        private Type wrappedType;
        public BaseProxy(Type type, MarshalByRefObject obj) : base(type)
        {
            wrappedType = type;
            // AttachServer binds the passed object to this proxy; the type given to base and kept
            // in wrappedType is the one the proxy reports.
            AttachServer(obj);            
        }
       
        bool System.Runtime.Remoting.IRemotingTypeInfo.CanCastTo(Type fromType, object o)
        {
            // Only an exact match counts: a base type, interface or subtype of wrappedType is
            // refused.
            if (fromType == wrappedType)
                return true;
            else
                return false;            
        }

        string System.Runtime.Remoting.IRemotingTypeInfo.TypeName
        {
            get { return wrappedType.FullName; }
            // Assigning a name is ignored, so TypeName keeps reporting wrappedType's full name.
            set { }
        }

        public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)

        {
            throw new NotImplementedException();
        }
    }

    internal class CacheBase: MarshalByRefObject
    {
        private CacheDoc doc;

        public CacheBase(CacheDoc doc)
        {
            this.doc = doc; 
        }

        public CacheDoc CacheDoc { 
            get { return doc; } 
        }
    }

    internal class CacheBase<T> : CacheBase where T :Engine.Navigator.IxroRa.QV11.Cache.Definitions.BaseElement
    {
        public CacheBase(T properties) : base(properties.CacheDoc)
        {
            this.properties = properties;
        }
        
        protected T properties { get; private set; }        
    }

    internal class CacheCaption : MarshalByRefObject, Garvovex.IxroRa11.ICaption
    {
        private string name;

	    public CacheCaption(string name)	
	    {
            this.name = name;
        }



        Garvovex.IxroRa11.IStringValue Garvovex.IxroRa11.ICaption.Name
        {
            get
            {
                // A new CacheStringValue is built on each read from the name given at
                // construction.
                return new CacheStringValue(name);
            }
        }

        object Garvovex.IxroRa11.ICaption.Default
        {
            get { throw new NotImplementedException(); }
        }

        bool Garvovex.IxroRa11.ICaption.IsDynamic
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
    }
}
