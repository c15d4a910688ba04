/*
 * Turns numbers into Romanian words. The number is split into groups of three digits (billions,
 * millions, thousands and the rest). Each group is spelled by Sute, then Zeci, then Unitate, with
 * a grammatical gender passed down so 1, 2 and 12 take the right form. Adauga joins the parts with
 * single spaces. CuSubstantiv and Grup add a noun, with "de" where NeedsDe asks for it.
 */
using System;
using System.Globalization;

namespace SyroNix.CLI
{
    /// <summary>
    /// Romanian number to words (CLI TEST ROM). Counting form: 1 = "unu", 2 = "doi"; thousands are
    /// feminine ("o mie", "două mii"), millions and billions neuter ("un milion", "două milioane").
    /// "de" goes between a number and its noun when the last two digits are 00 or 20 and above.
    /// </summary>
    public static class Conversie
    {
        private enum Gen { Masculin, Feminin, Neutru }

        /// <summary>
        /// The masculine counting forms of 0 to 9. Unitate replaces 1 and 2 for the other genders.
        /// </summary>
        private static readonly string[] unitati = { "zero", "unu", "doi", "trei", "patru", "cinci", "șase", "șapte", "opt", "nouă" };
        private static readonly string[] zeci = { "", "zece", "douăzeci", "treizeci", "patruzeci", "cincizeci", "șaizeci", "șaptezeci", "optzeci", "nouăzeci" };
        /// <summary>
        /// Indexed by the number minus 10, so 13 reads index 3, "treisprezece".
        /// </summary>
        private static readonly string[] sprezece = { "zece", "unsprezece", "doisprezece", "treisprezece", "paisprezece", "cincisprezece", "șaisprezece", "șaptesprezece", "optsprezece", "nouăsprezece" };

        /// <summary>
        /// Number with its decimals. With currency the whole part is in lei and two decimals in bani
        /// ("o mie unu lei și cincizeci de bani"); otherwise the decimals follow "virgulă".
        /// </summary>
        public static string ConversieNumarDouble(double numar, bool currency)
        {
            // The sign is taken off first, so every later step works on a value of zero or more.
            string semn = numar < 0 ? "minus " : string.Empty;
            numar = Math.Abs(numar);

            if (currency)
            {
                // Rounding to whole bani before the split avoids 1.999 giving 1 leu and 100 bani.
                // For 1001.5: 100150 gives 1001 lei and 50 bani, which reads "o mie unu lei și
                // cincizeci de bani".
                long bani = (long)Math.Round(numar * 100, MidpointRounding.AwayFromZero);
                long lei = bani / 100;
                bani = bani % 100;

                string text = semn + CuSubstantiv(lei, "leu", "lei");
                if (bani > 0)
                {
                    text += " și " + CuSubstantiv(bani, "ban", "bani");
                }
                return text;
            }

            long intreg = (long)Math.Truncate(numar);
            string result = semn + Numar(intreg);

            // The invariant culture makes the separator '.'. The pattern keeps up to ten decimals
            // and drops trailing zeros, so 3.25 gives "3.25", and a whole value has no point and
            // reads without "virgulă".
            string zecimale = numar.ToString("0.##########", CultureInfo.InvariantCulture);
            int punct = zecimale.IndexOf('.');
            if (punct >= 0)
            {
                string cifre = zecimale.Substring(punct + 1);
                // Leading zeros are read one by one, then the rest as a number: 0.05 = "zero virgulă zero cinci".
                string fractie = string.Empty;
                int i = 0;
                // The loop stops before the last digit, so at least one digit always reaches
                // Numar. For 0.05 the digits "05" give "zero " and then Numar(5), which reads
                // "zero virgulă zero cinci".
                while (i < cifre.Length - 1 && cifre[i] == '0')
                {
                    fractie += "zero ";
                    i++;
                }
                result += " virgulă " + fractie + Numar(long.Parse(cifre.Substring(i)));
            }

            return result;
        }

        /// <summary>
        /// Whole number in words, counting form.
        /// </summary>
        public static string ConversieNumarIntreg(int numar)
        {
            if (numar < 0)
            {
                // The value is widened to long before negation, so int.MinValue does not overflow.
                return "minus " + Numar(-(long)numar);
            }
            return Numar(numar);
        }

        private static string Numar(long numar)
        {
            if (numar == 0)
            {
                return unitati[0];
            }

            string text = string.Empty;

            // 2005012 splits into 0 billions, 2 millions, 5 thousands and 12. That reads "două
            // milioane cinci mii doisprezece".
            long miliarde = numar / 1000000000;
            long milioane = (numar / 1000000) % 1000;
            long mii = (numar / 1000) % 1000;
            long rest = numar % 1000;

            text = Adauga(text, Grup(miliarde, "un miliard", "miliarde", Gen.Neutru));
            text = Adauga(text, Grup(milioane, "un milion", "milioane", Gen.Neutru));
            text = Adauga(text, Grup(mii, "o mie", "mii", Gen.Feminin));
            if (rest > 0)
            {
                text = Adauga(text, Sute(rest, Gen.Masculin));
            }

            return text;
        }

        private static string CuSubstantiv(long numar, string singular, string plural)
        {
            // Exactly one takes the singular with "un": "un leu", "un ban".
            if (numar == 1)
            {
                return "un " + singular;
            }
            return Numar(numar) + (NeedsDe(numar) ? " de " : " ") + plural;
        }

        private static string Grup(long numar, string unul, string plural, Gen gen)
        {
            // An empty result makes Adauga skip the group, so a zero group leaves no extra space.
            if (numar == 0)
            {
                return string.Empty;
            }
            if (numar == 1)
            {
                return unul;
            }
            // 21 thousands gives Sute(21, Feminin), "douăzeci și una". Since 21 ≥ 20, "de"
            // follows, giving "douăzeci și una de mii".
            return Sute(numar, gen) + (NeedsDe(numar) ? " de " : " ") + plural;
        }

        /// <summary>
        /// 0 to 999 in words.
        /// </summary>
        private static string Sute(long numar, Gen gen)
        {
            long sute = numar / 100;
            long rest = numar % 100;
            string text = string.Empty;

            // One and two hundred are irregular. Other hundreds are the digit plus "sute", so 300
            // reads "trei sute".
            if (sute == 1)
            {
                text = "o sută";
            }
            else if (sute == 2)
            {
                text = "două sute";
            }
            else if (sute > 2)
            {
                text = unitati[sute] + " sute";
            }

            if (rest > 0)
            {
                text = Adauga(text, Zeci(rest, gen));
            }
            return text;
        }

        /// <summary>
        /// 1 to 99 in words.
        /// </summary>
        private static string Zeci(long numar, Gen gen)
        {
            if (numar < 10)
            {
                return Unitate(numar, gen);
            }
            if (numar < 20)
            {
                // Only the feminine 12 changes: 12000 reads "douăsprezece mii", while 12 million
                // keeps "doisprezece".
                if (numar == 12 && gen == Gen.Feminin)
                {
                    return "douăsprezece";
                }
                return sprezece[numar - 10];
            }

            // The number is 20 or more here, so the empty entry at index 0 is never read.
            string text = zeci[numar / 10];
            if (numar % 10 > 0)
            {
                text += " și " + Unitate(numar % 10, gen);
            }
            return text;
        }

        private static string Unitate(long cifra, Gen gen)
        {
            // A neuter 1 stays "unu", so 21 million reads "douăzeci și unu de milioane".
            if (cifra == 1 && gen == Gen.Feminin)
            {
                return "una";
            }
            if (cifra == 2 && gen != Gen.Masculin)
            {
                return "două";
            }
            return unitati[cifra];
        }

        private static bool NeedsDe(long numar)
        {
            // The last two digits decide: 100 → 0 (de), 105 → 5 (none), 119 (none), 120 (de).
            long ultimele = numar % 100;
            return ultimele == 0 || ultimele >= 20;
        }

        private static string Adauga(string text, string parte)
        {
            if (string.IsNullOrEmpty(parte))
            {
                return text;
            }
            return string.IsNullOrEmpty(text) ? parte : text + " " + parte;
        }
    }
}
