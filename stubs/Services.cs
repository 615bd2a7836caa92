// Plain stand-ins for the outside services that the game's own classes hand work to: the ad
// network (plays a rewarded video of thirty seconds and reports it watched), the device's
// notification scheduler (prints what it schedules and cancels), and the billing service (answers
// unpaid: only a test's own call reports a purchase).
using System;
using DG.Tweening;

namespace Ads
{
    public static class RewardedVideo
    {
        public static void Show(Action<bool> onClosed)
        {
            Console.WriteLine("[ads] rewarded video playing");
            DOVirtual.DelayedCall(30f, () =>
            {
                Console.WriteLine("[ads] rewarded video watched");
                onClosed(true);
            });
        }
    }
}

namespace Notifications
{
    public static class LocalNotifications
    {
        public static void Schedule(string text, TimeSpan delay)
        {
            Console.WriteLine("[notifications] scheduled in " + delay + ": " + text);
        }

        public static void CancelAll()
        {
            Console.WriteLine("[notifications] all cancelled");
        }
    }
}

namespace Billing
{
    public static class BillingService
    {
        public static event Action<string> PurchaseCompleted;

        public static void ReportPurchase(string productId)
        {
            if (PurchaseCompleted != null) PurchaseCompleted(productId);
        }
    }
}
