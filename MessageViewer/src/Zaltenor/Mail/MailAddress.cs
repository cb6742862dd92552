/*
 * Holds name and address pairs for message headers and packs them into display text. MailAddresses
 * joins a list of them with "; ".
 */
using System.Collections.Generic;

namespace Zaltenor.Mail
{
    public class MailAddress
    {
        public MailAddress(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }

        /// <summary>"Name &lt;address&gt;", or the one of them that is known.</summary>
        public string PackToString()
        {
            // With name N and address A the result is "N <A>". When the two are equal only N is
            // shown, and when both are empty the result is an empty string.
            if (string.IsNullOrEmpty(Name))
                return Address ?? string.Empty;
            if (string.IsNullOrEmpty(Address) || Name == Address)
                return Name;
            return Name + " <" + Address + ">";
        }

        public override string ToString()
        {
            return PackToString();
        }
    }

    public class MailAddresses : List<MailAddress>
    {
        public string PackToString()
        {
            // An empty list gives an empty string.
            return string.Join("; ", ConvertAll(a => a.PackToString()).ToArray());
        }
    }
}
