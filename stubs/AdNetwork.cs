// Stand-in for the ad network's SDK, of this project's own design: a unit with a non-empty id
// loads, showing one prints which it is, and a rewarded video pays its reward when it is shown.
using System;

namespace AdNetwork
{
    public class Banner
    {
        private readonly string unitId;

        public Banner(string unitId)
        {
            this.unitId = unitId;
        }

        public void Show()
        {
            if (!string.IsNullOrEmpty(unitId))
            {
                Console.WriteLine("[ads] banner " + unitId + " shown");
            }
        }

        public void Hide()
        {
            if (!string.IsNullOrEmpty(unitId))
            {
                Console.WriteLine("[ads] banner " + unitId + " hidden");
            }
        }
    }

    public class AdUnit
    {
        private readonly string kind;
        private readonly string unitId;
        private bool loaded;

        public event Action Loaded;

        protected AdUnit(string kind, string unitId)
        {
            this.kind = kind;
            this.unitId = unitId;
        }

        public void Load()
        {
            loaded = !string.IsNullOrEmpty(unitId);
            if (loaded)
            {
                Loaded?.Invoke();
            }
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        /// <summary>
        /// A shown ad must be loaded again.
        /// </summary>
        public virtual void Show()
        {
            if (loaded)
            {
                loaded = false;
                Console.WriteLine("[ads] " + kind + " " + unitId + " shown");
            }
        }
    }

    public class Interstitial : AdUnit
    {
        public Interstitial(string unitId) : base("interstitial", unitId)
        {
        }
    }

    public class RewardedVideo : AdUnit
    {
        public event Action Rewarded;

        public RewardedVideo(string unitId) : base("rewarded video", unitId)
        {
        }

        public override void Show()
        {
            if (IsLoaded())
            {
                base.Show();
                Rewarded?.Invoke();
            }
        }
    }
}
