/*
 * Base for document objects. It stores the owning document and derives the identifiers: Id is
 * "prefix\id", and the location and partial id come from the object id, normalized or left raw.
 * The chained constructors fill in defaults: the object id doubles as id and as the true object
 * id, and normalization defaults to on. IxroRaObjectList indexes objects by Id. ChangeSettings and
 * ProtectedProperties apply temporary property changes and restore the prior state in finally. The
 * generic ModifyProperties methods cast this object to IIxroRaObject<TProperties>, which
 * Object<TProperties> implements.
 */
using Autofac;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Engine.Navigator.IxroRa.QV11
{
	internal abstract class IxroRaObject : InternalModel.IObject
	{
		private readonly IxroRaDocument _ixroRaDocument;
		private readonly string _objectId;
		/// <summary>
		/// A new Guid is made per instance, so two objects that share an Id still differ by RefId.
		/// </summary>
		private readonly Guid _refId = Guid.NewGuid();
		private readonly string _id;
		private readonly IxroRaObjectLocation _objectLocation;
		private readonly string _partialIxroRaObjectId;
		private readonly string _ixroRaObjectId;

		protected IxroRaObject(
			IxroRaDocument ixroRaDocument,
			char objectPrefix, string id, string objectId,
			string trueIxroraObjectId,
			bool normalizeIxroRaObjectId)
		{
			_ixroRaDocument = ixroRaDocument;
			_objectId = objectId;
			// For example, prefix 'G' with id "CH01" gives "G\CH01". This value is the key that
			// IxroRaObjectList uses.
			_id = string.Format("{0}\\{1}", objectPrefix, id);
			// The location and partial id below are derived from this value, so they follow the
			// same normalization choice.
			_ixroRaObjectId =
				normalizeIxroRaObjectId ?
				trueIxroraObjectId.NormalizeIxroRaObjectLocation() :
				trueIxroraObjectId;
			_objectLocation = _ixroRaObjectId.GetIxroRaObjectLocation();
			_partialIxroRaObjectId = _ixroRaObjectId.GetIxroRaObjectLocationPartialId();
		}
		/// <summary>
		/// Normalization defaults to true.
		/// </summary>
		protected IxroRaObject(
			IxroRaDocument ixroRaDocument,
			char objectPrefix, string id, string objectId,
			string trueIxroraObjectId)
			: this(ixroRaDocument, objectPrefix, id, objectId, trueIxroraObjectId, true)
		{
		}
		/// <summary>
		/// objectId is also used as id, so Id becomes "prefix\objectId".
		/// </summary>
		protected IxroRaObject(
			IxroRaDocument ixroRaDocument,
			char objectPrefix, string objectId,
			string trueIxroraObjectId,
			bool normalizeIxroRaObjectId)
			: this(ixroRaDocument, objectPrefix, objectId, objectId, trueIxroraObjectId, normalizeIxroRaObjectId)
		{
		}
		protected IxroRaObject(
			IxroRaDocument ixroRaDocument,
			char objectPrefix, string objectId, string trueIxroraObjectId)
			: this(ixroRaDocument, objectPrefix, objectId, trueIxroraObjectId, true)
		{
		}
		/// <summary>
		/// The same string serves as id, object id and true object id, and it is normalized.
		/// </summary>
		protected IxroRaObject(
			IxroRaDocument ixroRaDocument,
			char objectPrefix, string objectId)
			: this(ixroRaDocument, objectPrefix, objectId, objectId)
		{
		}

		public virtual bool ObjectIsInitialized()
		{
			return true;
		}
		public abstract void InitializeObject();

		/// <summary>
		/// Builds the same "prefix\…" shape as Id. Prefixes B, G, O, S and R use the normalized
		/// location, and F and V use only the partial id. P, Q and any other prefix throw through
		/// ExceptionManager. Example: GetId('F', x) returns "F\" followed by x's partial id.
		/// </summary>
		protected static string GetId(char objectPrefix, string id)
		{
			switch (objectPrefix)
			{
				case 'B':
					return string.Format("{0}{1}{2}", objectPrefix, '\\', id.NormalizeIxroRaObjectLocation());
				case 'F':
					return string.Format("{0}{1}{2}", objectPrefix, '\\', id.GetIxroRaObjectLocationPartialId());
				case 'G':
					return string.Format("{0}{1}{2}", objectPrefix, '\\', id.NormalizeIxroRaObjectLocation());
				case 'V':
					return string.Format("{0}{1}{2}", objectPrefix, '\\', id.GetIxroRaObjectLocationPartialId());
				case 'O':
					return string.Format("{0}{1}{2}", objectPrefix, '\\', id.NormalizeIxroRaObjectLocation());
				case 'S':
					return string.Format("{0}{1}{2}", objectPrefix, '\\', id.NormalizeIxroRaObjectLocation());
				case 'R':
					return string.Format("{0}{1}{2}", objectPrefix, '\\', id.NormalizeIxroRaObjectLocation());
				case 'P':
				case 'Q':
				default:
					throw ExceptionManager.InvalidArgumentValue(nameof(objectPrefix), objectPrefix, nameof(GetId));
			}
		}
		
		/// <summary>
		/// Keyed by each item's Id. As with any KeyedCollection, adding a second item with an equal
		/// key throws ArgumentException, and a null comparer means the default string comparer.
		/// </summary>
		protected class IxroRaObjectList<TIxroRaObject>
			: KeyedCollection<string, TIxroRaObject>, Garvovex.Collections.IReadOnlyKeyedCollection<string, TIxroRaObject>
			where TIxroRaObject : IxroRaObject
		{
			public IxroRaObjectList(IEqualityComparer<string> comparer)
				: base(comparer)
			{
			}
			public IxroRaObjectList(IEnumerable<TIxroRaObject> objects, IEqualityComparer<string> comparer)
				: base(comparer)
			{
				// A null sequence leaves the list empty instead of throwing.
				if (objects == null)
					return;
				foreach (var obj in objects)
					Add(obj);
			}

			protected override string GetKeyForItem(TIxroRaObject item)
			{
				return item.Id;
			}

			bool Garvovex.Collections.IReadOnlyKeyedCollection<string, TIxroRaObject>.Contains(string key)
			{
				return Contains(key);
			}

			/// <summary>
			/// Forwards to the base indexer, which throws KeyNotFoundException for a missing key.
			/// </summary>
			TIxroRaObject Garvovex.Collections.IReadOnlyKeyedCollection<string, TIxroRaObject>.this[string key]
			{
				get { return this[key]; }
			}
		}

		public interface IObjectProperties<out TObjectProperties>
			where TObjectProperties : IObjectProperties<TObjectProperties>
		{
			void MultipleChange(Action<TObjectProperties> code);
			T MultipleChange<T>(Func<TObjectProperties, T> code);
		}
		/// <summary>
		/// Backup returns an opaque snapshot that is only meaningful when passed back to
		/// RestoreBackup on the same instance.
		/// </summary>
		protected interface IBackuppableObjectProperties<out TObjectProperties>
			: IObjectProperties<TObjectProperties>
			where TObjectProperties : IObjectProperties<TObjectProperties>
		{
			object Backup();
			void RestoreBackup(object backup);
		}

		protected T ChangeSettings<T, TSheetObject, TProperties>(
			Action<TSheetObject> modifyObject,
			Action<Func<TProperties>> setProperties,
			Func<T> code,
			TSheetObject @object,
			Func<TProperties> innerGetProperties,
			Action<TProperties> innerSetProperties)
		{
			if (code == null)
				throw new ArgumentNullException("code");
			if (innerGetProperties == null)
				throw new ArgumentNullException("innerGetProperties");
			if (innerSetProperties == null)
				throw new ArgumentNullException("innerSetProperties");
			var oldProperties = innerGetProperties();
			try
			{
				if (modifyObject != null && @object != null)
					modifyObject(@object);
				if (setProperties == null)
					return code();
				// The Lazy means innerGetProperties is called a second time only if setProperties
				// reads the value.
				var newProperties = new Lazy<TProperties>(innerGetProperties);
				setProperties(() => newProperties.Value);
				if (newProperties.IsValueCreated)
					innerSetProperties(newProperties.Value);
				return code();
			}
			finally
			{
				innerSetProperties(oldProperties);
			}
		}
		/// <summary>
		/// Backs up the properties, runs code against the same instance, and restores the backup in
		/// finally, so changes made by code never outlive the call.
		/// </summary>
		protected TResult ProtectedProperties<TObjectProperties, TBackuppableObjectProperties, TResult>(Func<TObjectProperties, TResult> code, Func<TBackuppableObjectProperties> innerGetProperties)
			where TObjectProperties : IObjectProperties<TObjectProperties>
			where TBackuppableObjectProperties : TObjectProperties, IBackuppableObjectProperties<TObjectProperties>
		{
			if (code == null)
				throw new ArgumentNullException("code");
			if (innerGetProperties == null)
				throw new ArgumentNullException("innerGetProperties");
			var objectProperties = innerGetProperties();
			var backup = objectProperties.Backup();
			try
			{
				return code(objectProperties);
			}
			finally
			{
				objectProperties.RestoreBackup(backup);
			}
		}

		public abstract class Object<TProperties> : IxroRaObject, IIxroRaObject<TProperties> where TProperties : IObjectProperties<TProperties>
		{
			protected Object(
				IxroRaDocument ixroRaDocument,
				char objectPrefix, string objectId,
				string trueIxroraObjectId,
				bool normalizeIxroRaObjectId)
				: base(ixroRaDocument, objectPrefix, objectId, trueIxroraObjectId, normalizeIxroRaObjectId)
			{
			}
			protected Object(
				IxroRaDocument ixroRaDocument,
				char objectPrefix, string objectId,
				string trueIxroraObjectId)
				: base(ixroRaDocument, objectPrefix, objectId, trueIxroraObjectId)
			{
			}
			protected Object(
				IxroRaDocument ixroRaDocument,
				char objectPrefix, string objectId)
				: base(ixroRaDocument, objectPrefix, objectId)
			{
			}

			public abstract T ModifyProperties<T>(Func<TProperties, T> code);
			/// <summary>
			/// Adapts the Action to the abstract Func overload by returning null.
			/// </summary>
			public void ModifyProperties(Action<TProperties> code)
			{
				ModifyProperties<object>(
					props =>
					{
						code(props);
						return null;
					});
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException when this object does not implement IIxroRaObject
		/// for TProperties.
		/// </summary>
		public void ModifyProperties<TProperties>(Action<TProperties> code) where TProperties : IObjectProperties<TProperties>
		{
			((IIxroRaObject<TProperties>)this).ModifyProperties(code);
		}
		/// <summary>
		/// The cast throws in the same way as in the Action overload above.
		/// </summary>
		public TResult ModifyProperties<TProperties, TResult>(Func<TProperties, TResult> code) where TProperties : IObjectProperties<TProperties>
		{
			return ((IIxroRaObject<TProperties>)this).ModifyProperties<TResult>(code);
		}

		public IxroRaDocument Document
		{
			get { return _ixroRaDocument; }
		}
		
		public Guid RefId
		{
			get { return _refId; }
		}

		public string Id
		{
			get { return _id; }
		}

		public string ObjectId
		{
			get { return _objectId; }
		}

		public IxroRaObjectLocation ObjectLocation
		{
			get { return _objectLocation; }
		}

		public string PartialIxroRaObjectId
		{
			get { return _partialIxroRaObjectId; }
		}

		public string IxroRaObjectId
		{
			get { return _ixroRaObjectId; }
		}

		/// <summary>
		/// The default is an empty list with the default comparer. Subclasses that have children
		/// override it.
		/// </summary>
		public virtual Garvovex.Collections.IReadOnlyKeyedCollection<string, IxroRaObject> GetChildObjects()
		{
			return new IxroRaObjectList<IxroRaObject>(null);
		}
	}
}
