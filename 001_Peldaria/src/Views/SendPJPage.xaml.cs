using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Peldaria.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Peldaria.Models;
using Peldaria.Services;
using Xamarin.Forms;
using Peldaria.Interfaces;

namespace Peldaria.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendPJPage : ContentPage
    {
        readonly ImageTemp _localImageTemp;
        readonly IList<AttachmentDocumentType> _listAttachmentTypes;
        bool noSendInProgress;
        public bool NoSendInProgress
        {
            get => noSendInProgress;
            set
            {
                noSendInProgress = value;
                OnPropertyChanged(nameof(NoSendInProgress));
            }
        }

        public SendPJPage()
        {
            InitializeComponent();
            _localImageTemp = new ImageTemp();
            _listAttachmentTypes = App.AttachmentHelper.ListAttachmentTypes;

            // The send button's IsEnabled is bound to NoSendInProgress on this page.
            BindingContext = this;
        }

        private void DisableButtons()
        {
            BtnTakePhoto.IsEnabled = false;
            FrameBtnTakePhoto.Opacity = 0.3;
            BtnPickPhotoFromGallery.IsEnabled = false;
            FrameBtnPickPhotoFromGallery.Opacity = 0.3;
            BtnSendPhoto.IsEnabled = false;
            FrameBtnSendPhoto.Opacity = 0.3;
        }

        /// <summary>
        /// A true value enables again the buttons that an earlier false call disabled; the send
        /// button goes back to its NoSendInProgress binding.
        /// </summary>
        private void AllowEdits(bool yes, string title)
        {
            Title = title;

            if (!yes)
            {
                DisableButtons();
            }
            else
            {
                BtnTakePhoto.IsEnabled = true;
                FrameBtnTakePhoto.Opacity = 1;
                BtnPickPhotoFromGallery.IsEnabled = true;
                FrameBtnPickPhotoFromGallery.Opacity = 1;
                BtnSendPhoto.SetBinding(IsEnabledProperty, nameof(NoSendInProgress));
                FrameBtnSendPhoto.Opacity = 1;
            }
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The list is filled only once, so a document type chosen earlier is kept when the
            // page reappears.
            if (PickerDocumentType.ItemsSource == null)
            {
                // On rempli la liste déroulante avec les types de documents
                PickerDocumentType.ItemsSource = _listAttachmentTypes.OrderBy(att => att.OrderNumber).Select(att => att.Name).ToList();

            }

            // The handler is attached on every appearance and removed in OnDisappearing. That
            // pairing keeps one subscription at a time, so each selection change saves only once.
            PickerDocumentType.SelectedIndexChanged += PickerDocumentType_SelectedIndexChanged;

            if (await App.AuthUser.IsUserConnectedAsync())
            {
                // On vérife si les types chargés
                if (PickerDocumentType.ItemsSource.Count > 0)
                {
                    AllowEdits(true, "Pièce jointe");
                }
                else
                {
                    AllowEdits(false, "Pièce jointe (Types manquants)");
                }
            }
            else
            {
                AllowEdits(false, "Pièce jointe (Hors-Ligne)");
            }
            
            // The send button's IsEnabled follows NoSendInProgress through its binding.
            NoSendInProgress = true;           

        }
        /// <summary>
        /// Changing the type after a photo is loaded replaces the record with one under the new
        /// type ID and a new name.
        /// </summary>
        private async void PickerDocumentType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The record saved before under the former type, by its name, goes first.
            await App.ImageTempDatabase.DeleteImageTempAsync(_localImageTemp.GetModel());
            // On enregistre les valeures choisies pour le prochain envoi
            await SaveImageToDb();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            PickerDocumentType.SelectedIndexChanged -= PickerDocumentType_SelectedIndexChanged;
        }

        // EVENEMENTS
        // **********

        // Faire une Photo
        public async void BtnTakePhotoClicked(object sender, EventArgs args)
        {
            await TakePhotoAsync();
            // If the capture is cancelled the path is null, so the preview is set to an image from
            // a null file.
            ImagePhotoPrise.Source = ImageSource.FromFile(_localImageTemp.Path);
        }

        // Vider le cache image
        public void ClearPhotoArea()
        {
            _localImageTemp.Path = null;
            ImagePhotoPrise.Source = null;
        }


        // Envoyer la Photo
        public async void BtnSendPhotoClicked(object sender, EventArgs args)
        {
            if (_localImageTemp.Path != null)
            {
                if (PickerDocumentType.SelectedItem == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Erreur de saisie", "Veuillez sélectionner un type de document", "Fermer");

                }
                else
                {
                    NoSendInProgress = false;
                    BtnSendPhoto.Text = "Envoi en cours...";

                    if (await App.AuthUser.IsUserConnectedAsync())
                    {
                        // When the upload fails, the stored temp record is not deleted. It stays
                        // on the device, and the notification records its file size.
                        if (await ImageHelper.UploadPhoto(_localImageTemp))
                        {

                            await App.NotificationDatabase.SaveNotifAsync(new Models.Notification(PickerDocumentType.SelectedItem + " envoyé(e)", DateTime.Now, "#00D882", "PJ_Icon.jpg"));
                            // The temp record is removed only after the upload succeeded and the
                            // success notification was saved.
                            await App.ImageTempDatabase.DeleteImageTempAsync(_localImageTemp.GetModel());
                            DependencyService.Get<IMessage>().ShortAlert("Pièce jointe envoyée");
                        }
                        else
                        {
                            FileInfo CurFile = new FileInfo(_localImageTemp.Path);
                            long FileSize = CurFile.Length;

                            await App.NotificationDatabase.SaveNotifAsync(new Models.Notification(PickerDocumentType.SelectedItem + $" conservé(e) pour envoi ultérieur ({FileSize} bytes)", DateTime.Now, "#00D882", "PJ_Icon.jpg"));
                            DependencyService.Get<IMessage>().ShortAlert("Pièce jointe sauvegardée");

                        }

                        // The path is cleared after either outcome, so the next send requires a
                        // new photo.
                        ClearPhotoArea();
                        
                        NoSendInProgress = true;
                        BtnSendPhoto.Text = "Envoyer le document";

                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Erreur réseau", "La pièce jointe sera envoyée automatiquement à la prochaine connexion", "Fermer");
                    }

                    // This reset also runs on the offline branch, which never clears the photo
                    // area. The photo therefore stays selected there.
                    NoSendInProgress = true;
                    BtnSendPhoto.Text = "Envoyer le document";
                }
            }
            else
            {
                if (PickerDocumentType.SelectedItem == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Erreur de saisie", "Veuillez sélectionner une photo et un type de document", "Fermer");

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Erreur de saisie", "Veuillez sélectionner une photo", "Fermer");

                }
            }
        }

        // FONCTIONS
        // *********
        public async Task TakePhotoAsync()
        {
            if (!MediaPicker.IsCaptureSupported)
            {
                // Appareil photo non supporté
                await Application.Current.MainPage.DisplayAlert("Fonctionnalité non supportée", "Appareil photo non supporté", "Fermer");
                return;
            }

            try
            {
                var photo = await MediaPicker.CapturePhotoAsync();
                await LoadPhotoAsync(photo);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Fonctionnalité Photo non supportée par l'appareil
                await Application.Current.MainPage.DisplayAlert("Fonctionnalité non supportée", "Erreur : " + fnsEx.Message, "Fermer");
            }
            catch (PermissionException pEx)
            {
                // Permission Photo manquante
                await Application.Current.MainPage.DisplayAlert("Permission manquante", "Erreur : " + pEx.Message, "Fermer");
            }
        }

        // Charger l'image avec compression si nécessaire
        public async Task LoadPhotoAsync(FileResult photo)
        {
            // canceled    
            if (photo == null)
            {
                // A null FileResult means the user cancelled. Clearing the path keeps an earlier
                // photo from being sent by mistake.
                _localImageTemp.Path = null;
                return;
            }
            // save the file into local storage 
            var newFile = Path.Combine(FileSystem.CacheDirectory, photo.FileName);

            using (var stream = await photo.OpenReadAsync())
            {
                // Variable pour récupérer l'image dans un tableau de bytes
                byte[] imageBytes;
                using (var memoryStream = new MemoryStream())
                {
                    await stream.CopyToAsync(memoryStream);
                    memoryStream.Position = 0;
                    imageBytes = memoryStream.ToArray();
                    // Rewinding the source stream here is what lets the uncompressed branch copy
                    // the same stream into the cache file again. That only works if the stream
                    // returned by OpenReadAsync is seekable.
                    stream.Position = 0;
                }

                // Seuil de compression en octets
                int TailleMaxImage = 10000000;

                if (imageBytes.Length > TailleMaxImage)
                {
                    // Calcul du pourcentage de compression de l'image pour atteindre environ 9 Mo
                    int PourcentageCompression = (int)(9000000L * 100 / imageBytes.Length);

                    // Compression de l'image 
                    DependencyService.Get<IImageCompressionService>().CompressImage(imageBytes, newFile, PourcentageCompression);

                }
                else // sinon, pas de compression, et on copie le fichier
                {
                    // File.Create truncates a longer file with the same name already in the cache.
                    using (var newStream = File.Create(newFile))
                    {
                        await stream.CopyToAsync(newStream);
                    }
                }
            }

            _localImageTemp.Path = newFile;

            await SaveImageToDb();

        }

        // Enregistrement en local device
        private async Task SaveImageToDb()
        {
            // Nothing is stored until both a document type and a photo path are set. This check is
            // why the picker handler and LoadPhotoAsync can both call this method without caring
            // which one runs first.
            if (PickerDocumentType.SelectedItem != null && !String.IsNullOrEmpty(_localImageTemp.Path)) // On empêche de sauvegarder en base avec une image et un type vide
            {
                // Recherche du conducteur connecté
                var p = (await App.AuthUser.CurrentUserAsync()).LastName;
                var typeStr = PickerDocumentType.SelectedItem.ToString();
                // FirstOrDefault returns null when no type has exactly this name, and reading .ID
                // would then throw. The picker is filled from these same names, so a match is
                // expected.
                _localImageTemp.DocumentType = _listAttachmentTypes.FirstOrDefault(att => att.Name == typeStr).ID;
                // The name is built as type ID, driver last name, then a timestamp to the second.
                // Two saves within the same second therefore produce the same name.
                _localImageTemp.Name = $"{_localImageTemp.DocumentType}_{p}_{DateTime.Now:yyyyMMddHHmmss}";

                await App.ImageTempDatabase.SaveImageTempAsync(_localImageTemp.GetModel());
            }
        }

        // PickPhotoFromGallery
        private async void BtnPickPhotoFromGalleryClicked(object sender, EventArgs e)
        {
            // On recupère la photos sélectionnée de la galerie
            await PickPhotoFromGalleryAsync();
            // On affiche l'image
            ImagePhotoPrise.Source = ImageSource.FromFile(_localImageTemp.Path);

            // On affiche les composants qui étaient masqués
            FramePhotoPrise.IsVisible = true;
            FrameBtnSendPhoto.IsVisible = true;
        }

        public async Task PickPhotoFromGalleryAsync()
        {
            try
            {
                // Appelle le composant du device pour sélectionner une image
                var photo = await MediaPicker.PickPhotoAsync();
                await LoadPhotoAsync(photo);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Fonctionnalité Photo non supportée par l'appareil
                await Application.Current.MainPage.DisplayAlert("Fonctionnalité non supportée", "Erreur : " + fnsEx.Message, "Fermer");
            }
            catch (PermissionException pEx)
            {
                // Permission Photo manquante
                await Application.Current.MainPage.DisplayAlert("Permission manquante", "Erreur : " + pEx.Message, "Fermer");
            }
        }

        // Sauvegarde Notification en local
        public async Task SaveLoggedInNotifications()
        {
            Models.Notification noti = new Models.Notification("Pièce jointe envoyée", DateTime.Now, "#00D882", "PJ_Icon.jpg");
            await App.NotificationDatabase.SaveNotifAsync(noti);
        }

    }
}
