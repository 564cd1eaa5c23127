/*
 * Builds artifact ids keyed on a reflected member, either given directly or resolved from the
 * caller's name via CallerMemberName. GetCallingMemberInfo caches a resolver delegate per
 * declaring type and member name. A single match is returned directly, while an ambiguous name is
 * settled at call time by reading a stack frame and matching its method against property
 * accessors. Because that stack walk counts frames, every method and constructor on the path is
 * marked NoInlining, and each wrapper adds one to the frame offset.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace Engine.Navigator.SolriRex.Cache
{
	public class GarvovexMemberArtifactId: GarvovexObjectArtifactId
	{
		/// <summary>
		/// Keyed by (type, member name). Each value is a resolver that takes the number of extra
		/// frames to skip above the direct caller.
		/// </summary>
		private static readonly ConcurrentDictionary<Tuple<Type, string>, Func<int, MemberInfo>> MemberInfos =
			new ConcurrentDictionary<Tuple<Type, string>, Func<int, MemberInfo>>();

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static MemberInfo GetCallingMemberInfo(Type type, int frameToSkip, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
		{
			if (memberName == null) throw new ArgumentNullException("memberName");
			if (frameToSkip < 0) throw new ArgumentOutOfRangeException("frameToSkip");

			var key = Tuple.Create(type, memberName);
			var getMember = MemberInfos.GetOrAdd(key, _ => {
				var members = key.Item1.GetMember(memberName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
				switch (members.Length) {
					// The exception is thrown inside the GetOrAdd factory, so nothing is cached
					// and every later call for this name repeats the lookup.
					case 0: throw new InvalidOperationException();
					case 1:
						var member = members[0];
						// A unique member is returned without touching the stack, so frameToSkip
						// has no effect in this case.
						return (i => member);
				}
				return (i => {
					// Frame 0 is this lambda and frame 1 is GetCallingMemberInfo(Type, ...), so 2
					// + i lands i frames above the direct caller.
					var st = new StackFrame(2 + i, false);
					var method = st.GetMethod();

					// If the frame's method is the getter or setter of a matching property, that
					// property is returned; otherwise the method itself is.
					return members.OfType<PropertyInfo>().Where(m => m.GetGetMethod(true) == method || m.GetSetMethod(true) == method).Cast<MemberInfo>().DefaultIfEmpty(method).FirstOrDefault();
				});
			});

			return getMember(frameToSkip);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected static MemberInfo GetCallingMemberInfo(IGarvovexDocumentObject documentObject, int frameToSkip, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
		{
			if (documentObject == null) throw new ArgumentNullException("documentObject");
			// Adds one to the offset for this wrapper's own frame.
			return GetCallingMemberInfo(documentObject.GetType(), frameToSkip + 1, memberName);
		}

		/// <summary>
		/// Member-only id; the key's Type component comes from the member's declaring type.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public GarvovexMemberArtifactId(MemberInfo memberInfo): base(null, memberInfo, null)
		{
			if (memberInfo == null) throw new ArgumentNullException("memberInfo");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public GarvovexMemberArtifactId(MemberInfo memberInfo, IDictionary<string, object> additionalProperties): base(null, memberInfo, additionalProperties)
		{
			if (memberInfo == null) throw new ArgumentNullException("memberInfo");
			if (additionalProperties == null) throw new ArgumentNullException("additionalProperties");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public GarvovexMemberArtifactId(IGarvovexDocumentObject documentObject, MemberInfo memberInfo): base(documentObject, memberInfo, null)
		{
			if (documentObject == null) throw new ArgumentNullException("documentObject");
			if (memberInfo == null) throw new ArgumentNullException("memberInfo");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public GarvovexMemberArtifactId(IGarvovexDocumentObject documentObject, MemberInfo memberInfo, IDictionary<string, object> additionalProperties): base(documentObject, memberInfo, additionalProperties)
		{
			if (documentObject == null) throw new ArgumentNullException("documentObject");
			if (memberInfo == null) throw new ArgumentNullException("memberInfo");
			if (additionalProperties == null) throw new ArgumentNullException("additionalProperties");
		}

		/// <summary>
		/// Resolves the member that created the id. The offset of 1 here plus 1 from the wrapper
		/// makes the resolver read frame 4: lambda 0, the Type overload 1, the document overload 2,
		/// this constructor 3, and its caller 4.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public GarvovexMemberArtifactId(IGarvovexDocumentObject documentObject, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null) : this(documentObject, GetCallingMemberInfo(documentObject, 1, memberName))
		{
		}

		/// <summary>
		/// Uses the same frame arithmetic as the constructor above, with the property bag also
		/// folded into the key.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public GarvovexMemberArtifactId(IGarvovexDocumentObject documentObject, IDictionary<string, object> additionalProperties, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null) : this(documentObject, GetCallingMemberInfo(documentObject, 1, memberName), additionalProperties)
		{
		}
	}
}
