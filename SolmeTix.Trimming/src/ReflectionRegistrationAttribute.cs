using System;

namespace SolmeTix.Trimming;

/// <summary>
/// Marks an assembly whose reflection types the generated module initializer registers.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class ReflectionRegistrationAttribute : Attribute
{
}
