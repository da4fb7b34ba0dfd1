/*
 * Wraps the in-game HUD widgets: lobby id, player count, countdown and waiting texts, the player
 * and mask health sliders, and the end-of-game panel. Each method either sets a text or slider
 * value or toggles visibility; it keeps no state of its own. SetWhoWin fills the result texts and
 * freezes the game, and ShowFinishGamePanel displays them separately, so callers need both to show
 * a result.
 */
using Enums;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class HUD : NetworkBehaviour
    {
        [SerializeField] private TMP_Text playerCountdownText;
        [SerializeField] private TMP_Text playerCounterText;
        [SerializeField] private TMP_Text waitingPlayersText;
        [SerializeField] private TMP_Text lobbyIdText;

        [SerializeField] private Slider healthPlayerSlider;
        [SerializeField] private Slider healthMaskSlider;

        [SerializeField] private GameObject finishGamePanel;
        [SerializeField] private TMP_Text whoWinText;
        [SerializeField] private TMP_Text youWinOrLoseText;
        [SerializeField] private GameObject maskHealth;
        [SerializeField] private GameObject maskHealthTitle;

        public void SetLobbyIdText(string text)
        {
            lobbyIdText.text = text;
        }
        
        public void SetPlayerCounterText(string text)
        {
            playerCounterText.text = text;
        }
        
        public void SetPlayerCountdownText(string text)
        {
            playerCountdownText.text = text;
        }

        public void ShowPlayerCountdownText()
        {
            playerCountdownText.enabled = true;
        }
        
        public void ShowPlayerCounterText()
        {
            playerCounterText.enabled = true;

        }
        
        public void HidePlayerCountdownText()
        {
            playerCountdownText.enabled = false;
        }
        public void HidePlayerCounterText()
        {
            playerCounterText.enabled = false;
        }

        public void ShowWaitingPlayersText()
        {
            waitingPlayersText.enabled = true;
        }
        
        public void HideWaitingPlayersText()
        {
            waitingPlayersText.enabled = false;
        }

        /// <summary>
        /// Sets the slider's upper bound; call it before SetHealthBar, since a Unity Slider clamps
        /// its value to the current range, so a value above the old maximum would be cut off.
        /// </summary>
        public void SetMaxHealthBar(int value)
        {
            healthPlayerSlider.maxValue = value;
        }

        public void SetHealthBar(int value)
        {
            healthPlayerSlider.value = value;
        }
        
        public void SetHealthMaskBar(int value)
        {
            // Only the value is set here; the mask slider's maximum comes from its inspector
            // setup.
            healthMaskSlider.value = value;
        }
        
        /// <summary>
        /// The mask bar and its title are toggled together so the label never shows without the
        /// bar.
        /// </summary>
        public void ShowMaskHealthAndTitle()
        {
            maskHealthTitle.SetActive(true);
            maskHealth.SetActive(true);
        }
        
        public void ShowFinishGamePanel()
        {
            finishGamePanel.SetActive(true);
        }
        
        public void HideFinishGamePanel()
        {
            finishGamePanel.SetActive(false);
        }

        /// <summary>
        /// Setting timeScale to 0 stops scaled time, which halts physics and time-based updates,
        /// and the cursor is made visible so the end-screen buttons can be clicked.
        /// </summary>
        public void SetWhoWin(GameTeam team, bool youWin)
        {
            Time.timeScale = 0f;
            Cursor.visible = true;
            HidePlayerCountdownText();
            HidePlayerCounterText();
            HideWaitingPlayersText();
            // Shows the enum name as written, for example a team value Red gives "Team Red WON".
            whoWinText.text = "Team " + team.ToString() + " WON";
            youWinOrLoseText.text = youWin ? "You won!" : "You lost!";

        }

        /// <summary>
        /// Application.Quit has no effect in the Unity editor; it closes only a built player.
        /// </summary>
        public void QuitGame()
        {
            Application.Quit();
        }
    }
}
