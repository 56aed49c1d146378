/*
 * Holds a version string and its integer parts, which the constructor parses once. Comparison,
 * equality and hashing use only those parts, so "10.2" and "10.2.0" compare equal and hash alike,
 * while ToString gives back the text as passed.
 */
using System;
using System.Linq;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// A dotted version ("10.2.1.1883"), compared part by part as numbers; missing parts count as 0.
    /// </summary>
    public class VersionInfo : IComparable<VersionInfo>, IComparable
    {
        private readonly int[] _parts;

        /// <param name="version">the dotted version</param>
        /// <param name="condensed">the version is written without dots between its last parts ("10.2.11883")</param>
        public VersionInfo(string version, bool condensed = false)
        {
            Text = version ?? "";
            // Dots and commas both separate parts, and empty pieces are dropped. Each piece keeps
            // only its leading digits, and a piece with none, or one too large for an int, becomes
            // 0, so "10.2b..x" gives 10, 2, 0.
            _parts = Text.Split(new[] { '.', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => { int n; return int.TryParse(new string(p.TakeWhile(char.IsDigit).ToArray()), out n) ? n : 0; })
                .ToArray();
            IsCondensed = condensed;
        }

        public string Text { get; private set; }
        public bool IsCondensed { get; private set; }

        /// <summary>The version with its trailing zero parts left out ("10.2.0.0" is "10.2").</summary>
        public string CondensedVersion()
        {
            int length = _parts.Length;
            // Keeps at least one part, so "0.0" condenses to "0" rather than to nothing.
            while (length > 1 && _parts[length - 1] == 0)
            {
                length--;
            }
            return string.Join(".", _parts.Take(length));
        }

        public int CompareTo(VersionInfo other)
        {
            if (other == null)
            {
                return 1;
            }
            for (int i = 0; i < Math.Max(_parts.Length, other._parts.Length); i++)
            {
                // A missing part counts as 0: comparing "10.2" with "10.2.1" meets 0 against 1 at
                // the third part, so "10.2" is lower.
                int mine = i < _parts.Length ? _parts[i] : 0, theirs = i < other._parts.Length ? other._parts[i] : 0;
                if (mine != theirs)
                {
                    return mine.CompareTo(theirs);
                }
            }
            return 0;
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as VersionInfo);
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj as VersionInfo) == 0;
        }

        /// <summary>
        /// Hashes the zero-trimmed form so that versions Equals treats as equal also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return CondensedVersion().GetHashCode();
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
