using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// The restore-purchases button: asks the store to restore, then raises OnRestore once for each
/// product of productIds that the store reports owned.
/// </summary>
[RequireComponent(typeof(Button))]
public class UIButtonRestore : MonoBehaviour
{
    public string[] productIds = { "com.evvezo.db.remove_ads", "com.evvezo.db.vip", "com.evvezo.db.vip_discount" };

    public event Action<string> OnRestore;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(Restore);
    }

    public void Restore()
    {
        var store = CodelessIAPStoreListener.Instance;
        store.ExtensionProvider.GetExtension<IGooglePlayStoreExtensions>().RestoreTransactions(result =>
        {
            if (!result)
                return;
            foreach (var id in productIds)
            {
                if (store.GetProduct(id).hasReceipt && OnRestore != null)
                    OnRestore(id);
            }
        });
    }
}
