/*
 * Shows one character slot, works out whether it is unlocked, and records a selection when its
 * toggle turns on. FillData decides the unlock state from the total stage stars against the slot's
 * star threshold or from its paid progress, tints the image and text to match, and turns the
 * toggle on for the current character. OnSelect makes the slot the current view, stores its index
 * as the player's choice when unlocked and refreshes the shared unlock info.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CharacterView : MonoBehaviour
{
    public CharacterData data;

    public Toggle characterToggle;
    public Image mainImage;
    public Text description;
    public GameObject notice;

    public GameObject player;
    public PlayerTrail playerTrail;

    private void Awake()
    {
        // The listener runs on every change of the toggle, and OnSelect acts only when it is on.
        characterToggle.onValueChanged.RemoveAllListeners();
        characterToggle.onValueChanged.AddListener((isOn) => { OnSelect(); });
    }

    void OnSelect()
    {
        if (characterToggle.isOn)
        {
            GameUIManager.curCharView = this;
            CharacterListView.currentCharTransform = GameUIManager.curCharView.mainImage.transform;

            string unlockBy = "Lock";
            if (data.isUnlocked)
            {
                // Reselecting the current character changes nothing and sends no analytics event.
                if (GameUIManager.UserData.currentChar != data.index)
                {
                    GameUIManager.UserData.currentChar = data.index;
                    UILogView.Log("Character Seclect: index: " + GameUIManager.UserData.currentChar + " id: " + data.id);
                    // unlockBy reports which path unlocked the character: paid progress counts
                    // as "Ads", otherwise stars.
                    if (data.unlockCost >= data.costUnlock)
                        unlockBy = "Ads";
                    else
                        unlockBy = "Star";

                    AnalyticsHelper.CharacterSelect(data.id, unlockBy);
                }
            }
            else
            {
                // Selecting a locked slot only reports it; currentChar keeps its previous value.
                AnalyticsHelper.CharacterSelect(data.id, unlockBy);
            }

            if (notice)
            {
                notice.SetActive(false);
            }

            CharacterListView.UpdateInfo();

            UIManager.PlaySound("sfx_eyepop");
        }
    }

    public void FillData()
    {
        if (data.id != "random" && data.id != "comingsoon")
        {
            int total = GameUIManager.UserData.stages.Sum(x => x.rank);
            // Either path unlocks: enough stars in total, or paid progress that has reached
            // costUnlock; e.g. 5 stars against a threshold of 3 unlocks even with no payment.
            if (total >= data.unlockFree)
            {
                data.isUnlocked = true;
            }
            else if (data.unlockCost >= data.costUnlock)
                data.isUnlocked = true;
            else
                data.isUnlocked = false;

            if (!data.isUnlocked)
            {
                mainImage.color = new Color32(50, 10, 0, 230);
                description.text = LocalizationHelper.Key("Collect").ToLower() + "\n<color=#FFCC00>" + total + "/" + data.unlockFree + "*</color>\n" + LocalizationHelper.Key("toUnlockIt").ToLower();
            }
            else
            {
                mainImage.color = new Color32(255, 255, 255, 255);
                description.text = string.Empty;
            }

        }
        else if (data.id == "random")
        {
            // The random slot is always unlocked and the coming-soon slot below always locked,
            // whatever the stars.
            data.isUnlocked = true;
            description.text = LocalizationHelper.Key("base_Random").ToLower();
        }
        else if (data.id == "comingsoon")
        {
            data.isUnlocked = false;
            description.text = LocalizationHelper.Key("base_ComingSoon").ToLower();
        }
        else
        {
            data.isUnlocked = false;
            characterToggle.interactable = data.isUnlocked;
            description.text = "!?";
        }


        // Setting isOn fires the listener only when the value changes, so the explicit OnSelect
        // call also covers a toggle that was already on.
        if (GameUIManager.UserData.currentChar == data.index)
        {
            characterToggle.isOn = true;
            OnSelect();
        }
        else
        {
            characterToggle.isOn = false;
        }
    }



}
