/*
 * Serializable wrapper that holds a list of Track entries under one data field.
 */
using System.Collections.Generic;

[System.Serializable]
public class GameContentData
{
    public List<Track> data;
}
