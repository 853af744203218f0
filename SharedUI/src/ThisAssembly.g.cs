#pragma warning disable
using System;

/// <summary>
/// Provides programmatic access to the assembly version information of the
/// defining assembly.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.7.115.8147")]
static partial class ThisAssembly {
    /// <summary>
    /// The version number for all files in this project.
    /// </summary>
    /// <remarks>
    /// This is the full four-component version number.
    /// </remarks>
    internal const string AssemblyVersion = "2.0.104.0";
    /// <summary>
    /// The informational version of the assembly, including source revision details.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.0.104+d2d63cd98b";
    internal const string AssemblyName = "SharedUI";
    internal const string AssemblyFileVersion = "2.0.104.53974";
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyTitle = "SharedUI";
    internal const bool IsPublicRelease = true;
    internal const bool IsPrerelease = false;
    internal const string RootNamespace = "SharedUI";
    /// <summary>
    /// The Git commit ID from which this assembly was built.
    /// </summary>
    internal const string GitCommitId = "d2d63cd98bca9d4e3e41b801a7b1fb6dc46b5723";
    /// <summary>
    /// The date of the Git commit from which this assembly was built.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639147398580000000, DateTimeKind.Utc);
    /// <summary>
    /// The date of the Git author from which this assembly was built.
    /// </summary>
    internal static readonly System.DateTime GitCommitAuthorDate = new System.DateTime(639147398580000000, DateTimeKind.Utc);
}
