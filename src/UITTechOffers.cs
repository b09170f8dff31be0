/*
 * Turns the tech tab into a daily offers page. It keeps at most two tech items, picked by a
 * day-seeded shuffle. It also runs two rewarded-ad buttons: one pays an instant melon bonus, the
 * other starts DoubleAbility. Update refreshes the countdowns, ad readiness text and button
 * colours each frame. Purchase records the item being bought so that Intercept can spawn the
 * delivered resources at that item's icon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UA = UnityEngine.Analytics;

public class UITTechOffers : UITTech, IUpgradeIntercept {

    public Sprite IMG_BackgroundReady;
    public Sprite IMG_BackgroundBusy;
    public Color COL_Ready = Color.white, COL_Active = Color.blue, COL_Waiting = Color.blue;
    public RectTransform RT_DailyCore;
    public ItemButton[] Buttons = new ItemButton[2];
    public Ability DoubleAbility;

    private DateTime nextAdTime;
    private UITechItem lastPurchase;


    public override void BGUpdate() {
        // A dismissed count of -1 is set to 0 before the base update runs.
        if (dismissedNotifC == -1) dismissedNotifC = 0;
        base.BGUpdate();
    }
    private float GetIncomeBonus() {
        // Ten minutes of estimated income, with a floor of 100. At 2 per second this gives 1200;
        // at 0.05 per second the result of 30 is raised to 100.
        return Mathf.Max(100f, Game.EstimateIncomePerSecond(true) * 60f * 10f);
    }

    protected override void FilterItems(System.Collections.Generic.List<TechItem> items) {
        base.FilterItems(items);

        // Seeding with the day of the year keeps the same offers for the whole day, on every
        // refresh.
        var rng = new System.Random(DateTime.Now.DayOfYear);
        for (int i = 0; i < items.Count; i++) {
            // For i equal to 0 the range is empty and Next returns 0, so the first step swaps the
            // item with itself.
            int r = rng.Next(0, i);
            var first = items[i];
            var firstSwap = items[r];
            items[r] = first;
            items[i] = firstSwap;
        }

        if (items.Count > 2)
            items.RemoveRange(2, items.Count - 2);

        // After the two offers are picked, they are put back into the base display order.
        items.Sort(comparer);
    }

    public void Update() {
        base.Update();
        var income = GetIncomeBonus();

        var ads = Scene.Instance.AdvertManager;
        // Shows the time left while the ability is active, otherwise its full duration.
        var boostRemaining = TimeSpan.FromSeconds(DoubleAbility.IsActive ? DoubleAbility.TimeTillEnd : DoubleAbility.Duration);
        var timeRemaining = nextAdTime - DateTime.UtcNow;
        bool adReady = DateTime.UtcNow > nextAdTime && ads.RewardReady;

        var dailyCoresAvailable = Game.TechnologyGlobal.State.PlanetCoresPerDay;
        RT_DailyCore.gameObject.SetActive(dailyCoresAvailable > 0);
        if (dailyCoresAvailable > 0) {
            DateTime now = DateTime.UtcNow.ToLocalTime();
            DateTime midnight = new DateTime(now.Year, now.Month, now.Day);
            // Counts down to the next local midnight: at 21:30 this shows 2 h 30 min.
            var midnightNext = midnight.AddHours(24);
            DynamicText.SetDynamic("DailyCores", UIGame.StringifyValue(dailyCoresAvailable, false));
            DynamicText.SetDynamic("DailyCoreTimer", UIGame.StringifyTime(midnightNext - now));
        }

        DynamicText.SetDynamic("InstantBonus", UIGame.StringifyValue(income, false));
        DynamicText.SetDynamic("AdCue", adReady ? "Next ad ready!" :
            timeRemaining < TimeSpan.FromMinutes(5) && !ads.RewardReady ? "No ads available, check back later!" :
            "Next ad in " + timeRemaining.Minutes + " min");
        // Hours are shown only when at least one, and minutes always as two digits: 90 minutes
        // becomes 1hrs30min, 45 minutes becomes 45min.
        DynamicText.SetDynamic("DTime", (boostRemaining.Hours >= 1 ? boostRemaining.Hours.ToString("0") + "<size=48>hrs</size>" : string.Empty) + boostRemaining.Minutes.ToString("00") + "<size=48>min</size>");

        for (int i = 0; i < Buttons.Length; i++) {
            var b = Buttons[i];
            bool avail = adReady;
            bool active = false;
            // Button 0 depends only on ad readiness. Button 1 also needs DoubleAbility to be
            // ready, and uses the active colour while the ability runs.
            if (i == 1) {
                avail &= DoubleAbility.IsReady;
                active |= DoubleAbility.IsActive;
            }

            b.Background.sprite = avail ? IMG_BackgroundReady : IMG_BackgroundBusy;
            for (int j = 0; j < b.Texts.Length; j++)
                b.Texts[j].color = avail ? COL_Ready : active ? COL_Active : COL_Waiting;
        }
    }

    public void InvokeAdBonus() {
        var ads = Scene.Instance.AdvertManager;
        var camManager = Scene.Instance.CameraManager;
        // When no reward ad is loaded, an error sound plays and no ad is shown.
        if (!ads.RewardReady) {
            Scene.Instance.AudioManager.GenericError.PlayOrNull();
            return;
        }
        ads.ShowRewardedAd((result) => {
            // Melons fly out from button 0's screen position, converted into the main camera's
            // world space.
            var camPos = camManager.UIToMain(Buttons[0].Background.transform.position, 10f);
            // The bonus is worked out again when the callback runs, so it reflects income at that
            // moment.
            Game.DeliverMelons(GetIncomeBonus(), 1f, camPos, camPos, 1f, Vector3.down, new Vector3(1, 1, 0));
            NotifyAdWatched();
        });
    }
    public void InvokeAdDouble() {
        var ads = Scene.Instance.AdvertManager;
        var camManager = Scene.Instance.CameraManager;
        if (!ads.RewardReady) {
            Scene.Instance.AudioManager.GenericError.PlayOrNull();
            return;
        }
        ads.ShowRewardedAd((result) => {
            DoubleAbility.Invoke(true);
            NotifyAdWatched();
        });
    }


    private void NotifyAdWatched() {
        nextAdTime = DateTime.UtcNow;
    }

    public override void Purchase(UITechItem item) {
        // Remembered so that Intercept can place the reward effects at this item's icon.
        lastPurchase = item;
        base.Purchase(item);
    }

    public void Intercept(ResourceSet set) {
        if (lastPurchase != null) {
            float importance;
            var lastPur = lastPurchase.Item.GetLevelData(0);
            // Importance is 0 when the cost's payment type is 0, otherwise 0.5.
            importance = ResourceSet.GetPaymentType(lastPur.Cost.ResourceId) == 0 ? 0f : 0.5f;
            var game = Scene.Instance.Game;
            var cm = Scene.Instance.CameraManager;
            Vector3 pos = cm.UIToMain(lastPurchase.ICO_Icon.transform.position, 10f);
            // Resource 0 is delivered as melons and resource 1 as planet cores, both at the icon.
            // Any other resource uses the generic delivery.
            switch (set.ResourceId) {
                case 0: game.DeliverMelons(set.Amount, importance, pos, pos, 1f, new Vector3(1, 0, 0), new Vector3(2, 1, 0)); break;
                case 1: game.DeliverPlanetCores(set.Amount, pos, importance, false, new Vector3(1, 0, 0), new Vector3(2, 1, 0)); break;
                default: game.DeliverResource(set, 0, importance); break;
            }
        } else Scene.Instance.Game.DeliverResource(set, -1, -1);
    }

    [Serializable]
    public struct ItemButton {
        public Text[] Texts;
        public Image Background;
    }
}
