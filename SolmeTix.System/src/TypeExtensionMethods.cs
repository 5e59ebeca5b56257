using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace System
{
    /// <summary>
    /// Provides a set of static (Shared in Visual Basic) methods for the <see cref="Type"/> class.
    /// </summary>
    public static class TypeExtensionMethods
    {
        #region Constants

        private static readonly Type[] _emptyTypes = new Type[0];

        #endregion

        #region extension methods

        /// <summary>
        /// Determines whether type is implementation or the same as specified base type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="baseType">The base type.</param>
        /// <returns><c>true</c> if is implementation or the same otherwise, <c>false</c>.</returns>
        public static bool Is(this Type type, Type baseType)
        {
            // Null on either side is treated as "not related" rather than an error.
            if(type == null || baseType == null)
                return false;
            // Starts recursion with no generic parameter to skip.
            return Is(type, baseType, null);
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Determines whether type is implementation or the same as specified base type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="baseType">The base type.</param>
        /// <param name="currentParamType">Type of the current param.</param>
        /// <returns>
        /// 	<c>true</c> if is implementation or the same otherwise, <c>false</c>.
        /// </returns>
        private static bool Is(this Type type, Type baseType, Type currentParamType)
        {
            if (type == null || baseType == null)
                return false;

            // Handle exact match
            if (type == baseType)
                return true;

            TypeInfo typeInfo = type.GetTypeInfo();
            TypeInfo baseTypeInfo = baseType.GetTypeInfo();

            // A generic parameter as the target matches when type satisfies every constraint of
            // that parameter.
            if (baseType.IsGenericParameter)
            {
                // if baseType is open-generic parameter check if realType
                // meets all constraints for that parameter

                // The class and new() constraints are flags, not constraint types, so a concrete
                // type is checked against them here.
                GenericParameterAttributes flags = baseTypeInfo.GenericParameterAttributes;
                if (!type.IsGenericParameter
                    && ((flags.HasFlag(GenericParameterAttributes.ReferenceTypeConstraint) && typeInfo.IsValueType)
                        || (flags.HasFlag(GenericParameterAttributes.DefaultConstructorConstraint) && !typeInfo.IsValueType
                            && (typeInfo.IsAbstract || SolmeTix.Trimming.ReflectionTypes.Get(type).GetConstructor(_emptyTypes) == null))))
                    return false;

                return Is(type, baseTypeInfo.GetGenericParameterConstraints(), currentParamType);
            }

            // check if not open-generic type. e.g. typeof(someType)
            if (!baseTypeInfo.ContainsGenericParameters)
            {
                // check if real type is inherited from baseType
                return baseTypeInfo.IsAssignableFrom(typeInfo);
            }

            if (baseTypeInfo.IsInterface)
            {
                // Open interface definition: any implemented closed form counts as a match.
                if (baseTypeInfo.IsGenericTypeDefinition)
                {
                    // if baseType:=ISomeType<>

                    // check directly implemented interfaces in open-generic form e.g. typeof(ISomeType<>)
                    Type[] interfaceGenericTypes = SolmeTix.Trimming.ReflectionTypes.Get(type).GetGenericArguments(baseType);
                    return interfaceGenericTypes.Length != 0;
                }

                // if baseType:=ISomeType<string>

                // check in implemented interfaces in closed-generic form inherited interfaces inclusive
                Type rawBaseType = baseType.GetGenericTypeDefinition();
                // Closed generic interface: find the implemented form with the same definition,
                // then compare its arguments one by one.
                Type[] ifaceGenArgTypes = SolmeTix.Trimming.ReflectionTypes.Get(type).GetGenericArguments(rawBaseType);

                if (ifaceGenArgTypes.Length == 0)
                    return false;

                // Indexing assumes both argument lists have the same length, which holds because
                // they come from the same generic definition.
                Type[] baseTypeGenArgTypes = baseTypeInfo.GenericTypeArguments;

                for (var i = 0; i < ifaceGenArgTypes.Length; i++)
                {
                    // An argument equal to the parameter currently being checked is skipped, which
                    // stops endless recursion on self-referencing constraints.
                    if (baseTypeGenArgTypes[i] == currentParamType)
                        continue;

                    // Each argument is checked recursively, so nested generic arguments and
                    // parameter constraints are honoured.
                    if (!Is(ifaceGenArgTypes[i], baseTypeGenArgTypes[i], baseTypeGenArgTypes[i]))
                        return false;
                }

                return true;
            }

            // A non-interface generic target cannot be a base of an interface.
            if (typeInfo.IsInterface)
            {
                // if type is interface it's not possible to inherit from it.
                return false;
            }

            Type realRawBaseType = baseType.GetGenericTypeDefinition();

            // Walks the class chain from type itself upward until object, comparing generic
            // definitions at each level.
            TypeInfo currentType = typeInfo;

            // traverse inheritance hierarchy inclusive
            while (currentType.AsType() != typeof(object))
            {
                // check if is not generic type or generic type definition isn't the same
                if (!currentType.IsGenericType || (currentType.GetGenericTypeDefinition() != realRawBaseType))
                {
                    // BaseType is null only for object and interfaces, both excluded earlier, so
                    // the walk stays within classes.
                    currentType = currentType.BaseType.GetTypeInfo();
                    continue;
                }

                // if type:=BaseType<> or type:=BaseType<string> 
                // check generic parameters for open-generic constraint or a type.
                if (baseTypeInfo.IsGenericTypeDefinition)
                    return true;

                // Only the first matching ancestor is checked; a mismatch in its arguments returns
                // false without looking higher.
                Type[] realTypeInheritedGenArgTypes = currentType.GenericTypeArguments;
                Type[] baseTypeGenArgTypes = baseTypeInfo.GenericTypeArguments;

                for (var i = 0; i < realTypeInheritedGenArgTypes.Length; i++)
                {
                    if (baseTypeGenArgTypes[i] == currentParamType)
                        continue;

                    if (!Is(realTypeInheritedGenArgTypes[i], baseTypeGenArgTypes[i], baseTypeGenArgTypes[i]))
                        return false;
                }

                return true;
            }
            // type doesn't implement or derived from baseType
            return false;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Determines whether the <paramref name="type"/> meets the constraints of specified type parameter <paramref name="baseTypes"/>.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="baseTypes">The base type.</param>
        /// <param name="currentParamType">Type of the current param.</param>
        /// <returns>
        /// 	<c>true</c> if type meets the constraints of specified type parameter, otherwise, <c>false</c>.
        /// </returns>
        /// <example><code>
        /// Is(DateTime, Nullable`1) -> true
        /// Is(Nullable`1, class) - > false
        /// Is(Nullable`1, struct) -> true
        /// Is(int, IComparable) -> true
        /// Is(int, IComparable, IFormattable, IConvertible, IComparable`1, IEquatable`1) -> true
        /// Is(Nullable`1, class, IList, new()) -> false
        /// Is(SqlBoolean, INullable) -> true
        /// Is(DateTime, IComparable`1[DateTime]) -> true
        /// </code></example>
        private static bool Is(this Type type, Type[] baseTypes, Type currentParamType)
        {
            // Matches a type against all constraints of one generic parameter.
            TypeInfo typeInfo = type.GetTypeInfo();

            if (type.IsGenericParameter)
            {
                // if type is an open-generic parameter match it's constraints

                var constraints = typeInfo.GetGenericParameterConstraints();

                // When both sides are generic parameters, constraints must match exactly in count,
                // order and identity; satisfying them is not enough.
                if (constraints.Length != baseTypes.Length)
                    return false;

                for (var i = 0; i < baseTypes.Length; i++)
                {
                    if (constraints[i] != baseTypes[i])
                        return false;
                }

                return true;
            }

            // A concrete type must satisfy every constraint; an empty constraint list matches any
            // type.
            foreach (Type bt in baseTypes)
            {
                if (!Is(type, bt, currentParamType))
                    return false;
            }

            return true;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Gets the generic argument of the specified generic type implemented or inherited by the current type.
        /// </summary>
        /// <param name="type">The current type.</param>
        /// <param name="genericBase">Open-generic type definition</param>
        /// <returns>The first generic argument of the found type with specified <paramref name="genericBase"/> type, or <c>null</c>.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <example>
        /// <para>typeof(decimal).GetGenericArgument(typeof(IComparable&lt;&gt;)) // returns decimal</para>
        /// </example>
        public static Type GetGenericArgument([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.Interfaces)] this Type type, Type genericBase)
        {
            // Returns only the first argument, so for multi-argument definitions the rest are
            // dropped.
            Type[] genericInterfaces = type.GetGenericArguments(genericBase);

            if (genericInterfaces.Length < 1)
                return null;

            return genericInterfaces[0];
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Gets the generic arguments of the specified generic type implemented or inherited by the current type.
        /// </summary>
        /// <param name="type">The current type.</param>
        /// <param name="genericBase">Open-generic type definition</param>
        /// <returns>The generic arguments of the found type with specified <paramref name="genericBase"/> type, or an empty array.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <example>
        /// <para><code>typeof(DateTime).GetGenericArguments(typeof(IComparable&lt;&gt;)) // returns [DateTime]</code></para>
        /// <para><code>typeof(string[]).GetGenericArguments(typeof(IList&lt;&gt;)) // returns [string]</code></para>
        /// <para><code>typeof(StringDictionary).GetGenericArguments(typeof(IDictionary&lt;,&gt;)) // returns []</code></para>
        /// </example>
        public static Type[] GetGenericArguments([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.Interfaces)] this Type type, Type genericBase)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (genericBase == null)
                throw new ArgumentNullException(nameof(genericBase));

            TypeInfo typeInfo = type.GetTypeInfo();

            if (!genericBase.GetTypeInfo().IsGenericTypeDefinition)
            {
                throw new ArgumentException("Type is not generic definition type", nameof(genericBase));
            }

            // Candidates are checked in order: the type itself, its interfaces, then its base
            // classes, so the first match in that order wins.
            var interfaces = new List<Type> { type };
            interfaces.AddRange(typeInfo.ImplementedInterfaces);

            // adding BaseTypes
            while (typeInfo.BaseType != null)
            {
                typeInfo = typeInfo.BaseType.GetTypeInfo();
                interfaces.Add(typeInfo.AsType());
            }

            foreach (Type it in interfaces)
            {
                TypeInfo itInfo = it.GetTypeInfo();
                // check if type is generic type
                if (!itInfo.IsGenericType)
                    continue;

                // When type is the open definition itself, its GenericTypeArguments are returned,
                // which is empty for a definition.
                if (it == genericBase)
                    return itInfo.GenericTypeArguments;
                
                // Only definitions are compared, so any closed form matches; if a type implements
                // several closed forms, the first listed is used.
                if (it.GetGenericTypeDefinition() == genericBase)
                    return it.GenericTypeArguments;
            }
            // The shared empty array avoids an allocation per miss; callers must not write into
            // it.
            return _emptyTypes;
        }
        #endregion
    }
}
