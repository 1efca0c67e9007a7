/*
 * Runs the loading screen: it spins an indicator while the settings are read, then moves on to the
 * menu. It subscribes to the DatabaseHandler version, error and maintenance events and to the
 * server ping event. Check loads Menu only when no update is needed, no maintenance is reported
 * and the server is available; if an update is needed instead, it shows the update prompt.
 * Internet status is checked every frame, and regaining a connection restarts the settings and
 * starting-data requests.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UiLoading : MonoBehaviour
{

	[SerializeField] GameObject updateAvailable = null;
	[SerializeField] GameObject noInternet = null;
	[SerializeField] GameObject maintenance = null;

    public bool isInternet { get; private set; }

    private bool isMaintenance;
    private bool needUpdate;

	[SerializeField] private Transform loadingCircle = null;

	public void Awake()
	{
		isInternet = true;

		// If no object tagged GameSettings exists, the Loader scene is loaded.
		if (GameObject.FindWithTag("GameSettings") == null)
		{
			SceneManager.LoadScene("Loader");
		}

        CheckInternet();

		StartCoroutine(IE_Loading());
	}

	IEnumerator IE_Loading()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.04f);
			// Turns the circle by -30 degrees around Z every 0.04 s, which is about 750 degrees
			// per second.
			loadingCircle.Rotate(new Vector3(0f, 0f, -30f));
		}
	}

    public void Update()
    {
        CheckInternet();
    }

	public void Start()
	{
		Debug.Log("READ SETTINGS");

		Singleton<DatabaseHandler>.Instance.OnChangeVersion += OnChangeVersion;
		Singleton<DatabaseHandler>.Instance.OnVersionError += OnVersionError;
        Singleton<DatabaseHandler>.Instance.OnServerMaintenance += OnServerMaintenance;

		if (NetworkSettings.CanPingServer)
		{
			// Subscribes only when server pinging is possible; OnDestroy unsubscribes under the
			// same condition.
			NetworkSettings.PingServersDone += NetworkSettings_PingServersDone;
		}

		StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_ReadSettings());
		updateAvailable.SetActive(false);
		noInternet.SetActive(false);
		maintenance.SetActive(false);
	}

	public void OnDestroy()
	{
		Singleton<DatabaseHandler>.Instance.OnChangeVersion -= OnChangeVersion;
        Singleton<DatabaseHandler>.Instance.OnVersionError -= OnVersionError;
        Singleton<DatabaseHandler>.Instance.OnServerMaintenance -= OnServerMaintenance;

        if (NetworkSettings.CanPingServer)
		{
			NetworkSettings.PingServersDone -= NetworkSettings_PingServersDone;
		}


    }

	private void NetworkSettings_PingServersDone(object sender, NetworkSettings.PingServerEventArgs e)
    {
		Check();
	}

	private void Check()
	{
        // Maintenance blocks both outcomes, so during maintenance only the maintenance panel is
        // shown.
        if (!needUpdate && !isMaintenance && NetworkSettings.IS_SERVER_AVAILABLE)
        {
            LoadNextScene();
        }
        else if (!isMaintenance && needUpdate)
        {
            noInternet.SetActive(false);
            updateAvailable.SetActive(true);
        }
	}

	void OnVersionError()
	{
		noInternet.SetActive(true);
	}

    void OnServerMaintenance(bool isMaintenance)
    {
		if (isMaintenance)
		{
            this.isMaintenance = true;
        }
        else
		{
            this.isMaintenance = false;
        }
        maintenance.SetActive(isMaintenance);
    }

	void OnChangeVersion(bool needUpdate)
	{
        Debug.Log(needUpdate);
        this.needUpdate = needUpdate; 
        Check();
	}

	public void LoadNextScene()
	{
		SceneManager.LoadScene("Menu");
	}

	public void ExecuteUpdateGame()
	{
		Debug.Log("ExecuteUpdateGame");
		Functions.UpdateGame();
	}

	public void CheckInternet()
	{
		// Acts only when the status changes. Because isInternet starts as true, a connection that
		// is present at startup triggers nothing here, and only a change from offline to online
		// restarts both requests.
		if (isInternet != InternetConnectionStatus.IsInternetConnection())
		{
			isInternet = InternetConnectionStatus.IsInternetConnection();
            Debug.Log("tada");
            if (isInternet)
			{
                StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_ReadSettings());
                StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestStartingData());
			}		
		}
	}
	
	public void ForceRequest()
	{
		StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_ReadSettings());
		StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestStartingData());
	}
}
