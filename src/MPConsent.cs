/*
 * Asks before joining multiplayer: Accept hides the prompt, shows the debug text and starts
 * Multiplayer's connection; Deny only hides it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MPConsent : MonoBehaviour
{
    public TextMeshProUGUI MPDebug;
    public TextMeshProUGUI Info;
    public Button Accept;
    public Button Deny;
    private void Start()
    {
        Accept.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            MPDebug.gameObject.SetActive(true);
            Multiplayer.instance.TryConnect();
        });
        Deny.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
        // Shows the operating system user name, the same name sent when the server requests it.
        Info.text = "Connect to global multiplayer?\nYou will appear as " + Environment.UserName;
    }
}
