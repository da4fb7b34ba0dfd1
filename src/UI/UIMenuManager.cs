/*
 * Drives the main-menu host button as a two-step flow. The first press reveals the lobby-name
 * field and relabels the button "Create Lobby". Each later press with a non-empty name starts
 * hosting through the host singleton's game manager.
 */
using System;
using Network.Host;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UIMenuManager : MonoBehaviour
    {
        [SerializeField] private TMP_Text hostButtonText;
        [SerializeField] private TMP_Text lobbyNameText;
        [SerializeField] private GameObject lobbyNameObj;

        /// <summary>
        /// Stays false until the first press; once set it is never reset here, so every later press
        /// tries to host.
        /// </summary>
        private bool _canCreateLobbyAndStart;

        public void QuitGame()
        {
            Application.Quit();
        }
        
        public async void StartHostAsync()
        {
            if (!_canCreateLobbyAndStart)
            {
                _canCreateLobbyAndStart = true;
                lobbyNameObj.SetActive(true);
                lobbyNameText.text = string.Empty;
                hostButtonText.text = "Create Lobby";
            }
            else
            {
                // An empty name leaves the button waiting for input instead of starting a host.
                if (!string.IsNullOrEmpty(lobbyNameText.text)) 
                {
                    await HostSingleton.Instance.GameManager.StartHostAsync(lobbyNameText.text, false);
                }
            }
        }
        
    }
}
