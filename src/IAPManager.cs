/*
 * Wraps Unity IAP for the game. Initialize sets the Google Play public key, registers four
 * consumable products and starts UnityPurchasing with this object as listener. OnInitialized
 * stores the controller and extensions and flags the biller as ready; until then Ready is false.
 * Each purchase has its receipt checked, is handed to LocalPlayer and stays pending until
 * CompletePurchase confirms it.
 */
using UnityEngine;
using System.Security.Cryptography;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.Purchasing.Extension;

public class IAPManager : IStoreListener {
    IStoreController _controller;
    IExtensionProvider _extensions;
    ConfigurationBuilder _confbuilder;

    LocalPlayer _local;

    public void Initialize(LocalPlayer lp){
        _local = lp;

        _confbuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        _confbuilder.Configure<IGooglePlayConfiguration>().SetPublicKey(Globals.GooglePlayKey);

        _confbuilder.AddProduct("com.jallerel.fes.5k", ProductType.Consumable);
        _confbuilder.AddProduct("com.jallerel.fes.12k", ProductType.Consumable);
        _confbuilder.AddProduct("com.jallerel.fes.30k", ProductType.Consumable);
        _confbuilder.AddProduct("com.jallerel.fes.100k", ProductType.Consumable);

        UnityPurchasing.Initialize(this, _confbuilder);
    }

    static IAPManager _instance;
    /// <summary>
    /// Created on first access; Initialize must still be called before any purchase works.
    /// </summary>
    public static IAPManager Instance {
        get {
            if (_instance == null) {
                _instance = new IAPManager();
            }
            return _instance;
        }
    }

    public bool Ready {
        get { return _controller != null; }
    }

    public Product GetProduct(string id) {
        if (_controller == null) {
            return null;
        }
        return _controller.products.WithID(id);
    }

    /// <summary>
    /// Unlike GetProduct, this and the purchase methods use the controller directly and need Ready
    /// to be true.
    /// </summary>
    public Product[] AllProducts {
        get { return _controller.products.all; }
    }

    public void InitiatePurchase(Product p) {
        _controller.InitiatePurchase(p);
    }

    public void InitiatePurchase(string id) {
        _controller.InitiatePurchase(id);
    }

    public void CompletePurchase(Product p) {
        _controller.ConfirmPendingPurchase(p);
    }

    /// <summary>
    /// Uses the Apple extension, so it needs initialization to have completed.
    /// </summary>
    public void Restore() {
        _extensions.GetExtension<IAppleExtensions>().RestoreTransactions((result) => {
            if (result) {
            }
        });
    }

    //
    // Unity IAP callbacks
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        _controller = controller;
        _extensions = extensions;
        Globals.BillerReady = true;

        foreach (Product item in _controller.products.all) {
            Debug.Log(item.definition.id + " " + item.metadata.localizedTitle + " " + item.metadata.localizedPriceString);
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
        Debug.Log("IAP InitializeFailed " + error.ToString());
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
        // A valid purchase is passed to LocalPlayer and returned as Pending, so the store keeps it
        // until CompletePurchase confirms it; an invalid receipt returns Complete and grants
        // nothing.
        if (ValidatePurchase(e)) {
            _local.AddPurchase(e.purchasedProduct);
            return PurchaseProcessingResult.Pending;
        }

        return PurchaseProcessingResult.Complete;
    }

    bool ValidatePurchase(PurchaseEventArgs e) {
        bool validPurchase = true; // Presume valid for platforms with no R.V.

        // The validator checks receipts against the Google Play and Apple tangle data and this
        // app's identifier.
        CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        try {
            var result = validator.Validate(e.purchasedProduct.receipt);
            Debug.Log("Receipt is valid. Contents:");

            // For informational purposes, we list the receipt(s)
            foreach (IPurchaseReceipt productReceipt in result) {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);
            }
        } catch (IAPSecurityException) {
            // IAPSecurityException marks a receipt that failed validation; exceptions of other
            // types are not caught here.
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
        }
        return validPurchase;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
    }
}
