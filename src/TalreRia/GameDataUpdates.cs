/*
 * Static hub for game-item-issued events: GameItemIssued calls every registered listener with the
 * item symbol and does nothing when none are registered. Listeners are kept in a multicast
 * delegate plus a list, so Reset can remove each one without the caller naming them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DevicePush;
using MiniJSON;

namespace TalreRia {    
    /// <summary>
    /// Event delegates for game data updates
    /// </summary>
    public class GameDataUpdates {
        /// <summary>
        /// Delegate for game event changes
        /// </summary>
        public delegate void GameItemIssuedDelegate(string symbol);
        
        private static GameItemIssuedDelegate gameItemIssued = null;
        private static List<GameItemIssuedDelegate> gameItemIssuedListeners 
            = new List<GameDataUpdates.GameItemIssuedDelegate> ();
        
        public static void GameItemIssued(string symbol) {
            if(gameItemIssued != null) {
                gameItemIssued(symbol);
            }            
        }
        
        public static void AddGameItemIssuedListener(GameItemIssuedDelegate listener) {
            gameItemIssuedListeners.Add(listener);
            gameItemIssued += listener;            
        }
        
        public static void RemoveGameItemIssuedListener(GameItemIssuedDelegate listener) {
            gameItemIssuedListeners.Remove(listener);
            gameItemIssued -= listener;
        }

        private static void RemoveAllGameItemIssuedListeners() {
            for (int i = 0; i < gameItemIssuedListeners.Count; ++i)
            {
                gameItemIssued -= gameItemIssuedListeners[i];
            }
            // Each list entry detaches one occurrence, so a listener added twice is removed twice
            // before the list is cleared.
            gameItemIssuedListeners.Clear();
        }

        public static void Reset() {
            RemoveAllGameItemIssuedListeners();
        }
    }
}
