using System;
using System.Collections;

public partial class PlayerController
{
    /// <summary>
    /// Builds the road of a track from its MIDI: shows the gameplay root, loads the bytes named
    /// midiName (already cached, bundled in Resources, or downloaded under persistentDataPath) into
    /// UIManager.allMidis, then runs MapRegenaration.Loading on that same name. onMidiLoaded reports
    /// the load (a failed load stops here), onGenerate runs as the building starts, and onDone gets
    /// the building's result. The work runs on MapRegenaration, since this player is inactive until
    /// the road is built.
    /// </summary>
    public void Generator(string midiName, Action<bool> onMidiLoaded, Action onGenerate, Action<bool> onDone)
    {
        GameUIManager.instance.gameContent.SetActive(true);
        MapRegenaration.instance.StartCoroutine(DoGenerator(midiName, onMidiLoaded, onGenerate, onDone));
    }

    IEnumerator DoGenerator(string midiName, Action<bool> onMidiLoaded, Action onGenerate, Action<bool> onDone)
    {
        yield return UIManager.instance.DoLoadMidi(midiName);
        bool isLoaded = !string.IsNullOrEmpty(midiName) && UIManager.allMidis.ContainsKey(midiName);
        if (onMidiLoaded != null)
            onMidiLoaded(isLoaded);
        if (!isLoaded)
            yield break;
        if (onGenerate != null)
            onGenerate();
        yield return MapRegenaration.instance.Loading(midiName, onDone);
    }
}
