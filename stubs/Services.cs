// Stand-ins for the services the game talks to, which are not rebuilt here: the AdMob banner ads,
// the rewarded-ad network, Google Play sign-in and the game's own server. No ads are shown, nobody
// signs in and no server is asked; the host plays the ad network's part through PointsCallback.
using System;
using UnityEngine;

public class AndroidAdMobController
{
    public static readonly AndroidAdMobController Instance = new AndroidAdMobController();

    public void LoadAds()
    {
    }
}

public class UnityAdsExample
{
    public static readonly UnityAdsExample Instance = new UnityAdsExample();

    // Called by the ad network with the points a rewarded ad pays.
    public Action<int> PointsCallback;
}

// The game server's component: nothing calls it.
public class SlotsServerRequest : MonoBehaviour
{
}

namespace playgames
{
    public class GameManager
    {
        public static readonly GameManager Instance = new GameManager();

        public void Authenticate()
        {
        }
    }
}
