// Stand-in for the mini-game that TheGameLauncherPanel loads from its asset bundle (see README): a plain component; its levels are not played here.
using System;
using UnityEngine;

namespace DisruptorGame
{
    public class TheGame : MonoBehaviour
    {
#pragma warning disable CS0067 // the mini-game is not played here, so no level is reached
        public event Action<int> OnLevelUp;
#pragma warning restore CS0067

        public void ToggleCamera() { }
    }
}
