// Stands in for MailKit's SaslMechanism.SaslPrep in the three-argument form the scripts call (the served MailKit has only SaslPrep(string)): RFC 4013 over string.Normalize(FormKC).
using System.Text;

namespace MailKit.Security
{
    public static class SaslMechanism
    {
        /// <summary>
        /// Maps non-ASCII spaces to a space, drops the characters mapped to nothing, normalizes to
        /// form KC; prepared is false (and normalized null) when a control character remains.
        /// </summary>
        public static void SaslPrep(string s, out string normalized, out bool prepared)
        {
            var builder = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c == '\u00AD' || c == '\u034F' || c == '\u1806' || (c >= '\u180B' && c <= '\u180D') || (c >= '\u200B' && c <= '\u200D') || c == '\u2060' || (c >= '\uFE00' && c <= '\uFE0F') || c == '\uFEFF')
                    continue;
                builder.Append(c != ' ' && char.IsWhiteSpace(c) && !char.IsControl(c) ? ' ' : c);
            }
            normalized = builder.ToString().Normalize(NormalizationForm.FormKC);
            prepared = true;
            foreach (char c in normalized)
            {
                if (char.IsControl(c) || c == '\uFFFD' || char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.PrivateUse)
                    prepared = false;
            }
            if (!prepared)
                normalized = null;
        }
    }
}
