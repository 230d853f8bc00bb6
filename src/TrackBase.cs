/*
 * Serializable song track description with placeholder defaults: index 9999, an empty id, a
 * "coming soon..." name, speed 0.135, smoothCam 5 and five zoomCam values.
 */
using System;

[Serializable]
public class TrackBase
{
    public int index;

    public string id;

    public string name;

    public string urlAudio;

    public string urlMidi;

    public bool isPublished;

    public float speed;

    public int level;

    public int smoothCam;

    public float[] zoomCam;

    public string updateTime;

    public TrackBase()
    {
        index = 9999;
        id = string.Empty;
        name = "coming soon...";
        speed = 0.135f;
        smoothCam = 5;
        zoomCam = new float[5] { 8f, 5f, 6f, 9f, 10f };
        updateTime = "0";
    }

    /// <summary>
    /// Copies only the identity, name, audio and MIDI links, published flag and update time; speed,
    /// level, smoothCam and zoomCam keep the defaults instead of the track's values. A null track
    /// throws NullReferenceException at the first copy.
    /// </summary>
    public TrackBase(Track track)
    {
        index = 9999;
        id = string.Empty;
        name = "coming soon...";
        speed = 0.135f;
        smoothCam = 5;
        zoomCam = new float[5] { 8f, 5f, 6f, 9f, 10f };
        updateTime = "0";
        index = track.index;
        id = track.id;
        name = track.name;
        urlAudio = track.urlAudio;
        urlMidi = track.urlMidi;
        isPublished = track.isPublished;
        updateTime = track.updateTime;
    }
}
