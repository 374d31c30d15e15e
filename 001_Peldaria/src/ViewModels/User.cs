/*
 * Plain data for the signed-in driver, filled from the gateway's JSON or a stored UserModel, and
 * copied back into a UserModel to be saved.
 */
using System;

namespace Peldaria.ViewModels
{
    /// <summary>
    /// The signed-in driver, as the gateway sends it and as UserModel stores it.
    /// </summary>
    public class User
    {
        public int ID { get; set; }
        /// <summary>
        /// The session token's Guid, set at sign-in from Token.Guid.
        /// </summary>
        public Guid Token { get; set; }
        public int ClientId { get; set; }
        public string RegistrationCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Content { get; set; }
        public string FontContent { get; set; }
        public int FontHeight { get; set; }
        public string Language { get; set; }
        public bool CanUpdateKms { get; set; }
        public DateTime UpdatedOn { get; set; }
        /// <summary>
        /// The raw JWT string that AuthUser uses to find this driver in UserDatabase.
        /// </summary>
        public string JWToken { get; set; }

        /// <summary>
        /// Lets System.Text.Json build a User without a model.
        /// </summary>
        public User()
        {
        }

        public User(Models.UserModel m)
        {
            ID = m.ID;
            Token = m.Token;
            ClientId = m.ClientId;
            RegistrationCode = m.RegistrationCode;
            FirstName = m.FirstName;
            LastName = m.LastName;
            Content = m.Content;
            FontContent = m.FontContent;
            FontHeight = m.FontHeight;
            Language = m.Language;
            CanUpdateKms = m.CanUpdateKms;
            UpdatedOn = m.UpdatedOn;
            JWToken = m.JWToken;
        }

        /// <summary>
        /// Builds a new UserModel each call with every property copied; a new property must be
        /// added here and in the constructor above, or it is lost on save or load.
        /// </summary>
        public Models.UserModel GetModel()
        {
            return new Models.UserModel()
            {
                ID = ID,
                Token = Token,
                ClientId = ClientId,
                RegistrationCode = RegistrationCode,
                FirstName = FirstName,
                LastName = LastName,
                Content = Content,
                FontContent = FontContent,
                FontHeight = FontHeight,
                Language = Language,
                CanUpdateKms = CanUpdateKms,
                UpdatedOn = UpdatedOn,
                JWToken = JWToken
            };
        }
    }
}
