/*
 * Parses serial-number text into three parts: the first serial's digits, the serial-or-range text
 * and an integer value. The text may be a single serial or a range, with an optional quantity
 * after a semicolon. The constructors, ToInt, both TryParse overloads and Equals(string) all match
 * one shared expression and read the same named groups, so the accepted format is defined once.
 * Equals(object), GetHashCode and the operators compare only the integer Value, while
 * Equals(string) compares digit text.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Obnofen.Pospac.Key.Core
{
    public sealed class SerialNumber
    {
        // Serial Number or Range (Bundle) with Optional Quantity
        // 7; 3, 8-10
        // 30157; 1, 30174-30180
        const string serialNumberRegex = @"^\s*(?<full>(?<serial>\d+)(?:-\d+)?)\s*(?:;\s*\d+\s*)?$";
        public const int MinValue = 4000; // There is no key with serial number less than 4000
        public const int MaxValue = 16777215; // 2^24 - 1
        string m_OriginalText;

        public SerialNumber(int value)
        {
            Value = value;
            // The invariant culture keeps the text independent of the current culture's number
            // formatting.
            Text = value.ToString(CultureInfo.InvariantCulture);
            FullText = Text;
            m_OriginalText = Text;
        }

        /// <summary>
        /// For " 30174-30180 ; 2", Text is "30174", FullText is "30174-30180" and Value is 30174.
        /// Null, empty or non-matching text such as "A7" leaves both strings empty and Value 0.
        /// </summary>
        public SerialNumber(string text)
        {
            int serialNumber = 0;
            if (!string.IsNullOrEmpty(text))
            {
                Match match = serialExpression.Match(text);
                if (match.Success)
                {
                    Text = match.Groups["serial"].Value;
                    FullText = match.Groups["full"].Value;
                    // A digit run beyond Int32 range fails to parse, leaving Value 0 while Text
                    // still holds the digits.
                    Int32.TryParse(Text, out serialNumber);
                } 
                else
                {
                    Text = string.Empty;
                    FullText = string.Empty;
                }
            } 
            else
            {
                Text = string.Empty;
                FullText = string.Empty;
            }
            Value = serialNumber;
            // Keeps the raw input, null included, rather than the trimmed match.
            m_OriginalText = text;
        }

        /// <summary>
        /// Returns 0 on every failure: null, empty, non-matching or overflowing text. A caller
        /// cannot tell these apart from the text "0".
        /// </summary>
        public static int ToInt(string serialNumberText)
        {
            int serialNumber = 0;
            if (!string.IsNullOrEmpty(serialNumberText))
            {
                Match match = serialExpression.Match(serialNumberText);
                if (match.Success)
                {
                    Int32.TryParse(match.Groups["serial"].Value, out serialNumber);
                }
            }
            return serialNumber;
        }

        /// <summary>
        /// Succeeds on any pattern match, even when the digits would overflow an int.
        /// </summary>
        public static bool TryParse(string serialNumberText, out string serialNumber)
        {
            serialNumber = string.Empty;
            if (!string.IsNullOrEmpty(serialNumberText))
            {
                Match match = serialExpression.Match(serialNumberText);
                if (match.Success)
                {
                    serialNumber = match.Groups["serial"].Value;
                    return true;
                }             
            }
            return false;
        }

        /// <summary>
        /// Unlike the string overload, this one also returns false when the digits overflow an int.
        /// </summary>
        public static bool TryParse(string serialNumberText, out int serialNumber)
        {
            serialNumber = 0;
            if (!string.IsNullOrEmpty(serialNumberText))
            {
                Match match = serialExpression.Match(serialNumberText);
                if (match.Success)
                {
                    return int.TryParse(match.Groups["serial"].Value, out serialNumber);
                }
            }
            return false;
        }

        #region Fields

        public int Value { get; private set; }

        public string Text { get; private set; }

        public string FullText { get; private set; }

        static Regex serialExpression = new Regex(serialNumberRegex, RegexOptions.CultureInvariant);

        #endregion //Fields

        #region Equality

        /// <summary>
        /// Only Value is compared, so "8-10" and "8; 3" are equal. Any object of another type falls
        /// through to object's reference equality and so returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj.GetType().Equals(this.GetType()))
            {
                SerialNumber other = obj as SerialNumber;
                if ((object)other != null)
                {
                    return other.Value == Value;
                }
            }
            return base.Equals(obj);
        }
        /// <summary>
        /// Hashes Value alone, so hashing agrees with Equals(object) and the operators.
        /// </summary>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
        public bool Equals(int serialNumber)
        {
            return Value == serialNumber;
        }
        /// <summary>
        /// Compares digit text, not the number. For example, an instance built from "007" returns
        /// false for "7" but true from Equals(7).
        /// </summary>
        public bool Equals(string serialNumberText)
        {
            if (serialNumberText != null)
            {
                Match match = serialExpression.Match(serialNumberText);
                if (match.Success)
                {
                    return match.Groups["serial"].Value == Text;
                }
            }
            return false;
        }
        /// <summary>
        /// The reference check also covers both operands being null. The object casts keep the null
        /// tests from calling this operator recursively.
        /// </summary>
        public static bool operator ==(SerialNumber a, SerialNumber b)
        {
            if (Object.ReferenceEquals(a, b))
            {
                return true;
            }
            if ((object)a == null || (object)b == null)
            {
                return false;
            }
            return a.Value == b.Value;
        }
        public static bool operator !=(SerialNumber a, SerialNumber b)
        {
            return !(a == b);
        }

        #endregion //Equality
    }
}
