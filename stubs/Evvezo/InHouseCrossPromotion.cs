// Cross-promotion ad stand-in: shows no ad; reports its show and click through onLogEvent for the game's analytics relay.
using System;
using UnityEngine;
using Evvezo.Utils;

namespace Evvezo.CrossPromotion
{
    public class InHouseCrossPromotion : SingletonMono<InHouseCrossPromotion>
    {
        /// <summary>Raised with "event;name@value,name@value" strings.</summary>
        public static event Action<string> onLogEvent;

        public string promotedApp = "promo_app";

        static InHouseCrossPromotion() => EngineLoop.OnReset += () => onLogEvent = null;   // listeners of the old world are gone

        public void ShowAds()
        {
            Debug.Log("[CrossPromotion] show " + promotedApp);
            onLogEvent?.Invoke("cross_promotion_show;app@" + promotedApp + ",result@shown");
        }

        /// <summary>The player taps the shown ad (called by tests): the store page of the promoted app opens.</summary>
        public void Click()
        {
            onLogEvent?.Invoke("cross_promotion_click;app@" + promotedApp + ",result@clicked");
            Application.OpenURL("market://details?id=" + promotedApp);
        }
    }
}
