// Stand-in for the TalkingData analytics SDK: an event and its data go to the log instead.
using System.Collections.Generic;
using UnityEngine;

public static class TalkingDataGA
{
    public static void OnEvent(string actionId, Dictionary<string, object> parameters)
    {
        foreach (KeyValuePair<string, object> pair in parameters)
        {
            Debug.Log("TalkingDataGA " + actionId + ": " + pair.Key + " = " + pair.Value);
        }
    }
}
