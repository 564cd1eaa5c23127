/*
 * Builds artifact ids keyed on a document object's runtime type and Id, with an optional property
 * bag. The public constructors require a non-null document object and pass no member.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Engine.Navigator.SolriRex.Cache
{
	public class GarvovexObjectArtifactId : GarvovexArtifactId
	{
		/// <summary>
		/// Protected pass-through that lets GarvovexMemberArtifactId also supply a member.
		/// </summary>
		protected GarvovexObjectArtifactId(IGarvovexDocumentObject documentObject, MemberInfo memberInfo, IDictionary<string, object> additionalProperties) :
			base(documentObject, memberInfo, additionalProperties)
		{
		}

		/// <summary>
		/// With no bag, the key still ends in an AdditionalProperties wrapper around a null array.
		/// </summary>
		public GarvovexObjectArtifactId(IGarvovexDocumentObject documentObject) : this(documentObject, null, null)
		{
			if (documentObject == null) throw new ArgumentNullException("documentObject");
		}

		public GarvovexObjectArtifactId(IGarvovexDocumentObject documentObject, IDictionary<string, object> additionalProperties) : this(documentObject, null, additionalProperties)
		{
			if (documentObject == null) throw new ArgumentNullException("documentObject");
			if (additionalProperties == null) throw new ArgumentNullException("additionalProperties");
		}

	}
}
