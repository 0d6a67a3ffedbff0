/*
 * Drives a small demo screen. A button press asks WCSdk to show sequence 0 and counts clicks into
 * a label. Another button plays a rewarded ad, and each finished ad adds one to money, which
 * Update copies into txtRewarded every frame. Pressing R reloads the current scene, which resets
 * count and money.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;


using Gif.Components;

public class Sample : MonoBehaviour {
    public Text text;
    public Text txtRewarded;

    int count=0;
    int money = 0;

    public void ButtonClick() {
        //log the event
        WCSdk.Instance.ShowSequence(0);
        // Pre-increment, so the first click shows 1.
        text.text = " Button Clicked " + ++count;
    }

    public void btnReward()
    {
        ShowAd("rewardedVideoZone");
    }

    public void Start()
    {
        //Log Screen
        WCSdk.Instance.LogScreen("Main Menu");
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            Debug.Log("Reloading Level");
            Application.LoadLevel(Application.loadedLevel);
        }

        txtRewarded.text = money.ToString();
    }

    public void ShowAd(string zone = "rewardedVideoZone")
    {
        
        ShowOptions options = new ShowOptions();
        options.resultCallback = AdCallbackHandler;



        // When the zone is not ready, the request is dropped and no callback fires, so nothing is
        // rewarded.
        if (Advertisement.isReady(zone))
        {
            Advertisement.Show(zone, options);
        }
    }

    private void AdCallbackHandler(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("Ad Finished. Rewarding player...");
                money++;
                break;
            case ShowResult.Failed:
                Debug.Log("Ad failed");
                break;
        }
    }
}
