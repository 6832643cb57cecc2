/*
 * Compact audio player row built in code by SetView: a play button, a seek bar over a tinted
 * strip, a remaining-time label and an optional delete button. The audio comes from a remote URL,
 * a local file path, or raw bytes written to a cache file. Remote audio is downloaded when needed,
 * and its path is then kept in LocalFilePath. The MediaPlayer receives the file once, tracked by
 * DataSourceSet, and a 200 ms timer pushes position and remaining time to the UI while playing.
 * Completion resets the player, and a user seek pauses playback.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using RaltaBex.Droid.Helpers;
using Java.IO;
using System.Timers;
using RaltaBex.Helpers;
using RaltaBex.Store.Enums;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Droid.Fragments.Base;
using System.Threading.Tasks;

namespace RaltaBex.Droid.Views
{
    public class AudioPlayerView : RelativeLayout
    {
        Context _Context;

        Status Status;

        SeekBar Seekbar;
        TextView TVDuration;
        ImageButton IBPlay;
        ImageButton IBDelete;
        LinearLayout SeekbarBgV;

        string AudioUrl;
        string LocalFilePath;

        byte[] AudioBytes;
        Timer Timer;
        MediaPlayer Player;

        bool IsSeeking;
        /// <summary>
        /// True once Player has been given LocalFilePath and prepared. It is cleared on completion
        /// because Reset returns the MediaPlayer to its idle state, and the source must then be set
        /// and prepared again before the next start.
        /// </summary>
        bool DataSourceSet;
        bool IsLocal;

        Action<int> Delete;
        int ItemId;

        /// <summary>
        /// Sizes are in dp and SetView converts them to pixels. IBPlayDeleteWidth sets both sides
        /// of the square play and delete buttons and the height of the duration label.
        /// </summary>
        int IBPlayDeleteWidth = 30;
        int TVDurationWidth = 120;
        int IBPlayDeleteHeight = 30;

        protected AudioPlayerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// For remote audio the URL is kept in AudioUrl and downloaded later. With isLocal set, the
        /// same string is used directly as the file path.
        /// </summary>
        public AudioPlayerView(Context context, int itemId, string audioUrl, bool isLocal = false) : base(context)
        {
            _Context = context;
            ItemId = itemId;
            IsLocal = isLocal;

            if (isLocal)
            {
                LocalFilePath = audioUrl;
            }
            else
            {
                AudioUrl = audioUrl;
            }
        }

        /// <summary>
        /// The bytes are written straight away to a uniquely named .mp4 file in the cache
        /// directory, so playback reads a file path here just as it does for the other sources.
        /// </summary>
        public AudioPlayerView(Context context, byte[] audioBytes) : base(context)
        {
            _Context = context;
            AudioBytes = audioBytes;
            IsLocal = true;
            LocalFilePath = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "audio_" + Guid.NewGuid() + ".mp4");
            System.IO.File.WriteAllBytes(LocalFilePath, AudioBytes);
        }

        public AudioPlayerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _Context = context;
        }

        public AudioPlayerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            _Context = context;
        }

        public AudioPlayerView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            _Context = context;
        }

        /// <summary>
        /// None of the constructors create any children, so this must run before the view is shown.
        /// The row is 30 dp high, with optional 10 dp margins above and below. The player is
        /// created at the end of this method, and the audio is loaded without starting playback.
        /// </summary>
        public void SetView(bool addMarginTopBottom = true, bool showDelete = false, Action<int> delete = null)
        {
            Delete = delete;

            this.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidHelper.pxFromDp(_Context, 30));
           
            if (addMarginTopBottom)
            {
                int marginVertical = AndroidHelper.pxFromDp(_Context, 10);

                (this.LayoutParameters as LinearLayout.LayoutParams)?.SetMargins(0, marginVertical, 0, marginVertical);
            }

            IBPlay = new ImageButton(_Context);
            // Fixed ids let the RelativeLayout rules below refer to the buttons and the label. The
            // seek bar and its background strip are placed between IBPlay and TVDuration by these
            // ids.
            IBPlay.Id = 2345;

            #region IBPlay
            int ibPlayDeleteWidthPx = AndroidHelper.pxFromDp(_Context, IBPlayDeleteWidth);
            int ibPaddingPx = AndroidHelper.pxFromDp(_Context, 10);
            int marginPx = AndroidHelper.pxFromDp(_Context, 3);
            
            RelativeLayout.LayoutParams ibParams = new RelativeLayout.LayoutParams(ibPlayDeleteWidthPx, ibPlayDeleteWidthPx);
            ibParams.SetMargins(0, 0, marginPx, 0);

            IBPlay.SetBackgroundColor(ColorHelper.GetLightPinkColor());
            IBPlay.SetColorFilter(ColorHelper.GetMainColor(), PorterDuff.Mode.SrcAtop);
            IBPlay.SetImageResource(Resource.Drawable.playlesson);
            IBPlay.SetScaleType(ImageView.ScaleType.CenterInside);
            IBPlay.LayoutParameters = ibParams;
            IBPlay.SetPadding(ibPaddingPx, ibPaddingPx, ibPaddingPx, ibPaddingPx);
            IBPlay.Click += IBPlayOnClick;
            this.AddView(IBPlay);
            #endregion

            #region IBDelete
            IBDelete = new ImageButton(_Context);
            IBDelete.Id = 3456;
            IBDelete.Visibility = showDelete ? ViewStates.Visible : ViewStates.Gone;

            RelativeLayout.LayoutParams ibDeleteParams = new RelativeLayout.LayoutParams(ibPlayDeleteWidthPx, ibPlayDeleteWidthPx);
            ibDeleteParams.SetMargins(marginPx, 0, 0, 0);
            // The delete button is pinned to the right edge even when hidden, and a Gone view
            // takes no space.
            ibDeleteParams.AddRule(LayoutRules.AlignParentRight);

            IBDelete.SetPadding(ibPaddingPx, ibPaddingPx, ibPaddingPx, ibPaddingPx);
            IBDelete.SetBackgroundColor(ColorHelper.GetMainColor());
            IBDelete.SetScaleType(ImageView.ScaleType.CenterInside);
            IBDelete.SetImageResource(Resource.Drawable.bin);
            IBDelete.LayoutParameters = ibDeleteParams;
            IBDelete.Click += IBDeleteOnClick;
            this.AddView(IBDelete);
            #endregion  

            #region TVDuration
            TVDuration = new TextView(_Context);
            TVDuration.Id = 4567;

            RelativeLayout.LayoutParams tvDurationParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, ibPlayDeleteWidthPx);
            tvDurationParams.SetMargins(marginPx, 0, 0, 0);

            // If the delete button shows, the duration label sits to its left. Otherwise the label
            // takes the right edge itself.
            if (IBDelete.Visibility == ViewStates.Visible)
            {
                tvDurationParams.AddRule(LayoutRules.LeftOf, IBDelete.Id);
            }
            else
            {
                tvDurationParams.AddRule(LayoutRules.AlignParentRight);
            }

            TVDuration.SetPadding(marginPx, marginPx, marginPx, marginPx);
            TVDuration.SetBackgroundColor(ColorHelper.GetLightPinkColor());
            TVDuration.SetTextColor(ColorHelper.GetMainColor());
            // Placeholder until SetDataSource reads the real duration.
            TVDuration.Text = "00:00:00";
            TVDuration.LayoutParameters = tvDurationParams;
            TVDuration.Gravity = GravityFlags.Center;
            this.AddView(TVDuration);
            #endregion

            #region SeekbarBgV
            // The strip and the seek bar span the same area between the play button and the label.
            // The strip is added first, so it is drawn beneath the seek bar.
            SeekbarBgV = new LinearLayout(_Context);

            RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            layoutParams.SetMargins(marginPx, 0, marginPx, 0);
            layoutParams.AddRule(LayoutRules.RightOf, IBPlay.Id);
            layoutParams.AddRule(LayoutRules.LeftOf, TVDuration.Id);
            layoutParams.AddRule(LayoutRules.CenterVertical);

            SeekbarBgV.SetBackgroundColor(ColorHelper.GetLightPinkColor());
            SeekbarBgV.LayoutParameters = layoutParams;
            this.AddView(SeekbarBgV);
            #endregion

            #region Seekbar

            Seekbar = new SeekBar(_Context);

            RelativeLayout.LayoutParams seekbarLayoutParams = new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            seekbarLayoutParams.SetMargins(marginPx, marginPx, 0, marginPx);
            seekbarLayoutParams.AddRule(LayoutRules.RightOf, IBPlay.Id);
            seekbarLayoutParams.AddRule(LayoutRules.LeftOf, TVDuration.Id);
            seekbarLayoutParams.AddRule(LayoutRules.CenterVertical);

            Seekbar.ThumbTintList = Android.Content.Res.ColorStateList.ValueOf(ColorHelper.GetTextColor());
            Seekbar.ProgressTintList = Android.Content.Res.ColorStateList.ValueOf(ColorHelper.GetMainColor());
            Seekbar.SecondaryProgressTintList = Android.Content.Res.ColorStateList.ValueOf(ColorHelper.GetTextColor());
            Seekbar.SetThumb(this.Resources.GetDrawable(Resource.Drawable.seekbarThumb));
            Seekbar.ProgressChanged += SeekbarOnProgressChanged;
            Seekbar.LayoutParameters = seekbarLayoutParams;
            this.AddView(Seekbar);
            #endregion

            // Any earlier player is released before a new one replaces it.
            Player?.Release();
            Player = new MediaPlayer();
            Player.Completion += PlayerOnCompletion;

            // Loads without playing, so the duration label and the seek range are filled in once a
            // file path is available. The returned task is not awaited here.
            DownloadAudio(false);
        }

        void IBDeleteOnClick(object sender, EventArgs e)
        {
            string sure = LanguageHelper.GetLocalized("sure");
            string cancel = LanguageHelper.GetLocalized("cancel");

            // On confirmation, a file at LocalFilePath is deleted if it exists, and then Delete
            // receives ItemId. That file may be a downloaded file, a passed-in local path or the
            // cache file written from bytes.
            AlertHelperClass.ShowCustomView("confirm", "deleteConfirm", sure, (s, ev) =>
            {
                if (!String.IsNullOrEmpty(LocalFilePath) && System.IO.File.Exists(LocalFilePath))
                {
                    System.IO.File.Delete(LocalFilePath);
                }

                Delete?.Invoke(ItemId);
            }, cancel);
        }

        /// <summary>
        /// Only drags by the user act here; the timer's own SetProgress calls pass through. A user
        /// seek shows the play icon, pauses, stops the timer and moves the player to the chosen
        /// position. Progress is in milliseconds because Seekbar.Max is set to the duration.
        /// </summary>
        void SeekbarOnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            if (Player != null)
            {
                if (e.FromUser)
                {
                    IBPlay.SetImageResource(Resource.Drawable.playlesson);

                    Player.Pause();
                    DisposeTimer();

                    Player?.SeekTo(Seekbar.Progress);
                }
            }
        }

        void IBPlayOnClick(object sender, EventArgs e)
        {
            // Until a local file exists, a tap downloads the audio and then starts playing. After
            // that, a tap toggles between pause and Play.
            if (LocalFilePath == null)
            {
                DownloadAudio(true);
                return;
            }

            if (Player.IsPlaying)
            {
                IBPlay.SetImageResource(Resource.Drawable.playlesson);

                Player.Pause();
                DisposeTimer();
            }
            else
            {
                Play();
            }
        }

        void PlayerOnCompletion(object sender, EventArgs e)
        {
            // Cleared before StopPlaying resets the player, so the next Play sets the source and
            // prepares it again.
            DataSourceSet = false;
            StopPlaying();
        }

        void StopPlaying()
        {
            Status = Status.Recorded;

            Player?.Reset();

            IBPlay.SetImageResource(Resource.Drawable.playlesson);
            DisposeTimer();
        }

        /// <summary>
        /// Downloads only when LocalFilePath is empty, naming the request with the URL passed
        /// through RemoveSpecialCharacters. A path that is already known goes straight to
        /// SetDataSource.
        /// </summary>
        async Task DownloadAudio(bool play = true)
        {
            if (String.IsNullOrEmpty(LocalFilePath))
            {
                LocalFilePath = await DI.Container.GetInstance<IMediaEndpoint>().DownloadFile(ItemId, "audio", RemoveSpecialCharacters(AudioUrl));
            }

            SetDataSource(play);
        }

        void SetDataSource(bool play)
        {
            // With no path, nothing is set up and the label keeps its placeholder.
            if (LocalFilePath != null)
            {
                // The work is posted through the shared activity because it touches Player and the
                // child views after an awaited download.
                BaseActivity.Instance.RunOnUiThread(() =>
                {
                    if (!DataSourceSet)
                    {
                        DataSourceSet = true;
                        Player.SetDataSource(LocalFilePath);
                        Player.Prepare();
                    }

                    // Duration is in milliseconds. For example, 83000 ms shows as 00:01:23 and
                    // makes Seekbar.Max 83000, so progress values and SeekTo use the same scale.
                    TVDuration.Text = string.Format("{0:hh\\:mm\\:ss}", TimeSpan.FromMilliseconds(Player.Duration));
                    Seekbar.Max = Player.Duration;

                    if (play)
                    {
                        Play();
                    }
                });
            }
        }

        /// <summary>
        /// Keeps only ASCII digits and letters plus '.', '_' and '-'. For example, "my file(1).mp3"
        /// becomes "myfile1.mp3". Null or empty input is returned unchanged.
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return str;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == '-')
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        void Play()
        {
            if (LocalFilePath == null)
            {
                return;
            }

            IBPlay.SetImageResource(Resource.Drawable.pause);
            Status = Status.Playing;

            // The previous timer is disposed before a new one starts, so at most one timer updates
            // the UI at a time.
            DisposeTimer();
            Timer = new Timer(200);
            Timer.Elapsed += Timer_Elapsed;
            Timer.Start();

            // A source left unset since completion or first load is set and prepared synchronously
            // before Start.
            if (!DataSourceSet)
            {
                DataSourceSet = true;
                Player.SetDataSource(LocalFilePath);
                Player.Prepare();
            }

            Player.Start();
        }

        void DisposeTimer()
        {
            if (Timer != null)
            {
                Timer.Stop();
                Timer.Dispose();
                Timer = null;
            }
        }

        /// <summary>
        /// The label shows the remaining time. For example, a duration of 83000 ms at position
        /// 20000 ms shows 00:01:03. The seek bar moves with animation.
        /// </summary>
        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed off the UI thread, so the view updates are posted to
            // the shared activity.
            BaseActivity.Instance.RunOnUiThread(() =>
            {
                if (Player != null)
                {
                    TVDuration.Text = string.Format("{0:hh\\:mm\\:ss}", TimeSpan.FromMilliseconds(Player.Duration - Player.CurrentPosition));
                    Seekbar.SetProgress(Player.CurrentPosition, true);
                }
            });
        }
    }
}
