/*
 * Holds one contact entry for display and editing and converts it to and from
 * Models.ContactInformationModel. The mail, phone and complementary-information setters each
 * recompute a matching Has flag, so the flags follow every assignment. GetRole maps the stored
 * integer onto the Role enum, and IsValid checks the two required fields.
 */
using System;

namespace Peldaria.ViewModels
{
    public class ContactInformations
    {
        public int Role { get; set; }
        public  string RoleDescription { get; set; }
        public string FullName { get; set; }
        private string _mailAddress;
        public string MailAddress 
        {
            get
            {
                return _mailAddress;
            }
            set 
            {
              _mailAddress = value;
                // Null and empty both give false, so clearing the address also clears HasMail.
                HasMail = !string.IsNullOrEmpty(_mailAddress);
            } 
        }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }
            set
            {
                _phoneNumber = value;
                HasPhone = !string.IsNullOrEmpty(_phoneNumber);
            }
        }
        public string Information { get; set; }
        private string _complementaryInformations;
        public string ComplementaryInformation 
        {
            get
            {
                return _complementaryInformations;
            }
            set 
            { 
                _complementaryInformations = value;
                HasComplementaryInfo = !string.IsNullOrEmpty(_complementaryInformations);
            }
        }
        public int RankOrder { get; set; }
        /// <summary>
        /// Falls back to AUTRES when the integer is not a defined Role value; a stored 99 with no
        /// matching member returns AUTRES rather than an unnamed cast value.
        /// </summary>
        public Role GetRole()
        {
            if (Enum.IsDefined(typeof(Role), Role))
            {
                return (Role)Role;
            }
            // Fully qualified because inside this class a bare Role names the int property, not
            // the enum.
            return Peldaria.ViewModels.Role.AUTRES; ;
        }

        public ContactInformations()
        {
        }

        public ContactInformations(Models.ContactInformationModel m)
        {
            Role = m.Role;
            FullName = m.FullName;
            MailAddress = m.MailAddress;
            PhoneNumber = m.PhoneNumber;
            Information = m.Information;
            ComplementaryInformation = m.ComplementaryInformation;
            RankOrder = m.RankOrder;
            HasComplementaryInfo = !string.IsNullOrEmpty(ComplementaryInformation);
            HasPhone = !string.IsNullOrEmpty(PhoneNumber);
            HasMail = !string.IsNullOrEmpty(MailAddress);
        }

        public bool IsValid()
        {
            // Role, mail, phone and complementary information are optional; only a name and an
            // information text are required.
            return !string.IsNullOrEmpty(FullName) && !string.IsNullOrEmpty(Information);
        }

        public bool HasMail { get; set; }
        public bool HasPhone { get; set; }
        public bool HasComplementaryInfo { get; set; }

        public Models.ContactInformationModel GetModel() 
        {
            // The Has flags and RoleDescription have no counterpart in the model; the flags are
            // rebuilt from the values when a model is wrapped again.
            Models.ContactInformationModel _model = new Models.ContactInformationModel()
            {
                Role = Role,
                FullName = FullName,
                MailAddress = MailAddress,
                PhoneNumber = PhoneNumber,
                Information = Information,
                ComplementaryInformation = ComplementaryInformation,
                RankOrder = RankOrder
            };
            return _model;
        }
    }
}
