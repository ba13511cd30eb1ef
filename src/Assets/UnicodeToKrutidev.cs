using System.Text;

// Converts Unicode Devanagari text to the Kruti Dev 010 encoding (a legacy Hindi font whose glyphs sit on the
// Latin/Windows-1252 code points), so that the Kruti Dev font shows it in UI texts and PDFs.
public static class UnicodeToKrutidev
{
    const string Matras = "ािीुूृॄेैोौॉॅंँः";

    // Unicode -> Kruti Dev, replaced in this order: punctuation first (its Kruti codes are ASCII that later
    // entries produce), then conjuncts before the letters they are made of, then letters, then signs.
    static readonly string[,] map =
    {
        { "‘", "^" }, { "’", "*" }, { "“", "Þ" }, { "”", "ß" }, { "(", "¼" }, { ")", "½" }, { "{", "¿" }, { "}", "À" },
        { "=", "¾" }, { "।", "A" }, { "?", "\\" }, { "-", "&" }, { "॰", "Œ" }, { ",", "]" }, { ".", "-" },

        { "०", "å" }, { "१", "ƒ" }, { "२", "„" }, { "३", "…" }, { "४", "†" }, { "५", "‡" }, { "६", "ˆ" }, { "७", "‰" }, { "८", "Š" }, { "९", "‹" },

        { "ख़", "[+k" },
        { "त्त्", "Ù" }, { "त्त", "Ùk" }, { "क्त", "Dr" }, { "दृ", "–" }, { "कृ", "—" },
        { "ह्न", "à" }, { "ह्य", "á" }, { "हृ", "â" }, { "ह्म", "ã" }, { "ह्र", "ºz" }, { "ह्", "º" }, { "द्द", "í" },
        { "क्ष्", "{" }, { "क्ष", "{k" }, { "त्र्", "«" }, { "त्र", "=" }, { "ज्ञ", "K" },
        { "छ्य", "Nî" }, { "ट्य", "Vî" }, { "ठ्य", "Bî" }, { "ड्य", "Mî" }, { "ढ्य", "<î" }, { "द्य", "|" }, { "द्व", "}" },
        { "श्र", "J" }, { "ट्र", "Vª" }, { "ड्र", "Mª" }, { "ढ्र", "<ªª" }, { "छ्र", "Nª" }, { "क्र", "Ø" }, { "फ्र", "Ý" },
        { "द्र", "æ" }, { "प्र", "ç" }, { "ग्र", "xz" }, { "्र", "z" }, { "रु", "#" }, { "रू", ":" },

        { "ऑ", "v‚" }, { "ओ", "vks" }, { "औ", "vkS" }, { "आ", "vk" }, { "अ", "v" }, { "ई", "bZ" }, { "इ", "b" },
        { "उ", "m" }, { "ऊ", "Å" }, { "ऐ", ",s" }, { "ए", "," }, { "ऋ", "_" },

        { "क्", "D" }, { "क", "d" }, { "ख्", "[" }, { "ख", "[k" }, { "ग्", "X" }, { "ग", "x" }, { "घ्", "?" }, { "घ", "?k" }, { "ङ", "³" },
        { "च्", "P" }, { "च", "p" }, { "छ", "N" }, { "ज्", "T" }, { "ज", "t" }, { "झ्", "÷" }, { "झ", ">" }, { "ञ", "¥" },
        { "ट्ट", "ê" }, { "ट्ठ", "ë" }, { "ट", "V" }, { "ठ", "B" }, { "ड्ड", "ì" }, { "ड्ढ", "ï" }, { "ड", "M" }, { "ढ", "<" },
        { "ण्", "." }, { "ण", ".k" }, { "त्", "R" }, { "त", "r" }, { "थ्", "F" }, { "थ", "Fk" }, { "द्ध", ")" }, { "द", "n" },
        { "ध्", "/" }, { "ध", "/k" }, { "न्", "U" }, { "न", "u" }, { "प्", "I" }, { "प", "i" }, { "फ्", "¶" }, { "फ", "Q" },
        { "ब्", "C" }, { "ब", "c" }, { "भ्", "H" }, { "भ", "Hk" }, { "म्", "E" }, { "म", "e" }, { "य्", "¸" }, { "य", ";" },
        { "र", "j" }, { "ल्", "Y" }, { "ल", "y" }, { "ळ", "G" }, { "व्", "O" }, { "व", "o" }, { "श्", "'" }, { "श", "'k" },
        { "ष्", "\"" }, { "ष", "\"k" }, { "स्", "L" }, { "स", "l" }, { "ह", "g" },

        { "ॉ", "‚" }, { "ो", "ks" }, { "ौ", "kS" }, { "ा", "k" }, { "ी", "h" }, { "ु", "q" }, { "ू", "w" }, { "ृ", "`" },
        { "े", "s" }, { "ै", "S" }, { "ं", "a" }, { "ँ", "¡" }, { "ः", "%" }, { "ॅ", "W" }, { "ऽ", "·" }, { "्", "~" }, { "़", "+" }
    };

    public static string UnicodeToKrutiDev(string unicodeText)
    {
        if (string.IsNullOrEmpty(unicodeText)) return unicodeText;
        // क़ ज़ ड़ ... become letter + nukta (़), which Kruti Dev writes as "+" after the letter.
        StringBuilder text = new StringBuilder(unicodeText.Normalize(NormalizationForm.FormD));

        // ि is typed before its syllable: "f" goes in front of the consonant and any half consonants joined to it.
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] != 'ि') continue;

            int start = i > 0 ? i - 1 : 0;
            if (start > 0 && text[start] == '़') start--;
            while (start >= 2 && text[start - 1] == '्')
            {
                int previous = text[start - 2] == '़' ? start - 3 : start - 2;
                if (previous < 0 || !IsConsonant(text[previous])) break;
                start = previous;
            }

            text.Remove(i, 1);
            text.Insert(start, 'f');
        }

        // The reph (र् before a consonant) is typed after its syllable and its vowel signs as "Z".
        for (int i = 0; i + 2 < text.Length; i++)
        {
            if (text[i] != 'र' || text[i + 1] != '्' || !IsConsonant(text[i + 2]) || (i > 0 && text[i - 1] == '्')) continue;

            int end = i + 3;
            while (end < text.Length)
            {
                if (text[end] == '़') end++;
                else if (end + 1 < text.Length && text[end] == '्' && IsConsonant(text[end + 1])) end += 2;
                else break;
            }
            while (end < text.Length && Matras.IndexOf(text[end]) >= 0) end++;

            text.Remove(i, 2);
            text.Insert(end - 2, 'Z');
            i = end - 2;
        }

        // A half letter with a nukta: the halant belongs to the letter, the "+" follows it.
        text.Replace("़्", "़्");

        string result = text.ToString();
        for (int i = 0; i < map.GetLength(0); i++)
        {
            result = result.Replace(map[i, 0], map[i, 1]);
        }
        return result;
    }

    static bool IsConsonant(char c)
    {
        return c >= 'क' && c <= 'ह';
    }
}
