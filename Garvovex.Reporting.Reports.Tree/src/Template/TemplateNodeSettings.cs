using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Autofac;
using Newtonsoft.Json.Linq;
using Garvovex.Collections;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Content;
namespace Garvovex.Reporting.Reports.Tree.Template
{
    /// <summary>
    /// Base for the settings of every template node. Equality compares every public read/write
    /// property declared on a settings type, so a new property of that kind takes part in Equals,
    /// IsSameSettings and GetHashCode.
    /// </summary>
    public abstract class TemplateNodeSettings : ITemplateNodeSettingsInternals
    {
        /// <summary>
        /// Creates a new <see cref="TemplateNodeSettings" />.
        /// </summary>
        protected TemplateNodeSettings()
        {
        }

        /// <summary>
        /// Kept readonly so the property setter only refills it and never swaps the instance.
        /// </summary>
        private readonly Dictionary<string, object> _propertyValues = new Dictionary<string, object>();
        private readonly IList<Guid> _nodeFilterIds = new List<Guid>();
        /// <summary>
        /// Built once per AppDomain on first use and shared by every settings type. Two threads may
        /// both build it, and the last write wins with the same content.
        /// </summary>
        private static volatile Dictionary<Type, Type> _templateNodeTypeMap;
        private static volatile Dictionary<Type, Type[]> _contentNodeTypeMap;
        private TemplateNode _rootNode;

        /// <summary>
        /// Returns the connection id used by this node.
        /// </summary>
        public Guid ConnectionId { get; set; }

        /// <summary>
        /// Returns the template id of the <see cref="TemplateNode" /> that uses this setting.
        /// </summary>
        public string TemplateId { get; set; }

        /// <summary>
        /// Returns a dictionary of the property values used to populate <see cref = "IContentNode" />s from <see cref = "ITemplateNode" />s.
        /// </summary>
        public Dictionary<string, object> PropertyValues
        {
            get { return _propertyValues; }
            // Copies the entries into the owned dictionary, so later changes to the passed
            // dictionary are not seen. Null leaves it empty, and a duplicate key cannot occur
            // because the source is itself a dictionary.
            set
            {
                _propertyValues.Clear();

                if (value == null) return;

                foreach (var p in value)
                    _propertyValues.Add(p.Key, p.Value);
            }
        }

        /// <summary>
        /// Returns list of node filter identifiers
        /// </summary>
        public IList<Guid> NodeFilterIds
        {
            get { return _nodeFilterIds; }
            // Copies rather than keeps the list, and null leaves it empty. Duplicate ids are kept.
            set
            {
                _nodeFilterIds.Clear();

                if (value == null) return;

                foreach (var p in value)
                    _nodeFilterIds.Add(p);
            }
        }

        /// <summary>
        /// Merges two TemplateNodeSettings together
        /// </summary>
        /// <typeparam name="TOfficeTemplateNodeSettings">Type of OfficeTemplateNodeSettings</typeparam>
        /// <param name="settings1">Base settings, with less priority</param>
        /// <param name="settings2">Override settings, with more priority</param>
        /// <returns>Return a merged settings</returns>
        public static TOfficeTemplateNodeSettings Merge<TOfficeTemplateNodeSettings>(TOfficeTemplateNodeSettings settings1, TOfficeTemplateNodeSettings settings2)
            where TOfficeTemplateNodeSettings : TemplateNodeSettings
        {
            // Merge is using JSON conversion
            if (settings1 == null)
                return settings2;
            if (settings2 == null)
                return settings1;

            // The result takes the more derived of the two runtime types, so settings2's extra
            // properties survive the round trip. If settings2 is not an instance of settings1's
            // type, settings1's type is used.
            var mergedType = settings1.GetType().IsInstanceOfType(settings2) ? settings2.GetType() : settings1.GetType();

            var json1 = JObject.FromObject(settings1);
            var json2 = JObject.FromObject(settings2);
            // Values from settings2 win on conflicts. Arrays are unioned, so a node filter id
            // present in either side appears once, and dictionaries merge key by key.
            json1.Merge(json2, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Union });
            return (TOfficeTemplateNodeSettings)json1.ToObject(mergedType);
        }

        /// <summary>
        /// Returns the current settings' <see cref="ITemplateNode{TNodeSettings}" />s type if any.
        /// Returns null otherwise
        /// </summary>
        /// <returns></returns>
        public Type GetTemplateNodeType()
        {
            var thisType = GetType();

            Type templateNodetype;

            // Once the map is built, any settings type without a template node gets null from
            // here, even if that node type is in an assembly loaded later.
            if (_templateNodeTypeMap != null)
            {
                return _templateNodeTypeMap.TryGetValue(thisType, out templateNodetype) ? templateNodetype : null;
            }

            var result = AppDomain.CurrentDomain.GetAssemblies().AsParallel()
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch
                    {
                        // A GetTypes failure such as ReflectionTypeLoadException would otherwise
                        // abort the whole scan.
                        return new Type[0]; // Ignore assemblies which can't reflection.
                    }
                })
                .Where(t => !t.IsAbstract && typeof(ITemplateNode).IsAssignableFrom(t))
                .Select(nodeType => new
                {
                    nodeType,
                    // ReSharper disable once PossibleNullReferenceException, LoopCanBeConvertedToQuery
                    settingsType = nodeType.GetGenericArguments(typeof(ITemplateNode<>))[0]
                })
                .Where(tt => tt.settingsType != null && !tt.settingsType.IsGenericParameter)
                .GroupBy(tt => tt.settingsType)
                .ToDictionary(g => g.Key, g => g.Select(tt => tt.nodeType).First(n => !g.Any(o => n.IsSubclassOf(o.nodeType))));

            _templateNodeTypeMap = result;

            return result.TryGetValue(thisType, out templateNodetype) ? templateNodetype : null;
        }

        /// <summary>
        /// Returns the current settings' related <see cref="ITemplateNode{TNodeSettings}" />s <see cref="IContentNode{TTemplateNode}" />s.
        /// If the current settings has no related <see cref="ITemplateNode{TNodeSettings}" />s type, this method will returns null instead.
        /// </summary>
        /// <returns></returns>
        public Type[] GetContentNodeTypes()
        {
            var thisType = GetTemplateNodeType();
            if (thisType == null)
                return null;

            Type[] contentNodeTypes;
            // Keyed by template node type, not by settings type. Its lifetime follows the same
            // rules as the template node map.
            if (_contentNodeTypeMap != null)
            {
                return _contentNodeTypeMap.TryGetValue(thisType, out contentNodeTypes) ? contentNodeTypes : null;
            }

            var result = AppDomain.CurrentDomain.GetAssemblies().AsParallel()
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch
                    {
                        return new Type[0]; // Ignore assemblies which can't reflection.
                    }
                })
                .Where(t => !t.IsAbstract && typeof(IContentNode).IsAssignableFrom(t))
                .Select(contentNodeType => new
                {
                    contentNodeType,
                    // ReSharper disable once PossibleNullReferenceException, LoopCanBeConvertedToQuery
                    templateNodeType = contentNodeType.GetGenericArguments(typeof(IContentNode<>))[0]
                })
                .Where(ct => ct.templateNodeType != null && !ct.templateNodeType.IsGenericParameter)
                .GroupBy(ct => ct.templateNodeType)
                .ToDictionary(ctg => ctg.Key, ctg => ctg.Select(ct => ct.contentNodeType).ToArray());

            _contentNodeTypeMap = result;

            return result.TryGetValue(thisType, out contentNodeTypes) ? contentNodeTypes : null;
        }

        /// <summary>
        /// Returns the current settings' related <see cref="ITemplateNode{TNodeSettings}" />s <see cref="CycleItemNode{TTemplateNode,TCycleNodeResponse,TCycleContentNode,TCycleItemContentNode}" />s
        /// which encapsulates the asked <see cref="IContentNode{TTemplateNode}" />.
        /// If the current settings has no related <see cref="ITemplateNode{TNodeSettings}" />s type, this method will returns null instead.
        /// To know if the asked <see cref="IContentNode{TTemplateNode}" /> is actually a <see cref="CycleItemNode{TTemplateNode,TCycleNodeResponse,TCycleContentNode,TCycleItemContentNode}" />,
        /// you should use the <see cref="GetContentStepNodeType" /> method.
        /// </summary>
        /// <returns></returns>
        public Type GetContentNodeType()
        {
            // Throws if there is no mapped template node or no matching content node type.
            return GetContentNodeTypes().First(type => !type.IsClosedTypeOf(typeof(CycleItemNode<,,,>)));
        }

        /// <summary>
        /// If the current settings's related <see cref="ITemplateNode{TNodeSettings}" />s <see cref="CycleItemNode{TTemplateNode,TCycleNodeResponse,TCycleContentNode,TCycleItemContentNode}" />s
        /// exists and encapsulates an <see cref="IContentNode{TTemplateNode}" />, this method will return the encapsulating type.
        /// If the asked <see cref="IContentNode{TTemplateNode}" /> is not encapsulated, this method returns null.
        /// Actually the asked <see cref="IContentNode{TTemplateNode}" /> will be in the <see cref="GetContentNodeType" /> return value.
        /// If the current settings has no related <see cref="ITemplateNode{TNodeSettings}" />s type, this method will returns null instead.
        /// </summary>
        /// <returns></returns>
        public Type GetContentStepNodeType()
        {
            return (GetContentNodeTypes() ?? new Type[0]).FirstOrDefault(type => type.IsClosedTypeOf(typeof(CycleItemNode<,,,>)));
        }
        /// <summary>
        /// Only left out when checking for the same output. TemplateId and TemplateParentId place a
        /// node in the tree but do not change what it produces.
        /// </summary>
        private static readonly PropertyInfo[] ExcludedProperties = { typeof(TemplateNodeSettings).GetProperty("TemplateId"), typeof(TemplateContainedNodeSettings).GetProperty("TemplateParentId") };
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> _propertiesForEqualsAndGetHashCode = new ConcurrentDictionary<Type, PropertyInfo[]>();

        private PropertyInfo[] GetPropertiesForEqualsAndGetHashCode(Type type, PropertyInfo[] excludedProperties)
        {
            // Walks the type and its base types and keeps the properties declared on
            // TemplateNodeSettings descendants. The result is cached per runtime type. Exclusions
            // are applied after the cache lookup, so both comparison modes share one cache entry.
            var propertiesToUse = _propertiesForEqualsAndGetHashCode.GetOrAdd(
                    type,
                    (key) => key.Y(t => t.BaseType.E())
                        .SelectMany(t => t.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance))
                        .Where(p => p.DeclaringType != null && typeof(TemplateNodeSettings).IsAssignableFrom(p.DeclaringType) && p.CanRead && p.CanWrite).ToArray());

            if (excludedProperties == null || excludedProperties.Length == 0) return propertiesToUse;
            return propertiesToUse.Except(excludedProperties).ToArray();
        }

        /// <summary>
        /// <para>Override this method if you need special treatment in class inheriting from <see cref="TemplateNodeSettings"/>.</para>
        /// <para>If you do, do override the <see cref="GetHashCode"/> method.</para>
        /// <para>Also always call this base method in your implementation; do not override <see cref="Equals(object)"/> method itself.</para>
        /// </summary>
        /// <param name="otherSettings"></param>
        /// <param name="checkForSameSettingsInstead">If true, it means that we want to know whether or not the output would be the same</param>
        /// <param name="getThisAllSettings"></param>
        /// <param name="getOtherAllSettings"></param>
        protected virtual bool InnerEquals(TemplateNodeSettings otherSettings, bool checkForSameSettingsInstead, Func<TemplateNodeSettings[]> getThisAllSettings, Func<TemplateNodeSettings[]> getOtherAllSettings)
        {
            if (otherSettings == null)
                throw new ArgumentNullException("otherSettings");

            var type = GetType();
            // Checked before the reference shortcut so that an override calling base first can
            // rely on the types matching.
            if (type != otherSettings.GetType())
                return false;

            if (ReferenceEquals(this, otherSettings))
                return true;

            var propertiesToUse = GetPropertiesForEqualsAndGetHashCode(type, checkForSameSettingsInstead ? ExcludedProperties : null);

            foreach (var p in propertiesToUse)
            {
                var thisValue = p.GetValue(this);
                var otherValue = p.GetValue(otherSettings);

                var thisDictionary = thisValue as IDictionary;
                var otherDictionary = otherValue as IDictionary;
                // Dictionaries that differ do not fail here. They fall through to the sequence
                // check and then to Equals.
                if (thisDictionary != null && otherDictionary != null && DictionaryStructuralComparer.Default.Equals(thisDictionary, otherDictionary))
                    // ReSharper disable once RedundantJumpStatement
                    continue;

                var thisEnumerable = thisValue as IEnumerable;
                var otherEnumerable = otherValue as IEnumerable;
                // Strings are left out so they are compared by value below rather than char by
                // char. Sequences compare in order, so the same filter ids in another order are
                // unequal.
                if (!(thisEnumerable is string) && !(otherEnumerable is string) && thisEnumerable != null && otherEnumerable != null && thisEnumerable.OfType<object>().SequenceEqual(otherEnumerable.OfType<object>()))
                    // ReSharper disable once RedundantJumpStatement
                    continue;

                if (!Equals(thisValue, otherValue))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// <para>Call this method instead of <see cref="Equals(object)"/> method if you need special treatment in class inheriting from <see cref="TemplateNodeSettings"/>.</para>
        /// <para>If you do, do override the <see cref="GetHashCode"/> method.</para>
        /// </summary>
        /// <param name="other"></param>
        /// <param name="checkForSameSettingsInstead">If true, it means that we want to know whether or not the output would be the same</param>
        protected bool InnerEquals(TemplateNodeSettings other, bool checkForSameSettingsInstead)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Each tree is fetched at most once per comparison, and only if an override asks for
            // it.
            TemplateNodeSettings[] thisAllSettings = null, otherAllSettings = null;
            return InnerEquals(other, checkForSameSettingsInstead, () => thisAllSettings ?? (thisAllSettings = ((ITemplateNodeSettingsInternals)this).GetAllSettingses()), () => otherAllSettings ?? (otherAllSettings = ((ITemplateNodeSettingsInternals)other).GetAllSettingses()));
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact runtime type match is required, so a base and a derived settings object are
            // never equal.
            return obj.GetType() == GetType() && InnerEquals((TemplateNodeSettings)obj, false);
        }

        /// <summary>
        /// Returns true if the specified settings would produces the same data output.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool IsSameSettings(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            return obj.GetType() == GetType() && InnerEquals((TemplateNodeSettings)obj, true);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                // Uses all properties, with none excluded. Objects equal under IsSameSettings may
                // therefore hash differently, so this hash only matches Equals.
                var propertiesToUse = GetPropertiesForEqualsAndGetHashCode(GetType(), null);

                var hash = 7;
                var objComparer = EqualityComparer<object>.Default;
                foreach (var p in propertiesToUse)
                {
                    var value = p.GetValue(this);
                    var dictionary = value as IDictionary;
                    if (dictionary != null)
                    {
                        hash += 31 * DictionaryStructuralComparer.Default.GetHashCode(dictionary);
                    }
                    else
                    {
                        var enumerable = value as IEnumerable;
                        if (enumerable != null)
                            hash = enumerable.Cast<object>().Take(8).Aggregate(hash, (current, elem) => current + 17 * objComparer.GetHashCode(elem));
                        else
                            hash += 37 * objComparer.GetHashCode(value);
                    }
                }
                return hash;
            }
        }

        void ITemplateNodeSettingsInternals.SetRootNode(TemplateNode rootNode)
        {
            _rootNode = rootNode;
        }

        TemplateNodeSettings[] ITemplateNodeSettingsInternals.GetAllSettingses()
        {
            // Throws NullReferenceException until SetRootNode has been called.
            return _rootNode.GetSettingses();
        }
    }
}
