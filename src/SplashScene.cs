/*
 * Runs the app's opening sequence. It switches to full screen, asks for a connection check, and
 * waits one second on desktop players and in the editor. If the trial has ended, it shows a popup
 * whose only exits quit the app. Otherwise it requests the skybox and then loads the "Walkthrough"
 * scene, first initializing and preloading the skybox bundle when online.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;





public class SplashScene : MonoBehaviour
{
    const bool DOWNLOAD_THEME = false;
    public ExpiryController expiryController;

    /// <summary>
    /// Awake runs before Start, so the popup utility is ready before Start may show the trial-ended
    /// popup.
    /// </summary>
    void Awake()
    {
        PopupUtility.Initialize();
    }

    IEnumerator Start()
    {

        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        BackgroundRoutines.instance.RequestConnectionCheck();




        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.isEditor)
        {
            // Time for Video Display to initialize
            yield return new WaitForSeconds(1);
        }

        if (expiryController.isEnabled && expiryController.isEndOfTrial()) {
            PopupUtility.Show("End of trial", "Your 90 day trial period has ended. Please visit scribe.example to know more about Scribe.", "Quit", () => {
                Application.Quit();
            }, 475);

            PopupUtility.instance.closeButton.onClick.AddListener(() => {
                Application.Quit();
            });

            PopupUtility.instance.gameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }



        OnThemeEstablished();
    }

    void OnThemeEstablished()
    {

        // Repeats Start's trial check, so an expired trial stops here and the popup stays up
        // without any scene being loaded.
        if (expiryController.isEnabled && expiryController.isEndOfTrial()) {
            return;
        }

        SkyboxHandler.RequestSkybox(OnSkyboxRequestFinished, this);
    }

    void OnSkyboxRequestFinished(bool state)
    {
        SkyboxHandler skybox = new SkyboxHandler(this);

        if (BackgroundRoutines.instance.isConnectedOnline)
        {
            skybox.Initialize((bool finishedState) =>
            {
                if (finishedState)
                {
                    // The scene loads whatever the preload reports.
                    skybox.PreloadSkyboxBundle((bool isPreloaded) =>
                    {
                        SceneManager.LoadScene("Walkthrough");
                    });
                }
                else
                {
                    SceneManager.LoadScene("Walkthrough");
                }
            });
        }
        else
        {
            SceneManager.LoadScene("Walkthrough");
        }
    }


}
