/*
 * Lets the user choose between keeping data only on the device or also on the server. OnCreateView
 * binds and styles the views, then GetUser loads the current user and SetList builds two
 * selectable rows, checked to match CurrentUser.AppUsage. Tapping a row redraws the check marks;
 * if the choice differs from the stored one, a dialog asks for confirmation. Confirming local
 * saves the profile, calls GetAllOffline with progress and then DeleteAllOffline; confirming
 * remote saves the profile and calls UploadAllOnline with progress. Transfer progress appears in a
 * shared activity-level text view, and cancelling either dialog reloads the user so the rows are
 * rebuilt from the stored choice.
 */
using System;
using System.Collections.Generic;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;

namespace RaltaBex.Droid.Fragments.Tabs.Menu.Settings
{
    /// <summary>
    /// Registers the Java-side class name, so Android can find and recreate the fragment under this
    /// name.
    /// </summary>
    [Register("StorageFragment")]
    public class StorageFragment : BaseFragment
    {

        [InjectView(Resource.Id.backBtn)]
        public ImageButton BackBtn;
        [InjectView(Resource.Id.backTextBtn)]
        public Button BackTextBtn;

        [InjectView(Resource.Id.title)]
        public TextView Title;
        [InjectView(Resource.Id.text1)]
        public TextView Text1;
        [InjectView(Resource.Id.text2)]
        public TextView Text2;

        /// <summary>
        /// A LinearLayout used as a plain container; SetList fills it with one inflated row per
        /// storage option.
        /// </summary>
        [InjectView(Resource.Id.listView)]
        public LinearLayout ListView;

        /// <summary>
        /// Created on the first progress report and reused for later ones. When a transfer finishes
        /// it is removed through BaseActivity.Instance.RemoveProgressView.
        /// </summary>
        TextView ProgressView;

        public StorageFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_storage, container, false);

            Cheeseknife.Inject(this, view);

            SetColorsAndFonts();

            Title.Text = "Storage";
            Text1.Text = ConfigSettings.StorageTitle;
            Text2.Text = ConfigSettings.StorageText;

            // Loading is flagged before GetUser, which sets the flag again and clears it when
            // done.
            IsLoading = true;
            GetUser();

            return view;
        }

        /// <summary>
        /// Fetches the user only when none is cached or force is true, then rebuilds the rows.
        /// Being async void, it cannot be awaited by callers, so any error is caught here and
        /// passed to ShowErrorOfType. The dialog cancel callbacks pass force, so the rows show the
        /// stored choice again instead of the row that was just tapped.
        /// </summary>
        async void GetUser(bool force = false)
        {
            IsLoading = true;
            try
            {
                if (CurrentUser == null ||  force)
                {
                    CurrentUser = await DI.Container.GetInstance<IUserService>().CurrentUser();
                }
                RunOnUiThread(() =>
                {
                    SetList();
                });
            }
            catch (Exception ex)
            {
                ShowErrorOfType(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }
        /// <summary>
        /// Clears the container before adding rows, so repeated calls never duplicate them. The
        /// order is fixed: the remote option first, then local.
        /// </summary>
        void SetList()
        {
            RunOnUiThread(() =>
            {
                ListView.RemoveAllViews();
                var items = new List<AppUsage>() { AppUsage.Backend, AppUsage.Local };
                foreach (var item in items)
                {
                    View view = LayoutInflater.Inflate(Resource.Layout.item_storage, null);
                    // The tag records which option the row stands for; VOnClick reads it back to
                    // compare rows and to pick the storage type.
                    view.Tag = item == AppUsage.Backend ? 2222 : 1111;
                    ImageButton img1 = view.FindViewById<ImageButton>(Resource.Id.profileImageView);
                    TextView text1 = view.FindViewById<TextView>(Resource.Id.storageTitle);
                    TextView text2 = view.FindViewById<TextView>(Resource.Id.storageSubtitle);

                    // Not clickable, so the image does not consume taps meant for the row's click
                    // handler.
                    img1.Clickable = false;
                    // The check image marks the option equal to the user's current AppUsage, so
                    // when AppUsage is Backend or Local exactly one row is checked.
                    img1.SetImageResource(CurrentUser.AppUsage == item ? Resource.Drawable.check : Resource.Drawable.uncheck);

                    text1.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
                    text1.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                    text1.SetTextColor(ColorHelper.GetPurpleColor());
                    text1.Text = item == AppUsage.Backend ? "Remote" : "Local";

                    text2.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
                    text2.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                    text2.SetTextColor(ColorHelper.GetTextColor());
                    text2.Text = item == AppUsage.Backend ? "Data will be saved locally and on the server." : "Data will be saved locally.";

                    // Every row shares this handler, and the row view itself arrives as the
                    // sender.
                    view.Click += VOnClick;

                    ListView.AddView(view);
                }
            });

        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (View == null) return;

            // The back button closes this fragment through the activity.
            BackBtn.Click += (a, b) => { BaseActivity.Instance.HideFragment(this); };
        }

        /// <summary>
        /// Receives count and total from the post service's progress callback. For example,
        /// "Downloading" with (3, 10) shows "Downloading data" on one line and "3 of 10" on the
        /// next. The work is sent to the UI thread because it creates or updates a view.
        /// </summary>
        void ShowProgress(string action, (int count, int total) tuple)
        {
            RunOnUiThread(() =>
            {
                if (ProgressView == null)
                {
                    ProgressView = BaseActivity.Instance.AddProgressTV();
                }
                ProgressView.Text = $"{action} data\n{tuple.count} of {tuple.total}";
            });
        }

        /// <summary>
        /// The check marks are redrawn first, before any confirmation. A switch starts only when
        /// the tapped type differs from CurrentUser.AppUsage, so tapping the row that is already
        /// active just redraws the marks.
        /// </summary>
        void VOnClick(object sender, EventArgs e)
        {
            var btn = sender as View;
            if (btn == null) return;
            for (int i = 0; i < ListView.ChildCount; i++)
            {
                View v = ListView.GetChildAt(i);
                var img = v.FindViewById<ImageView>(Resource.Id.profileImageView);
                img.SetImageResource(v.Tag == btn.Tag ? Resource.Drawable.check : Resource.Drawable.uncheck);
            }

            // A row tagged as local maps to Local; any other tag is treated as Backend.
            var type = (int)btn.Tag == 1111 ? AppUsage.Local : AppUsage.Backend;
            if (type == AppUsage.Local && CurrentUser.AppUsage != AppUsage.Local)
            {
                // Continue runs the switch to local storage; Cancel reloads the user so the check
                // marks return to the stored choice.
                AlertHelperClass.ShowCustomView("Local storage", "All your data will be downloaded from the server and stored locally. Data on the server (except account data) will be permanently deleted.", "Continue", async (h, ev) =>
                {
                    IsLoading = true;
                    try
                    {
                        // The choice is set on the cached user before saving, and the user is then
                        // reloaded so CurrentUser matches what the service returns.
                        CurrentUser.AppUsage = AppUsage.Local;
                        var res = await DI.Container.GetInstance<IUserService>().UpdateProfile(CurrentUser);
                        CurrentUser = await DI.Container.GetInstance<IUserService>().CurrentUser();
                        // Each step runs only if the one before reported success: profile update,
                        // then download of all posts with progress, then deletion. If any step
                        // returns false, the handler stops without a message. The progress view is
                        // removed only from the completion dialog's callback.
                        if (res)
                        {
                            var success = await DI.Container.GetInstance<IPostService>().GetAllOffline((tuple) => ShowProgress("Downloading", tuple));
                            if (success)
                            {
                                var success2 = await DI.Container.GetInstance<IPostService>().DeleteAllOffline();
                                if (success2)
                                {
                                    AlertHelperClass.ShowCustomView("Download complete", "All your data has been downloaded from the server and stored locally. Data on the server (except account data) has been permanently deleted.", "Ok",
                                    (send, a) =>
                                    {
                                        BaseActivity.Instance.RemoveProgressView();
                                        // The screen closes only after the user dismisses the
                                        // completion dialog.
                                        HideFragment(this);
                                    });
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowErrorOfType(ex);
                    }
                    finally
                    {
                        IsLoading = false;
                    }
                }, "Cancel", (s, args) => {
                    GetUser(true);
                });
            }
            // Because type holds a single value, at most one of the two branches can run.
            if (type == AppUsage.Backend && CurrentUser.AppUsage != AppUsage.Backend)
            {
                AlertHelperClass.ShowCustomView("Remote storage", "All items from now on will be saved on the server too. Data will also be locally stored on this devices to enhance performance.", "Ok",
                async (t, ev) =>
                {
                    try
                    {
                        IsLoading = true;
                        CurrentUser.AppUsage = AppUsage.Backend;
                        var res = await DI.Container.GetInstance<IUserService>().UpdateProfile(CurrentUser);
                        CurrentUser = await DI.Container.GetInstance<IUserService>().CurrentUser();
                        if (res)
                        {
                            // The upload's result is not checked: once it finishes, the progress
                            // view is removed and the screen closes.
                            await DI.Container.GetInstance<IPostService>().UploadAllOnline((tuple) => ShowProgress("Uploading", tuple));
                            BaseActivity.Instance.RemoveProgressView();
                            HideFragment(this);
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowErrorOfType(ex);
                    }
                    finally
                    {
                        IsLoading = false;
                    }
                }, "Cancel", (x, args) => {
                    GetUser(true);
                });
            }
        }

        /// <summary>
        /// Applies fonts and the accent color to the bound header views, so it must run after
        /// Cheeseknife.Inject has filled them.
        /// </summary>
        void SetColorsAndFonts()
        {
            Text1.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            Text2.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            Text1.SetTextColor(ColorHelper.GetPurpleColor());
            Title.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            BackTextBtn.Typeface = FontHelper.GetSFTextSemiBold(BaseActivity.Instance);
        }
    }
}
