/*
 * Builds value-equality cache keys from three optional inputs: a document object's runtime type
 * and Id, a reflected member, and a property bag. The protected constructor folds whichever inputs
 * are present into a single Tuple. Equals, GetHashCode and ToString then all delegate to that
 * tuple. The nested AdditionalProperties wrapper sorts the bag by key, so two ids built from equal
 * inputs match regardless of dictionary insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

namespace Engine.Navigator.SolriRex.Cache
{
	public class GarvovexArtifactId
	{
		private readonly IStructuralEquatable _hashObj;
		private readonly IDictionary<string, object> _additionalProperties;

		protected GarvovexArtifactId(IGarvovexDocumentObject documentObject, MemberInfo memberInfo, IDictionary<string, object> additionalProperties)
		{
			_additionalProperties = additionalProperties;
			// With no document object, the member's declaring type is used instead, so an id built
			// from only a MemberInfo still carries a Type component.
			var type = documentObject != null ? documentObject.GetType() : memberInfo != null ? memberInfo.DeclaringType : null;
			var id = documentObject != null ? documentObject.Id : null;
			// Null inputs are left out rather than stored as null components, so the tuple's arity
			// and component types depend on the combination given. For example, a member with no
			// document object and no bag yields Tuple(DeclaringType, member,
			// AdditionalProperties(null)).
			_hashObj = type != null
				? id != null
					? memberInfo != null
						? (IStructuralEquatable)Tuple.Create(type, id, memberInfo, new AdditionalProperties(additionalProperties))
						: Tuple.Create(type, id, new AdditionalProperties(additionalProperties))
					: memberInfo != null
						? (IStructuralEquatable)Tuple.Create(type, memberInfo, new AdditionalProperties(additionalProperties))
						: Tuple.Create(type, new AdditionalProperties(additionalProperties))
				: memberInfo != null
					? (IStructuralEquatable)Tuple.Create(memberInfo, new AdditionalProperties(additionalProperties))
					: Tuple.Create(new AdditionalProperties(additionalProperties));
		}

		/// <summary>
		/// A null bag is rejected here, so this public form always keys on a real bag, and its
		/// tuple holds only the AdditionalProperties wrapper.
		/// </summary>
		public GarvovexArtifactId(IDictionary<string, object> additionalProperties) : this(null, null, additionalProperties)
		{
			if (additionalProperties == null) throw new ArgumentNullException("additionalProperties");
			_additionalProperties = additionalProperties;
		}

		protected bool Equals(GarvovexArtifactId other)
		{
			return Equals(_hashObj, other._hashObj);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The runtime types must match exactly, so an object id and a member id are never
			// equal, even when their tuples are.
			if (obj.GetType() != GetType()) return false;
			return Equals((GarvovexArtifactId)obj);
		}

		public override int GetHashCode()
		{
			return _hashObj != null ? _hashObj.GetHashCode() : 0;
		}

		public override string ToString()
		{
			return _hashObj.ToString();
		}

		private class AdditionalProperties
		{
			private readonly KeyValuePair<string, object>[] _additionalProperties;

			public AdditionalProperties(IDictionary<string, object> additionalProperties)
			{
				// Ordinal sorting by key makes insertion order irrelevant: {b=1, a=2} and {a=2,
				// b=1} both become [a, 2], [b, 1].
				_additionalProperties =
					additionalProperties != null ? additionalProperties.OrderBy(p => p.Key, StringComparer.Ordinal).ToArray() : null;

				if (_additionalProperties != null) {
					// Every non-null value's runtime type must pass IsFullStructType, and the
					// first distinct type that fails aborts construction with ArgumentException.
					// Null values are not checked.
					var invalidTypeForArtifactId = _additionalProperties.Where(ap => ap.Value != null).Select(ap => ap.Value.GetType()).Distinct().FirstOrDefault(t => !t.IsFullStructType());
					if (invalidTypeForArtifactId != null)
						throw new ArgumentException(string.Format("Type {0} is not supported as additional property value type", invalidTypeForArtifactId), "additionalProperties");
				}
			}

			private bool Equals(AdditionalProperties other)
			{
				// Equality and the hash below both go through StructuralComparisonsEx on the
				// sorted array, which is null when no bag was given.
				return StructuralComparisonsEx.StructuralEqualityComparer.Equals(_additionalProperties, other._additionalProperties);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				if (ReferenceEquals(this, obj)) return true;
				if (obj.GetType() != GetType()) return false;
				return Equals((AdditionalProperties)obj);
			}

			public override int GetHashCode()
			{
				return StructuralComparisonsEx.StructuralEqualityComparer.GetHashCode(_additionalProperties);
			}

			public override string ToString()
			{
				// Joins the sorted pairs with ", ", giving for example "[a, 2], [b, 1]". A null or
				// empty bag prints as an empty string.
				return _additionalProperties == null || _additionalProperties.Length == 0 ? "" : _additionalProperties.Skip(1).Aggregate(new StringBuilder(_additionalProperties[0].ToString()), (sb, kp) => sb.Append(", ").Append(kp)).ToString();
			}
		}
	}
}
