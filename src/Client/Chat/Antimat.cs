using System;
using System.Collections.Generic;
using System.Text;

namespace Client.Chat
{
    /// <summary>
    /// Profanity filter: every banned word found in a text is replaced by the mask. The banned
    /// words are the shared Words set; while it is empty, texts pass unchanged.
    /// </summary>
    public class Antimat
    {
        public static readonly HashSet<string> Words = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private readonly string _mask;

        public Antimat(string mask)
        {
            _mask = mask;
        }

        /// <summary>
        /// With wholeWordsOnly a banned word is masked only where it stands as a word of its own;
        /// otherwise also inside longer words, as in a name written without spaces.
        /// </summary>
        public string RemoveMat(string text, bool wholeWordsOnly = true)
        {
            if (string.IsNullOrEmpty(text) || Words.Count == 0)
                return text;
            var result = new StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                var length = MatchAt(text, i, wholeWordsOnly);
                if (length > 0)
                {
                    result.Append(_mask);
                    i += length;
                }
                else
                {
                    result.Append(text[i]);
                    i++;
                }
            }
            return result.ToString();
        }

        private static int MatchAt(string text, int start, bool wholeWordsOnly)
        {
            if (wholeWordsOnly && start > 0 && char.IsLetterOrDigit(text[start - 1]))
                return 0;
            foreach (var word in Words)
            {
                var end = start + word.Length;
                if (end > text.Length || string.Compare(text, start, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;
                if (wholeWordsOnly && end < text.Length && char.IsLetterOrDigit(text[end]))
                    continue;
                return word.Length;
            }
            return 0;
        }
    }
}
