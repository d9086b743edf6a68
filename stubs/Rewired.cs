// Stand-in for Rewired, the game's input library: a player whose buttons the host sets each step.
// Not Rewired's code.
using System.Collections.Generic;

namespace Rewired
{
    public class Player
    {
        HashSet<int> held = new HashSet<int>();
        HashSet<int> wasHeld = new HashSet<int>();

        /// <summary>The device's part: whether the action's button is held during this step.</summary>
        public void SetButton(int actionId, bool down)
        {
            if (held.Contains(actionId)) wasHeld.Add(actionId); else wasHeld.Remove(actionId);
            if (down) held.Add(actionId); else held.Remove(actionId);
        }

        public bool GetButtonDown(int actionId) => held.Contains(actionId) && !wasHeld.Contains(actionId);
    }
}
