// Stand-in for the NullGuard package, which no registry reachable here serves. NullGuard weaves
// null checks into a build; this attribute only marks a member that may be null, as the library
// marks CommandLineParser.ExecutablePath, and weaves nothing. The alias lets [AllowNull] name it
// in files that also use System.Diagnostics.CodeAnalysis, which has an attribute of that name.
global using AllowNullAttribute = NullGuard.AllowNullAttribute;

using System;

namespace NullGuard
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    internal sealed class AllowNullAttribute : Attribute
    {
    }
}
