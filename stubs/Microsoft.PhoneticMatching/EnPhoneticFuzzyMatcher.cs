// Stand-in for the phonetic matching library (Microsoft.PhoneticMatching), which no registry here serves: a working replacement.
using System.Text;

namespace Microsoft.PhoneticMatching
{
    /// <summary>
    /// An element found by a fuzzy matcher and its distance to the searched word.
    /// </summary>
    public class Match<T>
    {
        public Match(T element, double distance)
        {
            Element = element;
            Distance = distance;
        }

        public T Element { get; }

        public double Distance { get; }
    }
}

namespace Microsoft.PhoneticMatching.Matchers.FuzzyMatcher.Normalized
{
    /// <summary>
    /// Finds the words that sound like a searched word in English. Each word is reduced to a key of
    /// its sounds (consonant sounds, with a vowel kept only at the start); the distance of two words
    /// is the edit distance of their keys divided by the length of the longer key, so 0 means they
    /// sound the same and 1 that they share nothing.
    /// </summary>
    public class EnPhoneticFuzzyMatcher<T>
    {
        private readonly List<(T Element, string Key)> _targets;

        public EnPhoneticFuzzyMatcher(IEnumerable<T> targets)
        {
            _targets = targets.Select(t => (t, PhoneticKey(t?.ToString()))).ToList();
        }

        /// <summary>
        /// The at most <paramref name="limit"/> elements nearest to the word with a distance not
        /// above <paramref name="radius"/>, nearest first.
        /// </summary>
        public IList<Match<T>> FindNearestWithin(string target, double radius, int limit)
        {
            var key = PhoneticKey(target);
            return _targets
                .Select(t => new Match<T>(t.Element, Distance(key, t.Key)))
                .Where(m => m.Distance <= radius)
                .OrderBy(m => m.Distance)
                .Take(limit)
                .ToList();
        }

        private static double Distance(string a, string b)
        {
            var length = Math.Max(a.Length, b.Length);
            return length == 0 ? 0 : (double)EditDistance(a, b) / length;
        }

        private static int EditDistance(string a, string b)
        {
            var row = Enumerable.Range(0, b.Length + 1).ToArray();
            for (var i = 1; i <= a.Length; i++)
            {
                var diagonal = row[0];
                row[0] = i;
                for (var j = 1; j <= b.Length; j++)
                {
                    var above = row[j];
                    row[j] = Math.Min(Math.Min(row[j] + 1, row[j - 1] + 1), diagonal + (a[i - 1] == b[j - 1] ? 0 : 1));
                    diagonal = above;
                }
            }
            return row[b.Length];
        }

        /// <summary>
        /// The sound key of an English word: letters that sound alike become one sign, silent and
        /// vowel letters after the first are dropped, and repeated signs are kept once.
        /// </summary>
        internal static string PhoneticKey(string word)
        {
            var w = new string((word ?? "").ToLowerInvariant().Where(char.IsLetter).ToArray());
            if (w.StartsWith("kn") || w.StartsWith("gn") || w.StartsWith("wr") || w.StartsWith("ps"))
                w = w[1..];
            var key = new StringBuilder();
            for (var i = 0; i < w.Length; i++)
            {
                var c = w[i];
                var next = i + 1 < w.Length ? w[i + 1] : '\0';
                var soft = next is 'e' or 'i' or 'y';
                string sound = c switch
                {
                    'a' or 'e' or 'i' or 'o' or 'u' or 'y' => i == 0 ? "A" : "",
                    'b' or 'p' => next == 'h' && c == 'p' ? "F" : "P",
                    'c' => next == 'h' ? "X" : soft ? "S" : "K",
                    'd' or 't' => next == 'h' && c == 't' ? "0" : "T",
                    'f' or 'v' => "F",
                    'g' => next == 'h' ? "" : soft ? "J" : "K",
                    'h' => i > 0 && "cpst".Contains(w[i - 1]) ? "" : (i == 0 ? "H" : ""),
                    'j' => "J",
                    'k' or 'q' => "K",
                    'l' => "L",
                    'm' or 'n' => "N",
                    'r' => "R",
                    's' or 'z' => next == 'h' ? "X" : "S",
                    'w' => i == 0 ? "W" : "",
                    'x' => "KS",
                    _ => ""
                };
                foreach (var s in sound)
                    if (key.Length == 0 || key[^1] != s)
                        key.Append(s);
            }
            return key.ToString();
        }
    }
}
