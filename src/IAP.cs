/*
 * Connects the shop to Unity IAP: Start registers four consumable coin packs and two
 * non-consumables and initializes purchasing. OnInitialized keeps the controller and copies each
 * product's localized price into Price1 to Price6. Purchases go through Buy. ProcessPurchase maps
 * the bought id to coins, ad removal or double coins, storing the preference before telling Game.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The shop: four coin packs, "remove ads" and "double coins". Prices come from the store.
/// </summary>
public class IAP : MonoBehaviour, IStoreListener
{
    public static IAP Instance;

    private static readonly string[] CoinPacks = { "coins1", "coins2", "coins3", "coins4" };
    /// <summary>
    /// Paired by index with CoinPacks: "coins2", at index 1, gives 3000 coins.
    /// </summary>
    private static readonly int[] CoinPackAmounts = { 1000, 3000, 10000, 25000 };
    private const string RemoveAdsId = "removeads";
    private const string DoubleCoinsId = "doublecoins";

    /// <summary>
    /// Price1 to Price4 are the coin packs in order, Price5 is remove ads and Price6 is double
    /// coins. Each stays null until the store initializes.
    /// </summary>
    public string Price1, Price2, Price3, Price4, Price5, Price6;
    private IStoreController controller;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (var id in CoinPacks)
        {
            builder.AddProduct(id, ProductType.Consumable);
        }
        builder.AddProduct(RemoveAdsId, ProductType.NonConsumable);
        builder.AddProduct(DoubleCoinsId, ProductType.NonConsumable);
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController storeController)
    {
        controller = storeController;
        Price1 = PriceOf(CoinPacks[0]);
        Price2 = PriceOf(CoinPacks[1]);
        Price3 = PriceOf(CoinPacks[2]);
        Price4 = PriceOf(CoinPacks[3]);
        Price5 = PriceOf(RemoveAdsId);
        Price6 = PriceOf(DoubleCoinsId);
    }

    private string PriceOf(string id)
    {
        var product = controller.products.WithID(id);
        // An id the store does not know yields an empty price.
        return product == null ? "" : product.metadata.localizedPriceString;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Store not initialized: " + error);
    }

    /// <summary>
    /// id is the coin pack, 1 to 4.
    /// </summary>
    public void BuyConsumable(int id)
    {
        // Pack 1 is CoinPacks[0]; an id outside 1 to 4 throws IndexOutOfRangeException.
        Buy(CoinPacks[id - 1]);
    }

    public void BuyRemoveAds()
    {
        Buy(RemoveAdsId);
    }

    public void BuyDoubleCoins()
    {
        Buy(DoubleCoinsId);
    }

    private void Buy(string productId)
    {
        // Buying before initialization only logs and returns.
        if (controller == null)
        {
            Debug.Log("Store not initialized, " + productId + " not bought");
            return;
        }
        controller.InitiatePurchase(productId);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        var id = e.purchasedProduct.definition.id;
        var pack = Array.IndexOf(CoinPacks, id);
        if (pack >= 0)
        {
            Game.Instance.OnCoinsPurchased(CoinPackAmounts[pack]);
        }
        else if (id == RemoveAdsId)
        {
            Preferences.RemoveAds();
            Game.Instance.OnAdsRemoved();
        }
        else if (id == DoubleCoinsId)
        {
            Preferences.MarkDoubleCoinsPurchased();
            Game.Instance.OnDoubleCoinsPurchased();
        }
        // Every processed purchase, an unknown id included, is reported to the store as complete.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("Purchase of " + (product == null ? "an unknown product" : product.definition.id) + " failed: " + reason);
    }
}
