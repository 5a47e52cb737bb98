/*
 * Parses license part-number text into a base number, a dash number and a network suffix, or
 * builds a part number from a customer kind. CustomerType maps a parsed base number back to a
 * customer kind. Each pattern's leading lookbehind accepts zero whitespace, so it anchors nothing,
 * and each expression finds its pattern anywhere in the text. Unrecognised customer kinds and base
 * numbers fall back to Direct in both directions, so PRC and Unknown round-trip to Direct.
 */
using System.Text.RegularExpressions;

namespace Obnofen.Pospac.Key.Core
{
    public sealed class PartNumber
    {
        /// <summary>
        /// Built once and shared by all instances. The patterns are const and so are compile-time
        /// values, which is why they can be declared further down.
        /// </summary>
        static Regex partNumberExpression = new Regex(partNumberRegex, RegexOptions.CultureInvariant); 
        static Regex dashNumberExpression = new Regex(dashNumberRegex, RegexOptions.CultureInvariant); 
        static Regex networkSuffixExpression = new Regex(networkRegex, RegexOptions.CultureInvariant);

        // Software Dongle.
        public const string Any = "100043xx";
        public const string Direct = "10004367";
        public const string Initial = "10004368";
        public const string Standalone = "10004369";
        public const string Partner = "10004370";
        /// <summary>
        /// Suffix must equal this exactly for IsNetworkLicense to be true.
        /// </summary>
        const string NetworkLicense = "-C";

        /// <summary>
        /// Captures only the digits after the base number and its dash. For example,
        /// "10004368-12-C" yields "12", and text with no dash yields an empty string.
        /// </summary>
        const string dashNumberRegex = @"(?<=\s*100043(67|68|69|70|xx)-)\d*";
        const string partNumberRegex = @"(?<=\s*)100043(67|68|69|70)";
        /// <summary>
        /// "-C" counts only when it follows a known or wildcard base number, with an optional dash
        /// number in between.
        /// </summary>
        const string networkRegex = @"(?<=\s*100043(67|68|69|70|xx)(-\d*)?)-C";

        string m_Text;

        public PartNumber(string text)
        {
            m_Text = text;
            // Tracing "10004368-12-C" gives Number "10004368", DashNumber "12" and Suffix "-C".
            Number = partNumberExpression.Match(text).Value;
            DashNumber = dashNumberExpression.Match(text).Value;
            Suffix = networkSuffixExpression.Match(text).Value;
            // The main pattern excludes the literal "100043xx", so that form is only picked up
            // here. For example, "100043xx-5" gives Number "100043xx" and DashNumber "5".
            if (string.IsNullOrEmpty(Number))
            {
                Regex anyPartNumber = new Regex(@"(?<=\s*)100043xx", RegexOptions.CultureInvariant);
                Number = anyPartNumber.Match(text).Value;
            }
        }

        public PartNumber(CustomerType customer)
        {
            // Customer only info
            switch (customer.Value)
            {
                case CustomerType.Customer.Any: m_Text = Any; break;
                case CustomerType.Customer.Direct: m_Text = Direct; break;
                case CustomerType.Customer.Initial: m_Text = Initial; break;
                case CustomerType.Customer.Standalone: m_Text = Standalone; break;
                case CustomerType.Customer.Partner:  m_Text = Partner; break;
                default: m_Text = Direct; break;
            }
            // Both properties get the whole part-number string. Suffix stays null, so
            // IsNetworkLicense is false for customer-built numbers.
            Number = m_Text;
            DashNumber = m_Text;
        }

        public string Number { get; private set; }
        public string DashNumber { get; private set; }
        public string Suffix { get; private set; }

        public bool IsNetworkLicense
        {
            get
            { 
                return Suffix == NetworkLicense;
            }
        }

        public bool IsDashNumberMatch(string text)
        {
            // Text without a dash number extracts an empty string and so matches only an instance
            // whose DashNumber is also empty.
            return this.DashNumber == dashNumberExpression.Match(text).Value;
        }

        public static bool IsMatch(string text)
        {
            // Only the four concrete numbers match, so the wildcard "100043xx" returns false here.
            return partNumberExpression.IsMatch(text);
        }

        public override string ToString()
        {
            return m_Text;
        }
    }

    public class CustomerType
    {
        public enum Customer
        {
            Any,
            Direct,
            Initial,
            Standalone,
            Partner,
            PRC,
            Unknown
        }

        public CustomerType(Customer customer)
        {
            Value = customer;
        }
        /// <summary>
        /// A Number that is empty or matches none of the constants, such as one parsed from
        /// unrelated text, maps to Direct.
        /// </summary>
        public CustomerType(PartNumber number)
        {
            switch (number.Number)
            {
            case PartNumber.Any: Value = Customer.Any; break;
                case PartNumber.Direct: Value = Customer.Direct; break;
                case PartNumber.Initial: Value = Customer.Initial; break;
                case PartNumber.Standalone: Value = Customer.Standalone; break;
                case PartNumber.Partner: Value = Customer.Partner; break;
                default:  Value = Customer.Direct; break;
            }
        }

        public Customer Value { get; private set; }
    }
}
