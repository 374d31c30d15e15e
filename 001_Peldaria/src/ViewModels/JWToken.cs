/*
 * Wraps a stored token record (ID, full token text, creation time) and copies it to and from
 * Models.JWTokenModel. ID 0 with DateTime.MinValue is the empty state: GetEmptyJWToken builds it,
 * Clear returns to it and IsValid rejects it.
 */
using System;

namespace Peldaria.ViewModels
{
    public partial class JWToken
    {
        public int ID { get; set; }
        public string TokenComplet { get; set; }
        public DateTime DateCreation { get; set; }

        public JWToken()
        {

        }
        public JWToken(Models.JWTokenModel JWTokenModel)
        {     
            ID = JWTokenModel.ID;
            TokenComplet = JWTokenModel.TokenComplet;
            DateCreation = JWTokenModel.DateCreation;                  
        }

        /// <summary>
        /// Both parts must be set: a positive ID with an unset creation time still counts as
        /// invalid.
        /// </summary>
        public bool IsValid()
        {
            return ID > 0 && DateCreation != DateTime.MinValue;
        }

        public static JWToken GetEmptyJWToken()
        {
            return new JWToken() { ID = 0, DateCreation = DateTime.MinValue };
        }

        public void Clear()
        {
            // TokenComplet is left as it is; only the two fields IsValid reads are reset.
            DateCreation = DateTime.MinValue;
            ID = 0;
        }

        public Models.JWTokenModel GetModel() 
        {
            return new Models.JWTokenModel() 
            {
                ID = ID,
                TokenComplet = TokenComplet,
                DateCreation = DateCreation
            };
        }
    }
}
