/*
 * Declares an empty class that holds no state and defines no behavior.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Essentials;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Droid.Services
{
    public class BootService
    {
    }
}
