/*
 * Runs an editor popup for a Track. Show copies the track into input fields and locks every
 * control for tracks with index below 3. ValidateTrack checks the fields in a fixed order and, on
 * success, builds tempTrack, derives its asset names and deletes asset bundles stored under those
 * names. Preview runs that validation and then makes tempTrack the current track in GameUIManager
 * and refreshes the current stage view, so a preview also deletes those bundles.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupTrackEditor : MonoBehaviour
{
    public InputField trackIndex;
    public InputField trackId;
    public InputField trackName;

    public InputField trackUrlAudio;
    public InputField trackUrlMidi;

    public Text trackUpdateTime;
    public Toggle trackIsPublished;

    public Button trackDel;
    public Button trackSave;
    public Button trackPreview;

    /// <summary>
    /// Assigned only when ValidateTrack succeeds; a failed validation leaves the previous value in
    /// place.
    /// </summary>
    public Track tempTrack;

    public UIAnimation anim;

    /// <summary>
    /// A null track changes nothing and does not open the popup. Empty URLs are replaced on the
    /// caller's Track object itself, not only in the fields.
    /// </summary>
    public void Show(Track track)
    {
        if(track != null)
        {
            if(string.IsNullOrEmpty(track.urlAudio))
            {
                track.urlAudio = "offline content";
            }
            if(string.IsNullOrEmpty(track.urlMidi))
            {
                track.urlMidi = "offline content";
            }

            this.trackIndex.text = track.index.ToString();
            this.trackId.text = track.id;
            this.trackName.text = track.name;
            this.trackIsPublished.isOn = track.isPublished;
            this.trackUpdateTime.text = track.updateTime;

            this.trackUrlAudio.text = track.urlAudio;
            this.trackUrlMidi.text = track.urlMidi;

            // Indexes 0, 1 and 2 are read-only. The else branch turns every control back on,
            // because the popup is reused and would otherwise stay locked after showing one of
            // those tracks.
            if(track.index < 3) // disable editor first 3 track
            {
                this.trackIndex.interactable = false;
                this.trackId.interactable = false;
                this.trackName.interactable = false;

                this.trackUrlAudio.interactable = false;
                this.trackUrlMidi.interactable = false;

                this.trackDel.interactable = false;
                this.trackSave.interactable = false;
                this.trackPreview.interactable = false;
                this.trackIsPublished.interactable = false;
            }
            else
            {
                this.trackIndex.interactable = true;
                this.trackId.interactable = true;
                this.trackName.interactable = true;

                this.trackUrlAudio.interactable = true;
                this.trackUrlMidi.interactable = true;

                this.trackDel.interactable = true;
                this.trackSave.interactable = true;
                this.trackPreview.interactable = true;
                this.trackIsPublished.interactable = true;
            }

            anim.Show();
        }
    }

    /// <summary>
    /// The first failing check shows a toast and returns false. The "offline content" text from
    /// Show contains no "http", so a track opened with empty URLs fails here until real links are
    /// entered.
    /// </summary>
    bool ValidateTrack()
    {
        if(!int.TryParse(trackIndex.text, out int index))
        {
            UIToast.ShowError("Index is required!");
			return false;
        }
		if (string.IsNullOrEmpty(trackId.text))
        {
            UIToast.ShowError("Id is required!");
			return false;
        }
		if (string.IsNullOrEmpty(trackName.text))
        {
            UIToast.ShowError("Name is required!");
			return false;
        }
		if (string.IsNullOrEmpty(trackUrlAudio.text))
        {
            UIToast.ShowError("Url Audio is required!");
			return false;
        }
		if (!string.IsNullOrEmpty(trackUrlAudio.text) && !trackUrlAudio.text.Contains("http"))
        {
            UIToast.ShowError("Url Audio is online content required");
			return false;
        }
		if (string.IsNullOrEmpty(trackUrlMidi.text))
        {
            UIToast.ShowError("Url Midi is required!");
			return false;
        }
		if (!string.IsNullOrEmpty(trackUrlMidi.text) && !trackUrlMidi.text.Contains("http"))
        {
            UIToast.ShowError("Url Midi is online content required ");
			return false;
        }

        // The index was parsed by the first check, which rejects empty and non-numeric text.
        this.tempTrack = new Track()
        {
            index = index,
            id = trackId.text,
            name = trackName.text,

            urlAudio = trackUrlAudio.text,
            urlMidi = trackUrlMidi.text,

            isPublished = trackIsPublished.isOn,

            updateTime = System.DateTime.Now.ToString()
        };

        // urlMidi and urlAudio were already required to be non-empty above, so both asset names
        // are always set when this point is reached.
        if (!string.IsNullOrEmpty(this.tempTrack.urlMidi))
        {
            this.tempTrack.note = GameUIManager.GetAssetName<byte[]>(this.tempTrack);
        }

        if (!string.IsNullOrEmpty(this.tempTrack.urlAudio))
        {
            this.tempTrack.source = GameUIManager.GetAssetName<AudioClip>(this.tempTrack);
        }

        // Runs on every successful validation, including a Preview, and deletes any bundles stored
        // under the names just derived.
        AssetBundlesHelper.instance.Delete(this.tempTrack.note);
        AssetBundlesHelper.instance.Delete(this.tempTrack.source);

        return true;
    }

    /// <summary>
    /// Changes only in-memory state: it sets curStage.unlock to 1, swaps in tempTrack, and redraws
    /// curStageView with -1, the same value used for other refreshes of existing views.
    /// </summary>
    public void Preview()
    {
        if(ValidateTrack())
        {
            GameUIManager.curStage.unlock = 1;
            GameUIManager.curTrack = tempTrack;

            GameUIManager.curStageView.FillData(GameUIManager.curStage, GameUIManager.curTrack, -1);

            UIToast.ShowNotice("Now you can go back to preview content!", 3f);
        }
    }
}
