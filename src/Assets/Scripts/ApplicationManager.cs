/*
 * Serves as the single scene-wide service object for a bookkeeping UI. Awake stores the first
 * instance in the static instance field, and other code reaches these helpers through it. Start
 * works out the financial year, restores the saved UI scale, writes the install folder and bitness
 * to a JSON file, and starts the Devanagari text scan and the update check as coroutines. Each
 * frame, Update mirrors the business name, attaches the input assist to the focused field, keeps
 * training mode in step with its toggle and sets the cursor, while LateUpdate raises
 * OnScreenResized when the main canvas changes size. The remaining members are helpers for
 * 17-digit timestamps, dates, currency text, bill headers, toasts, a shared confirmation dialog
 * and Android bar sizes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Application = UnityEngine.Application;
using SFB;
using TMPro;
using System.IO;
using ZXing;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Animations;
using Newtonsoft.Json;
using UnityEngine.Rendering;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

public class ApplicationManager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string currencyShow;
    /// <summary>
    /// Holds the April-to-March financial year label, such as 2024-25, written by
    /// ReloadFinancialYear.
    /// </summary>
    public string financialYear;
    /// <summary>
    /// LateUpdate watches this canvas's sizeDelta, not the Screen size, to detect a resize.
    /// </summary>
    public RectTransform mainCanvas;
    public static ApplicationManager instance;
    /// <summary>
    /// Raised from LateUpdate once for each frame in which the main canvas size differs from
    /// lastScreenSize. Because the event is static, handlers added by destroyed objects stay
    /// registered until they are removed.
    /// </summary>
    public static event Action OnScreenResized;
    /// <summary>
    /// Holds the last canvas size seen; Start seeds it so the first frame does not fire a resize.
    /// </summary>
    Vector2 lastScreenSize;

    [Header("Training Mode")]
    public Toggle TrainingModeToggle;
    /// <summary>
    /// Holds the current mode; Update compares it with the toggle each frame and calls
    /// TrainingModeSwitched when they differ.
    /// </summary>
    public bool TrainingMode;
    public GameObject TrainingModeOnConfirmation;
    public GameObject TrainingModeOffConfirmation;
    public Color TrainingModeColor;
    public Color NormalColor;
    public Image TopBarBackground;
    public GameObject TrainingModeTopBarStatus;

    [Header("Error Handling")]
    public RectTransform ErrorPanel;
    public GameObject SuccessMessage;
    public GameObject ErrorMessage;
    public Texture2D interactiveCursor;
    //UI Management
    [Header("UI management")]
    public Canvas[] UICanvases;
    /// <summary>
    /// Holds the scale as a percentage, so 100 means a scaleFactor of 1.
    /// </summary>
    public TMP_InputField UIScaleInput;
    //Time
    [Header("Time Management")]
    public GameObject TimeErrorPrompt;
    public TMP_Text systemTimeShow;
    public TMP_Text CorrectTimeShow;
    //Update
    public GameObject UpdateAvailableCanvas;
    public TMP_Text UpdatelogShow;
    public VerticalLayoutGroup group;
    //Customer Profile
    public Color[] customerProfileColors;

    //Font Management
    public TMP_FontAsset krutiDevFont;
    public TMP_FontAsset EnglishFont;

    [Header("Accounts Option")]
    public TMP_Text BusinessNameShowAccounts;
    public TMP_Text BusinessNameShowTopBar;

    [Header("Confirmation panel")]
    public TMP_Text ConfirmationTitleText;
    public TMP_Text ConfirmationPromptText;
    public Button ConfirmationButton;
    public GameObject ConfirmationPrompt;

    public bool darkMode;

    /// <summary>
    /// The first instance is kept and published through instance; any later copy destroys its own
    /// GameObject, so callers should always go through ApplicationManager.instance.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void ReloadFinancialYear()
    {
        // April to December start a new financial year, while January to March belong to the year
        // that began the previous April. For example, May 2024 gives 2024-25 and February 2024
        // gives 2023-24.
        if (DateTime.Now.Month > 3)
        {
            financialYear = DateTime.Now.Year.ToString() + "-" + (DateTime.Now.Year + 1).ToString().Substring(2);
        }
        else
        {
            financialYear = (DateTime.Now.Year - 1).ToString() + "-" + DateTime.Now.Year.ToString().Substring(2);
        }
    }

    /// <summary>
    /// Reads the year and month from the first six characters of a stamp built by
    /// GetCurrentTimeStamp and applies the same April cutoff as ReloadFinancialYear. For example,
    /// 20240115... has month 1 and gives 2023-24. It throws if the string is shorter than six
    /// characters or is not numeric.
    /// </summary>
    public string getFinancialYearFromTimeStamp(string timestamp)
    {
        int year = int.Parse(timestamp.Substring(0, 4));
        int month = int.Parse(timestamp.Substring(4, 2));

        string financialYear = "";
        if (month > 3)
        {
            financialYear = year.ToString() + "-" + (year + 1).ToString().Substring(2);
        }
        else
        {
            financialYear = (year - 1).ToString() + "-" + year.ToString().Substring(2);
        }
        return financialYear;

    }

    /// <summary>
    /// Defines the shape of the JSON that Start writes to path.txt.
    /// </summary>
    public class pathData
    {
        public string softwarePath;
        public int architecture;
    }

    void Start()
    {
        ReloadFinancialYear();
        // Starts the repeating Devanagari scan coroutine.
        CheckForMarathiTexts();
        Application.targetFrameRate = 240;
        lastScreenSize = new Vector2(mainCanvas.sizeDelta.x, mainCanvas.sizeDelta.y);
        // A saved scale goes through ChangeUIScale so it is clamped and applied to every canvas;
        // without a saved key the canvases keep their authored scale.
        if (PlayerPrefs.HasKey("UIScale"))
        {
            UIScaleInput.text = PlayerPrefs.GetString("UIScale");
            ChangeUIScale();
        }
        pathData data = new pathData();
        data.softwarePath = Path.GetDirectoryName(Application.dataPath);
        // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one.
        if (IntPtr.Size == 8)
        {
            data.architecture = 64;
        }
        else
        {
            data.architecture = 32;
        }
        string finalData = JsonUtility.ToJson(data);
        // This file is overwritten on every start with the folder that contains the data folder,
        // plus the bitness.
        File.WriteAllText(Application.persistentDataPath +"/path.txt" , finalData);

        // The update check runs on its own and waits for DatabaseManager to exist before it
        // requests anything.
        StartCoroutine(CheckForUpdate());
    }

    /// <summary>
    /// Fetches the current time from a web time service, compares it with the device clock down to
    /// the minute and, on a mismatch, opens TimeErrorPrompt showing both values. Seconds are not
    /// compared. Nothing is shown when the request itself fails.
    /// </summary>
    public IEnumerator CheckInternetTime()
    {
        using (UnityWebRequest request = UnityWebRequest.Get("https://timeapi.io/api/time/current/zone?timeZone=Asia%2FKolkata"))
        {
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string responseText = request.downloadHandler.text;

                timestamp internetTime = JsonConvert.DeserializeObject<timestamp>(responseText);

                // Get current device time
                timestamp currentTime = GetCurrentTimeStamp(true);

                // The device side is built from unpadded parts, for example 2024/3/7 9:5, so the
                // two strings match only when the service's fields format the same way.
                string internetTimeString = internetTime.year + "/" + internetTime.month + "/" + internetTime.day + " " + internetTime.hour + ":" + internetTime.minute;
                string systemTimeString = currentTime.year + "/" + currentTime.month + "/" + currentTime.day + " " + currentTime.hour + ":" + currentTime.minute;

                Debug.Log(internetTimeString);

                if (internetTimeString != systemTimeString && responseText != "Null"
                    && responseText != null && responseText != string.Empty
                    && responseText != "null" && responseText != "string")
                {
                    TimeErrorPrompt.SetActive(true);
                    systemTimeShow.text = systemTimeString;
                    CorrectTimeShow.text = internetTimeString;
                }
                else
                {
                    ErrorHandler.LogError("Check your Internet Connection");
                }
            }
        }
    }

    public void QuitApplication()
    {
        Application.Quit();
    }

    void LateUpdate()
    {
        // Each axis is checked, so a change in either width or height fires the event once, and
        // the new size then becomes the baseline.
        if (mainCanvas.sizeDelta.x != lastScreenSize.x || mainCanvas.sizeDelta.y != lastScreenSize.y)
        {
            if (OnScreenResized != null) OnScreenResized();
            lastScreenSize = new Vector2(mainCanvas.sizeDelta.x, mainCanvas.sizeDelta.y);
        }
    }

    /// <summary>
    /// Steps the percentage by 10, for example 100 to 110, and ChangeUIScale then clamps and
    /// applies it. float.Parse throws if the field holds non-numeric text.
    /// </summary>
    public void ZoomUI(bool zoomIn)
    {
        float oldscale = float.Parse(UIScaleInput.text);
        if (zoomIn)
        {
            UIScaleInput.text = (oldscale + 10).ToString();
        }
        else
        {
            UIScaleInput.text = (oldscale - 10).ToString();
        }
        ChangeUIScale();
    }

    public void ChangeUIScale()
    {
        // The value is clamped to 10..260 percent and written back, so an entry of 500 shows as
        // 260 and gives a scaleFactor of 2.6.
        float newScale = Mathf.Clamp(float.Parse(UIScaleInput.text), 10, 260);
        UIScaleInput.text = newScale.ToString();
        for (int i = 0; i < UICanvases.Length; i++)
        {
            UICanvases[i].scaleFactor = newScale / 100;
            // Saves the clamped value so the next Start restores it.
            PlayerPrefs.SetString("UIScale", UIScaleInput.text);
        }
    }

    /// <summary>
    /// Spawns a toast from the prefab under ErrorPanel; passing false keeps the prefab's local
    /// layout relative to the panel instead of its world position. The message goes into the
    /// TMP_Text of the first child, and the toast removes itself after 5 seconds.
    /// </summary>
    public void ThrowSuccessMessage(string message)
    {
        GameObject instance = Instantiate(SuccessMessage);
        instance.transform.SetParent(ErrorPanel, false);
        instance.transform.GetChild(0).GetComponent<TMP_Text>().text = message;
        Destroy(instance, 5);
    }

    /// <summary>
    /// Works like ThrowSuccessMessage but uses the error prefab; both need that prefab's first
    /// child to carry a TMP_Text.
    /// </summary>
    public void ThrowErrorMessage(string message)
    {
        GameObject instance = Instantiate(ErrorMessage);
        instance.transform.SetParent(ErrorPanel, false);
        instance.transform.GetChild(0).GetComponent<TMP_Text>().text = message;
        Destroy(instance, 5);
    }

    /// <summary>
    /// Builds a 17-character sortable stamp in yyyyMMddHHmmssfff order from the device clock. For
    /// example, 7 March 2024 09:05:02.045 gives 20240307090502045. GetTimeFromTimestamp and
    /// getFinancialYearFromTimeStamp rely on this exact layout.
    /// </summary>
    public string GetCurrentTimeStamp()
    {
        int year = DateTime.Now.Year;
        int month = DateTime.Now.Month;
        int day = DateTime.Now.Day;
        int hour = DateTime.Now.Hour;
        int minute = DateTime.Now.Minute;
        int second = DateTime.Now.Second;
        int milisecond = DateTime.Now.Millisecond;

        return year.ToString() +
            GetDoubleDigitFromSingle(month.ToString()) +
            GetDoubleDigitFromSingle(day.ToString()) +
            GetDoubleDigitFromSingle(hour.ToString()) +
            GetDoubleDigitFromSingle(minute.ToString()) +
            GetDoubleDigitFromSingle(second.ToString()) +
            GetTripleDigit(milisecond.ToString());
    }

    /// <summary>
    /// Uses the same layout, but the date comes from the arguments and only the time of day comes
    /// from the clock; the month and day are not validated.
    /// </summary>
    public string GetCurrentTimeStamp(int year, int month, int day)
    {
        int hour = DateTime.Now.Hour;
        int minute = DateTime.Now.Minute;
        int second = DateTime.Now.Second;
        int milisecond = DateTime.Now.Millisecond;

        return year.ToString() +
            GetDoubleDigitFromSingle(month.ToString()) +
            GetDoubleDigitFromSingle(day.ToString()) +
            GetDoubleDigitFromSingle(hour.ToString()) +
            GetDoubleDigitFromSingle(minute.ToString()) +
            GetDoubleDigitFromSingle(second.ToString()) +
            GetTripleDigit(milisecond.ToString());
    }

    /// <summary>
    /// Every part is a string so that both the device clock and the web time JSON can fill the
    /// struct.
    /// </summary>
    [Serializable]
    public struct timestamp
    {
        public string year;
        public string month;
        public string day;
        public string hour;
        public string minute;
        public string second;
        public string miliSeconds;
    }

    /// <summary>
    /// Returns the current time split into unpadded strings, so minute 5 stays "5", unlike the
    /// padded string overloads.
    /// </summary>
    public timestamp GetCurrentTimeStamp(bool inStampFormat)
    {
        int year = DateTime.Now.Year;
        int month = DateTime.Now.Month;
        int day = DateTime.Now.Day;
        int hour = DateTime.Now.Hour;
        int minute = DateTime.Now.Minute;
        int second = DateTime.Now.Second;
        int milisecond = DateTime.Now.Millisecond;

        timestamp timestamp = new timestamp { year = year.ToString(), month = month.ToString(), day = day.ToString(), hour = hour.ToString(), minute = minute.ToString(), second = second.ToString(), miliSeconds = milisecond.ToString() };

        return timestamp;
    }

    /// <summary>
    /// Left-pads a one-character value to two characters, so "7" gives "07". An empty value, or one
    /// longer than two characters, collapses to "00", so "123" gives "00".
    /// </summary>
    public string GetDoubleDigitFromSingle(string digit)
    {
        if (digit.Length == 1)
        {
            return "0" + digit;
        }
        else if (digit.Length == 0)
        {
            return "00";
        }
        else if (digit.Length == 2)
        {
            return digit;
        }
        else
        {
            return "00";
        }
    }

    /// <summary>
    /// Pads milliseconds to three characters, so "45" gives "045"; empty or longer input gives
    /// "000".
    /// </summary>
    public string GetTripleDigit(string digit)
    {
        if (digit.Length == 1)
        {
            return "00" + digit;
        }
        else if (digit.Length == 2)
        {
            return "0" + digit;
        }
        else if (digit.Length == 3)
        {
            return digit;
        }
        else
        {
            return "000";
        }
    }

    /// <summary>
    /// Splits a 17-character stamp back into its parts at fixed offsets. Any other length returns a
    /// default struct whose fields are all null, so callers must check before using them.
    /// </summary>
    public timestamp GetTimeFromTimestamp(string input)
    {
        if (input.Length == 17)
        {
            timestamp time = new timestamp
            {
                year = input.Substring(0, 4),
                month = input.Substring(4, 2),
                day = input.Substring(6, 2),
                hour = input.Substring(8, 2),
                minute = input.Substring(10, 2),
                second = input.Substring(12, 2),
                miliSeconds = input.Substring(14, 3)
            };
            return time;
        }
        else
        {
            return new timestamp();
        }
    }

    /// <summary>
    /// Only the element the pointer entered is tested, not its parents.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (IsInteractable(eventData.pointerEnter))
        {
            Cursor.SetCursor(interactiveCursor, new Vector2(13, 1), CursorMode.Auto);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    /// <summary>
    /// Matches only when the component sits on the object itself, so a child graphic inside a
    /// button does not count.
    /// </summary>
    bool IsInteractable(GameObject obj)
    {
        return obj.GetComponent<Button>() != null ||
               obj.GetComponent<TMP_InputField>() != null ||
               obj.GetComponent<Toggle>() != null ||
               obj.GetComponent<TMP_Dropdown>() != null ||
               obj.GetComponent<ScrollRect>() != null;
    }

    // Update is called once per frame
    void Update()
    {
        // Keeps the accounts label in step with the top bar by copying the text every frame.
        BusinessNameShowAccounts.text = BusinessNameShowTopBar.text;
        // The focused TMP input field gets a KrutiDevInputFieldAssist added once, wired to the
        // field, its text component and the KrutiDev font. After that, check() runs on it every
        // frame while the field stays focused.
        if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() != null)
        {
            TMP_InputField s = EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>();
            if (s.gameObject.GetComponent<KrutiDevInputFieldAssist>() == null)
            {
                s.gameObject.AddComponent<KrutiDevInputFieldAssist>();
                s.gameObject.GetComponent<KrutiDevInputFieldAssist>().inputField = s;
                s.gameObject.GetComponent<KrutiDevInputFieldAssist>().EnglishText = s.textComponent;
                s.gameObject.GetComponent<KrutiDevInputFieldAssist>().font = krutiDevFont;
            }
            s.gameObject.GetComponent<KrutiDevInputFieldAssist>().check();
        }

        if (TrainingModeToggle != null)
        {
            // A mismatch means the toggle was flipped. TrainingModeSwitched inverts TrainingMode,
            // so the two agree again on the next frame and the switch runs once per click.
            if (TrainingMode != TrainingModeToggle.isOn)
            {
                TrainingModeSwitched();
            }
        }

        if (TrainingModeTopBarStatus != null)
        {
            TrainingModeTopBarStatus.SetActive(TrainingMode);
            if (TrainingMode)
            {
                // Moves a fraction of 5*deltaTime toward the target each frame, about 8% at 60
                // fps, so the bar fades toward the target colour instead of jumping.
                TopBarBackground.color = Color.Lerp(TopBarBackground.color, TrainingModeColor, 5 * Time.deltaTime);
            }
            else
            {
                TopBarBackground.color = Color.Lerp(TopBarBackground.color, NormalColor, 5 * Time.deltaTime);
            }
        }

        // This raycast runs every frame and overrides whatever the pointer handlers set, so it is
        // the cursor rule that holds while the pointer moves.
        if (IsPointerOverUIElement())
        {
            Cursor.SetCursor(interactiveCursor, new Vector2(13, 6), CursorMode.Auto);
        }
        else
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

    }

    /// <summary>
    /// Returns true when any UI hit under the mouse has a Selectable, which covers buttons,
    /// toggles, input fields, sliders and dropdowns; a plain image or text does not count.
    /// </summary>
    private bool IsPointerOverUIElement()
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);

        foreach (RaycastResult r in results)
        {
            if (r.gameObject.GetComponent<Selectable>() != null)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Rounds to at most two decimals, groups the whole part with the current culture's separator
    /// and re-attaches the decimals as written. Under an en-US culture, 1234567.5 gives
    /// "1234567.5", then "1,234,567", then "1,234,567.5". Trailing zeros are dropped, so 10.50
    /// shows as 10.5.
    /// </summary>
    public string FormatCurrencyWithCommas(double amount)
    {
        string[] parts = amount.ToString("0.##").Split('.');
        string integerPart = long.Parse(parts[0]).ToString("N0");
        if (parts.Length > 1)
        {
            return integerPart + "." + parts[1];
        }
        return integerPart;
    }

    /// <summary>
    /// Lists the bill types mapped to the Sales header; a type found in neither array also falls
    /// back to Sales.
    /// </summary>
    string[] salesBillType = new string[] { "SalesInvoice", "Quotation", "CreditNoteDeliveryChallan" };
    string[] purchaseBillType = new string[] { "PurchaseBill", "DebitNote", "PurchaseOrder" };
    /// <summary>
    /// Checks the sales types first, then the purchase types. DebitNote gives Purchase, and an
    /// unknown or null type gives Sales.
    /// </summary>
    public string getBillHeaderFromBillType(string billType)
    {
        for (int i = 0; i < salesBillType.Length; i++)
        {
            if (salesBillType[i] == billType)
            {
                return "Sales";
            }
        }
        for (int i = 0; i < purchaseBillType.Length; i++)
        {
            if (purchaseBillType[i] == billType)
            {
                return "Purchase";
            }
        }
        return "Sales";
    }
    public class VersionInfo
    {
        public string DownloadUrl;
        public string version;
        public string updateLog;
    }
    /// <summary>
    /// Waits until DatabaseManager has an instance, then reads VersionInfo.json from under its
    /// databaseUrl. Any version string that differs from Application.version, whether older or
    /// newer, opens the update canvas.
    /// </summary>
    public IEnumerator CheckForUpdate()
    {
        yield return new WaitUntil(() => DatabaseManager.instance != null);
        string url = DatabaseManager.instance.databaseUrl + "VersionInfo.json";
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            Debug.Log("Checking");
            Debug.Log(url);
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string responseText = request.downloadHandler.text;
                Debug.Log(responseText);
                if (responseText != null && responseText != "Null")
                {
                    VersionInfo info = Newtonsoft.Json.JsonConvert.DeserializeObject<VersionInfo>(responseText);
                    if (info.version != Application.version)
                    {
                        UpdateAvailableCanvas.SetActive(true);
                        // The canvas is activated a frame before the log text is set, and the
                        // layout group is disabled and re-enabled across another frame so the list
                        // rebuilds around the new text's size.
                        yield return new WaitForEndOfFrame();
                        UpdatelogShow.text = info.updateLog;
                        group.enabled = false;
                        yield return new WaitForEndOfFrame();
                        group.enabled = true;
                    }
                }
            }
            else
            {
                Debug.LogError(request.error);
            }
        }
    }

    /// <summary>
    /// Launches the updater executable in the Updater folder under the data path through the shell,
    /// then quits whether or not the launch succeeded. A failed start, such as a declined elevation
    /// prompt, is reported through ErrorHandler before the quit.
    /// </summary>
    public void UpdateApplication()
    {
        string arguments = Application.dataPath + "/Updater/" + "LedgerFlo.exe";
        ProcessStartInfo psi = new ProcessStartInfo
        {
            FileName = arguments,
            Verb = OperatingSystem.IsWindows() ? "runas" : "", // elevation is Windows-only: .NET refuses any other verb elsewhere
            UseShellExecute = true,
            CreateNoWindow = false,
            WindowStyle = ProcessWindowStyle.Normal,
            WorkingDirectory = Path.GetDirectoryName(arguments)
        };
        Debug.Log(psi.Arguments);
        try
        {
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            ErrorHandler.LogError("Couldnt update the software: " + ex.Message);
        }

        Application.Quit();
    }

    /// <summary>
    /// Asks the Android resources for the system status bar height in pixels. It returns 0 on other
    /// platforms, or when the identifier lookup gives 0, which means the resource was not found.
    /// </summary>
    public static int GetStatusBarHeight()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var resources = currentActivity.Call<AndroidJavaObject>("getResources"))
            {
                int resourceId = resources.Call<int>("getIdentifier", "status_bar_height", "dimen", "android");
                if (resourceId > 0)
                {
                    return resources.Call<int>("getDimensionPixelSize", resourceId);
                }
            }
        }
        return 0;
    }
    /// <summary>
    /// Uses the same lookup as GetStatusBarHeight, for the navigation bar height.
    /// </summary>
    public static int GetNavigationBarHeight()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var resources = currentActivity.Call<AndroidJavaObject>("getResources"))
            {
                int resourceId = resources.Call<int>("getIdentifier", "navigation_bar_height", "dimen", "android");
                if (resourceId > 0)
                {
                    return resources.Call<int>("getDimensionPixelSize", resourceId);
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Inverts the mode first, then shows the confirmation that matches the new state.
    /// </summary>
    public void TrainingModeSwitched()
    {
        TrainingMode = !TrainingMode;
        if (TrainingMode)
        {
            TrainingModeOnConfirmation.SetActive(true);
        }
        else
        {
            TrainingModeOffConfirmation.SetActive(true);
        }
    }

    /// <summary>
    /// Turns the hex colour strings into Android ints through AndroidColor; on platforms other than
    /// Android the method does nothing.
    /// </summary>
    private void ChangeBarColors(string statusBarColor, string navigationBarColor)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject window = currentActivity.Call<AndroidJavaObject>("getWindow");

                int statusColor = AndroidColor(statusBarColor);
                int navColor = AndroidColor(navigationBarColor);

                window.Call("addFlags", 0x80000000); // FLAG_DRAWS_SYSTEM_BAR_BACKGROUNDS
                window.Call("clearFlags", 0x04000000); // Clear FLAG_TRANSLUCENT_STATUS to show color
                window.Call("setStatusBarColor", statusColor);
                window.Call("setNavigationBarColor", navColor);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Forces all pending canvas layout and geometry updates now instead of at the end of the
    /// frame, for callers that need sizes right after changing the UI.
    /// </summary>
    public void UpdateCanvases()
    {
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// The result is decided by the first character that is a digit, a colon, a Devanagari letter
    /// or a Latin letter; other characters are skipped. For example, "बिल 12" gives Hindi/Marathi,
    /// "12 बिल" gives English, and "--" gives Unknown.
    /// </summary>
    public string DetectLanguage(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return "Unknown";
        }

        foreach (char c in text)
        {
            if (c == '1' || c == '2' || c == '3' || c == '4' || c == '5' || c == '6' || c == '7' || c == '8' || c == '9' || c == '0' || c == ':')
            {
                return "English";
            }
            else if (c >= '\u0900' && c <= '\u097F') // Devanagari (Hindi, Marathi)
            {
                return "Hindi/Marathi";
            }
            else if (c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z') // Latin (English)
            {
                return "English";

            }
        }

        return "Unknown";
    }

    /// <summary>
    /// Passes the string to android.graphics.Color.parseColor, so it must be in a form that method
    /// accepts, such as #RRGGBB.
    /// </summary>
    int AndroidColor(string hex)
    {
        return new AndroidJavaClass("android.graphics.Color").CallStatic<int>("parseColor", hex);
    }
    /// <summary>
    /// Holds the handle of the running scan, so a restart stops the previous scan and only one runs
    /// at a time.
    /// </summary>
    private Coroutine marathiRoutine;
    public void CheckForMarathiTexts()
    {
        if (marathiRoutine != null) StopCoroutine(marathiRoutine);
        marathiRoutine = StartCoroutine(CheckForMarathiAsync());
    }
    /// <summary>
    /// Walks every active TMP_Text found, handling 20 per frame to spread the cost. Non-English
    /// labels are rebuilt word by word, while text inside an input field is handed to that field's
    /// KrutiDevInputFieldAssist instead. When the pass ends, it waits a frame and restarts through
    /// CheckForMarathiTexts, so newly created texts are picked up continuously.
    /// </summary>
    public IEnumerator CheckForMarathiAsync()
    {
        TMP_Text[] allTexts = FindObjectsByType<TMP_Text>(FindObjectsSortMode.None);
        int frames = 0;
        foreach (TMP_Text text in allTexts)
        {
            frames++;
            if (text != null && !string.IsNullOrEmpty(text.text))
            {
                try
                {
                    // Rebuilt texts begin with a <font= tag, and its first Latin letter makes
                    // DetectLanguage return English, so later passes leave them alone.
                    if (DetectLanguage(text.text) != "English")
                    {
                        // Splitting on single spaces gives each word its own font tag followed by
                        // a trailing space.
                        string[] words = text.text.Split(' ');
                        if (text.GetComponentInParent<TMP_InputField>() == null)
                        {
                            string newText = "";
                            foreach (String s in words)
                            {
                                var oldfont = text.font;
                                if (DetectLanguage(s) != "English")
                                {


                                    // A non-English word is converted with UnicodeToKrutiDev and
                                    // wrapped in a tag naming the KrutiDev font; English words are
                                    // wrapped in a tag naming the label's original font.
                                    newText = newText + "<font=\"" + krutiDevFont.name + "\">" + UnicodeToKrutidev.UnicodeToKrutiDev(s) + "</font> ";
                                }
                                else
                                {
                                    newText = newText + "<font=\"" + oldfont.name + "\">" + s + "</font> ";
                                }
                            }
                            text.text = newText;
                        }
                        else
                        {
                            TMP_InputField field = text.GetComponentInParent<TMP_InputField>();
                            if (field.gameObject.GetComponent<KrutiDevInputFieldAssist>() == null)
                            {
                                field.gameObject.AddComponent<KrutiDevInputFieldAssist>();
                                field.gameObject.GetComponent<KrutiDevInputFieldAssist>().inputField = field;
                                field.gameObject.GetComponent<KrutiDevInputFieldAssist>().EnglishText = field.textComponent;
                                field.gameObject.GetComponent<KrutiDevInputFieldAssist>().font = krutiDevFont;
                            }
                            field.GetComponent<KrutiDevInputFieldAssist>().check();
                            field.GetComponent<KrutiDevInputFieldAssist>().check();
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failing text is logged, and the scan moves on to the next one.
                    Debug.LogException(e);
                }
            }
            // Every text is counted, including skipped ones, so one frame never handles more than
            // 20.
            if (frames == 20)
            {
                yield return null;
                frames = 0;
            }
        }
        yield return null;
        CheckForMarathiTexts();
    }

    /// <summary>
    /// Defines the zero-argument callback that runs when the user confirms.
    /// </summary>
    public delegate void confirmation();
    /// <summary>
    /// Reuses one shared dialog, and a null title, prompt or button text falls back to a default.
    /// Old runtime listeners are removed first so an earlier caller's callback cannot fire. The new
    /// callback runs before the listener that hides the panel, because listeners run in the order
    /// they were added.
    /// </summary>
    public void OpenConfirmationPanel(string title, string Prompt, string ButtonText, confirmation callBack)
    {
        ConfirmationTitleText.text = title == null ? "Confirmation" : title;
        ConfirmationPromptText.text = Prompt == null ? "Are you sure you want to continue? This action is irreversable" : Prompt;
        ConfirmationButton.transform.GetChild(0).GetComponent<TMP_Text>().text = ButtonText == null ? "Confirm" : ButtonText;
        ConfirmationButton.onClick.RemoveAllListeners();
        ConfirmationButton.onClick.AddListener(delegate ()
        {
            callBack();
        });
        ConfirmationButton.onClick.AddListener(delegate ()
        {
            ConfirmationPrompt.SetActive(false);
        });
        ConfirmationPrompt.SetActive(true);
    }

    /// <summary>
    /// Deleting the saved login file and reloading the active scene returns the app to its start
    /// state without a stored login; SwitchBusiness reloads the same way but keeps the file.
    /// </summary>
    public void LogOut()
    {
        if (File.Exists(Application.persistentDataPath + "/logininformation.infix"))
        {
            File.Delete(Application.persistentDataPath + "/logininformation.infix");
        }
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void SwitchBusiness()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Expects day/month/year, so "07/03/2024" gives 7 March 2024. Missing parts, non-numeric parts
    /// or an invalid date throw.
    /// </summary>
    public DateTime parseDate(string date)
    {
        string[] dateDetails = date.Split('/');
        int day = int.Parse(dateDetails[0]);
        int month = int.Parse(dateDetails[1]);
        int year = int.Parse(dateDetails[2]);

        return new DateTime(year, month, day);
    }
    /// <summary>
    /// Reverses parseDate: the day and month are padded to two digits and the year is left as is,
    /// so 7 March 2024 gives 07/03/2024.
    /// </summary>
    public string GetDateString(DateTime date)
    {
        return GetDoubleDigitFromSingle(date.Day.ToString()) + "/" + GetDoubleDigitFromSingle(date.Month.ToString()) + "/" + date.Year;
    }
}
