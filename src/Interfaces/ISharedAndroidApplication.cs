/*
 * Declares a read-write Android Context for implementers to expose.
 */
using Android.Content;
using Plugin.CurrentActivity;

namespace RaltaBex.Droid.Interfaces
{
    public interface ISharedAndroidApplication
    {
        Context Context { get; set; } 
    }
}
