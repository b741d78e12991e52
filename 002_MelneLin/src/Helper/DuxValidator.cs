/*
 * Checks a comma-separated profile file and collects readable error messages instead of throwing.
 * Lines are re-split so each Installation header starts its own entry, then one pass walks them.
 * The first Installation header sets reference A0, depth, interval and unit values that every
 * later header must match. A Survey header uses those values to work out how many data lines
 * follow, and then consumes them. Structural faults and unparsable key numbers end validation
 * early, while other problems are recorded and the pass continues.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelneLin.Helper;

/// <summary>
/// Validates a profile file against the import rules.
/// Returns a list of human-readable error messages; an empty list means the file passes every rule.
/// </summary>
public static class DuxValidator
{
    /// <summary>
    /// Returns early in these cases: a missing file, a header with the wrong field count, an
    /// unparsable A0, depth or interval, a zero interval, or a Survey before any header. Otherwise
    /// every entry is visited. Line numbers in messages count the re-split, non-blank entries.
    /// </summary>
    public static IReadOnlyList<string> Validate(string filePath)
    {
        var errors = new List<string>();

        if (!File.Exists(filePath))
        {
            errors.Add($"File not found: {filePath}");
            return errors;
        }

        // Read the file and split each line right before every Installation header.
        var lines = File.ReadAllLines(filePath)
            .SelectMany(line => Regex.Split(line, @"(?=Installation\b)"))
            .Select(l => l.Trim())
            .Where(l => l.Length > 0)
            .ToArray();

        // Store values from the first header for cross-validation.
        double? referenceA0 = null;
        double? referenceTopDepth = null;
        double? referenceBottomDepth = null;
        double? referenceInterval = null;
        string? referenceDepthUnit = null;
        string? referenceDisplayUnit = null;

        // Each branch advances i itself, because a Survey branch consumes its data lines and
        // leaves i on the first line it did not take.
        int i = 0;
        while (i < lines.Length)
        {
            string line = lines[i];

            // A header needs exactly 16 fields. Indices 4–7 hold A0, Top Depth, Bottom Depth and
            // Interval, 8–13 are optional numbers, and 14–15 are the depth and display units.
            if (line.StartsWith("Installation", StringComparison.OrdinalIgnoreCase))
            {
                string[] fields = line.Split(',').Select(f => f.Trim()).ToArray();
                if (fields.Length != 16)
                {
                    errors.Add($"Line {i + 1}: Installation header has {fields.Length} fields; expected 16.");
                    return errors;
                }

                // A parse failure stops validation, since the reference values need these numbers.
                // A parsed A0 outside 0–356 is only recorded.
                if (!TryParseDoubleFlexible(fields[4], "A0 Direction", i + 1, errors, out double a0)) return errors;
                if (a0 < 0 || a0 > 356)
                    errors.Add($"Line {i + 1}: A0 Direction ({a0}) must be between 0 and 356.");

                if (!TryParseDoubleFlexible(fields[5], "Top Depth", i + 1, errors, out double topDepth)) return errors;
                if (!TryParseDoubleFlexible(fields[6], "Bottom Depth", i + 1, errors, out double bottomDepth)) return errors;
                if (!TryParseDoubleFlexible(fields[7], "Interval", i + 1, errors, out double interval)) return errors;
                // Interval must be nonzero: the data line count below divides by it.
                if (interval == 0)
                {
                    errors.Add($"Line {i + 1}: Interval must not be zero.");
                    return errors;
                }

                // Blank fields are allowed here. A non-empty field that fails to parse adds an
                // error but does not stop the header checks.
                for (int k = 8; k <= 13; k++)
                {
                    string t = fields[k];
                    if (!string.IsNullOrEmpty(t))
                        TryParseDoubleFlexible(t, $"field #{k + 1}", i + 1, errors, out _);
                }

                // Lowercasing makes unit matching case-insensitive, so "Metres" and "METRES" both
                // become "metres".
                string depthUnit = fields[14].ToLowerInvariant();
                string[] validDepth = { "meters", "m", "metres", "mètres", "متر", "مترات", "feet", "ft", "pieds", "قدم", "أقدام" };
                if (!Array.Exists(validDepth, x => x == depthUnit))
                    errors.Add($"Line {i + 1}: Depth unit “{fields[14]}” must be one of Meters/M/Metres/Mètres/متر/مترات or Feet/ft/Pieds/قدم/أقدام.");

                string displayUnit = fields[15].ToLowerInvariant();
                string[] validDisplay = { "mm", "millimetres", "millimètres", "مم", "in", "inch", "inches", "بوصة", "بوصات" };
                if (!Array.Exists(validDisplay, x => x == displayUnit))
                    errors.Add($"Line {i + 1}: Display unit “{fields[15]}” must be one of mm/Millimetres/Millimètres/مم or in/Inch/Inches/بوصة/بوصات.");

                // An unlisted unit belongs to neither family, so the pairing checks below add no
                // second error for it.
                bool isMetres = depthUnit is "meters" or "m" or "metres" or "mètres" or "متر" or "مترات";
                bool isFT = depthUnit is "feet" or "ft" or "pieds" or "قدم" or "أقدام";
                bool isMM = displayUnit is "mm" or "millimetres" or "millimètres" or "مم";
                bool isIN = displayUnit is "in" or "inch" or "inches" or "بوصة" or "بوصات";

                // Depth and display must come from the same system. For example, Feet with mm
                // fails the second check.
                if (isMetres && !isMM)
                    errors.Add($"Line {i + 1}: When depth is Meters/Metres/متر, display must be mm/Millimetres/مم.");
                if (isFT && !isIN)
                    errors.Add($"Line {i + 1}: When depth is Feet/Pieds/قدم, display must be in/Inch/بوصة.");

                // Cross-validate against first header
                if (referenceA0 == null)
                {
                    referenceA0 = a0;
                    referenceTopDepth = topDepth;
                    referenceBottomDepth = bottomDepth;
                    referenceInterval = interval;
                    referenceDepthUnit = depthUnit;
                    referenceDisplayUnit = displayUnit;
                }
                else
                {
                    // Numbers must match the first header within 1e-6. Units are already
                    // lowercased, so these comparisons act as exact ones. Mismatches are recorded,
                    // not fatal.
                    if (Math.Abs(referenceA0.Value - a0) > 1e-6)
                        errors.Add($"Line {i + 1}: A0 Dir {a0} differs from first header {referenceA0.Value}.");
                    if (Math.Abs(referenceTopDepth.Value - topDepth) > 1e-6)
                        errors.Add($"Line {i + 1}: Top Depth {topDepth} differs from first header {referenceTopDepth.Value}.");
                    if (Math.Abs(referenceBottomDepth.Value - bottomDepth) > 1e-6)
                        errors.Add($"Line {i + 1}: Bottom Depth {bottomDepth} differs from first header {referenceBottomDepth.Value}.");
                    if (Math.Abs(referenceInterval.Value - interval) > 1e-6)
                        errors.Add($"Line {i + 1}: Interval {interval} differs from first header {referenceInterval.Value}.");
                    if (!string.Equals(referenceDepthUnit, depthUnit, StringComparison.OrdinalIgnoreCase))
                        errors.Add($"Line {i + 1}: Depth unit {depthUnit} differs from first header {referenceDepthUnit}.");
                    if (!string.Equals(referenceDisplayUnit, displayUnit, StringComparison.OrdinalIgnoreCase))
                        errors.Add($"Line {i + 1}: Display unit {displayUnit} differs from first header {referenceDisplayUnit}.");
                }

                i++;
            }
            else if (line.StartsWith("Survey", StringComparison.OrdinalIgnoreCase))
            {
                if (referenceTopDepth == null || referenceBottomDepth == null)
                {
                    errors.Add("Cannot validate survey: no valid Installation header found first.");
                    return errors;
                }
                // One data line per depth from Top to Bottom Depth every Interval; for example
                // 0.5 to 30 every 0.5 gives 60 lines, and 0 to 30 every 0.5 gives 61.
                int expected = (int)Math.Round((referenceBottomDepth.Value - referenceTopDepth.Value) / referenceInterval.Value) + 1;
                string[] fields = line.Split(',').Select(f => f.Trim()).ToArray();
                if (fields.Length != 15)
                {
                    errors.Add($"Line {i + 1}: Survey header has {fields.Length} fields; expected 15.");
                    return errors;
                }

                // Every field except #5 and #13 must be non-blank. Each blank one is recorded and
                // checking continues.
                for (int k = 0; k < 15; k++)
                {
                    if (k == 4 || k == 12) continue; // optional
                    if (string.IsNullOrWhiteSpace(fields[k]))
                        errors.Add($"Line {i + 1}: Survey header field #{k + 1} is empty.");
                }

                // Field #5 (index 4) must be blank or integer
                if (!string.IsNullOrWhiteSpace(fields[4]) &&
                    !int.TryParse(fields[4], NumberStyles.None, CultureInfo.InvariantCulture, out _))
                    errors.Add($"Line {i + 1}: Field #5 must be integer or empty.");

                // This steps past the Survey header, and the loop below takes up to expected data
                // lines.
                i++;
                int dataCount = 0;
                // dataCount includes malformed lines. The loop also ends when input runs out.
                for (; dataCount < expected && i < lines.Length; dataCount++, i++)
                {
                    string dataLine = lines[i].Trim();
                    // The loop stops without consuming the next header, so i stays on it and the
                    // outer loop validates it next.
                    if (dataLine.StartsWith("Installation", StringComparison.OrdinalIgnoreCase) ||
                        dataLine.StartsWith("Survey", StringComparison.OrdinalIgnoreCase))
                        break;

                    string[] parts = dataLine.Split(',').Select(p => p.Trim()).ToArray();
                    // A line with the wrong field count is recorded and still counts toward
                    // dataCount.
                    if (parts.Length != 5 && parts.Length != 6)
                    {
                        errors.Add($"Line {i + 1}: Data line has {parts.Length} fields; expected 5 or 6.");
                        continue;
                    }
                    for (int p = 0; p < parts.Length; p++)
                        TryParseDoubleFlexible(parts[p], $"Data #{p + 1}", i + 1, errors, out _);
                }
                // A shortfall is reported at the position after the block. For example, with 61
                // expected and a header after 40 lines, the message says found 40.
                if (dataCount != expected)
                    errors.Add($"Line {i + 1}: Expected {expected} data lines after survey; found {dataCount}.");
            }
            else
            {
                // Lines that are neither headers nor taken by a survey block are skipped
                // unchecked. This includes data lines past a survey's expected count.
                i++;
            }
        }

        return errors;
    }

    /// <summary>
    /// Tries invariant, then fr-FR, then ar-AE formats and keeps the first success. If all three
    /// fail, it adds one error naming the field and returns false with value 0.
    /// </summary>
    private static bool TryParseDoubleFlexible(string token, string name, int lineNumber, List<string> errors, out double value)
    {
        // Try the invariant culture first ('.' as decimal separator).
        if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            return true;
        // fr-FR uses ',' as decimal separator.
        if (double.TryParse(token, NumberStyles.Float, new CultureInfo("fr-FR"), out value))
            return true;
        // Finally try ar-AE.
        if (double.TryParse(token, NumberStyles.Float, new CultureInfo("ar-AE"), out value))
            return true;
        errors.Add($"Line {lineNumber}: “{token}” is not a valid number for {name}.");
        return false;
    }
}
