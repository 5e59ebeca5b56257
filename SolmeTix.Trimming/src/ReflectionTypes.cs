using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace SolmeTix.Trimming;

/// <summary>
/// The types whose members are used through reflection. The generated module initializer
/// registers them, so a trimmed build keeps all their members.
/// </summary>
public static class ReflectionTypes
{
    private static readonly ConcurrentDictionary<Type, byte> _types = new ConcurrentDictionary<Type, byte>();

    public static void Register([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type type)
    {
        _types.TryAdd(type, 0);
    }

    [UnconditionalSuppressMessage("Trimming", "IL2068",
        Justification = "Types used through reflection are registered, which keeps all their members.")]
    [return: DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
    public static Type Get(Type type)
    {
        return type;
    }
}
