/*
 * Edits the reminder time for one day, identified by a key, and reports changes through a callback
 * from the caller. GetData loads the current user and picks that day's reminder, or a fresh one
 * with no time set. Tapping the text field opens a 24-hour time picker that writes the chosen time
 * into Reminder. Save sends the reminder through IUserService.MutateDayReminder, reloads and
 * closes the fragment. Delete either drops an unsaved reminder locally or calls DeleteDayReminder.
 * setColorsAndFonts redraws the widgets from the current Reminder after each of these steps.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Store.Models;
using System;
using System.Linq;

namespace RaltaBex.Droid.Fragments.Prayer.DayReminders
{
    public partial class DayReminderFragment : BaseFragment
    {
        [InjectView(Resource.Id.etReminder)]
        public EditText ETReminder;
        [InjectView(Resource.Id.ivReminder)]
        public ImageView IvReminder;
        [InjectView(Resource.Id.ivReminderDelete)]
        public ImageView IvReminderDelete;
        [InjectView(Resource.Id.tvReminder)]
        public TextView TvReminder;
        [InjectView(Resource.Id.tvTitleReminder)]
        public TextView TvTitleReminder;

        /// <summary>
        /// Key that is matched against ConfigSettings.Days for the title and against
        /// DayReminder.Day when picking the user's reminder.
        /// </summary>
        int Day;
        /// <summary>
        /// Null means no reminder; non-null with ReminderAt equal to DateTime.MinValue means a
        /// reminder whose time has not been chosen yet.
        /// </summary>
        DayReminder Reminder;
        /// <summary>
        /// Invoked after loading, saving and deleting so the caller can refresh its own view.
        /// </summary>
        Action Update;
        public DayReminderFragment(int day, Action update)
        {
            Day = day;
            Update = update;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragment_day_reminders, container, false);

            // a trick to block a click from penetrating
            v.Clickable = true;
            Cheeseknife.Inject(this, v);
            // First throws InvalidOperationException if no entry in ConfigSettings.Days has this
            // Day as its key.
            SetTitle(ConfigSettings.Days.First(d => d.Key == Day).Value);
            ShowRightBtn("Save", RightBtnTapped, ColorHelper.GetLightGrayColor());
            IvReminderDelete.Click += DeleteBtnTapped;
            ToggleBack(true);


            ETReminder.Click += ETReminder_Click;

            return v;
        }

        private void ETReminder_Click(object sender, EventArgs e)
        {
            // The picker opens at the stored time when one is set, otherwise at the current time.
            var dateToDisplay = Reminder != null && Reminder.ReminderAt != DateTime.MinValue ? Reminder.ReminderAt : DateTime.Now;
            TimePickerDialog timePickerDialog = new TimePickerDialog(BaseActivity.Instance, new EventHandler<TimePickerDialog.TimeSetEventArgs>((o, args) =>
            {
                if(Reminder == null)
                {
                    Reminder = new DayReminder { Day = Day };
                }
                // Only hour and minute come from the picker; the date is today's and seconds are
                // zero, so picking 7:05 gives today at 07:05:00, shown as "07:05".
                Reminder.ReminderAt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, args.HourOfDay, args.Minute, 0);
                ETReminder.Text = Reminder.ReminderAt.ToString("HH:mm");
                setColorsAndFonts();

            }), dateToDisplay.Hour, dateToDisplay.Minute, true);

            timePickerDialog.Show();
        }

        private async void RightBtnTapped(object sender, EventArgs e)
        {
            // Nothing is sent until a time has been picked.
            if (Reminder == null || Reminder.ReminderAt == DateTime.MinValue) return;
            IsLoading = true;
            try
            {
                var didSucceed = await DI.Container.GetInstance<RaltaBex.Interfaces.Services.IUserService>().MutateDayReminder(Reminder.Day, Reminder.ReminderAt, Reminder.Id);
                if (didSucceed)
                {
                    // GetData is async void and is not awaited, so the fragment closes without
                    // waiting for the reload to finish.
                    GetData();
                    RunOnUiThread(() =>
                    {
                        Update?.Invoke();
                        HideFragment(this, true);
                    });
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
        }
        private async void DeleteBtnTapped(object sender, EventArgs e)
        {
            if (Reminder == null || Reminder.ReminderAt == DateTime.MinValue) return;
            IsLoading = true;
            try
            {
                // A reminder with Id 0 is only cleared locally, without a service call; the
                // finally block still runs after this return and invokes Update once more.
                if(Reminder.Id == 0)
                {
                    Reminder = null;
                    Update?.Invoke();
                    RunOnUiThread(setColorsAndFonts);
                    return;
                }
                var didSucceed = await DI.Container.GetInstance<RaltaBex.Interfaces.Services.IUserService>().DeleteDayReminder(Reminder.Id);
                if (didSucceed)
                {
                    Update?.Invoke();
                    Reminder = null;
                    RunOnUiThread(setColorsAndFonts);
                }
            }
            catch (Exception ex)
            {
                ShowErrorOfType(ex);
            }
            finally
            {
                IsLoading = false;
                // Runs on every path, including errors, so after a successful delete Update is
                // invoked twice.
                Update?.Invoke();
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            GetData();
        }

        private async void GetData()
        {
            IsLoading = true;
            try
            {
                CurrentUser = await DI.Container.GetInstance<RaltaBex.Interfaces.Services.IUserService>().CurrentUser();
                // When the user has no reminder for this day, a placeholder with no time is used,
                // so Reminder is never null after loading and the delete icon stays visible even
                // though the delete guard ignores it.
                Reminder = CurrentUser.DayReminders.FirstOrDefault(dr => dr.Day == Day) ?? new DayReminder { Day = Day };
                RunOnUiThread(() =>
                {
                    Update?.Invoke();
                    setColorsAndFonts();
                });
            }
            catch (Exception)
            {
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Uses the main colour for the label and icon while Reminder exists and dark gray when it
        /// is null; the delete icon is hidden only when Reminder is null.
        /// </summary>
        private void setColorsAndFonts()
        {
            ETReminder.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            ETReminder.SetTextColor(ColorHelper.GetTextColor());
            TvReminder.SetTextColor(Reminder != null ? ColorHelper.GetMainColor() : ColorHelper.GetDarkGrayColor());
            IvReminder.SetColorFilter(Reminder != null ? ColorHelper.GetMainColor() : ColorHelper.GetDarkGrayColor(), PorterDuff.Mode.SrcAtop);
            IvReminderDelete.SetColorFilter(ColorHelper.GetDarkGrayColor(), PorterDuff.Mode.SrcAtop);
            IvReminderDelete.Visibility = Reminder is null ? ViewStates.Gone : ViewStates.Visible;
			// The field cannot take focus, so tapping it opens the time picker instead of a
			// keyboard.
			ETReminder.SetFocusable(ViewFocusability.NotFocusable);
            
            // Shows an empty field when there is no reminder or no time has been chosen.
            ETReminder.Text = Reminder != null && Reminder.ReminderAt != DateTime.MinValue ? Reminder.ReminderAt.ToString("HH:mm") : "";
            TvTitleReminder.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);

        }
    }
}
