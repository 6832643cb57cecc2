/*
 * Presents the in-app subscription plans as a radio-style list and starts a store purchase for the
 * chosen plan. On view creation it sets texts that depend on whether it follows login, raises the
 * shared IsShowingIAP flag and loads the user and the store products asynchronously. Each product
 * becomes a tagged row, and tapping a row records the selection in SelectedSubscription. The
 * subscribe button then starts the matching IAPManager flow, whose callbacks validate the purchase
 * or report failure. OnPause lowers the flag and calls the optional update callback.
 * ClickableURLSpan turns the footer's legal phrases into links that open in-app text fragments.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Settings;
using RaltaBex.Droid.Helpers;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Enums;
using RaltaBex.Store.Models;
using Plugin.XFInAppBilling;

namespace RaltaBex.Droid.Fragments.Tabs.Menu.Settings
{
    [global::Android.Runtime.Register("SubscriptionFragment")]
    public class SubscriptionFragment : BaseFragment
    {
        [InjectView(Resource.Id.BackBtn)]
        public ImageButton BackBtn;

        [InjectView(Resource.Id.BackTextBtn)]
        public Button BackTextBtn;

        [InjectView(Resource.Id.Title)]
        public TextView Title;

        [InjectView(Resource.Id.Text1)]
        public TextView Text1;

        [InjectView(Resource.Id.Text2)]
        public TextView Text2;

        [InjectView(Resource.Id.FooterText)]
        public TextView FooterText;

        [InjectView(Resource.Id.SubscriptionBtn)]
        public Button SubscriptionBtn;

        [InjectView(Resource.Id.ListView)]
        public LinearLayout ListView;

        /// <summary>
        /// Chooses the welcome wording and stops a placeholder Free subscription from being
        /// assigned to a user who has none.
        /// </summary>
        readonly bool IsShowingAfterLogin;

        /// <summary>
        /// Null until a row is tapped; PurchaseBtnTapped uses it to choose which purchase flow to
        /// start.
        /// </summary>
        private Subscription SelectedSubscription;

        /// <summary>
        /// Kept after the first successful load, so later calls to GetProducts rebuild the rows
        /// without querying the store again.
        /// </summary>
        private List<InAppBillingProduct> Products;

        /// <summary>
        /// Called on every pause, whether or not a purchase took place.
        /// </summary>
        Action UpdateAfterIAP;

        public SubscriptionFragment()
        {

        }

        /// <summary>
        /// Both parameters are optional, so this constructor can also be called with no arguments,
        /// like the parameterless one above.
        /// </summary>
        public SubscriptionFragment(bool isShowingAfterLogin = false, Action updateAfterIAP = null)
        {
            this.IsShowingAfterLogin = isShowingAfterLogin;
            this.UpdateAfterIAP = updateAfterIAP;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_subscription, container, false);
            Cheeseknife.Inject(this, view);
            SetColorsAndFonts();
            Title.Text = "Choose a plan";
            Text1.Text = IsShowingAfterLogin ? "Thank you for downloading Devoted!" : "Get unlimited notes!";
            Text2.Text = IsShowingAfterLogin ? ConfigSettings.Welcome : "Do you want to create a clear and encouraging overview of all your thoughts, prayers, dreams and meditations? Start using Devoted today!";

            // The static flag is raised here and again in OnResume, and lowered in OnPause, so it
            // tracks whether this screen is in front.
            BaseFragment.IsShowingIAP = true;
            IsLoading = true;
            // GetProducts is async void and is not awaited; the list fills in when the user and
            // the products arrive.
            GetProducts();

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            if (View == null)
                return;
            BackBtn.Click += delegate
            {
                BaseActivity.Instance.HideFragment(this, true);
            };
            SubscriptionBtn.Click += this.PurchaseBtnTapped;
        }

        public override void OnResume()
        {
            base.OnResume();
            BaseFragment.IsShowingIAP = true;
        }

        public override void OnPause()
        {
            base.OnPause();
            BaseFragment.IsShowingIAP = false;
            UpdateAfterIAP?.Invoke();
        }

        /// <summary>
        /// Loading is set first; each of the three purchase branches returns with it still set, and
        /// PurchaseCallback clears it.
        /// </summary>
        private void PurchaseBtnTapped(object sender, EventArgs e)
        {
            IsLoading = true;
            if (this.SelectedSubscription == null)
            {
                AlertHelperClass.ShowCustomView("sub_title", "select_one", "Ok");
                IsLoading = false;
                return;
            }
            // Each known product id maps to exactly one IAPManager call.
            if (this.SelectedSubscription.ProductId == "nl.lorsaro.devoted")
            {
                IAPManager.SubscribeOneYear(ErrorCallback, PurchaseCallback);
                return;
            }
            if (this.SelectedSubscription.ProductId == "nl.lorsaro.devoted.threemonthsubscription")
            {
                IAPManager.SubscribeThreeMonths(ErrorCallback, PurchaseCallback);
                return;
            }
            if (this.SelectedSubscription.ProductId == "nl.lorsaro.devoted.onemonth")
            {
                IAPManager.SubscribeOneMonth(ErrorCallback, PurchaseCallback);
                return;
            }
            // Any other id, such as the Free row, closes the screen without starting a purchase.
            BaseFragment.IsShowingIAP = false;
            BaseActivity.Instance.HideFragment(this, true);
            IsLoading = false;
        }

        /// <summary>
        /// A successful purchase is passed to ValidateSubscription with its token and SKU before
        /// the fragment is hidden. Failed and refunded purchases show an alert, and any other state
        /// just clears the loading indicator.
        /// </summary>
        private void PurchaseCallback(PurchaseResult obj)
        {
            switch (obj.PurchaseState)
            {
                case PurchaseState.Purchased:
                    this.ValidateSubscription(obj.PurchaseToken, obj.Sku);
                    HideFragment(this, true);
                    break;
                case PurchaseState.Failed:
                case PurchaseState.Refunded:
                    AlertHelperClass.ShowCustomView("oeps", "IAPFailed", "Ok");
                    break;
            }
            IsLoading = false;
        }

        /// <summary>
        /// The store error text is wrapped in an exception so it is shown like any other error.
        /// </summary>
        private void ErrorCallback(string obj)
        {
            ShowErrorOfType(new Exception(obj));
        }


        /// <summary>
        /// Uses the user cached on the activity, fetching and caching it only when none is set.
        /// </summary>
        private async void GetProducts()
        {
            try
            {
                var activity = BaseActivity.Instance;

                var user = activity.CurrentUser ?? (activity.CurrentUser = await DI.Container.GetInstance<IUserService>().GetUserFromServer());

                // Assigning a Free placeholder makes the Free row show as checked for a user
                // without a subscription.
                if (!IsShowingAfterLogin && BaseActivity.Instance.CurrentUser.Subscription == null)
                    BaseActivity.Instance.CurrentUser.Subscription = new Subscription() { ProductId = "Free", SubscriptionType = SubscriptionType.Free };

                // Products are fetched only once per fragment instance; a null result is treated
                // as a failure.
                if (Products == null)
                {
                    Products = await RaltaBex.Droid.Helpers.IAPManager.GetProducts(null);
                    if (Products == null)
                        throw new Exception("IAP Products could not be fetched!");

                    // The Free row is added only below 31 posts: with 30 posts it is listed first,
                    // and with 31 it is left out.
                    if (this.CurrentUser.PostCounts < 31)
                        Products.Insert(0, new InAppBillingProduct
                        {
                            Name = "Free",
                            ProductId = "Free",
                            Description = "Give it a try with 31 free notes"
                        });
                }

                RunOnUiThread(() =>
                {
                    // Clearing first keeps repeated loads from duplicating rows.
                    ListView.RemoveAllViews();
                    foreach (var p in Products)
                    {
                        var v = this.LayoutInflater.Inflate(Resource.Layout.partial_radiobutton_iap_item, null);
                        // The product id stored in the tag is how VOnClick finds both the row and
                        // the product.
                        v.Tag = p.ProductId;
                        var radioBtn = v.FindViewById<ImageButton>(Resource.Id.RadioImg);
                        var title = v.FindViewById<TextView>(Resource.Id.Title);
                        var description = v.FindViewById<TextView>(Resource.Id.Description);

                        // The radio image only displays state; the click goes to the whole row.
                        radioBtn.Clickable = false;

                        // The current subscription's product starts out checked; if the user has
                        // no subscription, every row starts unchecked.
                        radioBtn.SetImageResource(CurrentUser.Subscription?.ProductId == p.ProductId
                            ? Resource.Drawable.greenish_check
                            : Resource.Drawable.check_not_selected);
                        title.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
                        title.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                        title.SetTextColor(ColorHelper.GetPurpleColor());
                        // Store products show their localized price and name, while the Free row
                        // shows only its label.
                        title.Text = p.ProductId == "Free" ? "Free" : p.LocalizedPrice + " - " + p.Name;
                        description.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
                        description.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                        description.SetTextColor(ColorHelper.GetTextColor());
                        description.Text = p.Description;
                        v.Click += this.VOnClick;
                        ListView.AddView(v);
                    }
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
        /// Only a View sender is handled; other senders are ignored.
        /// </summary>
        private void VOnClick(object sender, EventArgs e)
        {
            if (!(sender is View senderV))
                return;

            for (var i = 0; i < ListView.ChildCount; i++)
            {
                var r = ListView.GetChildAt(i);

                var radioBtn = r.FindViewById<ImageView>(Resource.Id.RadioImg);
                // Exactly one row ends up checked: the one whose tag matches the tapped row.
                radioBtn.SetImageResource(r.Tag == senderV.Tag ? Resource.Drawable.greenish_check : Resource.Drawable.check_not_selected);
            }
            var product = Products.Find(p => p.ProductId == senderV.Tag.ToString());
            SelectedSubscription = new Subscription() { ProductId = product.ProductId };
            // Any id other than the three paid plans, including Free, is recorded as a Free
            // subscription.
            switch (product.ProductId)
            {
                case "nl.lorsaro.devoted.onemonth":
                    this.SelectedSubscription.SubscriptionType = SubscriptionType.Monthly;
                    break;
                case "nl.lorsaro.devoted.threemonthsubscription":
                    this.SelectedSubscription.SubscriptionType = SubscriptionType.EveryThreeMonths;
                    break;
                case "nl.lorsaro.devoted":
                    this.SelectedSubscription.SubscriptionType = SubscriptionType.Yearly;
                    break;
                default:
                    this.SelectedSubscription.SubscriptionType = SubscriptionType.Free;
                    break;
            }
        }

        private void SetColorsAndFonts()
        {
            Text1.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            Text2.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            Title.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            BackTextBtn.Typeface = FontHelper.GetSFTextSemiBold(BaseActivity.Instance);

            //FooterText
            string text = "All of our subscriptions are automatically renewed unless canceled at least 24 hours before the end of the current period. Your account will be charged for renewal within 24 hours before the end of the current period. By subscribing you agree to Devoted Terms of Service and Privacy Policy.";
            // The text ends with "Terms of Service and Privacy Policy.", so subtracting that
            // phrase's length gives where "Terms" starts, and the first link covers the next 16
            // characters.
            var linkStart = text.Length - "Terms of Service and Privacy Policy.".Length;
            var linkEnd = linkStart + "Terms of Service".Length;
            // The second link runs to the end of the text, so it covers the final period as well.
            var linkStartP = text.Length - "Privacy Policy.".Length;
            var linkEndP = linkStartP + "Privacy Policy.".Length;
            var ss = new SpannableString(text);
            var clickableSpan = new ClickableURLSpan("Terms of Service")
            {
                Clicked = url =>
                {
                    var termsText = ResourceHelper.GetAssetText(BaseActivity.Instance, "term.txt");
                    var fragment = new PrivacyFragment(termsText, "Terms & Conditions");
                    ShowFragment(fragment, new List<int>());
                }
            };
            var clickablePrivacy = new ClickableURLSpan("Privacy Policy")
            {
                Clicked = url =>
                {
                    var privacyText = ResourceHelper.GetAssetText(BaseActivity.Instance, "privacy.txt");
                    var fragment = new PrivacyFragment(privacyText, "Privacy policy");
                    ShowFragment(fragment, new List<int>());
                }
            };

            ss.SetSpan(clickableSpan, linkStart, linkEnd, SpanTypes.ExclusiveExclusive);
            ss.SetSpan(clickablePrivacy, linkStartP, linkEndP, SpanTypes.ExclusiveExclusive);
            // LinkMovementMethod is required for the clickable spans to receive taps.
            FooterText.MovementMethod = LinkMovementMethod.Instance;
            FooterText.TextFormatted = ss;
            FooterText.SetLinkTextColor(ColorHelper.GetMainColor());
            FooterText.Typeface = FontHelper.GetPoppinsRegular(BaseActivity.Instance);
            FooterText.SetTextColor(ColorHelper.GetSubTextColor());


            //SubscriptionButton
            SubscriptionBtn.Text = SelectedSubscription == null ? "Done" : "Subscribe";
        }
    }

    /// <summary>
    /// A URLSpan whose tap runs the Clicked callback with the stored string instead of opening that
    /// string as a web address.
    /// </summary>
    public class ClickableURLSpan : URLSpan
    {
        public Action<string> Clicked;
        private string URL;
        /// <summary>
        /// Used by the runtime to wrap an existing Java object; URL stays null on this path.
        /// </summary>
        protected ClickableURLSpan(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ClickableURLSpan(Parcel src) : base(src)
        {
        }

        /// <summary>
        /// The string is stored separately so OnClick can pass it to Clicked.
        /// </summary>
        public ClickableURLSpan(string url) : base(url)
        {
            URL = url;
        }

        /// <summary>
        /// With no Clicked callback set, a tap does nothing.
        /// </summary>
        public override void OnClick(View widget)
        {
            Clicked?.Invoke(URL);
        }

    }
}
