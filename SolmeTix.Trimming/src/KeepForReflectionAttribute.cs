using System;

namespace SolmeTix.Trimming;

/// <summary>
/// Marks a type, or a type through one of its members or interfaces, as used through reflection,
/// so the generator registers it.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface
    | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property
    | AttributeTargets.Field | AttributeTargets.Constructor | AttributeTargets.Event)]
public sealed class KeepForReflectionAttribute : Attribute
{
}
