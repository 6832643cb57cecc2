/*
 * Shows the current user's goal post on a detail screen and lets the user share it, edit it and
 * work through its prayer points. The constructor takes CurrentUser.Goals, or an empty Post, as
 * selectedPost. OnCreateView binds the views and calls setContents, which redraws text, tags,
 * media and one row per prayer point from selectedPost. The options button opens a bottom sheet:
 * Share writes a text file plus downloaded images to the cache and shares them, and Edit opens
 * AddTypeFragment and reloads the post afterwards. Changing a prayer point's checkbox opens a
 * dialog whose handlers remove the point, rebuild Content and save through saveChanges, which
 * updates on a worker thread and redraws on the UI thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Dialogs;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.TagsFilter;
using RaltaBex.Droid.Fragments.ViewPager;
using RaltaBex.Droid.Fragments.Type;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;
using Xamarin.Essentials;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using IDictionary = System.Collections.IDictionary;
using Format = Android.Icu.Text.DecimalFormat;
using Android.App;

namespace RaltaBex.Droid.Fragments.Tabs.Menu.Profile.Goals
{
	public class GoalsFragment : BaseFragment
	{
		/// <summary>
		/// The post that every render, share and save path reads. Edits and successful saves
		/// replace it, and it is never null after construction.
		/// </summary>
		private Post selectedPost;
		private bool isChecked;
		private IPostService Service;
		/// <summary>
		/// Invoked after every saveChanges attempt, success or failure, with whatever selectedPost
		/// holds at that point; after a failure that is the unsaved local post.
		/// </summary>
		public Action<Post> ShouldUpdateList;

		[InjectView(Resource.Id.goalsDateLayout)]
		public RelativeLayout DateLayout;
		[InjectView(Resource.Id.goalsReminderLayout)]
		public RelativeLayout ReminderLayout;

		[InjectView(Resource.Id.goalsDateText)]
		public TextView DateText { get; set; }
		[InjectView(Resource.Id.goalsReminder)]
		public TextView ReminderText { get; set; }
		[InjectView(Resource.Id.goalsTitleTextView)]
		public TextView TitleTextView { get; set; }
		[InjectView(Resource.Id.goalsInfoTextView)]
		public TextView InfoTextView;
		[InjectView(Resource.Id.goalsDetailsTextView)]
		public TextView DetailsTextView { get; set; }
		[InjectView(Resource.Id.addToBlessingsBtn)]
		public Button AddToBlessingsBtn { get; set; }
		[InjectView(Resource.Id.goalsTagsScrollView)]
		public HorizontalScrollView TagsScrollView;

		[InjectView(Resource.Id.goalTagsLayout)]
		public LinearLayout TagsLayout;

		[InjectView(Resource.Id.containerLayout)]
		public LinearLayout ContainerLayout;

		[InjectView(Resource.Id.goalsImagesScrollView)]
		public HorizontalScrollView ImagesScrollView;

		[InjectView(Resource.Id.goalImagesLayout)]
		public LinearLayout ImagesLayout;

		[InjectView(Resource.Id.goalsPhotosText)]
		public TextView PhotosText { get; set; }

		[InjectView(Resource.Id.goalsAudioText)]
		public TextView AudioText { get; set; }

		[InjectView(Resource.Id.goalsPrayerPointsLayout)]
		public LinearLayout PrayerPointsLayout;

		public GoalsFragment()
		{
			Service = DI.Container.GetInstance<IPostService>();
			// The fallback gives setContents a post to read even when the user has no goal yet.
			selectedPost = CurrentUser.Goals ?? new Post();
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.fragment_entry_details, container, false);

			// Must run before any injected view is touched, because setContents below reads those
			// fields.
			Cheeseknife.Inject(this, v);
			ToggleBack(true);
			SetTitle("");
			ShowRightBtn("options", RightBtnTapped, Color.Transparent);

			// The date row stays hidden even though setContents still fills DateText.
			DateLayout.Visibility = ViewStates.Gone;

			setContents();
			
			return v;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
		}

		/// <summary>
		/// Builds a bottom sheet with two actions, Share and Edit; both work on selectedPost as it
		/// is when tapped.
		/// </summary>
		private void RightBtnTapped(object sender, EventArgs e)
		{
			BottomSheetDialog menu = new BottomSheetDialog(BaseActivity.Instance);
			menu.AddButton("Share", async (a, b) =>
			{
				try{
                    // Each tag becomes " #tag", so tags a and b give " #a #b".
                    var tagString = "";
                    foreach (var item in selectedPost.Tags)
                    {
                        tagString += " #" + item;
                    }
                    // The shared text is the title, the creation date as dd-MM-yyyy, the content
                    // and the tag string, with a blank line between each.
                    string fullText = $"{selectedPost.Title}\n\n{selectedPost.CreatedAt:dd-MM-yyyy}\n\n" +
                                      $"{selectedPost.Content}\n\n{tagString}";

                    var files = new List<ShareFile>();

                    // Only image media are shared. An image whose download returns an empty path
                    // is skipped, and the rest are copied into the cache directory under a
                    // sanitized name.
                    foreach (var item in selectedPost.Media)
                    {
                        if (item.Type == Store.Enums.MediaType.Image)
                        {
                            var path = await DI.Container.GetInstance<IMediaEndpoint>()
                                .DownloadFile(item.Id.Value, "image", ImageResizerHelper.RemoveSpecialCharacters(item.Conversions.Standard));

                            if (!string.IsNullOrEmpty(path))
                            {
                                var bytes = await System.IO.File.ReadAllBytesAsync(path);
                                var file = System.IO.Path.Combine(FileSystem.CacheDirectory, ImageResizerHelper.RemoveSpecialCharacters(item.Conversions.Standard));
                                
                                await System.IO.File.WriteAllBytesAsync(file, bytes);

                                files.Add(new ShareFile(file));
                            }
                        }
                    }


                    // The text file is named after the sanitized title and added last, after the
                    // images.
                    string fileName = System.IO.Path.Combine(FileSystem.CacheDirectory, ImageResizerHelper.RemoveSpecialCharacters(selectedPost.Title) + ".txt");
                    await System.IO.File.WriteAllTextAsync(fileName, fullText);
                    files.Add(new ShareFile(fileName));

                    await Share.RequestAsync(new ShareMultipleFilesRequest
                    {
                        Title = "Share",
                        Files = files,
                    });

                } catch (Android.Content.ActivityNotFoundException) {
                    Android.Widget.Toast.MakeText(BaseActivity.Instance.ApplicationContext, "No App Available", Android.Widget.ToastLength.Long)?.Show();
                } catch (Exception ex) {
                    ShowErrorOfType(ex);
                }
			}, ColorHelper.GetTextColor());

			menu.AddButton("Edit", (a, b) =>
			{
				// The callback passed here reloads the post by its current id. Its errors are
				// swallowed, and the finally block still redraws, so the screen then shows the old
				// post.
				AddTypeFragment addTypeFragment = new AddTypeFragment(new MenuItemObject { ItemType = MenuItemType.Goals, Name = "Goals" }, selectedPost, null, async post =>
				{
					try
					{
						IsLoading = true;
						// Assigning both keeps the user's cached goal and this screen on the same
						// object.
						CurrentUser.Goals = selectedPost = await DI.Container.GetInstance<IPostService>().GetItem(selectedPost.Id.Value, true);
					}
					catch (Exception)
					{
					}
					finally
					{
						RunOnUiThread(setContents);
						IsLoading = false;
					}
				});

				// Reloads by the edited post's id, reports errors, and redraws with fonts and
				// colours reapplied, whether or not the reload succeeded.
				addTypeFragment.PostEdited = async (Post post) =>
				{
					try
					{
						IsLoading = true;
						CurrentUser.Goals = selectedPost = await DI.Container.GetInstance<IPostService>().GetItem(post.Id.Value, true);
					}
					catch (Exception ex)
					{
						ShowErrorOfType(ex);
					}
					finally
					{
						RunOnUiThread(() =>
						{
							setContents();
							setColorsAndFonts();
						});
					   IsLoading = false;
					}
				};
				
				BaseActivity.Instance.ShowFragment(addTypeFragment, new List<int>());
			}, ColorHelper.GetTextColor());
			menu.Show();
		}

		/// <summary>
		/// Rebuilds the tag chips from scratch. Tapping a chip opens TagFragment for that tag.
		/// </summary>
		private void SetTags()
		{
			TagsLayout.RemoveAllViews();
			if (selectedPost == null)
			{
				return;
			}

			// Only selectedPost is null-checked here, not its Tags list.
			foreach (var item in selectedPost.Tags)
			{
				TextView tagView = new TextView(BaseActivity.Instance)
				{
					LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent)
					{
						MarginEnd = AndroidHelper.pxFromDp(BaseActivity.Instance, 5)
					},
					Text = "#" + item
				};

				tagView.SetTextColor(ColorHelper.GetTagsColor());
				tagView.SetBackgroundColor(ColorHelper.GetBackgroundColor());
				tagView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
				tagView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
				tagView.Click += (a, b) =>
				{
					TagFragment tagFragment = new TagFragment(item);
					BaseActivity.Instance.ShowFragment(tagFragment, null);
				};
				TagsLayout.AddView(tagView);
			}

			TagsLayout.RequestLayout();
		}

		/// <summary>
		/// Audio players live in the shared ContainerLayout, not in a layout of their own. They are
		/// removed and disposed first so that each redraw does not stack duplicates.
		/// </summary>
		private void SetMedia()
		{
			ImagesLayout.RemoveAllViews();
			foreach (var audioPlayerView in AudioPlayerViews)
			{
				ContainerLayout.RemoveView(audioPlayerView);
				audioPlayerView.Dispose();
			}
			AudioPlayerViews.Clear();

			if (selectedPost.Media != null)
			{
				foreach (var item in selectedPost.Media)
				{
					if (item.Type == Store.Enums.MediaType.Image)
					{
						// These flags are only ever set to true in this class. They drive
						// visibility here and in setColorsAndFonts.
						hasImages = true;
						var imageView = new DeletableImageView(BaseActivity.Instance,
												item.Url, item.Id.Value,
												(toOpen) => {

													// The list holds every image in media order. Tapping
													// image id 7 among ids 4, 7 and 9 opens the pager at
													// index 1. IndexOf matches on both id and file name,
													// so the first equal pair wins.
													var list = new List<(int, string)>();
													foreach (var image in selectedPost.Media)
													{
														if (image.Type == Store.Enums.MediaType.Image)
															list.Add((image.Id.Value, image.Conversions.Standard));
													}

													var imagesView = FullScreenImagePagerFragment.Create(list,
														list.IndexOf((item.Id.Value, item.Conversions.Standard)));
													ShowFragment(imagesView, new List<int>());
												});
						imageView.SetView(Resource.Id.card_view);
						ImagesLayout.AddView(imageView);
					}

					if (item.Type == Store.Enums.MediaType.Audio)
					{
						hasAudio = true;
						SetAudio(item.Id.Value, item.Url);
					}
				}
			}

			ImagesLayout.Visibility = hasImages ? ViewStates.Visible : ViewStates.Gone;
			AudioText.Visibility = hasAudio == true ? ViewStates.Visible : ViewStates.Gone;
		}

		bool hasImages = false, hasAudio = false;
		List<AudioPlayerView> AudioPlayerViews = new List<AudioPlayerView>();

		/// <summary>
		/// Appends a player to the end of ContainerLayout and records it so SetMedia can remove it
		/// on the next redraw.
		/// </summary>
		private void SetAudio(int itemId, string Url)
		{
			var AudioPlayerView = new AudioPlayerView(BaseActivity.Instance, itemId, Url, false);
			AudioPlayerView.SetView(addMarginTopBottom: true, showDelete: false);
            ContainerLayout.AddView(AudioPlayerView);
			AudioPlayerViews.Add(AudioPlayerView);
		}

		/// <summary>
		/// Full redraw from selectedPost. It runs on creation, after an edit and after every
		/// successful save, so it must stay idempotent: each section clears its views before adding
		/// new ones.
		/// </summary>
		void setContents()
		{
			DateText.Text = selectedPost.CreatedAt.ToString("dd-MM-yyyy");
			TitleTextView.Text = selectedPost.Label;
			InfoTextView.Text = selectedPost.Title;
			// A RemindEvery of -2 shows "-"; any other value shows the interval text followed by
			// the next reminder's time as HH:mm and its date as dd-MM-yyyy.
			ReminderText.Text = selectedPost.RemindEvery != -2 ? 
                $"{selectedPost.GetRemindEvery()} at {selectedPost.NextReminder:HH:mm} beginning from: {selectedPost.NextReminder:dd-MM-yyyy}" : "-";
			// Visibility depends only on whether NextReminder has a value, not on the text chosen
			// above.
			ReminderLayout.Visibility = !selectedPost.NextReminder.HasValue ? ViewStates.Gone : ViewStates.Visible;
			DetailsTextView.Text = selectedPost.PrayerPointsString;
			AddToBlessingsBtn.Visibility = ViewStates.Gone;

			SetTags();
			SetMedia();

			// Each prayer point becomes a row: a 60dp checkbox scaled to 0.4, with its text offset
			// 65dp from the left and centred vertically.
			PrayerPointsLayout.RemoveAllViews();
			if(selectedPost.PrayerPoints != null)
			foreach (var point in selectedPost.PrayerPoints)
			{
				var pointLayout = new RelativeLayout(BaseActivity.Instance);
				pointLayout.SetBackgroundColor(ColorHelper.GetBackgroundColor());
				pointLayout.LayoutParameters = new LinearLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent) { Gravity = GravityFlags.CenterVertical };
				pointLayout.SetMinimumHeight(AndroidHelper.pxFromDp(BaseActivity.Instance, 60));
				
				var CheckBoxSize = AndroidHelper.pxFromDp(BaseActivity.Instance, 60);
				var checkbox = new CheckBox(BaseActivity.Instance);
				checkbox.LayoutParameters = new RelativeLayout.LayoutParams(CheckBoxSize, CheckBoxSize);
				checkbox.SetButtonDrawable(point.Done ? Resource.Drawable.check_mark_on : Resource.Drawable.check_mark_off);
				checkbox.ScaleX = 0.4f;
				checkbox.ScaleY = 0.4f;
				// Checked is set before the handler is attached, so the initial state does not
				// open the dialog.
				checkbox.Checked = point.Done;
				checkbox.CheckedChange += (a, b) =>
				{
					// Updates the point in place inside selectedPost.PrayerPoints. Unchecking also
					// opens the dialog below.
					point.Done = checkbox.Checked;
					checkbox.SetButtonDrawable(point.Done ? Resource.Drawable.check_mark_on : Resource.Drawable.check_mark_off);

					AlertHelperClass.ShowCustomView("gAch",
						"to_bless_text", LanguageHelper.GetLocalized("to_bless_ignore"), 
						(o, eventArgs) =>
						{
							// Removes the point and rebuilds Content from the remaining points;
							// remaining Run and Read give "◯ Run\n◯ Read\n". The save then redraws
							// again if it succeeds.
							selectedPost.PrayerPoints.Remove(point);
							selectedPost.Content = "";
							foreach (var item in selectedPost.PrayerPoints)
							{
								selectedPost.Content += $"◯ {item.Point}\n";
							}
							saveChanges(false);
							setContents();
						}, LanguageHelper.GetLocalized("to_bless_title"), 
						(sender, args) =>
						{
							// The new post carries the point's text as its content, the category
							// "blessing" and the local current time.
							var newBlessing = new Post()
							{
								Title = "Goal achieved!",
								Content = point.Point,
								CreatedAt = DateTime.Now,
								Category = "blessing"
							};

							// The add runs on a worker thread. A null result is turned into an
							// exception so it is reported like any other failure. The point is
							// removed and saved only after the user confirms the success alert.
							Task.Run(async () =>
							{
								try
								{
									newBlessing = await DI.Container.GetInstance<IPostService>().AddItem(newBlessing);
									if (newBlessing != null)
									{
										RunOnUiThread(() =>
										{
											AlertHelperClass.ShowAlert(BaseActivity.Instance, LanguageHelper.GetLocalized("success"),
												LanguageHelper.GetLocalized("added_to_bless"), "Ok",
												(o, eventArgs) =>
												{
													selectedPost.PrayerPoints.Remove(point);
													selectedPost.Content = "";
													foreach (var item in selectedPost.PrayerPoints)
													{
														selectedPost.Content += $"◯ {item.Point}\n";
													}
													saveChanges(false);
												});
											IsLoading = false;
										});
									}
									else
									{
										throw new Exception("unknow error");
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
							});
						}
					);
				};
				pointLayout.AddView(checkbox);

				var pointTextView = new TextView(BaseActivity.Instance);
				pointTextView.SetBackgroundColor(ColorHelper.GetBackgroundColor());
				pointTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
				pointTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
				pointTextView.SetTextColor(ColorHelper.GetTextColor());
				pointTextView.Text = point.Point ?? "";

				var pointTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
				pointTextParams.SetMargins(AndroidHelper.pxFromDp(BaseActivity.Instance, 65), 0, 0, 0);
				pointTextParams.AddRule(LayoutRules.CenterVertical);
				pointTextView.LayoutParameters = pointTextParams;
				pointLayout.AddView(pointTextView);

				PrayerPointsLayout.AddView(pointLayout);
			}

			DetailsTextView.Visibility = ViewStates.Gone;

			setColorsAndFonts();
		}

		/// <summary>
		/// Sets IsLoading, sends selectedPost to UpdateItem on a worker thread, and treats a null
		/// reply as a failure. On success the reply replaces selectedPost on the UI thread. The
		/// finally block always clears IsLoading and notifies ShouldUpdateList.
		/// </summary>
		void saveChanges(bool hideThis)
		{
			IsLoading = true;
			Task.Run(async () =>
			{
				try
				{
					var updatedPost = await DI.Container.GetInstance<IPostService>().UpdateItem(selectedPost);
					if (updatedPost == null)
					{
						throw new Exception("Holy crash...");
					}

					RunOnUiThread(() =>{
						selectedPost = updatedPost;
						// Every call in this class passes false, so a successful save redraws the
						// screen instead of closing it.
						if (hideThis)
						{
							HideFragment(this);
						}
						else
						{
							setContents();
						}
					});
				}
				catch (Exception ex)
				{
					ShowErrorOfType(ex);
				}
				finally
				{
					RunOnUiThread(() =>
					{
						IsLoading = false;
						ShouldUpdateList?.Invoke(selectedPost);
					});
				}
			});
		}

		/// <summary>
		/// Applies fonts and colours. It also sets PhotosText and AudioText visibility from
		/// hasImages and hasAudio, so it must run after SetMedia has set those flags.
		/// </summary>
		void setColorsAndFonts()
		{
			InfoTextView.Typeface = FontHelper.GetPoppinsMedium(BaseActivity.Instance);
			DateText.Typeface = FontHelper.GetPoppinsMedium(BaseActivity.Instance);
			ReminderText.Typeface = FontHelper.GetSFTextSemiBold(BaseActivity.Instance);
			DetailsTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
			PhotosText.Typeface = AudioText.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);

			AudioText.Visibility = hasAudio == false ? ViewStates.Gone : ViewStates.Visible;
            PhotosText.Visibility = hasImages == false ? ViewStates.Gone : ViewStates.Visible;

			PhotosText.SetTextColor(ColorHelper.GetPurpleColor());
			AudioText.SetTextColor(ColorHelper.GetPurpleColor());

			PhotosText.Typeface = AudioText.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);

			TitleTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
			AddToBlessingsBtn.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);

			InfoTextView.SetTextColor(ColorHelper.GetPurpleColor());
			InfoTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
			TitleTextView.SetTextColor(ColorHelper.GetTextColor());
			TitleTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 17);

		}

	}
}
