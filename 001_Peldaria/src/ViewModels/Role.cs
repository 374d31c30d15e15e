/*
 * GENERAL to FUEL take the values 0 to 4; AUTRES is fixed at 999999.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Peldaria.ViewModels
{
    public enum Role
    {
        GENERAL,
        PANNE,
        SINISTRE,
        ENTRETIEN,
        FUEL,
        AUTRES = 999999
    }
}
