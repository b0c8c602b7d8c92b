/*
 * Google Play's reserved static test product ids, each of which returns a fixed purchase outcome
 * without a real charge.
 */
namespace com.brilavan.diggersmap.Helpers
{
    public static class ReservedTestProductIDs
    {
        public const string Purchased = "android.test.purchased";
        public const string Canceled = "android.test.canceled";
        public const string Refunded = "android.test.refunded";
        public const string Unavailable = "android.test.item_unavailable";
    }
}
