/*
 * Unity IAP store listener for the shop screen. Start initializes purchasing once per process,
 * since the controller is kept in static fields; the store answers asynchronously through
 * OnInitialized or OnInitializeFailed. BuyProductID and RestorePurchases act only after that, and
 * every completed purchase arrives at ProcessPurchase, which credits the player's currency or sets
 * flags and hides shop buttons. Awake hides the buttons for subscriptions the player already owns,
 * reading the same flags that ProcessPurchase sets.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets
{
    public class Purchaser : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Static, so they outlive this component, and a later shop instance finds purchasing
        /// already initialized.
        /// </summary>
        private static IStoreController m_StoreController;
        private static IExtensionProvider m_StoreExtensionProvider;

        public static string kProductIDConsumable = "2000gold";
        public static string kProductIDConsumable2 = "4500gold";
        /// <summary>
        /// Gold credited for each consumable; the third amount has no product of its own and is
        /// granted by the first subscription.
        /// </summary>
        public static int kProductIDConsumableValue = 2000;
        public static int kProductIDConsumable2Value = 4500;
        public static int kProductIDConsumable3Value = 7000;
        public static string kProductIDSubscription = "subscription1";
        public static string kProductIDSubscription2 = "subscription2";

        /// <summary>
        /// Store-specific product names mapped to the generic IDs for the Apple and Google stores;
        /// both stores use the same names here.
        /// </summary>
        private static string kProductNameAppleConsumable =     "2000gold";
        private static string kProductNameGooglePlayConsumable = "2000gold";
        private static string kProductNameAppleConsumable2 = "4500gold";
        private static string kProductNameGooglePlayConsumable2 = "4500gold";
        private static string kProductNameAppleSubscription = "subscription1";
        private static string kProductNameGooglePlaySubscription = "subscription1";
        private static string kProductNameAppleSubscription2 = "subscription2";
        private static string kProductNameGooglePlaySubscription2 = "subscription2";

        public GameObject _shopSubscriptionBuyButton;
        public GameObject _line;
        public GameObject _shopSubscription2BuyButton;
        private void Awake()
        {
            var player = Singleton<PlayerManager>.Instance.Player;
            // Buying the second subscription also sets unlimited energy, so on the next Awake it
            // hides the first subscription's button as well.
            _shopSubscriptionBuyButton.SetActive(!player.Currency._unlimitedEnergy);
            _shopSubscription2BuyButton.SetActive(!player.Currency._currencyMultiplier);
        }
        void Start()
        {
            if (m_StoreController == null)
            {
                InitializePurchasing();
            }
        }


        public void InitializePurchasing()
        {
            if (IsInitialized())
            {
                return;
            }

            // Registers two consumables and two products of type NonConsumable, the latter being
            // the two subscription IDs.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            builder.AddProduct(kProductIDConsumable, ProductType.Consumable, new IDs {
                { kProductNameAppleConsumable, AppleAppStore.Name },
                { kProductNameGooglePlayConsumable, GooglePlay.Name },
            });

                builder.AddProduct(kProductIDConsumable2, ProductType.Consumable, new IDs {
                { kProductNameAppleConsumable2, AppleAppStore.Name },
                { kProductNameGooglePlayConsumable2, GooglePlay.Name },
            });


            builder.AddProduct(kProductIDSubscription, ProductType.NonConsumable, new IDs {
                { kProductNameAppleSubscription, AppleAppStore.Name },
                { kProductNameGooglePlaySubscription, GooglePlay.Name },
            });

                builder.AddProduct(kProductIDSubscription2, ProductType.NonConsumable, new IDs {
                { kProductNameAppleSubscription2, AppleAppStore.Name },
                { kProductNameGooglePlaySubscription2, GooglePlay.Name },
            });


            // Initialize returns at once; the controller becomes usable only when OnInitialized
            // runs.
            UnityPurchasing.Initialize(this, builder);
        }

        private Boolean IsInitialized()
        {
            // Both are set together in OnInitialized, so a null in either means initialization has
            // not finished or has failed.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        public void BuyProductID(String productId)
        {
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);
                if (product != null)
                    Debug.Log("product.hasReceipt = " + product.hasReceipt);

                // InitiatePurchase is asynchronous: the outcome comes back through ProcessPurchase
                // or OnPurchaseFailed, not through this method.
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            else
            {
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }

        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // Restoring is attempted only on Apple platforms; elsewhere it only logs. Restored
            // transactions are replayed through ProcessPurchase, so this callback only logs the
            // result.
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                Debug.Log("RestorePurchases started ...");

                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions((result) => {
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }
            else
            {
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }


        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("OnInitialized: PASS");
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
        }


        /// <summary>
        /// Failure is only logged; IsInitialized stays false, so later buy and restore calls log a
        /// failure instead of acting.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }

        /// <summary>
        /// Product IDs are compared ordinally. For example, "4500gold" adds 4500 to currency; the
        /// first subscription sets unlimited energy and adds 7000; the second sets the multiplier
        /// and unlimited energy and adds no currency.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            var player = Singleton<PlayerManager>.Instance.Player;
            if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                player.Currency.Transaction(this, kProductIDConsumableValue);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable2, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                player.Currency.Transaction(this, kProductIDConsumable2Value);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSubscription, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                player.Currency._unlimitedEnergy = true;
                // Hides this product's buy button and the _line object on the current screen.
                _shopSubscriptionBuyButton.SetActive(false);
                player.Currency.Transaction(this, kProductIDConsumable3Value);
                _line.SetActive(false);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSubscription2, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                player.Currency._currencyMultiplier = true;
                player.Currency._unlimitedEnergy = true;
                _shopSubscriptionBuyButton.SetActive(false);
                _shopSubscription2BuyButton.SetActive(false);
                _line.SetActive(false);
            }
            else
            {
                Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
            }

            // Complete is returned for every product, recognized or not, so Unity IAP marks the
            // transaction finished and does not deliver it again.
            return PurchaseProcessingResult.Complete;
        }


        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // A product purchase attempt did not succeed. Check failureReason for more detail.
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        }
    }
}
