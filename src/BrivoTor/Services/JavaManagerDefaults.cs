namespace BrivoTor.Services;

/// <summary>
/// Names and signals JDK discovery reads from an installation folder. The vendor signals, fragments
/// and JBR tokens are matched against lower-cased text, so they are lower case.
/// </summary>
internal static class JavaManagerDefaults
{
    // Layout of a JDK home.
    public const string ReleaseFileName = "release";
    public const string BinDirectoryName = "bin";
    public const string JavaExecutableName = "java.exe";

    // Keys of the release file.
    public const string ImplementorMetadataKey = "IMPLEMENTOR";
    public const string ImplementationMetadataKey = "IMPLEMENTOR_VERSION";
    public const string ArchitectureMetadataKey = "OS_ARCH";
    public const string ImageTypeMetadataKey = "IMAGE_TYPE";
    public const string RuntimeVersionMetadataKey = "JAVA_RUNTIME_VERSION";
    public const string VersionMetadataKey = "JAVA_VERSION";
    public const string ArchitectureFallback = "unknown";

    // Vendor signals in the vendor, implementation version or folder path.
    public const string JetBrainsVendorSignal = "jetbrains";
    public const string JetBrainsRuntimeVendorFragment = "jbr";
    public const string TemurinVendorFragment = "temurin";
    public const string TemurinVendorSignal = "adoptium";
    public const string CorrettoVendorFragment = "corretto";
    public const string CorrettoVendorSignal = "amazon";
    public const string ZuluVendorFragment = "zulu";
    public const string ZuluVendorSignal = "azul";
    public const string MicrosoftVendorSignal = "microsoft";
    public const string GraalVmVendorSignal = "graalvm";
    public const string OracleDistributionFragment = "oracle";
    public const string ZuluProductNameFragment = "zulu";

    // Vendor names used when the release file has none.
    public const string ZuluVendorName = "Azul Systems, Inc.";
    public const string CorrettoVendorName = "Amazon.com Inc.";
    public const string JetBrainsVendorName = "JetBrains s.r.o.";
    public const string OracleVendorName = "Oracle Corporation";
    public const string TemurinVendorName = "Eclipse Adoptium";
    public const string MicrosoftVendorName = "Microsoft";
    public const string GraalVmCommunityVendorName = "GraalVM Community";
    public const string ReleaseFileMissingVendorSentinel = "N/A";
    public const string MissingVendorFallback = "Unknown vendor";

    // JetBrains Runtime image names (folder prefixes) and signals in the release file.
    public const string JcefToken = "jcef";
    public const string MinimalVmToken = "minimalvm";
    public const string JdkImageToken = "jdk";
    public const string JdkPrefix = "jbrsdk";
    public const string JdkMinimalVmToken = "jbrsdk_minimalvm";
    public const string JdkMinimalVmPrefix = "jbrsdk_minimal";
    public const string JdkMinimalToken = "jbrsdk-minimal";
    public const string MinimalToken = "jbr_minimal";
    public const string JreMinimalPrefix = "jbr-minimal";
    public const string JdkJcefPrefix = "jbrsdk_jcef";
    public const string JcefPrefix = "jbr_jcef";

    // JetBrains Runtime variants as shown after "JetBrains Runtime".
    public const string JbrVariantJdk = "JDK";
    public const string JbrVariantJdkJcef = "JDK (JCEF)";
    public const string JbrVariantJdkMinimalVm = "JDK (minimal VM)";
    public const string JbrVariantJreMinimalVm = "JRE (minimal VM)";
    public const string JbrVariantUnknown = "";
}
