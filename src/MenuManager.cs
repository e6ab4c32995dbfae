/*
 * Drives the main menu. Host and join start the NetworkRunner on this GameObject in Host or Client
 * mode, on a fixed session name, with build scene 1, while solo play loads build scene 3 without
 * networking. Each path shows the loading screen, runs as a coroutine, and hides the screen again
 * when the target scene is active or, for network starts, after a failure message. Host and join
 * share one pattern: shut down a running runner, start the game, poll the start task with a 10 s
 * limit, then wait for the scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using Fusion;
using System.Collections;

public class MenuManager : MonoBehaviour
{
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private Slider loadingSlider;
    [SerializeField] private TextMeshProUGUI loadingText;

    private NetworkRunner _runner;

    void Start()
    {
        // Reuses a runner already on this GameObject; ProvideInput is set only on a runner added
        // here.
        _runner = gameObject.GetComponent<NetworkRunner>();
        if (_runner == null)
        {
            _runner = gameObject.AddComponent<NetworkRunner>();
            _runner.ProvideInput = true;
        }
        if (loadingScreen != null) loadingScreen.SetActive(false);
    }

    public void OnHostButtonClicked()
    {
        if (loadingScreen != null) loadingScreen.SetActive(true);
        int sceneIndex = 1;
        // Host and join use the same session name, which is how a joining client finds the hosted
        // session.
        string sessionName = "CookingGameRoom2";
        StartCoroutine(HostGame(sceneIndex, sessionName));
    }

    public void OnJoinButtonClicked()
    {
        if (loadingScreen != null) loadingScreen.SetActive(true);
        int sceneIndex = 1;
        string sessionName = "CookingGameRoom2";
        StartCoroutine(JoinGame(sceneIndex, sessionName));
    }

    public void OnPlaySoloButtonClicked()
    {
        int sceneIndex = 3;
        if (loadingScreen != null) loadingScreen.SetActive(true);
        StartCoroutine(LoadSceneAsync(sceneIndex));
    }

    private IEnumerator HostGame(int sceneIndex, string sessionName)
    {
        float loadingProgress = 0f;
        // The slider and percentage are set to 0 here and are not advanced while the runner
        // starts.
        if (loadingSlider != null) loadingSlider.value = loadingProgress;
        if (loadingText != null) loadingText.text = $"Création de la session... {loadingProgress * 100:0}%";

        // A runner that is already running is shut down first, so a second click restarts from a
        // stopped runner.
        if (_runner.IsRunning)
        {
            yield return _runner.Shutdown();
        }

        var startGameArgs = new StartGameArgs()
        {
            GameMode = GameMode.Host,
            SessionName = sessionName,
            Scene = SceneRef.FromIndex(sceneIndex),
            SceneManager = gameObject.AddComponent<NetworkSceneManagerDefault>(),
        };

        bool connectionSuccessful = false;
        string errorMessage = null;
        float timeout = 10f;
        float elapsed = 0f;

        // The continuation may run off the main thread. It only sets locals, which are read once
        // the continuation's own task has completed.
        var startTask = _runner.StartGame(startGameArgs).ContinueWith(task =>
        {
            if (task.Result.Ok)
            {
                connectionSuccessful = true;
            }
            else
            {
                connectionSuccessful = false;
                errorMessage = task.Result.ShutdownReason.ToString();
            }
        });

        // Elapsed time counts frame time, so the 10 s limit follows scaled game time. The runner
        // may already run before the start task completes, so the loop waits for the task.
        while (!startTask.IsCompleted && elapsed < timeout)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        // errorMessage only gets a timeout text when the continuation set no reason and the runner
        // is not running.
        if (errorMessage == null && !_runner.IsRunning)
        {
            errorMessage = "Timeout waiting for host creation";
        }

        // Failure is decided by connectionSuccessful alone. A start task still not completed after
        // the timeout is treated as an error.
        if (!connectionSuccessful)
        {
            if (loadingText != null) loadingText.text = "Erreur réseau. Retour au menu...";
            // After a failure the message stays for 2 s, then the loading screen is hidden and the
            // menu stays.
            yield return new WaitForSeconds(2);
            if (loadingScreen != null) loadingScreen.SetActive(false);
            yield break;
        }

        // The runner's scene manager loads scene 1; this loop has no time limit and ends once that
        // build index is the active scene.
        while (SceneManager.GetActiveScene().buildIndex != sceneIndex)
        {
            yield return null;
        }

        if (loadingScreen != null) loadingScreen.SetActive(false);
    }

    /// <summary>
    /// Mirrors HostGame with GameMode.Client and its own timeout text.
    /// </summary>
    private IEnumerator JoinGame(int sceneIndex, string sessionName)
    {
        float loadingProgress = 0f;
        if (loadingSlider != null) loadingSlider.value = loadingProgress;
        if (loadingText != null) loadingText.text = $"Connexion... {loadingProgress * 100:0}%";

        if (_runner.IsRunning)
        {
            yield return _runner.Shutdown();
        }

        var startGameArgs = new StartGameArgs()
        {
            GameMode = GameMode.Client,
            SessionName = sessionName,
            Scene = SceneRef.FromIndex(sceneIndex),
            SceneManager = gameObject.AddComponent<NetworkSceneManagerDefault>(),
        };

        bool connectionSuccessful = false;
        string errorMessage = null;
        float timeout = 10f;
        float elapsed = 0f;

        var startTask = _runner.StartGame(startGameArgs).ContinueWith(task =>
        {
            if (task.Result.Ok)
            {
                connectionSuccessful = true;
            }
            else
            {
                connectionSuccessful = false;
                errorMessage = task.Result.ShutdownReason.ToString();
            }
        });

        while (!startTask.IsCompleted && elapsed < timeout)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        if (errorMessage == null && !_runner.IsRunning)
        {
            errorMessage = "Timeout waiting for connection";
        }

        if (!connectionSuccessful)
        {
            if (loadingText != null) loadingText.text = "Erreur réseau. Retour au menu...";
            yield return new WaitForSeconds(2);
            if (loadingScreen != null) loadingScreen.SetActive(false);
            yield break;
        }

        while (SceneManager.GetActiveScene().buildIndex != sceneIndex)
        {
            yield return null;
        }

        if (loadingScreen != null) loadingScreen.SetActive(false);
    }

    private IEnumerator LoadSceneAsync(int sceneIndex)
    {
        float loadingProgress = 0f;
        if (loadingSlider != null) loadingSlider.value = loadingProgress;
        if (loadingText != null) loadingText.text = $"Chargement... {loadingProgress * 100:0}%";

        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneIndex);
        // With activation held back, Unity stops progress at 0.9 until activation is allowed.
        asyncLoad.allowSceneActivation = false;

        while (!asyncLoad.isDone)
        {
            // Rescales that 0 to 0.9 range to a full bar, so progress 0.45 gives 0.5, shown as
            // 50%.
            loadingProgress = Mathf.Clamp01(asyncLoad.progress / 0.9f);
            if (loadingSlider != null) loadingSlider.value = loadingProgress;
            if (loadingText != null) loadingText.text = $"Chargement... {loadingProgress * 100:0}%";
            // Once loading reaches 0.9 the bar stays full for 1 s before the scene is activated;
            // isDone turns true only after activation.
            if (asyncLoad.progress >= 0.9f)
            {
                yield return new WaitForSeconds(1f);
                asyncLoad.allowSceneActivation = true;
            }
            yield return null;
        }

        if (loadingScreen != null) loadingScreen.SetActive(false);
    }

    private IEnumerator SimulateNetworkLoading()
    {
        float loadingProgress = 0f;
        float duration = 3f;
        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            // Fills the bar over 3 s of frame time, so after 1.5 s it reads 0.5, shown as 50%.
            loadingProgress = Mathf.Clamp01(elapsedTime / duration);
            if (loadingSlider != null) loadingSlider.value = loadingProgress;
            if (loadingText != null) loadingText.text = $"Connexion... {loadingProgress * 100:0}%";
            yield return null;
        }
    }

    public void OnOptionsButtonClicked()
    {
        SceneManager.LoadScene("Options Menu");
    }

    public void OnQuitButtonClicked()
    {
        // Application.Quit has no effect in the editor.
        Application.Quit();
    }
}
