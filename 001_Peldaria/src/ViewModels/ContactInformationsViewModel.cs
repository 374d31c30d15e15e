/*
 * A named contact list: the object is itself the list, filled from the given contacts, and adds
 * only a name.
 */
using System.Collections.Generic;

namespace Peldaria.ViewModels
{
    public class ContactInformationsViewModel:List<ContactInformations>
    {
        public string Name { get; set; }
        public ContactInformationsViewModel(string name, List<ContactInformations> contacts): base(contacts) 
        {
            Name = name;
        }
    }
}
