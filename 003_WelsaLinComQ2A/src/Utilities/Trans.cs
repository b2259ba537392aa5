using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace WelsaLin.Com.Q2A.Utilities
{
    /// <summary>
    /// Writes Afaan Oromo typed in Qubee (its Latin alphabet) in Ethiopic script, one word at a time.
    /// </summary>
    public class Trans
    {
        #region Letters

        // Each Qubee consonant and the first-order letter of its series in Unicode's Ethiopic block;
        // the seven orders of a series follow it in code-point order. Digraphs are read before single
        // letters. The glottal ' (hudhaa) takes the glottal series, which also carries a vowel that
        // follows no consonant. The implosive dh takes DDA, a letter the block adds beyond Ge'ez and
        // Amharic; c, x, q and ph are the ejectives CHA, THA, QA and PHA, ch is CA.
        static readonly Dictionary<string, char> Consonants = new Dictionary<string, char>
        {
            { "ch", 'ቸ' },   // U+1278 CA
            { "dh", 'ዸ' },   // U+12F8 DDA
            { "ny", 'ኘ' },   // U+1298 NYA
            { "ph", 'ጰ' },   // U+1330 PHA
            { "sh", 'ሸ' },   // U+1238 SHA
            { "'", 'አ' },    // U+12A0 GLOTTAL A
            { "b", 'በ' },    // U+1260 BA
            { "c", 'ጨ' },    // U+1328 CHA
            { "d", 'ደ' },    // U+12F0 DA
            { "f", 'ፈ' },    // U+1348 FA
            { "g", 'ገ' },    // U+1308 GA
            { "h", 'ሀ' },    // U+1200 HA
            { "j", 'ጀ' },    // U+1300 JA
            { "k", 'ከ' },    // U+12A8 KA
            { "l", 'ለ' },    // U+1208 LA
            { "m", 'መ' },    // U+1218 MA
            { "n", 'ነ' },    // U+1290 NA
            { "p", 'ፐ' },    // U+1350 PA
            { "q", 'ቀ' },    // U+1240 QA
            { "r", 'ረ' },    // U+1228 RA
            { "s", 'ሰ' },    // U+1230 SA
            { "t", 'ተ' },    // U+1270 TA
            { "v", 'ቨ' },    // U+1268 VA
            { "w", 'ወ' },    // U+12C8 WA
            { "x", 'ጠ' },    // U+1320 THA
            { "y", 'የ' },    // U+12E8 YA
            { "z", 'ዘ' },    // U+12D8 ZA
        };

        // Each Qubee vowel and the order (0 = first) of its syllables. Unicode names the first order
        // "a" and the fourth "aa" (BA, BAA), so short a and long aa stay apart; Ethiopic script has
        // no long form of the other vowels, so ee, ii, oo and uu are written like e, i, o and u.
        // A geminate consonant (bb, or a digraph led by its doubled first letter, as in ddh) is
        // written once, as Ethiopic script does not mark gemination.
        static readonly Dictionary<string, int> Vowels = new Dictionary<string, int>
        {
            { "a", 0 }, { "aa", 3 },
            { "u", 1 }, { "uu", 1 },
            { "i", 2 }, { "ii", 2 },
            { "e", 4 }, { "ee", 4 },
            { "o", 6 }, { "oo", 6 },
        };

        // The order of a consonant that no vowel follows.
        const int SixthOrder = 5;

        // Latin punctuation and the Ethiopic mark written for it; other marks stay as typed.
        static readonly Dictionary<string, string> Punctuation = new Dictionary<string, string>
        {
            { ".", "።" }, { ",", "፣" }, { ";", "፤" }, { ":", "፥" }, { "?", "፧" },
        };

        #endregion

        public static Trans Instance { get; private set; } = new Trans();

        private Trans()
        {
            // MainPage's letter-by-letter mode looks up letters and . , ; : ' " _ in LiteralDictionary
            // and any other character in GraphemeDictionary; each gives what that character is
            // written as on its own.
            for (var c = ' '; c <= '~'; c++)
            {
                var key = c.ToString();
                if (char.IsUpper(c))
                    continue;
                if (char.IsLetter(c) || ".,;:'\"_".IndexOf(c) >= 0)
                    LiteralDictionary[key] = Write(key);
                else
                    GraphemeDictionary[key] = Write(key);
            }
        }

        /// <summary>
        /// Each word met so far, in lower case, and its Ethiopic form; a ¬ in a form stands for a space.
        /// </summary>
        public Dictionary<string, string> WordCache { get; } = new Dictionary<string, string>();

        /// <summary>
        /// One Latin letter (either case) or punctuation mark and its Ethiopic letter or mark.
        /// </summary>
        public Dictionary<string, string> LiteralDictionary { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Any other character (digits, space, other marks) and what is shown for it.
        /// </summary>
        public Dictionary<string, string> GraphemeDictionary { get; } = new Dictionary<string, string>();

        public void InitWordCache()
        {
            WordCache.Clear();
        }

        /// <summary>
        /// Adds the word's Ethiopic form to WordCache; with yieldProc it first lets the UI thread run.
        /// </summary>
        public async Task Literate(string word, bool yieldProc)
        {
            if (yieldProc)
                await Task.Yield();

            WordCache[word.ToLower()] = Write(word.ToLowerInvariant());
        }

        static string Write(string word)
        {
            var text = new StringBuilder();
            var i = 0;
            while (i < word.Length)
            {
                var consonant = ConsonantAt(word, i);
                if (consonant != null)
                {
                    i += consonant.Length;
                    var next = ConsonantAt(word, i);
                    if (next != null && (next == consonant || (consonant.Length == 1 && next.Length == 2 && next[0] == consonant[0])))
                    {
                        consonant = next;
                        i += next.Length;
                    }
                }

                var vowel = KeyAt(Vowels, word, i);
                if (consonant == null && vowel == null)
                {
                    var mark = word[i++].ToString();
                    text.Append(Punctuation.TryGetValue(mark, out var ethiopic) ? ethiopic : mark);
                    continue;
                }

                i += vowel?.Length ?? 0;
                text.Append((char)(Consonants[consonant ?? "'"] + (vowel == null ? SixthOrder : Vowels[vowel])));
            }
            return text.ToString();
        }

        static string ConsonantAt(string word, int i)
        {
            var consonant = KeyAt(Consonants, word, i);
            // ' is the glottal only between two letters; elsewhere it is a quotation mark.
            if (consonant == "'" && (i == 0 || i == word.Length - 1 || !char.IsLetter(word[i - 1]) || !char.IsLetter(word[i + 1])))
                return null;
            return consonant;
        }

        // The longest key (two letters, then one) of the table that the word holds at i.
        static string KeyAt<T>(Dictionary<string, T> table, string word, int i)
        {
            if (i + 1 < word.Length && table.ContainsKey(word.Substring(i, 2)))
                return word.Substring(i, 2);
            if (i < word.Length && table.ContainsKey(word.Substring(i, 1)))
                return word.Substring(i, 1);
            return null;
        }
    }
}
