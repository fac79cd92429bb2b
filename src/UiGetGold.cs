/*
 * Runs the gold shop panel, where gold is bought through Google Play in-app billing or earned by
 * watching an ad. Billing events are subscribed while the component is enabled. Start connects the
 * client, a successful connection requests product details, and the returned products fill each
 * item's price label. A click stores the SKU in curSku and starts a purchase, and the purchase
 * callback reads curSku back to consume the product and grant that item's gold. Show and Hide
 * cross-fade this panel against the title, character and inventory screens.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class UiGetGold : MonoBehaviour
{
    //============================//
    // Fields
    //============================//
    [SerializeField] Transform root;
    [SerializeField] CanvasGroup cg;
    [SerializeField] UiTitleMain uiTitleMain;
    [SerializeField] UiCharacterManager uiCharacter;
    [SerializeField] UiInventoryManager uiInven;
    [SerializeField] UiAboveGoldBurst uiGoldBurst;
    [SerializeField] List<IapItem> iapItems;
    /// <summary>
    /// Set at the start of Show and Hide, before their fades finish.
    /// </summary>
    [HideInInspector] public bool isShown;
    string curSku;
    /// <summary>
    /// Null until product details arrive; UpdateUI is called only after it is assigned.
    /// </summary>
    List<GoogleProductTemplate> gpts_;
    
    
    //============================//
    // Unity methods
    //============================//
    void OnEnable()
    {
        AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
        AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
        AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinished;
    }
    
    void OnDisable()
    {
        AndroidInAppPurchaseManager.ActionProductPurchased -= OnProductPurchased;
        AndroidInAppPurchaseManager.ActionProductConsumed -= OnProductConsumed;
        AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinished;
    }
    
    /// <summary>
    /// Start runs after the first OnEnable, so the handlers are already subscribed when Connect
    /// reports back; the labels keep the placeholder until product details replace them.
    /// </summary>
    void Start()
    {
        // inapp setup
        AndroidInAppPurchaseManager.Client.Connect();
        for (int i = 0; i < iapItems.Count; i++)
        {
            iapItems[i].txt_price.text = JLang.Get("Not prepared", "준비중");
        }
    }
    
    //============================//
    // Medhods
    //============================//
    void UpdateUI()
    {
        for (int i = 0; i < gpts_.Count; i++)
        {
            var gpt = gpts_[i];
            // Products with no matching serialized item are skipped; the label reads the localized
            // price, a space, then the currency code.
            IapItem iapItem = iapItems.Find(x => x.sku == gpt.SKU);
            if(iapItem != null)
                iapItem.txt_price.text = gpt.LocalizedPrice + " " + gpt.PriceCurrencyCode;
        }
    }
    
    void OnBillingConnected (BillingResult result)
    {
        // Product details are requested only after a successful connection; on failure the prices
        // keep the placeholder.
        if(result.IsSuccess) {
            AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
        }
    }
    
    
    void OnRetrieveProductsFinished(BillingResult result)
    {
        if(result.IsSuccess) {
            Debug.Log("UnityJ : OnRetrieveProductsFinished - sucess");
            gpts_ = AndroidInAppPurchaseManager.Client.Inventory.Products;
            UpdateUI();
        }
    }
    
    void OnProductPurchased(BillingResult result)
    {
        if(result.IsSuccess) {
            Debug.Log("UnityJ : OnProductPurchased - sucess");

            // consume purchased product.
            AndroidInAppPurchaseManager.Client.Consume(curSku);
            
            // add gold.
            IapItem iapItem = iapItems.Find(x => x.sku == curSku);
            // Gold is granted and saved in this same callback without waiting for
            // OnProductConsumed, which only logs; the item is found by curSku, so curSku must
            // still hold the SKU passed to Purchase.
            User.ins.AddGold(iapItem.gold);
            User.ins.SaveCsd();
            Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Thank you. You've got " + iapItem.gold + "G.", "감사합니다. " + iapItem.gold + " G를 받았습니다."), 1.5f);
            
            // go burst!
            uiGoldBurst.Burst(10, Vector3.zero, new Vector2(500f, 300f));

        }
    }
    
    void OnProductConsumed(BillingResult result)
    {
        if(result.IsSuccess) {
            Debug.Log("UnityJ : OnProductConsumed - sucess");
        }
    }
    
    public void Show()
    {
        isShown = true;
        
        // Alpha is zeroed before the root is activated so the panel does not flash fully opaque
        // before the 0.5 s fade-in.
        cg.alpha = 0f;
        root.gameObject.SetActive(true);
        uiTitleMain.Hide(true);
        uiCharacter.Hide();
        uiInven.Hide();

        LeanTween.value(gameObject, t =>
        {
            cg.alpha = t;
        }, 0, 1, 0.5f);
    }

    public void Hide()
    {
        isShown = false;
        
        LeanTween.value(gameObject, t =>
        {
            cg.alpha = t;
        }, 1, 0, 0.5f).setOnComplete(() =>
        {
            // The other screens return and the root deactivates only once the 0.5 s fade-out
            // completes.
            uiTitleMain.Show(true);
            uiCharacter.Show(false);
            uiInven.Show();
                    
            root.gameObject.SetActive(false);
        });
    }
    
    public void OnClick(string _sku)
    {
        switch(_sku)
        {
            // This SKU never reaches billing; it runs an ad through App, where a grants 100 gold
            // with a notice toast, while b and c only show error toasts for a skipped ad or a
            // connection error.
            case "150g":
                Action a = () =>
                {
	                User.ins.AddGold(100f);
	                Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("You've got 100G.", "100G를 받았습니다."), 1f);
                };
                
                Action b = ()=>
                {
                    Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Ads skipped.", "광고가 스킵되었습니다."), 1.5f);
                };
                
                Action c = ()=>
                {
                    Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Error occured. Please check internet connection.", "오류가 발생하였습니다. 인터넷 연결을 확인해 주세요."), 1.5f);
                };
        
                StartCoroutine(App.ins.IEnum_showUnityAdWhenReady(a, b, c));
                break;
            default:
                // Saved for OnProductPurchased, which runs later and has no other way to know
                // which item was bought.
                curSku = _sku;
                AndroidInAppPurchaseManager.Client.Purchase(curSku);
                break;
        }
    }
    
    
    //============================//
    // Classes, Enums
    //============================//
    [Serializable]
    public class IapItem
    {
        /// <summary>
        /// Matched against the store product SKU for price display and against curSku when granting
        /// gold.
        /// </summary>
        public string sku;
        public int gold;
        public bool isAdFree;
        public Text txt_price;
    }
}
