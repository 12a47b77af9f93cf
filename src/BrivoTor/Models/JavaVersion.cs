/*
 * Holds a six-part Java version, parsing both legacy 1.x strings and modern ones with a "+build"
 * suffix, ordering versions field by field and printing them back in a short form.
 */
namespace BrivoTor.Models;

public readonly record struct JavaVersion(int Major, int Minor, int Security, int Patch, int Build, int BuildRevision = 0) : IComparable<JavaVersion>
{
    public static bool TryParse(string? value, out JavaVersion version)
    {
        version = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Quotes are stripped and underscores become dots, so "1.8.0_292" yields the fields 1, 8,
        // 0, 292; only the first "+" splits the numbers from the build.
        string text = value.Trim().Trim('"').Replace('_', '.');
        string[] pieces = text.Split('+', 2);
        string[] main = pieces[0].Split('.', 45, StringSplitOptions.RemoveEmptyEntries);
        if (main.Length == 0 || !int.TryParse(main[0], out int major))
        {
            return false;
        }

        int[] values = new int[4];
        // Only the second to fifth dotted fields are read, and a non-numeric field becomes 0
        // rather than failing the parse.
        for (int index = 1; index < Math.Min(main.Length, 5); index++)
        {
            _ = int.TryParse(main[index], out values[index - 1]);
        }

        int build = 0;
        int revision = 0;
        if (pieces.Length == 2)
        {
            string[] buildPieces = pieces[1].Split(['.', '-']);
            _ = int.TryParse(buildPieces[0], out build);
            if (buildPieces.Length > 1)
            {
                _ = int.TryParse(buildPieces[1], out revision);
            }
        }

        // Legacy numbering shifts left: fields 1, 8, 0, 292 become major 8, minor 0, security 292
        // and patch 0, giving 8.0.292.
        if (major == 1 && values[0] > 0)
        {
            major = values[0];
            values[0] = values[1];
            values[1] = values[2];
            values[2] = 0;
        }

        version = new JavaVersion(major, values[0], values[1], values[2], build, revision);
        return true;
    }

    /// <summary>
    /// Compares major, minor, security, patch, build and revision in that order, so 21.0.4+7 sorts
    /// above 21.0.4 with build 0.
    /// </summary>
    public int CompareTo(JavaVersion other)
    {
        int[] left = [Major, Minor, Security, Patch, Build, BuildRevision];
        int[] right = [other.Major, other.Minor, other.Security, other.Patch, other.Build, other.BuildRevision];
        for (int i = 0; i < left.Length; i++)
        {
            int comparison = left[i].CompareTo(right[i]);
            if (comparison != 0)
            {
                return comparison;
            }
        }

        return 0;
    }

    /// <summary>
    /// Patch appears only when positive, and the build part only when Build is positive, so 21.0.4
    /// with build 7 prints as "21.0.4+7".
    /// </summary>
    public override string ToString()
    {
        string value = $"{Major}.{Minor}.{Security}";
        if (Patch > 0)
        {
            value += $".{Patch}";
        }

        return Build <= 0 ? value : BuildRevision <= 0 ? $"{value}+{Build}" : $"{value}+{Build}.{BuildRevision}";
    }
}
