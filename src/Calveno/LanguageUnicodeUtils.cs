/*
 * Rewrites Khmer text into other code points. Fix checks a language code and a consonant test,
 * then FixKhmer runs seventeen regex passes in a fixed order. Each pass replaces one shape of
 * consonant, subscript, sign and vowel cluster with one or more mapped characters. Most mapped
 * values are a per-pass base plus the consonant's offset from U+1780, sometimes with a stride of
 * 35 per vowel. SplitUnicode gives each character's hex code so a pass can read the characters of
 * a match by position. Later passes read the output of earlier ones, so long clusters go first and
 * a bare U+17D2 plus consonant goes last.
 */
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
//pk - "\u1780-\u17B3" - Preeah_Kak - អក្សរកង
//A - "\u1780-\u17A2" -Amauk - អ្នកឯករាជ
//p - "\u17D2" - Preeah - ដើមព្យញ្ជនៈ
//C - "\u17B6-\u17CD|\u17D0" - Dependent vowels and signs follow the base character as combining characterssound (សំឡេង)
//D - "\u17CB-\u17D1" - Sounds (សំឡេង)

namespace Calveno
{
    [XLua.LuaCallCSharp(XLua.GenFlag.No)]
    [XLua.Hotfix(XLua.HotfixFlag.Stateless)]
    public class LanguageUnicodeUtils
    {
        /// <summary>   
        /// 字符串转换为Unicode字符串   
        /// </summary>   
        public static string StringToUnicode(string source)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(source);
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i += 2)
            {
                stringBuilder.AppendFormat("u{0:X2}{1:X2}", bytes[i + 1], bytes[i]);
            }
            return stringBuilder.ToString();
        }

        /// <summary>   
        /// /切割Unicode  
        /// </summary>   
        private static string[] SplitUnicode(string source)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(source);
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i += 2)
            {
                stringBuilder.AppendFormat("u{0:X2}{1:X2}", bytes[i + 1], bytes[i]);
            }
            return stringBuilder.ToString().Split(new char[] { 'u' });
        }

        /// <summary>
        /// Gate used by Fix: at least one character from U+1780 to U+17A2 must be present before
        /// FixKhmer runs.
        /// </summary>
        private static Regex KHMER = new Regex(@"[\u1780-\u17A2]");
        private static Regex KHMER_U_1789_u17D2 = new Regex(@"\u1789\u17D2\u179A\u17B6");
        /// <summary>
        /// Each field from here on is read by exactly one FixKhmer pass; the letters in the names
        /// follow the header legend, with A for a consonant U+1780–U+17B3 and p for U+17D2.
        /// </summary>
        private static Regex KHMER_U_A_p_179A_17B6 = new Regex(@"[\u1780-\u17B3]\u17D2\u179A\u17B6");
        private static Regex KHMER_U_A_p_179C_17B6 = new Regex(@"[\u1780-\u17B3]\u17D2\u179C\u17B6");
        private static Regex KHMER_U_A_p_179A_C_1 = new Regex(@"[\u1780-\u17B3]\u17D2\u179A[\u17B7-\u17BD]");
        private static Regex KHMER_U_A_p_179C_C_1 = new Regex(@"[\u1780-\u17B3]\u17D2\u179C[\u17B7-\u17BD]");
        private static Regex KHMER_U_A_p_179A_17BE = new Regex(@"[\u1780-\u17B3]\u17D2\u179A[\u17BE-\u17C3]");
        private static Regex KHMER_U_A_p_179A_17C4 = new Regex(@"[\u1780-\u17B3]\u17D2\u179A[\u17C4-\u17C5]");
        private static Regex KHMER_U_A_p_A_17BE = new Regex(@"[\u1780-\u17B3]\u17D2[\u1780-\u17B3][\u17BE-\u17C0]");
        private static Regex KHMER_U_A_p_A_C = new Regex(@"[\u1780-\u17B3]\u17D2[\u1780-\u17B3][\u17C1-\u17C5]");
        private static Regex KHMER_U_A_C_U17D2_A = new Regex(@"[\u1780-\u17B3][\u17B7-\u17BC]\u17D2[\u1780-\u17B3]");
        private static Regex KHMER_U_A_p_A = new Regex(@"[\u1780-\u17B3]\u17D2[\u1780-\u17B3]");
        private static Regex KHMER_U_A_D_17C1 = new Regex(@"[\u1780-\u17B3][\u17C9-\u17D0][\u17BE-\u17C5]");
        private static Regex KHMER_U_A_17CA_17B7 = new Regex(@"[\u1780-\u17B3]\u17CA[\u17B7-\u17BE]");
        private static Regex KHMER_U_A_17B6 = new Regex(@"[\u1780-\u17B3]\u17B6");
        private static Regex KHMER_U_A_C = new Regex(@"[\u1780-\u17B3][\u17C1-\u17C5]");
        private static Regex KHMER_U_A_17BE = new Regex(@"[\u1780-\u17B3][\u17BE-\u17C0]");
        /// <summary>
        /// U+1004–U+1026 is exactly 0x1004 plus the offsets of consonants U+1780–U+17A2, which is
        /// the range of subscript characters earlier passes emit, so this pass also rewrites vowels
        /// left after those.
        /// </summary>
        private static Regex KHMER_U_C_17BB = new Regex(@"[\u1004-\u1026|\u1789|\u17A1][\u17BB-\u17BD]");
        private static Regex KHMER_17D2_A = new Regex(@"\u17D2[\u1780-\u17B3]");

        public static string FixKhmer(string value)
        {
            int i = 0;
            string value2 = "";
            string[] temp;
            // Each pass collects matches on the current text and then replaces every occurrence of
            // each match's text. A repeated cluster is rewritten by its first match, and its later
            // duplicates find nothing left to replace.
            MatchCollection matchCollection = KHMER_U_A_p_179A_17B6.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    // The whole four-character cluster becomes one character. For example, U+1781
                    // gives 0x11CF + 1 = U+11D0, and consonants U+1780–U+17B3 span U+11CF–U+1202.
                    value2 += ((char)(0x11CF + (o1 - 0x1780))).ToString();
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_p_179C_17B6.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    // The consonant takes the 0x1230 table, which is also used for a consonant
                    // plus U+17B6 later, and U+104C is appended.
                    value2 += ((char)(0x1230 + (o1 - 0x1780))).ToString();
                    value2 += "\u104C";
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_p_179A_C_1.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    int o2 = int.Parse(temp[4], NumberStyles.HexNumber);
                    // temp[4] is the vowel, which is kept unchanged after the consonant's
                    // character from the 0x1200 table.
                    value2 += ((char)(0x1200 + (o1 - 0x1780))).ToString();
                    value2 += ((char)o2).ToString();
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_p_179C_C_1.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    int o2 = int.Parse(temp[4], NumberStyles.HexNumber);
                    // The consonant and vowel keep their codes; U+17D2 and U+179C are dropped, and
                    // U+1020 follows the vowel.
                    value2 += ((char)o1).ToString();
                    value2 += ((char)o2).ToString();
                    value2 += "\u1020";
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_p_179A_17BE.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    int o2 = int.Parse(temp[4], NumberStyles.HexNumber);
                    // Vowels U+17BE–U+17C0 stay after the 0x1120-based character. Vowels
                    // U+17C1–U+17C3 fold in at 35 per step, e.g. U+1781 with U+17C2 gives 0x1120 +
                    // 35 + 1 = U+1144.
                    if (o2 >= 0x17be && o2 <= 0x17c0)
                    {
                        value2 += ((char)(0x1120 + (o1 - 0x1780))).ToString();
                        value2 += ((char)o2).ToString();
                    }
                    else
                    {
                        value2 += ((char)(0x1120 + ((o2 - 0x17c1) * 35) + (o1 - 0x1780))).ToString();
                    }
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_p_179A_17C4.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    int o2 = int.Parse(temp[4], NumberStyles.HexNumber);
                    // 0x1189 equals 0x1120 + 3 × 35, so U+17C4 and U+17C5 continue the previous
                    // pass's stride table; for example, U+1780 with U+17C5 gives U+11AC.
                    value2 += ((char)(0x1189 + ((o2 - 0x17c4) * 35) + (o1 - 0x1780))).ToString();
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_p_A_17BE.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o3 = int.Parse(temp[4], NumberStyles.HexNumber);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    int o4 = int.Parse(temp[3], NumberStyles.HexNumber);
                    // U+1789 takes the prefix U+1028, plus U+1027 when its subscript is also
                    // U+1789. Any other consonant maps to 0x1055 plus offset and its subscript to
                    // 0x1004 plus offset, so U+1780 U+17D2 U+1781 U+17BE becomes U+1055 U+1005
                    // U+17BE.
                    if (o1 == 0x1789)
                    {
                        value2 += "\u1028";
                        if (o4 == 0x1789)
                        {
                            value2 += "\u1027";
                        }
                        else
                        {
                            value2 += ((char)(0x1004 + (o4 - 0x1780))).ToString();
                        }
                    }
                    else
                    {
                        value2 += ((char)(0x1055 + (o1 - 0x1780))).ToString();
                        value2 += ((char)(0x1004 + (o4 - 0x1780))).ToString();
                    }
                    value2 += ((char)o3).ToString();
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_p_A_C.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o3 = int.Parse(temp[4], NumberStyles.HexNumber);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    int o4 = int.Parse(temp[3], NumberStyles.HexNumber);
                    // Here the vowel folds in: for U+1789 it selects U+1028–U+102C, one per vowel
                    // from U+17C1, and other consonants use the 0x1055 table with a stride of 35.
                    if (o1 == 0x1789)
                    {
                        value2 += ((char)(0x1028 + (o3 - 0x17c1))).ToString();
                        if (o4 == 0x1789) { value2 += "\u1027"; }
                        else { value2 += ((char)(0x1004 + (o4 - 0x1780))).ToString(); }
                    }
                    else
                    {
                        value2 += ((char)(0x1055 + ((o3 - 0x17c1) * 35) + (o1 - 0x1780))).ToString();
                        value2 += ((char)(0x1004 + (o4 - 0x1780))).ToString();
                    }

                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_C_U17D2_A.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o3 = int.Parse(temp[4], NumberStyles.HexNumber);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    int o2 = int.Parse(temp[2], NumberStyles.HexNumber);
                    // The match is consonant, vowel, U+17D2, consonant; the output moves the
                    // mapped subscript before the vowel, so U+1780 U+17B7 U+17D2 U+1781 becomes
                    // U+1780 U+1005 U+17B7.
                    if (o1 == 0x1789)
                    {
                        value2 += "\u1028";
                        if (o3 == 0x1789) { value2 += "\u1027"; }
                        else { value2 += ((char)(0x1004 + (o3 - 0x1780))).ToString(); }
                    }
                    else
                    {
                        value2 += ((char)o1).ToString();
                        value2 += ((char)(0x1004 + (o3 - 0x1780))).ToString();
                    }
                    value2 += ((char)o2).ToString();
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_p_A.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    int o4 = int.Parse(temp[3], NumberStyles.HexNumber);
                    // The U+1789 test comes first, so U+1789 takes U+1300 even before a U+179A
                    // subscript. For other consonants, a U+179A subscript folds into the 0x1200
                    // table, and any other subscript maps to 0x1004 plus offset.
                    if (o1 == 0x1789)
                    {
                        value2 += "\u1300";
                        if (o4 == 0x1789)
                        {
                            value2 += "\u1027";
                        }
                        else
                        {
                            value2 += ((char)(0x1004 + (o4 - 0x1780))).ToString();
                        }
                    }
                    else if (o4 == 0x179A)
                    {
                        value2 += ((char)(0x1200 + (o1 - 0x1780))).ToString();
                    }
                    else
                    {
                        value2 += ((char)o1).ToString();
                        value2 += ((char)(0x1004 + (o4 - 0x1780))).ToString();
                    }
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_D_17C1.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    // The match order is consonant (o1), sign (o3), vowel (o2). Vowels from U+17C1
                    // fold into the 0x1055 stride table with the sign after, while U+17BE–U+17C0
                    // stay last.
                    int o2 = int.Parse(temp[3], NumberStyles.HexNumber);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    int o3 = int.Parse(temp[2], NumberStyles.HexNumber);
                    if (o2 >= 0x17c1)
                    {
                        value2 += ((char)(0x1055 + ((o2 - 0x17c1) * 35) + (o1 - 0x1780))).ToString();
                        value2 += ((char)o3).ToString();
                    }
                    else
                    {
                        value2 += ((char)(0x1055 + (o1 - 0x1780))).ToString();
                        // U+179F U+17CA U+17BE swaps the sign for U+17BB, giving U+1074 U+17BB
                        // U+17BE.
                        if (o2 == 0x17be && o3 == 0x17ca && o1 == 0x179f)
                        {
                            value2 += "\u17bb";
                        }
                        else
                        {
                            // In this branch the vowel is U+17BE–U+17C0, so both range tests are
                            // false and the sign is dropped only when it is U+17C9.
                            if (o3 != 0x17c9 || (o2 >= 0x17bb && o2 <= 0x17bd) || (o2 >= 0x17c1 && o2 <= 0x17c5))
                            {
                                value2 += ((char)o3).ToString();
                            }
                        }
                        value2 += ((char)o2).ToString();
                    }

                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_17CA_17B7.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o3 = int.Parse(temp[3], NumberStyles.HexNumber);
                    // Vowels U+17BB–U+17BD leave the match untouched; the rest drop U+17CA and put
                    // U+17BB after the vowel.
                    if (o3 < 0x17bb || o3 > 0x17bd)
                    {
                        int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                        value2 += ((char)o1).ToString();
                        value2 += ((char)o3).ToString();
                        value2 += "\u17bb";
                        value = value.Replace(matchCollection[i].Value, value2);
                    }
                }
            }
            matchCollection = KHMER_U_A_17B6.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    value2 += ((char)(0x1230 + (o1 - 0x1780))).ToString();
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_17BE.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    int o3 = int.Parse(temp[2], NumberStyles.HexNumber);
                    // The consonant takes the 0x1055 table with no stride, and the U+17BE–U+17C0
                    // vowel stays after it.
                    value2 += ((char)(0x1055 + (o1 - 0x1780))).ToString();
                    value2 += ((char)o3).ToString();
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_A_C.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o3 = int.Parse(temp[2], NumberStyles.HexNumber);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    // For example, U+1780 U+17C1 gives U+1055, and U+1781 U+17C3 gives 0x1055 + 70
                    // + 1 = U+109C.
                    value2 += ((char)(0x1055 + ((o3 - 0x17c1) * 35) + (o1 - 0x1780))).ToString();
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_U_C_17BB.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    int o1 = int.Parse(temp[1], NumberStyles.HexNumber);
                    value2 += ((char)o1).ToString();
                    int o3 = int.Parse(temp[2], NumberStyles.HexNumber);
                    // U+17BB, U+17BC and U+17BD become U+102B, U+102C and U+102D after the
                    // unchanged first character.
                    value2 += ((char)(0x102B + (o3 - 0x17bb))).ToString();
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            matchCollection = KHMER_17D2_A.Matches(value);
            if (matchCollection.Count > 0)
            {
                for (i = 0; i < matchCollection.Count; i++)
                {
                    value2 = "";
                    temp = SplitUnicode(matchCollection[i].Value);
                    // Last pass: each leftover U+17D2 is dropped, and the following consonant maps
                    // to 0x1004 plus offset, the same subscript table used above.
                    int o3 = int.Parse(temp[2], NumberStyles.HexNumber);
                    value2 += ((char)(0x1004 + (o3 - 0x1780))).ToString();
                    value = value.Replace(matchCollection[i].Value, value2);
                }
            }
            return value;
        }

        /// <summary>
        /// A brief of null or "kh" enables the Khmer path, and any other code returns value
        /// unchanged. The gate checks only U+1780–U+17A2, and a null value throws from
        /// Regex.IsMatch on this path.
        /// </summary>
        public static string Fix(string value, string brief = null)
        {
            if (brief == null || brief == "kh")
            {
                if (KHMER.IsMatch(value))
                {
                    value = FixKhmer(value);
                }
            }

            return value;
        }
    }
}
