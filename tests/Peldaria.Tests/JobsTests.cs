/*
 * Drives Peldaria end to end: each test opens a Phone, gives it the launcher's commands (tab,
 * type, pick, tap, refresh, back, show) and checks the screen text that comes back. The Gateway
 * fixture is started before every test, and the offline tests stop it and start it again partway
 * through. State that must outlast the app is checked by closing one Phone and opening another on
 * the same Data folder, which holds the databases, the cache and what the app keeps between
 * starts. After a tap that opens the camera or the gallery, the next command is the photo path
 * that MediaPicker reads, and an empty one cancels.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Peldaria.Data;
using Peldaria.Models;
using SkiaSharp;
using Xunit;

namespace Peldaria.Tests
{
    /// <summary>The jobs, each run from the launcher with a fresh gateway, as a driver would.</summary>
    [Collection("phone")]
    public class JobsTests
    {
        /// <summary>
        /// Shared by the tests of the phone collection, which xUnit runs one after another, so a
        /// test that stops it does not cut off another test.
        /// </summary>
        readonly Gateway _gateway;

        public JobsTests(Gateway gateway)
        {
            _gateway = gateway;
            // xUnit builds a new instance for each test, so this runs before every test and a
            // gateway stopped by one test is started again for the next.
            _gateway.Start();
        }

        /// <summary>
        /// Writes a JPEG of random noise into folder and returns its path. The fixed seed 7 gives
        /// the same pixels on every run, and noise compresses poorly, so the file grows with the
        /// pixel count: 3200 by 2400 at quality 100 is large enough for the compression test.
        /// </summary>
        static string Photo(string folder, int width, int height, int quality)
        {
            var random = new System.Random(7);
            using var bitmap = new SKBitmap(width, height);
            // Four bytes per pixel, the size of SKBitmap's default 32-bit colour type: 40 by 30
            // gives 4800 bytes.
            var pixels = new byte[width * height * 4];
            random.NextBytes(pixels);
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bitmap.GetPixels(), pixels.Length);
            // Only the width goes into the name, so two calls with the same width and folder write
            // the same file.
            string path = Path.Combine(folder, $"photo_{width}.jpg");
            using (var file = File.Create(path))
                bitmap.Encode(file, SKEncodedImageFormat.Jpeg, quality);
            return path;
        }

        [Fact]
        public void Start_OpensOnAccueilWithSixTabs()
        {
            using var phone = new Phone();
            Assert.StartsWith("=== Accueil ===", phone.Screen);
            // Angle brackets mark the selected section in the tab line that Screen.Show prints, so
            // Accueil is the start tab.
            Assert.Contains("tabs: Véhicule | Kilométrage | <Accueil> | Contacts | Notifications | Infos", phone.Screen);
            Assert.Contains("[Se connecter]", phone.Screen);
        }

        [Fact]
        public void SignIn_RefusesBadInput_ThenGreetsTheDriver_WhoStaysConnected()
        {
            using (var phone = new Phone())
            {
                // A mail with no domain and then a password of blanks both give the input error; a
                // known mail with a wrong password gives the connection failure instead.
                Assert.Contains("[Alert] Erreur de saisie", phone.SignIn("claire.morel", "Aubrac2026"));
                Assert.Contains("[Alert] Erreur de saisie", phone.Do("type EntryMail " + Phone.Claire, "type EntryPassword  ", "tap Se connecter"));
                Assert.Contains("[Alert] Echec de connexion", phone.SignIn(Phone.Claire, "Faux"));
                Assert.Contains("Bonjour Claire Morel", phone.SignIn(Phone.Claire, "Aubrac2026"));
                Assert.Contains("Bonne route !", phone.Screen);
                Assert.Contains("Connexion à l'application de Claire Morel", phone.Do("tab Notifications"));
                // A normal close returns 0 here, unlike the Déconnexion and crash tests below.
                Assert.Equal(0, phone.Close());

                // A new Phone on the same Data opens already signed in.
                using var again = new Phone(phone.Data);
                Assert.Contains("Bonjour Claire Morel", again.Screen);
            }
        }

        [Fact]
        public void ForgottenPassword_AsksTheGatewayForANewOne()
        {
            using var phone = new Phone();
            phone.Do("tap Mot de passe oublié", "type EntryMail " + Phone.Hugo);
            Assert.Contains("[Alert] Erreur de saisie", phone.Do("tap Demander un nouveau mot de passe"));
            // M1045 is not the registration code of Phone.Hugo, so the gateway answers NotFound;
            // M2078 matches and resets the password.
            Assert.Contains("[Alert] Mot de passe oublié: Aucun conducteur", phone.Do("type EntryMatricule M1045", "tap Demander un nouveau mot de passe"));
            Assert.Contains("[Alert] Mot de passe oublié: Un nouveau mot de passe", phone.Do("type EntryMatricule M2078", "tap Demander un nouveau mot de passe"));

            // The gateway prints the new password after the mail and " : " on its console; the
            // group takes its hex digits.
            string password = Regex.Match(_gateway.Console, Phone.Hugo + " : (\\w+)").Groups[1].Value;
            Assert.Contains("[Alert] Echec de connexion", phone.SignIn(Phone.Hugo, "Cantal2026"));
            // The old password now fails, and the new one leads to the renewal page because the
            // reset set MustRenewPassword.
            Assert.Contains("Veuillez renouveler votre mot de passe", phone.SignIn(Phone.Hugo, password));
        }

        [Fact]
        public void Renewal_RefusesAMismatch_ThenChangesThePassword()
        {
            using var first = new Phone();
            // Phone.Hugo's password already needs renewal in the gateway's data, so sign-in stops
            // at the renewal page, and a restart opens there again without the greeting.
            Assert.Contains("Veuillez renouveler votre mot de passe", first.SignIn(Phone.Hugo, "Cantal2026"));
            first.Close();
            using var phone = new Phone(first.Data);
            Assert.Contains("Veuillez renouveler votre mot de passe", phone.Screen);
            Assert.DoesNotContain("Bonjour", phone.Screen);
            // The confirmation Neuf2028 differs from the new password Neuf2027, so the first tap
            // changes nothing.
            phone.Do("type EntryOldPassword Cantal2026", "type EntryNewPassword Neuf2027", "type EntryConfirmPassword Neuf2028");
            Assert.Contains("[Alert] Mot de passe: Mot de passe non modifié", phone.Do("tap Changer le mot de passe"));
            Assert.Contains("[Alert] Mot de passe: Votre mot de passe a été modifié", phone.Do("type EntryConfirmPassword Neuf2027", "tap Changer le mot de passe"));
            Assert.Contains("Bonjour Hugo Lambert", phone.Screen);
            // Only the text from the last "===" title on is checked, the page shown after the
            // change, since the text before it may still hold the renewal prompt.
            Assert.DoesNotContain("Veuillez renouveler", phone.Screen.Substring(phone.Screen.LastIndexOf("===")));
            phone.Close();
            using var again = new Phone(first.Data);
            Assert.Contains("Bonjour Hugo Lambert", again.Screen);

            // A Phone without the old Data signs in with Neuf2027, since the gateway keeps the
            // change in memory while it runs.
            using var other = new Phone();
            Assert.Contains("Bonjour Hugo Lambert", other.SignIn(Phone.Hugo, "Neuf2027"));
        }

        [Fact]
        public void Vehicle_ShowsTheCarAndContract()
        {
            using var phone = new Phone();
            phone.SignIn(Phone.Claire, "Aubrac2026");
            string screen = phone.Do("tab Véhicule");
            Assert.Contains("=== Mon véhicule ===", screen);
            Assert.Contains("toolbar: [PjItem]", screen);
            // Each value must be followed by a newline, so it has to be a whole line of the
            // screen: 45210 alone, not the start of a longer number.
            foreach (var shown in new[] { "Loc'Auvergne", "Renault", "Mégane E-Tech", "FG-123-HK", "45210", "31/03/2028", "36", "90000" })
                Assert.Contains(shown + "\n", screen);
        }

        [Fact]
        public void Attachment_RefusesWithoutPhotoOrType_ThenSendsIt()
        {
            using var phone = new Phone();
            string photo = Photo(phone.Data, 40, 30, 90);
            phone.SignIn(Phone.Claire, "Aubrac2026");
            phone.Do("tab Véhicule");
            Assert.Contains("=== Pièce jointe ===", phone.Do("tap PjItem"));
            // Leaving the tab and coming back reloads the page, whose title carries (Hors-Ligne)
            // while the gateway is stopped and loses it after Start.
            _gateway.Stop();
            Assert.Contains("=== Pièce jointe (Hors-Ligne) ===", phone.Do("tab Kilométrage", "tab Véhicule"));
            _gateway.Start();
            Assert.Contains("=== Pièce jointe ===", phone.Do("tab Kilométrage", "tab Véhicule"));
            Assert.Contains("Veuillez sélectionner une photo et un type de document", phone.Do("tap Envoyer le document"));
            // The path after the gallery tap answers the picker; with a photo but no type, the
            // message asks only for the type.
            Assert.Contains("Veuillez sélectionner un type de document", phone.Do("tap BtnPickPhotoFromGallery", photo, "tap Envoyer le document"));
            // An empty answer cancels the camera and leaves the page with no photo, even though
            // one came from the gallery before; the newline keeps this message apart from the one
            // asking for both.
            Assert.Contains("Veuillez sélectionner une photo\n", phone.Do("tap BtnTakePhoto", "", "pick PickerDocumentType Carte grise", "tap Envoyer le document"));
            Assert.Contains("[Toast] Pièce jointe envoyée", phone.Do("tap BtnTakePhoto", photo, "tap Envoyer le document"));

            // The gateway stores uploads in a folder named by the registration, FG-123-HK here,
            // and exactly one file arrived.
            Assert.Single(Directory.GetFiles(Path.Combine(_gateway.Uploads, "FG-123-HK")));
            Assert.Contains("Carte grise envoyé(e)", phone.Do("back", "tab Notifications"));
        }

        [Fact]
        public void Attachment_OverTenMegabytes_IsCompressedBeforeItIsKept()
        {
            using var phone = new Phone();
            string photo = Photo(phone.Data, 3200, 2400, 100);
            // 3200 by 2400 noise at quality 100 gives a file over 10,000,000 bytes.
            Assert.True(new FileInfo(photo).Length > 10000000);
            phone.SignIn(Phone.Claire, "Aubrac2026");
            phone.Do("tab Véhicule", "tap PjItem");
            phone.Do("tap BtnPickPhotoFromGallery", photo);

            // The app keeps its copy under Data/cache with the photo's file name; it must be
            // smaller yet still 3200 wide, so it was re-encoded rather than narrowed.
            var kept = new FileInfo(Path.Combine(phone.Data, "cache", Path.GetFileName(photo)));
            Assert.True(kept.Length < new FileInfo(photo).Length);
            using var decoded = SKBitmap.Decode(kept.FullName);
            Assert.Equal(3200, decoded.Width);
        }

        [Fact]
        public void Attachment_NotSent_IsKeptAndSentAtTheNextConnection()
        {
            using var phone = new Phone();
            string photo = Photo(phone.Data, 40, 30, 90);
            phone.SignIn(Phone.Claire, "Aubrac2026");
            // The type changes from Carte grise to Constat amiable after the photo, and the toast
            // at the next start names Constat amiable, so the last pick is the one kept.
            phone.Do("tab Véhicule", "tap PjItem", "pick PickerDocumentType Carte grise", "tap BtnTakePhoto", photo, "pick PickerDocumentType Constat amiable");
            _gateway.Stop();
            Assert.Contains("La pièce jointe sera envoyée automatiquement", phone.Do("tap Envoyer le document"));
            phone.Close();

            _gateway.Start();
            using var again = new Phone(phone.Data);
            // On the next start with the gateway back, the kept attachment goes out without any
            // command.
            Assert.Contains("[Toast] Constat amiable transmis(e)", again.Screen);
            Assert.Single(Directory.GetFiles(Path.Combine(_gateway.Uploads, "FG-123-HK")));
        }

        [Fact]
        public void Kms_AcceptsAHigherReading_AndRefusesTheRest()
        {
            using var phone = new Phone();
            phone.SignIn(Phone.Claire, "Aubrac2026");
            // The plot is cached under Data/cache with a name built from the registration without
            // dashes and the latest reading: FG-123-HK and 45210 give PlotImg_FG123HK_45210.jpg.
            Assert.Contains("image: " + Path.Combine(phone.Data, "cache", "PlotImg_FG123HK_45210.jpg"), phone.Do("tab Kilométrage"));
            Assert.Contains("Veuillez saisir un nombre", phone.Do("type EditorKms douze", "tap Mettre à jour le kilométrage"));
            // 45000 is below the 45210 on record, so it is refused.
            Assert.Contains("ne peut être inférieur", phone.Do("type EditorKms 45000", "tap Mettre à jour le kilométrage"));
            string screen = phone.Do("type EditorKms 46100", "tap Mettre à jour le kilométrage");
            Assert.Contains("[Toast] Kilométrage mis à jour", screen);
            // The new reading shows as its own line, and the plot name moves to 46100, so the
            // chart was fetched again.
            Assert.Contains("\n46100\n", screen);
            Assert.Contains("PlotImg_FG123HK_46100.jpg", screen);
            Assert.Contains("\n46100\n", phone.Do("tab Véhicule"));
            Assert.Contains("46100 kms enregistrés", phone.Do("tab Notifications"));

            phone.Do("tab Kilométrage");
            _gateway.Stop();
            Assert.Contains("Vous n'êtes pas connecté", phone.Do("type EditorKms 47000", "tap Mettre à jour le kilométrage"));
        }

        [Fact]
        public void Kms_DriverNotAllowed_SeesNoInputAndIsRefused()
        {
            using var phone = new Phone();
            phone.SignIn(Phone.Hugo, "Cantal2026");
            // This driver's first sign-in stops at the renewal page, so the renewal comes first.
            phone.Do("type EntryOldPassword Cantal2026", "type EntryNewPassword Neuf2027", "type EntryConfirmPassword Neuf2027", "tap Changer le mot de passe");
            string screen = phone.Do("tab Kilométrage");
            Assert.Contains("\n61800\n", screen);
            // This driver may not update readings, so the editor is hidden, yet the button is
            // still there and tapping it gives the refusal.
            Assert.DoesNotContain("EditorKms", screen);
            Assert.Contains("Vous n'êtes pas autorisé", phone.Do("tap Mettre à jour le kilométrage"));
        }

        [Fact]
        public void Contacts_GroupedByRole_SortedByRank_DialAndCopy()
        {
            using var phone = new Phone();
            phone.SignIn(Phone.Claire, "Aubrac2026");
            string screen = phone.Do("tab Contacts");
            Assert.Contains("=== Contacts Utiles ===", screen);
            // Position of each group title and contact on screen; all must be found and in
            // ascending order, which checks the group order and the order within a group at once.
            int[] order = new[] { "Gestion de flotte", "Nadia Roux", "Julien Fabre", "Assistance panne", "Auvergne Dépannage", "Sinistre" }.Select(t => screen.IndexOf(t + "\n")).ToArray();
            Assert.DoesNotContain(-1, order);
            Assert.Equal(order.OrderBy(i => i), order);
            Assert.Contains("[Dial] 04 73 55 20 10", phone.Do("tap 04 73 55 20 10"));
            Assert.Contains("[Clipboard] julien.fabre@transports-aubrac.fr", phone.Do("tap julien.fabre@transports-aubrac.fr"));
        }

        [Fact]
        public async Task Notifications_NewestFirst_PullReloads()
        {
            using var phone = new Phone();
            phone.SignIn(Phone.Claire, "Aubrac2026");
            phone.Do("tab Kilométrage", "type EditorKms 46000", "tap Mettre à jour le kilométrage");
            // The reading just saved must come before the earlier sign-in notice: newest first.
            Assert.Matches("46000 kms enregistrés[\\s\\S]*Connexion à l'application", phone.Do("tab Notifications"));
            await new NotificationDatabase(Path.Combine(phone.Data, "Notifications.db3")).SaveNotifAsync(new Notification() { MessageContent = "Révision à prévoir", Date = DateTime.Now });
            // The row is written straight into the database under Data; show only prints the page
            // again, so it appears only after a pull to refresh reloads the list.
            Assert.DoesNotContain("Révision à prévoir", phone.Do("show"));
            Assert.Contains("Révision à prévoir", phone.Do("refresh"));
        }

        [Fact]
        public void Infos_ShowsVersion_CountersOnRequest_PullRefreshes()
        {
            using var phone = new Phone();
            phone.SignIn(Phone.Claire, "Aubrac2026");
            string screen = phone.Do("tab Infos");
            // Version and build come from the app assembly's version through Platform.Init,
            // printed as 1.0 and 1.
            Assert.Contains("Version : 1.0\nBuild : 1\n", screen);
            Assert.DoesNotContain("Auth Reqs", screen);
            // The counters appear only after tapping the title, and the refresh after it makes
            // more auth requests, so the count grows.
            int before = int.Parse(Regex.Match(phone.Do("tap Informations Peldaria"), "Auth Reqs:(\\d+)").Groups[1].Value);
            int after = int.Parse(Regex.Match(phone.Do("refresh"), "Auth Reqs:(\\d+)").Groups[1].Value);
            Assert.True(after > before);
            Assert.Matches("Mobi Reqs:\\d+ OKs:\\d+ TOs:0 Exceps:0", phone.Screen);
        }

        [Fact]
        public void Deconnexion_ClosesTheApp_AndTheNextStartAsksToSignIn()
        {
            using var phone = new Phone();
            phone.SignIn(Phone.Claire, "Aubrac2026");
            Assert.Contains("[Alert] Déconnexion", phone.Do("tab Infos", "tap Déconnexion"));
            // Unlike a normal close, Déconnexion ends with a non-zero code, and the next start on
            // the same Data shows the sign-in button again.
            Assert.NotEqual(0, phone.Close());

            using var again = new Phone(phone.Data);
            Assert.Contains("[Se connecter]", again.Screen);
            Assert.DoesNotContain("Bonjour", again.Screen);
        }

        [Fact]
        public void GatewayStopped_EveryPageSaysHorsLigne()
        {
            using var signedIn = new Phone();
            signedIn.SignIn(Phone.Claire, "Aubrac2026");
            signedIn.Close();
            // Signing in while the gateway runs and then stopping it makes the next start signed
            // in but offline on every tab.
            _gateway.Stop();

            using var phone = new Phone(signedIn.Data);
            Assert.Contains("=== Accueil (Hors-Ligne) ===", phone.Screen);
            Assert.Contains("=== Mon véhicule (Hors-Ligne) ===", phone.Do("tab Véhicule"));
            Assert.Contains("=== Kilométrage (Hors-Ligne) ===", phone.Do("tab Kilométrage"));
            Assert.Contains("=== Contacts Utiles (Hors-Ligne) ===", phone.Do("tab Contacts"));
            Assert.Contains("=== Notifications (Hors-Ligne) ===", phone.Do("tab Notifications"));
            Assert.Contains("=== Infos (Hors-Ligne) ===", phone.Do("tab Infos"));
        }

        [Fact]
        public void Crash_WritesTheCrashLogAndTheErrorLog()
        {
            using var phone = new Phone();
            phone.Close();
            // Overwriting the notifications database with text makes opening the Notifications tab
            // fail.
            File.WriteAllText(Path.Combine(phone.Data, "Notifications.db3"), "pas une base");

            using var again = new Phone(phone.Data);
            again.Do("tab Notifications");
            Assert.NotEqual(0, again.Close());
            // The unhandled exception goes both to the crash log under Data/Documents and to the
            // error output as an E/Peldaria line.
            Assert.Contains("UnhandledException", File.ReadAllText(Path.Combine(phone.Data, "Documents", "PeldariaCrash.log")));
            Assert.Contains("E/Peldaria: UnhandledException", again.Errors);
        }
    }
}
