/*
 * Shows one post in full and offers share, edit and delete actions for it. The constructor stores
 * the post, and OnCreateView adds an options button and calls setContents. setContents rebuilds
 * tags, media, text, extra labels and fonts from selectedPost. The options button opens a bottom
 * sheet. Share copies each media file into the cache and shares it with a text file of the post.
 * Edit opens AddTypeFragment and reloads the post when it reports an edit. Delete confirms first,
 * then removes the post and closes this screen. ShouldUpdateList passes edited or deleted posts
 * back to whoever set it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.ViewPager.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Dialogs;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.TagsFilter;
using RaltaBex.Droid.Fragments.ViewPager;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Enums;
using RaltaBex.Store.Models.Posts;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using static RaltaBex.Droid.Fragments.Base.BaseActivity;
using File = System.IO.File;
using Path = System.IO.Path;

namespace RaltaBex.Droid.Fragments.Type
{
	public class TypeDetailsFragment : BaseFragment
	{
		[InjectView(Resource.Id.record_list_item_layout_credit_date)]
		public RelativeLayout DateLayout;

		[InjectView(Resource.Id.dateText)] public TextView DateText { get; set; }

		[InjectView(Resource.Id.fragment_type_details_title)]
		public TextView TitleTextView { get; set; }

		[InjectView(Resource.Id.fragment_type_details_contents)]
		public TextView DetailsTextView { get; set; }

		[InjectView(Resource.Id.fragment_type_details_explanation)]
		public TextView ExplanationTextView { get; set; }

		[InjectView(Resource.Id.fragment_type_details_happening_switch)]
		public Switch HappenedSwitch { get; set; }

		[InjectView(Resource.Id.fragment_type_details_view_layout)]
		public LinearLayout ViewLayout;

		[InjectView(Resource.Id.fragment_type_details_content_layout)]
		public LinearLayout ContainerLayout;

		[InjectView(Resource.Id.fragment_type_details_tagsscrollview)]
		public HorizontalScrollView TagsScrollView;

		[InjectView(Resource.Id.fragment_type_details_tags_layout)]
		public LinearLayout TagsLayout;

		[InjectView(Resource.Id.fragment_type_details_images_scrollview)]
		public HorizontalScrollView ImagesScrollView;

		[InjectView(2131231099)]
        public TextView PhotosText { get; set; }
		[InjectView(2131231060)]
		public TextView AudioText { get; set; }
		[InjectView(Resource.Id.fragment_type_details_images_layout)]
		public LinearLayout ImagesLayout;
		[InjectView(Resource.Id.fragment_type_details_audio_layout)]
		public RelativeLayout AudioSectionLayout;

		private bool isSeeking;
		private Post selectedPost;
		private IPostService Service;
		/// <summary>
		/// Called with the edited post after a reload and with the deleted post after a successful
		/// delete; it may be left null.
		/// </summary>
		public Action<Post> ShouldUpdateList;

		public TypeDetailsFragment(Post selectedPost)
		{
			Service = DI.Container.GetInstance<IPostService>();
			this.selectedPost = selectedPost;
		}

        /// <summary>
        /// The single audio player inside ContainerLayout; SetAudio replaces it, so at most one
        /// player is shown.
        /// </summary>
        private AudioPlayerView AudioPlayerView;


		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater,
			ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_type_details, container, false);
			Cheeseknife.Inject(this, view);
			ToggleBack(true);
			SetTitle("");
			ShowRightBtn("options", RightBtnTapped, Color.Transparent, true);

			// setContents sets the switch's Checked value before OnActivityCreated attaches
			// SetSwitchState. That is why OnActivityCreated calls SetSwitchState once directly, to
			// colour the initial state.
			setContents();
			return view;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			if (View == null)
			{
				return;
			}

			HappenedSwitch.CheckedChange += SetSwitchState;
			SetSwitchState(null, null);
		}

		private void RightBtnTapped(object sender, EventArgs e)
		{
			var bottomSheetDialog = new BottomSheetDialog(Instance);

			bottomSheetDialog.AddButton("Share", async (a, b) =>
					{
				try
				{
					// Each tag becomes " #tag"; for example, tags a and b give " #a #b".
					string tagsPlain = "";
					foreach (var tag in selectedPost.Tags)
					{
						tagsPlain += " #" + tag;
					}

					// The shared text holds title, creation date, content and tags, with blank
					// lines between them.
					var fullText =
						$"{selectedPost.Title}\n\n{selectedPost.CreatedAt:dd-MM-yyyy}\n\n{selectedPost.Content}\n\n{tagsPlain}";

					var files = new List<ShareFile>();
					foreach (var item in selectedPost.Media)
					{
						// Download file
						string fileName = await DI.Container.GetInstance<IMediaEndpoint>().DownloadFile(item.Id.Value, item.Type == MediaType.Image ? "image" :"audio" , ImageResizerHelper.RemoveSpecialCharacters(item.Type == MediaType.Image ? item.Conversions.Standard : item.Url));

						if (string.IsNullOrEmpty(fileName))
						{
							continue;
						}

						// The downloaded bytes are copied into FileSystem.CacheDirectory under the
						// same cleaned name, and that copy is what gets shared.
						byte[] bytes = await File.ReadAllBytesAsync(fileName);
						var file = Path.Combine(FileSystem.CacheDirectory,
						                        ImageResizerHelper.RemoveSpecialCharacters(item.Type == MediaType.Image ? item.Conversions.Standard : item.Url));
						await File.WriteAllBytesAsync(file, bytes);
						files.Add(new ShareFile(file));
					}

					// Create title text file
					var titleFile = Path.Combine(FileSystem.CacheDirectory,
					                             ImageResizerHelper.RemoveSpecialCharacters(selectedPost.Title) + ".txt");
					await File.WriteAllTextAsync(titleFile, fullText);
					files.Add(new ShareFile(titleFile));

					await Share.RequestAsync(new ShareMultipleFilesRequest
					{
						Title = "Share" ,
						Files = files
					});
				}
				catch (ActivityNotFoundException)
				{
					Toast.MakeText(Instance.ApplicationContext, "No App Available", ToastLength.Long)?.Show();
				}
				catch (Exception ex)
				{
					ShowErrorOfType(ex);
				}
			}, ColorHelper.GetTextColor());

			bottomSheetDialog.AddButton("Edit", (a, b) =>
					{
				var fragment = new AddTypeFragment(Instance.SelectedMenuItem, selectedPost);
				// Reloads the post by id after an edit. The finally block rebuilds the views even
				// when the reload fails, in which case selectedPost is unchanged. It still
				// forwards the edited post to ShouldUpdateList.
				fragment.PostEdited = async (post) =>
				{
					try
					{
						IsLoading = true;

						selectedPost = await DI.Container.GetInstance<IPostService>().GetItem(post.Id.Value, true);
					}
					catch (Exception e)
					{
						ShowErrorOfType(e);
					}
					finally
					{

						RunOnUiThread(() =>
						{
							setContents();
							addFields();
							setColorsAndFonts();
							ShouldUpdateList?.Invoke(post);
						});
						IsLoading = false;
					}
				};
				Instance.ShowFragment(fragment, new List<int>());
			}, ColorHelper.GetTextColor());

			bottomSheetDialog.AddButton("Delete this post", (a, b) =>
					{
				// A confirmation dialog shows the post's title and content; Cancel does nothing.
				AlertHelperClass.ShowCustomView(selectedPost.Title, selectedPost.Content, "Cancel", (s, e3) => { },
				                                "Delete this post", (s, e3) =>
				                                {
					                                // DeletePost sets the loading state and reports its
					                                // own errors.
					                                DeletePost(selectedPost);
				                                });
			}, ColorHelper.GetMainColor());

			bottomSheetDialog.Show();
		}

		/// <summary>
		/// Returns true only when the service reports success. A false response is turned into an
		/// "APIError" exception, so it is reported through ShowErrorOfType like any other failure.
		/// On success, it notifies ShouldUpdateList and hides this fragment on the UI thread.
		/// </summary>
		private async Task<bool> DeletePost(Post post)
		{
			RunOnUiThread(() => { IsLoading = true; });

			try
			{
				var response = await DI.Container.GetInstance<IPostService>().DeleteItem(post.Id.Value);

				if (!response)
				{
					throw new Exception("APIError");
				}

				ShouldUpdateList?.Invoke(selectedPost);
				
				RunOnUiThread(() => { Instance.HideFragment(this,true); });

				return response;
			}
			catch (Exception ex)
			{
				ShowErrorOfType(ex);
				return false;
			}
			finally
			{
				RunOnUiThread(() => { IsLoading = false; });
			}
		}

		private void SetTags()
		{
			// Clearing happens before the null check, so old tags are removed even when there is
			// no post.
			TagsLayout.RemoveAllViews();
			if (selectedPost == null)
			{
				return;
			}

			// Each tag becomes a "#tag" label that opens TagFragment for that tag when tapped.
			foreach (var tag in selectedPost.Tags)
			{
				var tagsText = new TextView(Instance)
				{
					LayoutParameters = new LinearLayout.LayoutParams(
				LinearLayout.LayoutParams.WrapContent,
				LinearLayout.LayoutParams.MatchParent)
					{
						MarginEnd = AndroidHelper.pxFromDp(Instance,5)
					}
				};
				tagsText.Text = "#" + tag;
				tagsText.SetTextColor(ColorHelper.GetTagsColor());
				tagsText.SetBackgroundColor(ColorHelper.GetBackgroundColor());
				tagsText.Typeface = FontHelper.GetSFTextRegular(Instance);
				tagsText.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
				tagsText.Click += (a, b) =>
				{
					var frag = new TagFragment(tag);
					Instance.ShowFragment(frag, null);
				};
				TagsLayout.AddView(tagsText);
			}

			TagsLayout.RequestLayout();
		}

		/// <summary>
		/// Set to true by SetMedia when an image or audio item is found; setColorsAndFonts reads
		/// them to show the section headings.
		/// </summary>
		bool hasImages;
        bool hasAudio;

        private void SetMedia()
		{
			// Only the image row is cleared here; audio is handled by SetAudio replacing the
			// player.
			ImagesLayout.RemoveAllViews();
            if (selectedPost.Media != null)
            {
                foreach (var item in selectedPost.Media)
                {
                    if (item.Type == MediaType.Image)
                    {
						hasImages = true;
                        // A tap opens a full-screen pager over all image items in media order,
                        // starting at this image's index, found by matching the (id, Standard)
                        // pair. For example, media [image 4, audio 5, image 9] gives two pages,
                        // and tapping image 9 opens index 1.
                        var imgView = new DeletableImageView(Instance, item.Url, item.Id.Value, (DeletableImageView toOpen) =>
					    {
						    var images = new List<(int ImageID, string ImageURL)>();
						    foreach (var img in selectedPost.Media)
						    {
							    if (img.Type == MediaType.Image)
							    {
								    images.Add((img.Id.Value, img.Conversions.Standard));
							    }
						    }

						    var openImage = FullScreenImagePagerFragment.Create(images, images.IndexOf((item.Id.Value, item.Conversions.Standard)));
						    ShowFragment(openImage, new List<int>());
					    });
                        imgView.SetView(2131165356);
                        ImagesLayout.AddView(imgView);
                    }
                    if (item.Type == MediaType.Audio)
                    {
						hasAudio = true;
                        // Each audio item replaces the previous player, so with several audio
                        // items only the last one remains.
                        SetAudio(item.Id.Value, item.Url);
                    }
                }
            }
        }

        private void SetAudio(int itemId, string Url)
        {
			// The old player is removed from the layout and disposed before a new one is added.
			if (AudioPlayerView != null)
			{
                ContainerLayout.RemoveView(AudioPlayerView);
				AudioPlayerView.Dispose();
				AudioPlayerView = null;
			}

            AudioPlayerView = new AudioPlayerView(Instance, itemId, Url, false);
            AudioPlayerView.SetView(addMarginTopBottom: true, false);
            ContainerLayout.AddView(AudioPlayerView);
        }

		/// <summary>
		/// SetMedia must run before setColorsAndFonts, because it sets the flags that decide
		/// whether the Photos and Audio headings are visible.
		/// </summary>
		private void setContents()
		{
			SetTags();
			SetMedia();

			TitleTextView.Text = selectedPost.Title;
			// The screen shows UpdatedAt, while the shared text uses CreatedAt.
			DateText.Text = selectedPost.UpdatedAt.ToString("dd-MM-yyyy");
			DetailsTextView.Text = selectedPost.Content;
			// These category checks are case-sensitive: the switch appears only for "prophecy" and
			// the explanation only for "dreams".
			HappenedSwitch.Visibility = selectedPost.Category != "prophecy"
				? ViewStates.Gone
				: ViewStates.Visible;
			ExplanationTextView.Visibility = selectedPost.Category != "dreams"
				? ViewStates.Gone
				: ViewStates.Visible;
			ExplanationTextView.Text = selectedPost.Explanation;

			addFields();
			setColorsAndFonts();
		}

		private void setColorsAndFonts()
		{
			TitleTextView.Typeface = FontHelper.GetPoppinsMedium(Instance);
			DateText.Typeface = FontHelper.GetSFTextSemiBold(Instance);
			DetailsTextView.Typeface =
				FontHelper.GetSFTextRegular(Instance);
			PhotosText.Typeface = AudioText.Typeface = FontHelper.GetPoppinsSemiBold(Instance);
			AudioText.Visibility = hasAudio ?ViewStates.Visible : ViewStates.Gone;
			PhotosText.Visibility = hasImages ? ViewStates.Visible : ViewStates.Gone;
		}

		private void addFields()
		{
			// Cleared first, so running this again after an edit does not duplicate labels.
			ViewLayout.RemoveAllViews();

			// Each non-empty field adds a title/value pair. Some pairs depend on the lowercased
			// category: "sermons" shows Speaker as Teacher, "books" shows Title and Speaker as
			// Book title and Author, and "dreams" shows Type.
			if (!string.IsNullOrEmpty(selectedPost.Where))
			{
				AddLabels("Location", selectedPost.Where);
			}

			if (!string.IsNullOrEmpty(selectedPost.Speaker) && selectedPost.Category.ToLower() == "sermons")
			{
				AddLabels("Teacher", selectedPost.Speaker);
			}

			if (!string.IsNullOrEmpty(selectedPost.Title) && selectedPost.Category.ToLower() == "books")
			{
				AddLabels("Book title", selectedPost.Title);
			}

			if (!string.IsNullOrEmpty(selectedPost.Speaker) && selectedPost.Category.ToLower() == "books")
			{
				AddLabels("Author", selectedPost.Speaker);
			}

			if (!string.IsNullOrEmpty(selectedPost.Chapter))
			{
				AddLabels("Chapter", selectedPost.Chapter);
			}

			if (!string.IsNullOrEmpty(selectedPost.Through))
			{
				AddLabels("By", selectedPost.Through);
			}

			if (!string.IsNullOrEmpty(selectedPost.For))
			{
				AddLabels("For", selectedPost.For);
			}

			if (!string.IsNullOrEmpty(selectedPost.Label))
			{
				AddLabels("Label", selectedPost.Label);
			}

			if (!string.IsNullOrEmpty(selectedPost.Type) && selectedPost.Category.ToLower() == "dreams")
			{
				AddLabels("Type", selectedPost.Type);
			}

			// While SetSwitchState is attached, setting Checked here fires it and recolours the
			// switch.
			HappenedSwitch.Checked = selectedPost.Finished;
		}

		/// <summary>
		/// Tints the track and thumb with the main colour when checked and light gray otherwise. It
		/// reads only the switch itself, so it can be called with null sender and args.
		/// </summary>
		private void SetSwitchState(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			if (HappenedSwitch.Checked)
			{
				HappenedSwitch.TrackDrawable.SetColorFilter(ColorHelper.GetMainColor(), PorterDuff.Mode.SrcAtop);
				HappenedSwitch.ThumbDrawable.SetColorFilter(ColorHelper.GetMainColor(), PorterDuff.Mode.SrcAtop);
			}
			else
			{
				HappenedSwitch.TrackDrawable.SetColorFilter(ColorHelper.GetLightGrayColor(), PorterDuff.Mode.SrcAtop);
				HappenedSwitch.ThumbDrawable.SetColorFilter(ColorHelper.GetLightGrayColor(), PorterDuff.Mode.SrcAtop);
			}
		}

		/// <summary>
		/// Adds two TextViews of fixed 30dp height: a purple semibold title with a 10dp top margin,
		/// then the value in regular text with a 5dp top margin.
		/// </summary>
		private void AddLabels(string labelTitle, string labelText)
		{
			// Label Title
			var titleText = new TextView(Instance)
			{
				LayoutParameters = new LinearLayout.LayoutParams(
					LinearLayout.LayoutParams.MatchParent, AndroidHelper.pxFromDp(Instance,30))
				{
					TopMargin = AndroidHelper.pxFromDp(Instance,10),
					LeftMargin = 0
				}
			};
			titleText.Typeface = FontHelper.GetPoppinsSemiBold(Instance);
			titleText.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
			titleText.SetTextColor(ColorHelper.GetPurpleColor());
			titleText.Text = labelTitle;
			ViewLayout.AddView(titleText);

			// Label Text
			var contentText = new TextView(Instance)
			{
				LayoutParameters = new LinearLayout.LayoutParams(
					LinearLayout.LayoutParams.MatchParent, AndroidHelper.pxFromDp(Instance,30))
				{
					TopMargin = AndroidHelper.pxFromDp(Instance,5),
					LeftMargin = 0
				}
			};
			contentText.Typeface = FontHelper.GetPoppinsRegular(Instance);
			contentText.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
			contentText.SetTextColor(ColorHelper.GetTextColor());
			contentText.Text = labelText;
			ViewLayout.AddView(contentText);
		}
	}
}
