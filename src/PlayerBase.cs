/*
 * Base player record that PlayerOnCloud and UserData extend; the constructor sets updateTime to
 * "0" and stages to an empty list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PlayerBase
{
    public string id;

    public string email;

    public string name;

    public bool removedAds;

    public bool vip;

    public string updateTime;

    public List<Stage> stages;

    public PlayerBase()
    {
        updateTime = "0";
        stages = new List<Stage>();
    }
}
