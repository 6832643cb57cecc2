/*
 * Records microphone audio to a single MP4 file, plays it back and passes its path on when saved.
 * A Status field drives the cycle: RecordBtnOnClick moves it from Unknown to Recording, Recorded
 * and Playing, and each step swaps the button icon. Recorder and Player are built in SetRecorder
 * only after OnResume gets the needed permissions. OnPause stops, releases and nulls them, so each
 * resume starts over in Unknown. A one-second timer updates the duration label, and while
 * recording a background loop feeds levels to the wave view.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Categories;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;
using RaltaBex.Store.Enums;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Timers;

namespace RaltaBex.Droid.Fragments
{
    public class AudioRecordFragment : BaseFragment
    {
        [InjectView(Resource.Id.duration_tv)] TextView DurationTv;
        [InjectView(Resource.Id.record_btn)] ImageButton RecordBtn;
        [InjectView(Resource.Id.audio_wave_view)] AudioWaveView AudioWaveView;

        /// <summary>
        /// Fires once a second off the UI thread; Record and Play each create a new one and
        /// DisposeTimer tears it down.
        /// </summary>
        private Timer Timer;
        Timer MetricsTimer;
        /// <summary>
        /// Measures recording time for the label; it exists only between Record and the end of
        /// StopRecording.
        /// </summary>
        Stopwatch Stopwatch;
        /// <summary>
        /// Current phase of the record/play cycle. The timer callback and the metering loop read it
        /// from other threads, so moving it away from Recording is what ends the loop.
        /// </summary>
        Status Status;

        /// <summary>
        /// Every recording writes to this same file and replaces the previous take. The static
        /// extractPath is initialized before this instance field, so the path is complete.
        /// </summary>
        string path = extractPath + "/myRecord.mp4";
        Android.Media.MediaRecorder Recorder;
        Android.Media.MediaPlayer Player;

        private static readonly string extractPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

        private readonly Action<string> AudioSaved;
        private readonly bool IsEditingItem;

        public AudioRecordFragment(Action<string> audioSaved, bool isEditingItem = false)
        {
            this.AudioSaved = audioSaved;
            this.IsEditingItem = isEditingItem;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.AudioRecord, container, false);
            view.Clickable = true;
            Cheeseknife.Inject(this, view);

            Toolbar.SetBackgroundColor(ColorHelper.GetLightPinkColor());
            SetTitle("Audio", FontHelper.GetSFTextBold(BaseActivity.Instance));
            // Leaving while something is recorded or playing asks for confirmation first; in
            // Unknown the fragment closes at once.
            ToggleBack(true, new EventHandler((o, e) =>
            {
                if (Status != Store.Enums.Status.Unknown)
                {
                    AlertHelperClass.ShowCustomView("confirm", "confirm_text", "sure", new EventHandler((ob, ev) =>
                    {
                        BaseActivity.Instance.HideFragment(this, animated: true);
                    }), "cancel");
                }
                else
                {
                    BaseActivity.Instance.HideFragment(this, animated: true);
                }
            }));

            DurationTv.Text = "Press button to record";
            DurationTv.SetTextColor(ColorHelper.GetMainColor());
            DurationTv.Typeface = FontHelper.GetPoppinsRegular(BaseActivity.Instance);



            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }



        public override void OnResume()
        {
            base.OnResume();

            // Permissions are requested on every resume. On grant, the recorder and player are
            // rebuilt, since OnPause released them. On refusal, the save and record buttons are
            // disabled and the label explains why.
            BaseActivity.Instance.GetPermissions(new string[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.RecordAudio }, new EventHandler<bool>((object sender, bool granted) =>
            {
                if (granted)
                {
                    SetRecorder();
                    return;
                }
                RightBtn.Enabled = false;
                RecordBtn.Enabled = false;
                RecordBtn.SetColorFilter(ColorHelper.GetSubTextColor());
                DurationTv.Text = "The app does not have permissions!";
            }), 334);
        }

        private void SetRecorder()
        {
            RecordBtn.SetImageResource(Resource.Drawable.record);
            Recorder = new Android.Media.MediaRecorder();
            Player = new Android.Media.MediaPlayer();
            // Removing the handler before adding it keeps exactly one subscription each, even
            // though SetRecorder runs again after every resume.
            RecordBtn.Click -= RecordBtnOnClick;
            RecordBtn.Click += RecordBtnOnClick;

            Player.Completion -= PlayerOnCompletion;
            Player.Completion += PlayerOnCompletion;
        }

        private void SaveBtnOnClick(object sender, EventArgs e)
        {
            // Callers receive the file path, not the audio data. When editing an item the fragment
            // just closes; otherwise the path goes on to CategoryFragment.
            AudioSaved?.Invoke(path);

            if (IsEditingItem)
            {
                this.HideFragment(this, animated: true);
                return;
            }

            ShowFragment(new CategoryFragment(path), new System.Collections.Generic.List<int> { });
        }

        private void PlayerOnCompletion(object sender, EventArgs e)
        {
            // When playback ends on its own, Status returns to Recorded, so the next click plays
            // again.
            StopPlaying();
            DisposeTimer();
        }

        private void Record()
        {
            this.Status = Status.Recording;
            // MediaRecorder needs this order: source, output format, encoder, output file, then
            // Prepare and Start.
            Recorder.SetAudioSource(Android.Media.AudioSource.Mic);
            Recorder.SetOutputFormat(Android.Media.OutputFormat.Mpeg4);
            Recorder.SetAudioEncoder(Android.Media.AudioEncoder.Aac);
            Recorder.SetOutputFile(path);
            Recorder.Prepare();
            Recorder.Start();
            RecordBtn.SetImageResource(Resource.Drawable.stop);

            Timer = new Timer(1000);
            Timer.Elapsed += Timer_Elapsed;
            Timer.Start();
            Stopwatch = new Stopwatch();
            Stopwatch.Start();



            // Polls the input level about every 50 ms; the loop exits by itself once Status leaves
            // Recording.
            Task.Run(async () =>
            {
                while (Status == Status.Recording)
                {
                    UpdateMeters();
                    await Task.Delay(50);
                }
            });

        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a pool thread, so the label is changed on the
            // UI thread. While recording it shows elapsed time, such as 00:01:05. Otherwise it
            // shows the player's position over its duration, such as 00:00:12/00:01:05.
            RunOnUiThread(() =>
            {
                if (Stopwatch != null && Status == Store.Enums.Status.Recording)
                {
                    DurationTv.Text = $"{Stopwatch.Elapsed:hh\\:mm\\:ss}";
                }
                else
                {
                    if (Player != null)
                    {
                        DurationTv.Text = $"{TimeSpan.FromMilliseconds(Player.CurrentPosition):hh\\:mm\\:ss}/{TimeSpan.FromMilliseconds(Player.Duration):hh\\:mm\\:ss}";
                    }
                }
            });
        }

        /// <summary>
        /// Can be called repeatedly: it does nothing when no timer exists and nulls the field after
        /// disposing.
        /// </summary>
        private void DisposeTimer()
        {
            if (Timer != null)
            {
                if (Timer.Enabled)
                {
                    Timer.Stop();
                }
                Timer.Dispose();
                Timer = null;
            }
        }

        private void StopRecording()
        {
            // Only a recorder that is actually recording gets stopped, which lets OnPause call
            // this unconditionally.
            if (Recorder == null || Status != Status.Recording)
            {
                return;
            }

            DisposeTimer();
            try
            {
                // Stop throws if the recorder captured no valid data, for example when stopped
                // right after starting. The catch then returns to Unknown, so the next click
                // records anew, and shows the error.
                Recorder?.Stop();
                Recorder?.Reset();
                this.Status = Status.Recorded;
                RecordBtn.SetImageResource(Resource.Drawable.play);
                Stopwatch.Stop();
                Stopwatch = null;
            }
            catch (Exception ex)
            {
                Recorder?.Reset();
                this.Status = Status.Unknown;
                RecordBtn.SetImageResource(Resource.Drawable.record);
                Stopwatch?.Stop();
                Stopwatch = null;
                ShowErrorOfType(ex);
            }
        }



        private void Play()
        {
            // Nothing happens when no recording file exists yet.
            if (!File.Exists(path))
            {
                return;
            }
            this.Status = Status.Playing;
            // Any running timer is disposed before a new one is made, so only one timer updates
            // the label.
            DisposeTimer();
            Timer = new Timer(1000);
            Timer.Elapsed += Timer_Elapsed;
            Timer.Start();

            RecordBtn.SetImageResource(Resource.Drawable.stop);

            // SetDataSource is accepted only in the idle state. StopPlaying's Reset puts the
            // player back there, which is what allows playing again.
            Player.SetDataSource(path);
            Player.Prepare();
            Player.Start();
        }

        private void StopPlaying()
        {
            this.Status = Status.Recorded;
            Player?.Reset();
            RecordBtn.SetImageResource(Resource.Drawable.play);
            DisposeTimer();
        }

        private void RecordBtnOnClick(object sender, EventArgs e)
        {
            if (Status == Status.Unknown)
            {
                Record();
            }
            else if (Status == Status.Recording)
            {
                StopRecording();
                // The Save button appears only when stopping succeeded; a failed stop leaves
                // Status at Unknown.
                if (Status == Status.Recorded)
                {
                    this.ShowRightBtn("Save", new EventHandler(SaveBtnOnClick), null, false);
                }
            }
            else if (Status == Status.Recorded)
            {
                Play();
            }
            else if (Status == Status.Playing)
            {
                StopPlaying();
            }
        }


        public override void OnPause()
        {
            base.OnPause();
            // Recording and playback are stopped before the native objects are released, disposed
            // and nulled. The final reset to Unknown means the next resume starts at the record
            // step.
            StopRecording();
            StopPlaying();
            Player?.Release();
            Recorder?.Release();

            Player?.Dispose();
            Recorder?.Dispose();

            Player = null;
            Recorder = null;

            DisposeTimer();
            Stopwatch?.Stop();
            Stopwatch = null;

            this.Status = Status.Unknown;
        }

        private void UpdateMeters()
        {
            float normalizedValue = 0f;
            switch (Status)
            {
                case Store.Enums.Status.Recording:
                    // Converts peak amplitude to decibels and scales it down. A MaxAmplitude of
                    // 1000 gives 20 × log10(1000) = 60, then 60 / 400 = 0.15. An amplitude of 0
                    // gives negative infinity, which the check below turns into 0.
                    normalizedValue = ((float)(20 * Math.Log10(Math.Abs(Recorder.MaxAmplitude)))) / 400;
                    if (normalizedValue < -60 || normalizedValue == 0)
                    {
                        normalizedValue = 0;
                    }
                    // UpdateMeters runs on the background loop, so the wave view is updated on the
                    // UI thread.
                    RunOnUiThread(() =>
                    {
                        AudioWaveView.UpdateWithLevel(normalizedValue);

                    });
                    break;
                case Store.Enums.Status.Playing:
                    var metrics = Player.Metrics;
                    break;
            }
        }
    }
}
