/*
 * Recycler row for one post in a day list. SetData works out whether the post counts as finished
 * for the shown day, draws the checkbox and styles the row. A checkbox tap toggles that state,
 * stamps or clears the finish date and saves the post in the background. Posts without an Id are
 * shown dimmed and cannot be toggled.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;
using System;
using System.Threading.Tasks;

namespace RaltaBex.Droid.ViewHolders
{
    public class DayPrayerDetailViewHolder : RecyclerView.ViewHolder
    {
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.textTextView)] public TextView TextTextView;
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.checkedBtn)] public ImageButton CheckedBtn;
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.forwardImage)] public ImageView ForwardImage;

        #region Variables
        public Post postItem;
        #endregion

        public DayPrayerDetailViewHolder(View itemView) : base(itemView)
        {
            Com.Lilarcor.Cheeseknife.Cheeseknife.Inject(this, itemView);

            TextTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
        }

        public void SetData(Post item, int currentDay)
        {
            if (item == null)
                return;

            postItem = item;

            TextTextView.Text = postItem.Title;

            
            // Finished ends up true only when FinishedOn is today and either currentDay equals
            // RemindEvery or, with RemindEvery 7, FinishedOn's weekday equals currentDay; every
            // other path sets false. Weekdays are DayOfWeek numbers, Sunday 0 to Saturday 6.
            // Example: FinishedOn today, RemindEvery 3 and currentDay 3 give true, while
            // FinishedOn yesterday gives false whatever the days.
            if(postItem.FinishedOn == null || 
                (postItem.FinishedOn.Value != DateTime.Today && ((int)DateTime.Today.DayOfWeek == postItem.RemindEvery 
                || (postItem.RemindEvery == 7 && (int)DateTime.Today.DayOfWeek == currentDay))))
            {
                postItem.Finished = false;
            }
            else if(postItem.FinishedOn != null && postItem.FinishedOn.Value == DateTime.Today)
            {
                if(currentDay == postItem.RemindEvery || (postItem.RemindEvery == 7 && (int)postItem.FinishedOn?.DayOfWeek == currentDay))
                {
                    postItem.Finished = true;
                }
                else
                {
                    postItem.Finished = false;
                }
            }
            else
            {
                postItem.Finished = false;
            }

            CheckedBtn.SetImageResource(postItem.Finished ? Resource.Drawable.checkbox_on : Resource.Drawable.checkbox_off);
            // Removing before adding keeps exactly one handler when a recycled holder is bound
            // again; otherwise each bind would add another toggle.
            CheckedBtn.Click -= CheckedBtn_Click;
            CheckedBtn.Click += CheckedBtn_Click;

            if(postItem.Id == null)
            {
                TextTextView.SetTextColor(ColorHelper.GetSubTextColor());
                ForwardImage.Visibility = ViewStates.Gone;
            }
            else
            {
                TextTextView.SetTextColor(ColorHelper.GetTextColor());
                ForwardImage.Visibility = ViewStates.Visible;
            }

        }

        #region Events
        private void CheckedBtn_Click(object sender, EventArgs e)
        {
            if (postItem.Id == null)
                return;

            postItem.Finished = !postItem.Finished;
            CheckedBtn.SetImageResource(postItem.Finished ? Resource.Drawable.checkbox_on : Resource.Drawable.checkbox_off);

            

            // DateTime.Today has no time part, so the date equality checks in SetData match on
            // later binds during the same day.
            if (postItem.Finished)
                postItem.FinishedOn = DateTime.Today;
            else
                postItem.FinishedOn = null;

            saveChanges();
        }

        private void saveChanges()
        {
            // Saving runs off the UI thread, and exceptions are sent to Sentry because nothing
            // observes the task.
            Task.Run(async () =>
            {
                try
                {
                    await DI.Container.GetInstance<IPostService>().UpdateItem(postItem);
                }
                catch (Exception ex)
                {
                    Sentry.SentrySdk.CaptureException(ex);
                }
            });
        }
        #endregion
    }
}
