/// <summary>
/// Provides information about this assembly, as recorded at build time.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.7.115.8147")]
internal static class ThisAssembly
{
    /// <summary>
    /// The informational version of the assembly.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.0.104+d2d63cd98b";

    /// <summary>
    /// The version.
    /// </summary>
    internal const string AssemblyVersion = "2.0.104.0";

    /// <summary>
    /// The file version.
    /// </summary>
    internal const string AssemblyFileVersion = "2.0.104.53974";

    /// <summary>
    /// The build configuration.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The git commit ID.
    /// </summary>
    internal const string GitCommitId = "d2d63cd98bca9d4e3e41b801a7b1fb6dc46b5723";

    /// <summary>
    /// The date of the commit.
    /// </summary>
    internal static global::System.DateTime GitCommitDate => global::System.DateTime.Parse("2026-05-18 22:24:18 +00:00", global::System.Globalization.CultureInfo.InvariantCulture, global::System.Globalization.DateTimeStyles.AdjustToUniversal | global::System.Globalization.DateTimeStyles.AssumeUniversal);

    /// <summary>
    /// The date of the commit.
    /// </summary>
    internal static global::System.DateTime GitCommitAuthorDate => global::System.DateTime.Parse("2026-05-18 22:24:18 +00:00", global::System.Globalization.CultureInfo.InvariantCulture, global::System.Globalization.DateTimeStyles.AdjustToUniversal | global::System.Globalization.DateTimeStyles.AssumeUniversal);

    /// <summary>
    /// The default namespace for the project.
    /// </summary>
    internal const string RootNamespace = "AdapterTool";

    /// <summary>
    /// A value indicating whether this is a prerelease build.
    /// </summary>
    internal const global::System.Boolean IsPrerelease = false;

    /// <summary>
    /// A value indicating whether this is a public release build.
    /// </summary>
    internal const global::System.Boolean IsPublicRelease = true;

    /// <summary>
    /// The assembly name at the time of the build.
    /// </summary>
    internal const string AssemblyName = "AdapterTool";

    /// <summary>
    /// The assembly title at the time of the build.
    /// </summary>
    internal const string AssemblyTitle = "AdapterTool";
}
