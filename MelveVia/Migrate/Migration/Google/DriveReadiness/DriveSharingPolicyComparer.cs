/*
 * Checks whether destination sharing policies are at least as restrictive as each source policy,
 * and returns one mismatch per source record and dimension where the source is more permissive.
 * Each source record is measured against the destination records with the same license condition.
 * If no destination record has that condition, it is measured against the whole destination set.
 * The sharing-mode check compares ranks against the lowest destination rank. The two boolean
 * checks count a flag as allowed only when every relevant destination record allows it. Empty
 * inputs short-circuit to an outcome code.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Google.DriveReadiness;

/// <summary>
/// Compares source file sharing policies against a destination floor using set intersection
/// by license condition and least-permissive per dimension.
/// </summary>
public static class DriveSharingPolicyComparer
{
    /// <summary>
    /// Ranks modes from most restrictive (0) to most permissive (2); lookups ignore case, and
    /// unlisted modes have no rank.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, int> SharingModeOrdinal =
        new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["DISALLOWED"] = 0,
            ["ALLOWLISTED_DOMAINS"] = 1,
            ["ALLOWED"] = 2,
        };

    /// <summary>
    /// Rank given to an unrecognised source mode, so it is treated as fully permissive and flags
    /// against any floor below ALLOWED.
    /// </summary>
    private static readonly int MaxOrdinal = SharingModeOrdinal.Values.Max();

    /// <summary>
    /// Compares all three dimensions, since neither side is marked coarse.
    /// </summary>
    public static DriveSharingComparisonResult Compare(
        IReadOnlyList<DriveSharingPolicyRecord> source,
        IReadOnlyList<DriveSharingPolicyRecord> destination)
        => Compare(source, destination, sourceCoarse: false, destCoarse: false);

    /// <param name="sourceCoarse">
    /// Set when the source policy surface is coarse.
    /// Suppresses allowPublishingFiles and allowNonGoogleInvites comparisons.
    /// </param>
    /// <param name="destCoarse">
    /// Set when the destination policy surface is coarse.
    /// Suppresses allowPublishingFiles and allowNonGoogleInvites comparisons.
    /// </param>
    public static DriveSharingComparisonResult Compare(
        IReadOnlyList<DriveSharingPolicyRecord> source,
        IReadOnlyList<DriveSharingPolicyRecord> destination,
        bool sourceCoarse,
        bool destCoarse)
    {
        ThrowIf.Argument.IsNull(source, nameof(source));
        ThrowIf.Argument.IsNull(destination, nameof(destination));

        // Either side being coarse turns off both boolean checks; the sharing-mode check runs
        // regardless.
        bool compareOpenPublicPosture = !sourceCoarse && !destCoarse;

        bool sourceEmpty = source.Count == 0;
        bool destEmpty = destination.Count == 0;

        // Compared is returned only when both sides have at least one record.
        if (sourceEmpty && destEmpty)
            return new DriveSharingComparisonResult(PolicyComparisonOutcome.NoData, Array.Empty<DriveSharingMismatch>());
        if (sourceEmpty)
            return new DriveSharingComparisonResult(PolicyComparisonOutcome.NoSourceData, Array.Empty<DriveSharingMismatch>());
        if (destEmpty)
            return new DriveSharingComparisonResult(PolicyComparisonOutcome.NoDestinationData, Array.Empty<DriveSharingMismatch>());

        // Keys use default string equality, so license conditions must match exactly, case
        // included.
        var destByCondition = destination
            .GroupBy(r => r.LicenseCondition)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Licence-independent aggregates from the full destination set — used when a source record's
        // licence condition has no exact match. Evaluating against the full destination set is
        // conservative: matched conditions are already checked against their own subset.
        var destAggregateMin = MinOrDefault(destination);
        // A destination set mixing true and false counts as not allowing the flag.
        var destAggregateAllowPublishing = destination.All(r => r.AllowPublishingFiles);
        var destAggregateAllowNonGoogle = destination.All(r => r.AllowNonGoogleInvites);

        var mismatches = new List<DriveSharingMismatch>();

        foreach (var srcRecord in source)
        {
            List<DriveSharingPolicyRecord>? destMatches = destByCondition.TryGetValue(srcRecord.LicenseCondition, out var dm) ? dm : null;
            // The floor is the lowest rank among the chosen destination records: ALLOWED (2) and
            // ALLOWLISTED_DOMAINS (1) give 1. It is null when none of them has a recognised mode.
            int? destOrdinal = destMatches != null ? MinOrDefault(destMatches) : destAggregateMin;

            bool destAllowPublishing = destMatches != null
                ? destMatches.All(r => r.AllowPublishingFiles)
                : destAggregateAllowPublishing;
            bool destAllowNonGoogle = destMatches != null
                ? destMatches.All(r => r.AllowNonGoogleInvites)
                : destAggregateAllowNonGoogle;

            int? srcOrdinal = OrdinalOrNull(srcRecord.ExternalSharingMode);

            if (destOrdinal is { } destOrd)
            {
                // A source of ALLOWED (2) against a floor of 1 is reported with floor name
                // ALLOWLISTED_DOMAINS; equal ranks pass.
                int srcOrd = srcOrdinal ?? MaxOrdinal;
                if (srcOrd > destOrd)
                    mismatches.Add(new DriveSharingMismatch(
                        srcRecord.OrgUnit, srcRecord.LicenseCondition,
                        Dimension: "externalSharingMode",
                        SourceValue: srcRecord.ExternalSharingMode ?? "(unknown)",
                        DestinationFloorValue: NameFor(destOrd)));
            }
            else
            {
                // With no known floor, a recognised source mode passes and only an unrecognised
                // source mode is reported.
                if (srcOrdinal is null)
                    mismatches.Add(new DriveSharingMismatch(
                        srcRecord.OrgUnit, srcRecord.LicenseCondition,
                        Dimension: "externalSharingMode",
                        SourceValue: srcRecord.ExternalSharingMode ?? "(unknown)",
                        DestinationFloorValue: "(unknown)"));
            }

            if (compareOpenPublicPosture)
            {
                // Only a true source against a false destination is reported; a source that
                // disallows never mismatches.
                if (srcRecord.AllowPublishingFiles && !destAllowPublishing)
                    mismatches.Add(new DriveSharingMismatch(
                        srcRecord.OrgUnit, srcRecord.LicenseCondition,
                        Dimension: "allowPublishingFiles",
                        SourceValue: "true",
                        DestinationFloorValue: "false"));

                if (srcRecord.AllowNonGoogleInvites && !destAllowNonGoogle)
                    mismatches.Add(new DriveSharingMismatch(
                        srcRecord.OrgUnit, srcRecord.LicenseCondition,
                        Dimension: "allowNonGoogleInvites",
                        SourceValue: "true",
                        DestinationFloorValue: "false"));
            }
        }

        return new DriveSharingComparisonResult(PolicyComparisonOutcome.Compared, mismatches);
    }

    /// <summary>
    /// Skips records whose mode is null or unrecognised, and returns null when none remain.
    /// </summary>
    private static int? MinOrDefault(IReadOnlyList<DriveSharingPolicyRecord> records)
    {
        var ordinals = records
            .Select(r => OrdinalOrNull(r.ExternalSharingMode))
            .Where(o => o is not null)
            .Select(o => o!.Value)
            .ToList();
        return ordinals.Count > 0 ? ordinals.Min() : null;
    }

    private static int? OrdinalOrNull(string? sharingMode)
        => sharingMode is not null && SharingModeOrdinal.TryGetValue(sharingMode, out int ord) ? ord : null;

    /// <summary>
    /// A KeyValuePair default has a null Key, so a rank with no entry falls back to DISALLOWED.
    /// </summary>
    private static string NameFor(int ord)
        => SharingModeOrdinal.FirstOrDefault(kv => kv.Value == ord).Key ?? "DISALLOWED";
}
