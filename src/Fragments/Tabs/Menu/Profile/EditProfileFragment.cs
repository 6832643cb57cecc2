/*
 * Lets the user edit their profile text fields and choose a new avatar from the camera or the
 * gallery, then saves both through IUserService. OnCreateView binds the layout's views, styles
 * them and fills the fields from the shared BaseActivity.Instance.CurrentUser, and
 * OnActivityCreated attaches the back, save and photo buttons. PromptPhoto offers camera or
 * gallery. Each path asks for permissions if needed and starts an activity, and OnActivityResult
 * loads a resized bitmap into profileImage and shows a preview. SaveBtn_Click copies the fields
 * onto the shared user, uploads profileImage as PNG bytes when one was picked, reloads the user,
 * and on success runs the update callback and closes the fragment.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Dialogs;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Tabs;
using RaltaBex.Droid.Helpers;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;
using Java.Interop;
using Xamarin.Essentials;

namespace RaltaBex.Droid.Fragments.Tabs.Menu.Profile
{
    public class EditProfileFragment : BaseFragment
    {
        
        /// <summary>
        /// These views are filled by Cheeseknife.Inject in OnCreateView from their resource ids and
        /// stay null before that call.
        /// </summary>
        [InjectView(Resource.Id.profileImage)]
        public ImageView ProfileImage;
        [InjectView(Resource.Id.editBtn)]
        public ImageButton EditBtn;
        [InjectView(Resource.Id.backBtn)]
        public ImageButton BackBtn;
        [InjectView(Resource.Id.saveBtn)]
        public Button SaveBtn;
        [InjectView(Resource.Id.title)]
        public TextView Title;
        [InjectView(Resource.Id.Name_Title)]
        public TextView NameTitle;
        [InjectView(Resource.Id.name_et)]
        public EditText NameEditText;
        [InjectView(Resource.Id.Meaning_Title)]
        public TextView MeaningTitle;
        [InjectView(Resource.Id.meaning_et)]
        public EditText MeaningEditText;
        [InjectView(Resource.Id.Birth_Title)]
        public TextView BirthTitle;
        [InjectView(Resource.Id.birth_et)]
        public EditText BirthEditText;
        [InjectView(Resource.Id.Confession_Title)]
        public TextView ConfessionTitle;
        [InjectView(Resource.Id.confession_et)]
        public EditText ConfessionEditText;
        [InjectView(Resource.Id.Baptism_Title)]
        public TextView BaptismTitle;
        [InjectView(Resource.Id.baptism_et)]
        public EditText BaptismEditText;
        [InjectView(Resource.Id.Wedding_Title)]
        public TextView WeddingTitle;
        [InjectView(Resource.Id.wedding_et)]
        public EditText WeddingEditText;
        [InjectView(Resource.Id.Other_Title)]
        public TextView OtherTitle;
        [InjectView(Resource.Id.other_et)]
        public EditText OtherEditText;

        /// <summary>
        /// Created in OnCreateView and used again in OnActivityResult to read back the photo the
        /// camera wrote.
        /// </summary>
        private Helpers.CameraHelper CameraHelper;


        /// <summary>
        /// Holds the photo the user picked. It stays null until a picture is loaded, and then the
        /// save sends no image bytes.
        /// </summary>
        private Bitmap profileImage;

        /// <summary>
        /// Invoked only after a successful save. It is null when the parameterless constructor was
        /// used, so nothing is notified.
        /// </summary>
        private Action Update;

        public EditProfileFragment()
        {
        
        }
        /// <summary>
        /// The given user is stored only when no shared current user exists, so an existing one
        /// wins over the argument.
        /// </summary>
        public EditProfileFragment(User user, Action update)
        {
            if (BaseActivity.Instance.CurrentUser == null)
                BaseActivity.Instance.CurrentUser = user;
            this.Update = update;
        }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.edit_profile_layout, container, false);
            // You can now reference items in XML layout by referencing to its ID.
            Cheeseknife.Inject(this, rootView);

            CameraHelper = new CameraHelper(BaseActivity.Instance, BaseActivity.Instance);

            SetColorsAndFonts();

            Title.Text = "Me";

            // SetUserInfo writes into the bound views, so it must run after Cheeseknife.Inject.
            SetUserInfo();

            return rootView;
        }

        public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
        {

            base.OnActivityCreated(savedInstanceState);
            // Without a view the bound buttons were never injected, so no handlers are attached.
            if (View == null) return;

            BackBtn.Click += (a, b) => BaseActivity.Instance.HideFragment(this, true);

            SaveBtn.Click += SaveBtn_Click;
            EditBtn.Click += PromptPhoto;
        }

        /// <summary>
        /// This is an async void event handler, so every exception is caught here because none can
        /// reach a caller.
        /// </summary>
        private async void SaveBtn_Click(object sender, EventArgs e)
        {
            try
            {
                IsLoading = true;

                // The edits go onto the shared user object before the request, and that object is
                // what UpdateProfile receives.
                BaseActivity.Instance.CurrentUser.Name = NameEditText.Text;
                BaseActivity.Instance.CurrentUser.NameMeaning = MeaningEditText.Text;
                BaseActivity.Instance.CurrentUser.BirthText = BirthEditText.Text;
                BaseActivity.Instance.CurrentUser.ConfessionText = ConfessionEditText.Text;
                BaseActivity.Instance.CurrentUser.BaptismLong = BaptismEditText.Text;
                BaseActivity.Instance.CurrentUser.WeddingText = WeddingEditText.Text;
                BaseActivity.Instance.CurrentUser.OtherText = OtherEditText.Text;

                System.IO.MemoryStream stream = null;

                // When no new picture was chosen the stream stays null, and stream?.ToArray()
                // below passes null image bytes.
                if (profileImage != null)
                {
                    stream = new System.IO.MemoryStream();
                    // PNG is lossless, so Android ignores the quality argument of 0.
                    await profileImage.CompressAsync(Bitmap.CompressFormat.Png, 0, stream);
                    stream.Position = 0;
                }


                bool res = await DI.Container.GetInstance<IUserService>().UpdateProfile(BaseActivity.Instance.CurrentUser, stream?.ToArray());
                // The shared user is replaced with the service's copy whether or not the update
                // succeeded.
                BaseActivity.Instance.CurrentUser = await DI.Container.GetInstance<IUserService>().CurrentUser();
                if (res)
                {
                    Update?.Invoke();
                    // The menu is rebuilt only after the refreshed user has been stored, so it
                    // reads the new values.
                    BaseActivity.Instance.SetupMenu();
                    BaseActivity.Instance.HideFragment(this, true);

                }
                else
                {
                    AlertHelperClass.ShowAlert(BaseActivity.Instance, "oeps", "profile_error", LanguageHelper.GetLocalized("ok"), (b, args) =>
                    {
                    });
                   
                }
            }
            catch (Exception ex)
            {
                ShowErrorOfType(ex);
            }
            finally
            {
                // Runs on success, failure and exception alike, so the loading state is always
                // cleared.
                IsLoading = false;
            }
        }

        private void SetUserInfo()
        {
            // With no user, the fields keep whatever the layout gives them.
            if (BaseActivity.Instance.CurrentUser == null) return;

            // A null name and an empty name both become "".
            NameEditText.Text = (string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.Name)) ? "" : BaseActivity.Instance.CurrentUser.Name;
            MeaningEditText.Text = BaseActivity.Instance.CurrentUser.NameMeaning;
            BirthEditText.Text = BaseActivity.Instance.CurrentUser.BirthText;
            ConfessionEditText.Text = BaseActivity.Instance.CurrentUser.ConfessionText;
            BaptismEditText.Text = BaseActivity.Instance.CurrentUser.BaptismLong;
            WeddingEditText.Text = BaseActivity.Instance.CurrentUser.WeddingText;
            OtherEditText.Text = BaseActivity.Instance.CurrentUser.OtherText;
            // The blank placeholder is set first, so it remains when there is no avatar URL.
            ProfileImage.SetImageResource(Resource.Drawable.profile_blank);
            if (BaseActivity.Instance.CurrentUser.AvatarURL != null) ImageResizerHelper.SetImage(BaseActivity.Instance, CurrentUser.AvatarId, CurrentUser.AvatarURL, ProfileImage, true);

        }

        private void SetColorsAndFonts()
        {
            Title.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            // The chained assignment gives all seven section titles the same typeface.
            NameTitle.Typeface = MeaningTitle.Typeface = BirthTitle.Typeface = ConfessionTitle.Typeface = BaptismTitle.Typeface = WeddingTitle.Typeface = OtherTitle.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            NameEditText.Typeface = MeaningEditText.Typeface = BirthEditText.Typeface = ConfessionEditText.Typeface = BaptismEditText.Typeface = WeddingEditText.Typeface = OtherEditText.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);

            ProfileImage.Background = ColorHelper.GetBorder(ColorHelper.GetLightPinkColor(), 2, ColorHelper.GetBackgroundColor(), 45, BaseActivity.Instance);

            SaveBtn.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(),1, ColorHelper.GetBackgroundColor(), 15, BaseActivity.Instance);

        }

        /// <summary>
        /// Only two request codes are handled here. Any other code goes straight to the base
        /// implementation.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // 666 is the request code that CameraButton_TouchUpInside passes when starting the
            // camera. The image is read through CameraHelper rather than from data, and this
            // branch returns before the base call.
            if (requestCode == 666)
            {
                var bitmapResult = CameraHelper.LoadAndResizeBitmap(BaseActivity.Instance, 1024, 1024);
                // Item1 is the resized bitmap kept for upload, and Item2 is what Glide loads for
                // the on-screen preview.
                if (bitmapResult.Item1 != null)
                {
                    this.profileImage = bitmapResult.Item1;

                    Glide.With(BaseActivity.Instance).Load(bitmapResult.Item2).Into(this.ProfileImage);
                }
                return;
            }
            else if (requestCode == ImageHelper.REQUEST_PICK_IMAGE)
            {
                try
                {
                    // When no intent comes back, nothing is loaded and the base call is skipped.
                    if (data == null) return;

                    // Gallery picks are scaled to a 900 by 900 target, while camera shots use 1024
                    // by 1024.
                    int targetWidth = 900;
                    int targetHeight = 900;

                    var selectedimg = data.Data;
                    String tempPath = ImageFilePath.GetPath(BaseActivity.Instance, selectedimg);
                    Java.IO.File file = new Java.IO.File(tempPath);
                    this.profileImage = BitmapHelpers.LoadAndResizeBitmap(file.Path, targetWidth, targetHeight);
                    // The rotated result replaces the loaded bitmap, and the null check below
                    // applies to that result.
                    this.profileImage = BitmapHelpers.rotateImageIfRequired(Activity, profileImage, selectedimg, tempPath);
                    if (this.profileImage != null)
                    {
                        RunOnUiThread(() =>
                        {
                            // The preview is loaded from the picked URI, not from the resized
                            // bitmap that will be uploaded.
                            Glide.With(BaseActivity.Instance).Load(selectedimg).Into(this.ProfileImage);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // If the failure happens after the first assignment, profileImage may still
                    // hold the bitmap that was loaded.
                    Android.Util.Log.Debug(Tag, ex.Message);
                    
                    RunOnUiThread(()=> Helpers.AlertHelperClass.ShowAlert(BaseActivity.Instance, "Oeps!", ex.Message, "OK", null));
                    
                }

            }
            base.OnActivityResult(requestCode, resultCode, data);

        }


        void PromptPhoto(object sender, EventArgs e)
        {

            ActionSheetDialog dialog = new ActionSheetDialog((BaseActivity.Instance));

            dialog.AddButton("Take a picture", CameraButton_TouchUpInside, Color.DodgerBlue);

            dialog.AddButton("Choose photo", PhotoLibButton_TouchUpInside, Color.DodgerBlue);

            // Cancel has no handler and only dismisses the sheet.
            dialog.AddButton("Cancel", null, Color.DodgerBlue);

            dialog.Show();
        }

        void CameraButton_TouchUpInside(object sender, EventArgs e)
        {
            // Registers this handler as the activity's retry, so a later grant re-enters it and
            // reaches the camera branch.
            BaseActivity.Instance.PermissionGranted = (a, b) =>
            {
                CameraButton_TouchUpInside(null, null);
            };
            // Only the camera permission is checked here, but the request below also asks for both
            // storage permissions.
            if (BaseActivity.Instance.hasPermissions(new string[]{
                    Android.Manifest.Permission.Camera}))
            {
                var intent = CameraHelper.GetCameraIntent();
                StartActivityForResult(intent, 666);
            }
            else
            {
                BaseActivity.Instance.GetPermissions(new string[]{
                    Android.Manifest.Permission.Camera,  Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage},(a,b)=>
                    {
                        // The retry runs only if the camera permission is actually held after the
                        // request, which avoids looping on a denial.
                        if (BaseActivity.Instance.hasPermissions(Android.Manifest.Permission.Camera)) CameraButton_TouchUpInside(null,null);
                    }, 123);
            }

        }
        void PhotoLibButton_TouchUpInside(object sender, EventArgs e)
        {
            // Same retry pattern as the camera path, but both storage permissions are required
            // before the picker opens.
            BaseActivity.Instance.PermissionGranted = (a, b) =>
            {
                PhotoLibButton_TouchUpInside(null, null);
            };
            if (!BaseActivity.Instance.hasPermissions(new string[]{
                    Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage}))
            {
                BaseActivity.Instance.GetPermissions(new string[]{
                    Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage},(a,b)=>
                    {
                        // The flag b gates the retry, so a denial ends the flow without reopening
                        // the request.
                        if (b) PhotoLibButton_TouchUpInside(null,null);
                    }, 999);
            }
            else
            {
                // The pick intent targets external images, and its result is handled in the
                // REQUEST_PICK_IMAGE branch of OnActivityResult.
                var imageIntent = new Intent(
                    Intent.ActionPick,
                    Android.Provider.MediaStore.Images.Media.ExternalContentUri);
                imageIntent.SetType("image/*");
                StartActivityForResult(
                    Intent.CreateChooser(imageIntent, "Select photo"), ImageHelper.REQUEST_PICK_IMAGE);

            }
            
        }
    }
}
