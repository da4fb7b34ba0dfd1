/*
 * Lists each lobby player's role and team on one debug label, clearing it first so repeated calls
 * do not pile up entries.
 */
using Managers;
using Models;
using TMPro;
using UnityEngine;

namespace UI
{
    public class UIDebug : MonoBehaviour
    {
        [SerializeField] private GameManager gameManager;
        [SerializeField] private TMP_Text textToDisplay;

        public void ShowText()
        {
            textToDisplay.text = "";
            foreach (var player in gameManager.GetPlayersInLobby())
            {
                textToDisplay.text += player.PlayerRole + " - " + player.Team + " | ";
            }
        }
    }
}
