/*
 * Backs the modal page where a single attachment is picked or photographed and then described.
 * AttachmentsComponentViewModel opens it through IPageHelpers and fills in the parent page and the
 * type list. For an existing attachment it also fills in the id, notes, visibility and type. A
 * gallery pick or camera shot is held for the preview, and its bytes are read only when
 * GetImageBytes is called. Saving only sends a message and closes the modal; nothing reaches the
 * server here.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using SYSAREN.Mobile.ApiContracts;
using SYSAREN.Mobile.Constants;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SYSAREN.Mobile.ViewModels.Attachments
{
    /// <summary>
    /// One attachment being added or edited. Save announces it (AttachmentInserted, or AttachmentUpdated
    /// when AttachmentId is set) to the page named by ParentPage, which stores it.
    /// </summary>
    public class AttachmentDetailsViewModel : BaseViewModel
    {
        ICollection<AttachmentType> _attachmentTypes;
        AttachmentType _attachmentTypeVar;
        ImageSource _image;
        string _notes;
        bool _isPublic;
        /// <summary>
        /// The last accepted pick; Image previews it, and GetImageBytes reads the bytes from it.
        /// </summary>
        FileResult _photo;

        public ICommand BackCommand { get; }
        public ICommand SelectFromGalleryCommand { get; }
        public ICommand MakePhotoCommand { get; }
        public ICommand SaveCommand { get; }

        /// <summary>
        /// Null for a new attachment; when set, Save sends AttachmentUpdated instead of
        /// AttachmentInserted.
        /// </summary>
        public int? AttachmentId { get; set; }
        public AppPages ParentPage { get; set; }

        public ICollection<AttachmentType> AttachmentTypes
        {
            get => _attachmentTypes;
            set => SetProperty(ref _attachmentTypes, value);
        }

        public AttachmentType AttachmentTypeVar
        {
            get => _attachmentTypeVar;
            set => SetProperty(ref _attachmentTypeVar, value);
        }

        public ImageSource Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }

        public string Notes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }

        public bool IsPublic
        {
            get => _isPublic;
            set => SetProperty(ref _isPublic, value);
        }

        public AttachmentDetailsViewModel(IPageHelpers pageHelpers)
        {
            Title = "Attachment";
            BackCommand = new Command(async () => await pageHelpers.PopModal());
            // Gallery picks and camera shots both go through SetPhoto, so both feed the same
            // preview and the same bytes.
            SelectFromGalleryCommand = new Command(async () => SetPhoto(await MediaPicker.PickPhotoAsync()));
            MakePhotoCommand = new Command(async () => SetPhoto(await MediaPicker.CapturePhotoAsync()));
            SaveCommand = new Command(async () =>
            {
                // The view model itself is the sender, so a subscriber reads the notes, type,
                // visibility and GetImageBytes from it.
                MessagingCenter.Send(this, AttachmentId.HasValue ? Messages.AttachmentUpdated : Messages.AttachmentInserted);
                // The modal closes right after the message, whatever a subscriber does with it.
                await pageHelpers.PopModal();
            });
        }

        void SetPhoto(FileResult photo)
        {
            // A cancelled pick keeps the picture there was.
            if (photo == null)
                return;
            _photo = photo;
            Image = ImageSource.FromFile(photo.FullPath);
        }

        /// <summary>
        /// The picture's bytes, or null when none was taken or selected.
        /// </summary>
        public async Task<byte[]> GetImageBytes()
        {
            // Null rather than an empty array means that no picture was chosen in this session.
            if (_photo == null)
                return null;

            using (var stream = await _photo.OpenReadAsync())
            using (var memory = new MemoryStream())
            {
                // The whole file is copied into memory, so the array is as large as the picture
                // file.
                await stream.CopyToAsync(memory);
                return memory.ToArray();
            }
        }
    }
}
