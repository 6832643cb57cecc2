/*
 * Shows the stored values for one label title and type, with a localized custom-label entry pinned
 * at the top. The user can pick a value or swipe one away. For type "books" with title "book
 * title", values come from the current user's book list; otherwise they come from the history
 * label repository. Picking passes the value to Tapped and closes the fragment. Swiping left
 * deletes the value in the background and then reloads through GetItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SimpleInjector;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Adapters;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;
using Sentry;
using static Android.Content.ClipData;
using R = Xamarin.Essentials.Platform;

namespace RaltaBex.Droid.Fragments.Categories
{
    public class LabelCategoryFragment : BaseFragment
    {
        [InjectView (Resource.Id.recycler)]
        RecyclerView RecyclerView;
        [InjectView (Resource.Id.btnBack)]
        ImageButton BackBtn;

        private LabelCategoryAdapter Adapter;
        private List<string> Items = new List<string>();

        public Action<string> Tapped;
        string StringTitle { get; set; }
        string Type;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public LabelCategoryFragment(string type, string title)
        {
            StringTitle = title;
            Type = type;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_category_label, container, false);
			// A clickable root consumes touches on empty space, so they do not reach the views
			// beneath this fragment.
			view.Clickable = true;
            Cheeseknife.Inject(this, view);

            SetTitle(StringTitle);
            ToggleBack(true);

            var swipeHelper = new Helpers.SwipeToActionRecyclerView(0, ItemTouchHelper.Left, BaseActivity.Instance, (int toDeletePos) =>
             {
                 // The value is read on the UI thread before the background task starts. Later
                 // changes to Items therefore do not change which value is deleted.
                 var tappedToDelete = Items.ElementAt(toDeletePos);
                 IsLoading = true;
                 Task.Run(async () =>
                 {
                     try
                     {
                         if (Type == "books")
                         {

                             // Book titles are removed from the user's profile, except "bible"
                             // (compared in lower case). A failure here is swallowed and not sent
                             // to Sentry.
                             if (StringTitle.ToLower() == "book title" && tappedToDelete.ToLower() != "bible")
                             {
                                 try
                                 {
                                     var user = await DI.Container.GetInstance<IUserService>().CurrentUser();
                                     user.Books.Remove(tappedToDelete);
                                     await DI.Container.GetInstance<IUserService>().UpdateProfile(user);
                                 }
                                 catch (Exception ex)
                                 { }
                             }

                         }
                         // Together these checks run repository deletion whenever the title is not
                         // "book title", whatever the type. For example, type "books" with title
                         // "author" deletes from the repository, while type "notes" with title
                         // "book title" deletes nothing.
                         if (Type != "books" || StringTitle.ToLower() != "book title")
                         {
                             if (StringTitle.ToLower() != "book title")
                                 await DI.Container.GetInstance<IHistoryLabelRepository>().DeleteForLabel(StringTitle, Type.ToLower(), tappedToDelete);

                         }
                     }
                     catch (Exception ex)
                     {
                         SentrySdk.CaptureException(ex);
                     }
                     finally
                     {
                         // The reload sits in finally, so it runs whether or not deletion
                         // succeeded. It is posted to the UI thread because this code runs on a
                         // background task.
                         RunOnUiThread(() =>
                         {
                             GetItems();
                             IsLoading = false;
                         });
                     }
                 });
             });
            var itemTouchHelper = new ItemTouchHelper(swipeHelper);
            itemTouchHelper.AttachToRecyclerView(RecyclerView);
            var layoutManager = new LinearLayoutManager(Activity);
            layoutManager.Orientation = LinearLayoutManager.Vertical;
            RecyclerView.SetLayoutManager(layoutManager);
            Adapter = new LabelCategoryAdapter(BaseActivity.Instance, new List<string>(), (string selected) =>
            {
                // Tapped is raised before the fragment hides itself.
                Tapped?.Invoke(selected);
                HideFragment(this);
            });
            RecyclerView.SetAdapter(Adapter);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Loading starts only once the adapter exists, because GetItems ends by handing its
            // result to Adapter.
            GetItems();
        }

        async Task GetItems()
        {
            IsLoading = true;
            try
            {
                if (Type == "books")
                {
                    if (StringTitle.ToLower() == "book title")
                    {
                        var user = await DI.Container.GetInstance<IUserService>().CurrentUser();
                        this.Items = user.Books;
                        // In every successful path the custom label is inserted first. The adapter
                        // shows row 0 as an editable field instead of its text.
                        this.Items.Insert(0, LanguageHelper.GetLocalized("customLabel"));
                        return;
                    }
                    else
                    {
                        var labels = await DI.Container.GetInstance<IHistoryLabelRepository>().GetForLabel(StringTitle, Type.ToLower());
                        // Stored values equal to the localized custom label are dropped before it
                        // is re-inserted, so it appears only once, at the top.
                        this.Items = labels.Select(v => v.Value).Where(v => v != LanguageHelper.GetLocalized("customLabel")).ToList();
                        this.Items.Insert(0, LanguageHelper.GetLocalized("customLabel"));
                        return;
                    }
                }
                var result = await DI.Container.GetInstance<IHistoryLabelRepository>().GetForLabel(StringTitle, Type.ToLower());
                this.Items = result.Select(v => v.Value).Where(v => v != LanguageHelper.GetLocalized("customLabel")).ToList();
                this.Items.Insert(0, LanguageHelper.GetLocalized("customLabel"));
            }
            catch (Exception ex)
            {
                // Returning from the catch still runs finally. After a failed load, the adapter is
                // given whatever Items held before, and loading is cleared.
                return;
            }
            finally
            {
                RunOnUiThread(() =>
                {
                    Adapter.SetItems(Items);
                });
                IsLoading = false;
            }

        }
    }
}
