/*
 * Holds a GUID token with its expiry time, serialised under the JSON names Token and
 * TokenEndOfLife, and converts to and from Models.TokenModel. Guid.Empty with DateTime.MinValue is
 * the empty state that GetEmptyToken creates and Clear restores.
 */
using System;
using System.Text.Json.Serialization;

namespace Peldaria.ViewModels
{
    public partial class Token
    {
        [JsonPropertyName("Token")]
        public Guid Guid { get; set; }
        [JsonPropertyName("TokenEndOfLife")]
        public DateTime EndOfValidationToken { get; set; }

        /// <summary>
        /// Valid only while the GUID is set and the expiry lies after the current local time; an
        /// empty token fails both tests.
        /// </summary>
        public bool IsValid() { return Guid != Guid.Empty && EndOfValidationToken > DateTime.Now; }

        public Token(Models.TokenModel dbToken)
        {          
            Guid = dbToken.Guid;
            EndOfValidationToken = dbToken.EndOfValidationToken;
        }

        public Token()
        { }

        public Token(Guid guid, DateTime endOfValidationToken) 
        {
            Guid = guid;
            EndOfValidationToken = endOfValidationToken;
        }

        public static Token GetEmptyToken()
        {
            return new Token() { Guid = Guid.Empty, EndOfValidationToken = DateTime.MinValue };
        }

        /// <summary>
        /// Overwrites the target's two fields in place, so every other holder of that same object
        /// sees the new values.
        /// </summary>
        public void CopyTo(Token _target)
        {
            _target.EndOfValidationToken = this.EndOfValidationToken;
            _target.Guid = this.Guid;
        }

        public void Clear()
        {
            EndOfValidationToken = DateTime.MinValue;
            Guid = Guid.Empty;
        }

        public Models.TokenModel GetModel() 
        {
            // ID is always 0 because this class keeps no ID of its own.
            return new Models.TokenModel() 
            {
                ID = 0,
                Guid = Guid,
                EndOfValidationToken = EndOfValidationToken
            };
        }
    }
}
