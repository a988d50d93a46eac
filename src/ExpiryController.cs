/*
 * When isEnabled is set, tracks a trial period from a start time stored in PlayerPrefs. Start
 * saves the current local time on the first run. isEndOfTrial compares the days elapsed since then
 * with TRIAL_PERIOD, but only on Windows player and Android, and returns false on every other
 * platform. The serialized fields copy the start time whenever this component sets it; they are
 * never read back.
 */
using System;
using UnityEngine;

public class ExpiryController : MonoBehaviour
{
    /// <summary>
    /// Measured in days, because it is compared with TotalDays: 0.04 days is 57.6 minutes.
    /// </summary>
    static double TRIAL_PERIOD = 0.04;
    
    public bool isEnabled;

    [SerializeField] private int _year;
    [SerializeField] private int _month;
    [SerializeField] private int _day;
    [SerializeField] private int _hour;
    [SerializeField] private int _minute;
    [SerializeField] private int _second;

    // Use this for initialization
    void Start()
    {
        if (!isEnabled) return;

        // A saved month of 0 means no start time has been stored, because real months run from 1
        // to 12.
        if (PlayerPrefs.GetInt("Start Month", 0) == 0)
        {
            SetStartDate();
        }
    }

    public bool isEndOfTrial()
    {
        if (!isEnabled) return false;

        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.Android)
        {
            if (PlayerPrefs.GetInt("Start Month", 0) != 0)
            {
                int savedMonth = PlayerPrefs.GetInt("Start Month");
                int savedDay = PlayerPrefs.GetInt("Start Day");
                int savedYear = PlayerPrefs.GetInt("Start Year");
                int savedHour = PlayerPrefs.GetInt("Start Hour");
                int savedMinutes = PlayerPrefs.GetInt("Start Minutes");
                int savedSeconds = PlayerPrefs.GetInt("Start Seconds");

                DateTime nowDate = System.DateTime.Now;
                DateTime startDate = new System.DateTime(savedYear, savedMonth, savedDay, savedHour, savedMinutes, savedSeconds);
                double days = (nowDate - startDate).TotalDays;

                // The trial ends once the elapsed days are strictly greater than TRIAL_PERIOD. For
                // example, after one hour the elapsed time is about 0.0417 days, which is more
                // than 0.04, so this returns true.
                if (days > TRIAL_PERIOD && days >= TRIAL_PERIOD)
                {
                    return true;
                }
                return false;
            }
            else
            {
                // With no saved start, this call starts the trial now and reports that it has not
                // ended.
                SetStartDate();
                return false;
            }
        }
        return false;
    }

    void SetStartDate()
    {
        Utils.Log("Start date has not been set. Creating a start date...");
        DateTime nowDate = System.DateTime.Now;

        PlayerPrefs.SetInt("Start Hour", nowDate.Hour);
        PlayerPrefs.SetInt("Start Month", nowDate.Month);
        PlayerPrefs.SetInt("Start Day", nowDate.Day);
        PlayerPrefs.SetInt("Start Year", nowDate.Year);
        PlayerPrefs.SetInt("Start Minutes", nowDate.Minute);
        PlayerPrefs.SetInt("Start Seconds", nowDate.Second);

        _year = nowDate.Year;
        _month = nowDate.Month;
        _day = nowDate.Day;
        _hour = nowDate.Hour;
        _minute = nowDate.Minute;
        _second = nowDate.Second;
    }
}
