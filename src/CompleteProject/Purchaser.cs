/*
 * Sells four consumable crystal packs through Unity IAP and credits them to the game. Start on the
 * first live component builds the product catalog and calls UnityPurchasing.Initialize. The store
 * answers through OnInitialized, which fills the two static handles that the other methods check
 * through IsInitialized. BuyProductID raises OnPurchaserStart and hands the product to the store,
 * which later calls ProcessPurchase on success or OnPurchaseFailed on failure, and both of those
 * raise OnPurchaserFinish. ProcessPurchase maps the product id to a crystal amount, adds it
 * through GameManager and saves progress through DataLoader.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace CompleteProject
{
    public class Purchaser : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Raised in BuyProductID just before the store is asked to purchase, and only after the
        /// product was found and is available.
        /// </summary>
        public static System.Action      OnPurchaserStart;
        /// <summary>
        /// Raised at the end of ProcessPurchase for any product id, recognized or not, and at the
        /// start of OnPurchaseFailed, so listeners can end whatever OnPurchaserStart began.
        /// </summary>
        public static System.Action      OnPurchaserFinish;

        /// <summary>
        /// Assigned only in Start, and only by the component that triggers initialization; it stays
        /// null on a component started after the controller already existed.
        /// </summary>
        private static Purchaser instance;
        public static Purchaser Instance { get { return instance; } }

        /// <summary>
        /// Store product ids, registered in InitializePurchasing and compared ordinally in
        /// ProcessPurchase; they are static and not readonly, so they can be reassigned at runtime.
        /// </summary>
        public static string kProductIDCrystals300      = "crystals_300";
        public static string kProductIDCrystals150      = "crystals_150";
        public static string kProductIDCrystals90       = "crystals_90";
        public static string kProductIDCrystals30       = "crystals_30";

        /// <summary>
        /// Static, so the store connection outlives this component and is shared by every instance;
        /// both handles are written together in OnInitialized and stay null until the store reports
        /// success, or for good if OnInitializeFailed runs instead.
        /// </summary>
        private static IStoreController m_StoreController;
        private static IExtensionProvider m_StoreExtensionProvider; 

        void Start()
        {
            // The check is on the controller, which is set only in the store's callback, so a
            // second Purchaser started before that callback arrives also calls
            // InitializePurchasing.
            if (m_StoreController == null)
            {                
                InitializePurchasing();

                instance = this;

                DontDestroyOnLoad(gameObject);
            }
        }

        public void InitializePurchasing() 
        {
            // Prevents registering the products again once the store has answered; it does not
            // detect an initialization that is still pending.
            if (IsInitialized())
            {
                return;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.AddProduct(kProductIDCrystals300, ProductType.Consumable);            
            builder.AddProduct(kProductIDCrystals90, ProductType.Consumable);
            builder.AddProduct(kProductIDCrystals30, ProductType.Consumable);            
            builder.AddProduct(kProductIDCrystals150, ProductType.Consumable);

            // Asynchronous: the result arrives later through OnInitialized or OnInitializeFailed
            // on this object.
            UnityPurchasing.Initialize(this, builder);
        }


        private bool IsInitialized()
        {
            // True only after OnInitialized has stored both handles.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }
        
        public void BuyConsumable()
        {
        }
        
        public void BuyNonConsumable()
        {
        }
        
        public void BuySubscription()
        {
        }

        // products= crystals_300, crystals_150, crystals_90, crystals_30 
        public void BuyProductID(string productId)
        {
            // Every failure path below only logs; no event fires, so OnPurchaserStart and
            // OnPurchaserFinish listeners see nothing.
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);
                
                // An id that was not registered in InitializePurchasing gives null here and lands
                // in the log-only branch.
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    if( OnPurchaserStart != null ) OnPurchaserStart();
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


        /// <summary>
        /// Returns null before initialization, so callers must check the result before reading
        /// price or metadata.
        /// </summary>
        public Product GetProduct(string name)
        {
            return IsInitialized() ? m_StoreController.products.WithID( name ) : null;
        }

        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // A restore is attempted only on iOS and macOS players; every other platform just
            // logs.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                Debug.Log("RestorePurchases started ...");

                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // The callback only logs the boolean result and grants nothing itself.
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


        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }
    
        /// <summary>
        /// Each branch adds the pack size that matches the number in its id, e.g. crystals_90 calls
        /// ChangeCrystalsCount(90, false), then saves the current progress at once so the credit
        /// persists.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) 
        {
            if (string.Equals(args.purchasedProduct.definition.id, kProductIDCrystals300, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                
                GameManager.Instance.ChangeCrystalsCount(300, false);

                DataLoader.SaveProgress( GameManager.Instance.GetCurrentProgressData() );
            }
            else if (string.Equals(args.purchasedProduct.definition.id, kProductIDCrystals150, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                
                GameManager.Instance.ChangeCrystalsCount(150, false);

                DataLoader.SaveProgress( GameManager.Instance.GetCurrentProgressData() );
            }
            else if (string.Equals(args.purchasedProduct.definition.id, kProductIDCrystals90, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                
                GameManager.Instance.ChangeCrystalsCount(90, false);
                
                DataLoader.SaveProgress( GameManager.Instance.GetCurrentProgressData() );
            }
            else if (string.Equals(args.purchasedProduct.definition.id, kProductIDCrystals30, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                
                GameManager.Instance.ChangeCrystalsCount(30, false);
                
                DataLoader.SaveProgress( GameManager.Instance.GetCurrentProgressData() );
            }
            else 
            {
                    // An unknown id is still reported as Complete below, so the store treats it as
                    // finished without any crystals being granted.
                    Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
            }

            if( OnPurchaserFinish != null ) OnPurchaserFinish();

            // Complete tells Unity IAP the purchase is finished and need not be delivered again,
            // so the crystals must already be credited and saved above.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            if( OnPurchaserFinish != null ) OnPurchaserFinish();
            // Logs the store-specific id, not the product id used by the other methods.
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        }
    }
}
