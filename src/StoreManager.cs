/*
 * Sells and tracks a single non-consumable paywall unlock through Unity IAP. Start builds the
 * product catalogue and initialises purchasing with a nested StoreListener, which calls back into
 * the singleton when the store is ready and when a purchase is processed. On initialisation the
 * localised price is read and published through PaywallPriceReceivedEvent and a localisation tag.
 * A processed purchase persists the unlock in PlayerPrefs and raises PaywallUnlockedEvent.
 */
using UnityEngine;
using Zenlara;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class StoreManager : Singleton<StoreManager>
{
    public delegate void PaywallUnlockedHandler();
    public delegate void PaywallPriceReceivedHandler(string price);
    private string PAYWALL_UNLOCK_INTERNAL_UID = "paywall";
    private string PAYWALL_UNLOCK_SAVE_KEY = "com.zenlara.lpcr.paywall";
    private string PaywallMarketPrice;
    StoreListener m_Listener;

    public static event PaywallUnlockedHandler PaywallUnlockedEvent;
    public static event PaywallPriceReceivedHandler PaywallPriceReceivedEvent;

    /// <summary>
    /// A missing key or any value other than 1 means locked. Setting true saves 1 and raises
    /// PaywallUnlockedEvent every time, even when already unlocked; setting false saves 0 and
    /// raises nothing.
    /// </summary>
    public bool PayWallUnlocked
    {
        get
        {
            if (PlayerPrefs.HasKey(PAYWALL_UNLOCK_SAVE_KEY))
            {
                if ( PlayerPrefs.GetInt(PAYWALL_UNLOCK_SAVE_KEY) == 1)
                {
                    return true;
                }

                return false;
            }
       
            return false;
        }
        set
        {

            if (value)
            {
                PlayerPrefs.SetInt(PAYWALL_UNLOCK_SAVE_KEY, 1);
                PlayerPrefs.Save();
                
                if (PaywallUnlockedEvent != null)
                {
                    PaywallUnlockedEvent();
                }
            }
            else
            {
                PlayerPrefs.SetInt(PAYWALL_UNLOCK_SAVE_KEY, 0);
                PlayerPrefs.Save();
            }
        }
    }

    void Start()
    {
        if (m_Listener == null)
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // The internal id is mapped to the same store-specific product id on each listed
            // store.
            builder.AddProduct(PAYWALL_UNLOCK_INTERNAL_UID, ProductType.NonConsumable, new IDs
            {
                 { "com.zenlara.lpcr.paywall", "GooglePlay"},
                 { "com.zenlara.lpcr.paywall", "AmazonApps"},
                 { "com.zenlara.lpcr.paywall", "AmazonApps"},
                { "com.zenlara.lpcr.paywall", "AppleAppStore"},
            });
     
            m_Listener = new StoreListener();
            UnityPurchasing.Initialize(m_Listener, builder);
        }
    }

    /// <summary>
    /// Called from StoreListener.OnInitialized. Takes the price of the product whose internal id
    /// matches the paywall, then reports a price in every case, falling back to "--" through
    /// GetPaywallPrice when none was found.
    /// </summary>
    private void onStoreInitialized()
    {
        if (m_Listener.m_Controller != null)
        {
            foreach (Product item in m_Listener.m_Controller.products.all)
            {
                if (item.definition.id == PAYWALL_UNLOCK_INTERNAL_UID) 
                {
                    PaywallMarketPrice = item.metadata.localizedPriceString;
                }
            }
        }

        string price = GetPaywallPrice();
        if (PaywallPriceReceivedEvent != null)
        {
		    PaywallPriceReceivedEvent (price);
        }
    }

    public void onItemPurchased(Product _Product)
    {
        Debug.Log("StoreManager Item Purchased" + _Product.definition.storeSpecificId);

        if (_Product.definition.id == PAYWALL_UNLOCK_INTERNAL_UID)
        {
            PayWallUnlocked = true;
        }
    }

    /// <summary>
    /// Also sets the "price" tag in LocalisedText so tagged texts can show it. For example, with no
    /// market price yet, it both returns and tags "--".
    /// </summary>
    public string GetPaywallPrice()
    {
        string paywallPrice = "--";
        
        if (!string.IsNullOrEmpty(PaywallMarketPrice))
        {
            paywallPrice = PaywallMarketPrice;
        }
    
        LocalisedText.Instance.SetTag("price", paywallPrice);

        Debug.Log ("GetPaywallPrice " + paywallPrice);
        return paywallPrice;
    }

    public void BuyPaywall()
    {
        // StoreListener.Buy only starts a purchase once it holds a controller, so a request made
        // before initialisation does nothing.
        m_Listener.Buy(PAYWALL_UNLOCK_INTERNAL_UID);
    }
    
    public void RestoreTransactions()
    {
        if (m_Listener != null)
        {
            m_Listener.Restore();
        }
    }

    public class StoreListener : IStoreListener
    {
        public IStoreController m_Controller;
        public IExtensionProvider m_Extensions;

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // The controller is stored before the callback because onStoreInitialized reads its
            // product list.
            m_Controller = controller;
            m_Extensions = extensions;
            Singleton<StoreManager>.Instance.onStoreInitialized();
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
        }

        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
        }

        /// <summary>
        /// Records the unlock first, then returns Complete so the purchase is not kept pending.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Singleton<StoreManager>.Instance.onItemPurchased(e.purchasedProduct);
            return PurchaseProcessingResult.Complete;
        }

        public void Buy(string _ProductId)
        {
            if (m_Controller != null)
            {
                m_Controller.InitiatePurchase(_ProductId);
            }
        }

        public void Restore()
        {
        }
    }
}
