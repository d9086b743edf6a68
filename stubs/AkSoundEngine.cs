// Stand-in for Wwise's AkSoundEngine: there is no sound device here, so an event is taken and
// nothing plays. Not Wwise's code.
using UnityEngine;

public static class AkSoundEngine
{
    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID) => 0;
}
