/*
 * Test screen for Google Play services and Android billing through a plugin's static events. Start
 * subscribes handlers for connection, leaderboard and billing events, then asks both services to
 * connect. The handlers write results into two UI texts. The public OnClick methods submit a
 * score, load top scores, buy a product and consume it. Product details are requested only after
 * billing setup succeeds, since that is when the retrieve handler is subscribed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TestNative : MonoBehaviour
{
    [SerializeField] Text txt_connectStatus;
    [SerializeField] Text txt_console;
    [SerializeField] InputField if_score;

    [SerializeField] string LEADERBOARD_ID;
    [SerializeField] string LEADERBOARD_NAME;

    void Start()
    {
        // These subscriptions come before the Connect calls below, so any event raised while
        // connecting already has a handler.
        GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
        GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
        GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;

        GooglePlayManager.ActionScoreSubmited += OnScoreSubmited;
        GooglePlayManager.ActionScoresListLoaded += ActionScoreRequestReceived;
        GooglePlayManager.ActionLeaderboardsLoaded += OnLeaderboardLoaded;

        GooglePlayConnection.Instance.Connect();


        AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
        AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
        AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;

        AndroidInAppPurchaseManager.Client.Connect();
    }

    void OnPlayerDisconnected()
    {
        txt_connectStatus.text = "OnPlayerDisconnected";
    }

    void OnPlayerConnected()
    {
        txt_connectStatus.text = "OnPlayerConnected";
    }

    /// <summary>
    /// On success it shows the player name from GooglePlayManager; otherwise it shows the result
    /// code.
    /// </summary>
    void ActionConnectionResultReceived(GooglePlayConnectionResult result)
    {
        if (result.IsSuccess)
        {
            txt_connectStatus.text = "ActionConnectionResultReceived : " + GooglePlayManager.Instance.player.name;
        }

        else
            txt_connectStatus.text = "ActionConnectionResultReceived : " + result.code.ToString();
    }


    void OnScoreSubmited(GP_LeaderboardResult result)
    {
        txt_console.text = "OnScoreSubmited " + result.Message;
    }
    /// <summary>
    /// Runs when top scores finish loading. It lists every all-time global score on the
    /// LEADERBOARD_ID board, then appends the player's own score and rank.
    /// </summary>
    void ActionScoreRequestReceived(GooglePlayResult obj)
    {
        txt_console.text = "Scores Load Finished";

        GPLeaderBoard GPLeaderBoard = GooglePlayManager.Instance.GetLeaderBoard(LEADERBOARD_ID);

            // Returning here also skips the current-player lines below, which read the same board.
            if (GPLeaderBoard == null)
            {
                txt_console.text += "\nNo Leaderboard found";
                return;
            }

            // Reads the same span and collection that OnClick_getLeaderboardList requests, so the
            // list matches what was loaded.
            List<GPScore> scores = GPLeaderBoard.GetScoresList(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL);

            foreach (GPScore s in scores)
            {
                txt_console.text += "\nOnScoreUpdated " + s.Rank + " " + s.PlayerId + " " + s.LongScore;
            }




        GPScore currentPlayerScore = GPLeaderBoard.GetCurrentPlayerScore(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL);
        txt_console.text += "\ncurrentPlayerScore: " + currentPlayerScore.LongScore + " rank:" + currentPlayerScore.Rank;
    }

    void OnLeaderboardLoaded(GooglePlayResult _result)
    {
        // Only hides the mini loading UI through SceneControl; the loaded boards are not read
        // here.
        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
    }

    //====================================inapp

    private void OnBillingConnected(BillingResult result)
    {
        // On success, the retrieve handler is subscribed just before the product details request,
        // so the result of that request is received. Each successful setup adds another
        // subscription.
        if (result.IsSuccess)
        {
            txt_console.text += "\nOnBillingConnected" + result.Message;
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
            AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
        }
        else
        {
            txt_console.text += "\nOnBillingConnected" + result.Message;
        }
    }

    private void OnRetrieveProductsFinised(BillingResult result)
    {
        if (result.IsSuccess)
        {
            // Shows how many purchases the inventory holds and writes each product's title and raw
            // JSON to the Unity log.
            txt_console.text += "\nBilling init complete inventory contains: " + AndroidInAppPurchaseManager.Client.Inventory.Purchases.Count + " products";


            foreach (GoogleProductTemplate product in AndroidInAppPurchaseManager.Client.Inventory.Products)
            {
                Debug.Log(product.Title);
                Debug.Log(product.OriginalJson);
            }

        }
        else {
            txt_console.text += "\nOnRetrieveProductsFinised Fail!!!" + result.Message;
        }

    }

    private void OnProductPurchased(BillingResult result)
    {
        // On success it shows the SKU and the raw purchase JSON; on failure it shows the response
        // code and the message.
        if (result.IsSuccess)
        {
            txt_console.text += "\nProduct Purchased : " + result.Purchase.SKU + "\n Full Response: " + result.Purchase.OriginalJson;
        }
        else
        {
            txt_console.text += "\nProduct Purchase Failed : " + result.Response.ToString() + " " + result.Message;
        }
    }



    private void OnProductConsumed(BillingResult result)
    {
        // Same reporting as OnProductPurchased, but for consumption results.
        if (result.IsSuccess)
        {
            txt_console.text += "\nProduct consumed : " + result.Purchase.SKU + "\n Full Response: " + result.Purchase.OriginalJson;
        }
        else
        {
            txt_console.text += "\nProduct consumed Failed : " + result.Response.ToString() + " " + result.Message;
        }
    }

    public void OnClick_subMitScore()
    {
        print("OnClick_subMitScore");
        // long.Parse throws on empty or non-numeric input, so the field must hold a whole number.
        // Submission goes by LEADERBOARD_NAME, while loading goes by LEADERBOARD_ID.
        GooglePlayManager.Instance.SubmitScore(LEADERBOARD_NAME, long.Parse(if_score.text), string.Empty);
    }
    public void OnClick_getLeaderboardList()
    {
        print("OnClick_getLeaderboardList");
        // Requests the top 10 all-time global scores; the results arrive in
        // ActionScoreRequestReceived.
        GooglePlayManager.Instance.LoadTopScores(LEADERBOARD_ID, GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL, 10);
    }
    public void OnClick_testPurchse()
    {
        // Starts a purchase of gold_1000; the outcome arrives in OnProductPurchased.
        AndroidInAppPurchaseManager.Client.Purchase("gold_1000");
    }

    public void Onclick_consmum()
    {
        Debug.Log("UnityJ : Inventory "+ AndroidInAppPurchaseManager.Client.Inventory.Purchases.Count + "/"+ AndroidInAppPurchaseManager.Client.Inventory.Products.Count);
        // Consumes gold_1000 only when the inventory lists it as purchased, which lets it be
        // bought again. The result arrives in OnProductConsumed.
        if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased ("gold_1000"))
        {
            Debug.Log("UnityJ : IsProductPurchased - true");
            AndroidInAppPurchaseManager.Client.Consume ("gold_1000");
        }
        else
        {
            Debug.Log("UnityJ : IsProductPurchased - false");
            txt_console.text = "IsProductPurchased false";
        }
    }

    public void OnClick_clearConsole()
    {
        txt_console.text = string.Empty;
    }

}
