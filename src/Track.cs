/*
 * A TrackBase extended with artist, source, note and source link text.
 */
using System;

[Serializable]
public class Track : TrackBase
{
    public string artist;

    public string source;

    public string note;

    public string sourceUrl;
}
