/*
 * Routes Java release lookups by distribution: OracleGraalVm goes to the GraalVM provider and
 * every other distribution goes to the other provider. Each method returns that provider's task
 * without awaiting it.
 */
using BrivoTor.Models;

namespace BrivoTor.Services;

public sealed class JavaReleaseService : IJavaReleaseService
{
    private readonly IOracleGraalVmProvider _oracleGraalVmProvider;
    private readonly IFoojayReleaseProvider _foojayReleaseProvider;

    public JavaReleaseService(
        IOracleGraalVmProvider oracleGraalVmProvider,
        IFoojayReleaseProvider foojayReleaseProvider)
    {
        _oracleGraalVmProvider = oracleGraalVmProvider;
        _foojayReleaseProvider = foojayReleaseProvider;
    }

    public Task<IReadOnlyList<int>> GetLtsMajorsAsync(
        JavaDistribution distribution,
        CancellationToken cancellationToken = default)
    {
        // The second provider also receives the distribution, because it serves every distribution
        // except OracleGraalVm.
        return distribution == JavaDistribution.OracleGraalVm
            ? _oracleGraalVmProvider.GetAvailableMajorsAsync(cancellationToken)
            : _foojayReleaseProvider.GetAvailableMajorsAsync(distribution, cancellationToken);
    }

    public Task<JavaRelease?> GetLatestAsync(
        JavaDistribution distribution,
        int major,
        string variant,
        CancellationToken cancellationToken = default)
    {
        // The variant reaches only the second provider; for OracleGraalVm it is ignored.
        return distribution == JavaDistribution.OracleGraalVm
            ? _oracleGraalVmProvider.GetLatestAsync(major, cancellationToken)
            : _foojayReleaseProvider.GetLatestAsync(distribution, major, variant, cancellationToken);
    }
}
