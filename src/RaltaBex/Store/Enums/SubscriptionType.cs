/*
 * Lists the subscription plans, numbered 0 to 3 in declaration order.
 */
namespace RaltaBex.Store.Enums
{
    public enum SubscriptionType
    {
        Free,
        Monthly,
        EveryThreeMonths,
        Yearly,
    }
}
