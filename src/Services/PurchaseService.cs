/*
 * Wraps the in-app billing plugin in three static operations, each of which connects, does one
 * store call and disconnects in a finally block. PurchaseProduct buys one product and reports the
 * outcome to the user in German alerts on the given page. When the purchase completes, it stores
 * the purchase locally and finalizes it, returning true. GetPurchasedProducts lists existing
 * in-app purchases and returns an empty list on failure. AcknowledgePurchaseAsync finalizes a
 * given transaction and reports whether every finalize entry succeeded.
 */
using DalneNia.Models;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalneNia.Services
{
    public static class PurchaseService
    {
        public static async Task<bool> PurchaseProduct(String product_id, ContentPage contentPage)
        {
            try
            {
                // If the connection fails, the user sees an alert and the method returns false;
                // the finally block still disconnects.
                var connected = await CrossInAppBilling.Current.ConnectAsync(true);
                if (!connected)
                {
                    await contentPage.DisplayAlert("Fehler", "Sorry, aktuell kann keine Verbindung hergestellt werden. Bitte versuche es später erneut.", "OK");
                    return false;
                }
                //try to purchase item                    
                var purchase = await CrossInAppBilling.Current.PurchaseAsync(product_id, Plugin.InAppBilling.ItemType.InAppPurchase);
                switch (purchase.State)
                {
                    // A pending payment counts as not bought; the user is told to return later and
                    // use "Schon gekauft?".
                    case PurchaseState.PaymentPending:
                        {
                            await contentPage.DisplayAlert("Wartend", "Sobald du den Kauf abgeschlossen hast, kehre zurück und klicke auf dieser Seite auf \"Schon gekauft?\".", "Verstanden");
                            return false;
                        }
                    case PurchaseState.Purchased:
                        {
                            try
                            {
                                // product_id must be an integer string. If parsing, the database
                                // write or finalizing throws, the inner catch still returns true.
                                // Because the purchase is stored before it is finalized, a
                                // database failure also skips finalizing.
                                ProductPurchase product_purchase = new ProductPurchase
                                {
                                    product_id = int.Parse(product_id),
                                    purchaseId = purchase.Id,
                                    purchaseToken = purchase.PurchaseToken
                                };
                                await App.Database.DeleteAndInsertPurchaseAsync(product_purchase);
                                await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.TransactionIdentifier);
                                return true;
                            }
                            catch (Exception)
                            {
                                // valid purchase should still return true, even if local DB failed
                                return true;
                            }
                        }
                    // Every other state is treated as a cancelled purchase and returns false.
                    default:
                        await contentPage.DisplayAlert("Abbruch", $"Der Kauf wurde abgebrochen. Status: {purchase?.State}", "OK");
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the flow, including a null purchase result, ends here and falls
                // through to return false.
                await contentPage.DisplayAlert("Ups...", "Das hat nicht funktioniert. Bitte versuche es später erneut. Falls du diesen Kalender schon einmal gekauft hast, klicke auf 'Schon gekauft?'.", "Alles klar");
            }
            finally
            {
                // Runs on every path, including the early returns inside the try.
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return false;
        }



        public async static Task<List<InAppBillingPurchase>> GetPurchasedProducts(ContentPage contentPage)
        {
            List<InAppBillingPurchase> purchasedProducts = new List<InAppBillingPurchase> { };

            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync(true);
                // A failed connection only shows an alert; the purchase query still runs, and any
                // exception it throws is reported by the catch below.
                if (!connected)
                {
                    await contentPage.DisplayAlert("Fehler", "Verbindung nicht möglich", "OK");
                    //Couldn't connect
                }

                IEnumerable<InAppBillingPurchase> purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);

                // Replaces the empty default only when the query succeeds, so callers never
                // receive null.
                purchasedProducts = purchases.ToList();
            }
            catch (Exception ex)
            {
                await contentPage.DisplayAlert("Fehler", "Fehler: " + ex.Message, "OK");
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            return purchasedProducts;

        }

        public async static Task<bool> AcknowledgePurchaseAsync(string transactionIdentifier)
        {
            // Starts as true and becomes false only when the connection fails or a finalize entry
            // reports failure. If an exception occurs, the value at that moment is returned.
            bool result = true;

            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync(true);

                if (connected)
                {

                    //finalize transaction
                    var finalizeResult = await CrossInAppBilling.Current.FinalizePurchaseAsync(transactionIdentifier);
                    // Each tuple pairs a string with a success flag, and any false flag makes the
                    // overall result false.
                    foreach ((string, bool) result_val in finalizeResult)
                    {
                        if (result_val.Item2 == false)
                        {
                            result = result_val.Item2;
                        }
                    }
                }
                else
                    result = false;

            }
            catch (Exception) { }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return result;
        }

    }
}
