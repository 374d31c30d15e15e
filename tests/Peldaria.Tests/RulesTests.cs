/*
 * Tests the token store, JSON reading and view-model rules in-process, with no launcher or gateway
 * running. The token test uses its own temporary SQLite file and deletes it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Peldaria.Data;
using Peldaria.Models;
using Peldaria.Services;
using Peldaria.ViewModels;
using SQLite;
using Xunit;

namespace Peldaria.Tests
{
    /// <summary>The rules that the jobs rest on, run in place.</summary>
    public class RulesTests
    {
        [Fact]
        public async Task TokenStore_GivesTheJWTOfTheLastMonth_AndDropsOutdatedSessionTokens()
        {
            string folder = Directory.CreateTempSubdirectory("peldaria-tokens-").FullName, path = Path.Combine(folder, "Token.db3");
            var store = new TokenDatabase(path);

            // GetModel gives the stored form, and the JWToken constructor below turns the stored
            // row back into a token.
            await store.SaveJWTokenAsync(new JWToken() { TokenComplet = "jwt-1" }.GetModel());
            var latest = new JWToken(await store.GetLatestJWTokenAsync());
            Assert.Equal("jwt-1", latest.TokenComplet);
            Assert.True(latest.IsValid());
            await store.DeleteJWTokenAsync(latest.GetModel());
            Assert.Null(await store.GetLatestJWTokenAsync());

            // Writes straight through a second connection so the row can carry a creation date the
            // store's save doesn't set. At one month and one minute old, it is past the cutoff and
            // not returned.
            await new SQLiteAsyncConnection(path).InsertAsync(new JWTokenModel() { TokenComplet = "old", DateCreation = DateTime.Now.AddMonths(-1).AddMinutes(-1) });
            Assert.Null(await store.GetLatestJWTokenAsync());

            var live = new Token(Guid.NewGuid(), DateTime.Now.AddHours(1));
            // One token expired a minute ago and one valid for another hour, so the cleanup has to
            // remove exactly one.
            await store.SaveTokenAsync(new Token(Guid.NewGuid(), DateTime.Now.AddMinutes(-1)).GetModel());
            await store.SaveTokenAsync(live.GetModel());
            await store.DeleteOutdatedTokensAsync();
            Assert.Equal(live.Guid, (await store.GetTokenAsync()).Single().Guid);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoginAnswer_IsReadAsSessionTokenAndAsJWT()
        {
            // Tomorrow at 08:00. The "s" format has no time zone, so the parsed value equals end
            // exactly.
            DateTime end = DateTime.Today.AddDays(1).AddHours(8);
            string answer = "{\"Token\":\"6f1c2a9e-0b7d-4a51-9c1e-3d2b8f4e7a10\",\"TokenEndOfLife\":\"" + end.ToString("s") + "\",\"value\":\"abc.def\","
                + "\"user\":{\"RegistrationCode\":\"M1045\",\"FirstName\":\"Claire\",\"LastName\":\"Morel\",\"CanUpdateKms\":true}}";

            // The same login answer is read twice: as a session token with its user, and as a JWT
            // from its "value" field.
            var token = JsonSerializer.Deserialize<Token>(answer);
            var jwt = JsonSerializer.Deserialize<JWToken>(answer);

            Assert.True(token.IsValid());
            Assert.Equal(end, token.EndOfValidationToken);
            Assert.Equal("abc.def", jwt.JWTValue);
            var model = token.CurrentUser.GetModel();
            Assert.Equal(("Claire", "M1045", true), (model.FirstName, model.RegistrationCode, model.CanUpdateKms));
            Assert.Equal("Morel", new User(model).LastName);
        }

        [Fact]
        public void Vehicle_FromTheGateway_KeepsItsPlateUnderBothNames_AndTellsTheKmChange()
        {
            // The gateway calls the plate RegistrationId, and the view model shows it as Immat as
            // well.
            var vehicle = JsonSerializer.Deserialize<ViewModels.Vehicle>("{\"Brand\":\"Renault\",\"RegistrationId\":\"FG-123-HK\",\"LatestKm\":45210,\"ContractEndDate\":\"2028-03-31T00:00:00\"}");
            Assert.Equal("FG-123-HK", vehicle.Immat);
            Assert.Equal(45210, vehicle.GetModel().LatestKm);

            string changed = null;
            vehicle.PropertyChanged += (_, e) => changed = e.PropertyName;
            // The property is set directly, and the handler records which name was raised.
            vehicle.LatestKm = 46000;
            Assert.Equal(nameof(ViewModels.Vehicle.LatestKm), changed);
        }

        [Fact]
        public async Task ChangePassword_RefusesAnEmptyOrUnconfirmedPassword_WithoutAskingTheGateway()
        {
            // Built with nulls, so any refusal that reached the gateway would likely fail rather
            // than just return false.
            var user = new AuthUser(null, null);
            // The first and third arguments differ.
            Assert.False(await user.ChangePassword("Neuf2028", "Ancien", "Neuf2027"));
            // The first and third arguments are empty.
            Assert.False(await user.ChangePassword("", "Ancien", ""));
        }
    }
}
