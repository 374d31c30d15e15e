/*
 * Splits an address string into its local part and domain, and checks whether a string parses as a
 * mail address by letting the System.Net.Mail.MailAddress constructor accept or reject it.
 */
using System;

namespace Peldaria.Classes
{
    public class MailAddress
    {
        public string Id { get; set; }
        public string DomainName { get; set; }

        public MailAddress(string id, string domainName) 
        {
            Id = id;
            DomainName = domainName;
        }

        public static MailAddress GetFromString(string mail)
        {
            string[] con = mail.Split('@');
            return new MailAddress(con[0], con[1]);
        }

        public static bool IsValid(string mailAddress)
        {
            try
            {
                // The instance is not used; any exception from the constructor, such as for null,
                // empty or malformed input, becomes false.
                System.Net.Mail.MailAddress m = new System.Net.Mail.MailAddress(mailAddress);
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }
    }
}
