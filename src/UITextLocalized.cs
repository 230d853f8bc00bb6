using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A label translated by key. While enabled it is in LocalizationHelper.textLocalizedList, so
/// LocalizationHelper.UpdateView rewrites it; it waits for the helper when that loads later.
/// </summary>
[RequireComponent(typeof(Text))]
public class UITextLocalized : MonoBehaviour
{
    public string key;
    public Text text;

    void OnEnable()
    {
        StartCoroutine(DoRegister());
    }

    void OnDestroy()
    {
        if (LocalizationHelper.textLocalizedList != null)
            LocalizationHelper.textLocalizedList.Remove(this);
    }

    IEnumerator DoRegister()
    {
        while (LocalizationHelper.textLocalizedList == null)
            yield return null;
        if (!LocalizationHelper.textLocalizedList.Contains(this))
            LocalizationHelper.textLocalizedList.Add(this);
        if (LocalizationHelper.isLoaded)
            LocalizationHelper.UpdateText(this);
    }
}
